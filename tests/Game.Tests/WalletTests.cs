using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class WalletTests : GameTest, IDisposable
{
    User U => Toolbox.Shared.User;

    public void Dispose() { StandInStore.CompletePurchases = false; }

    void Premium() { PremiumUnlocked(); Map(); }

    PlayMakerFSM Pay(Action<PlayMakerFSM> payment)
    {
        var s = new GameObject("Sender").AddComponent<PlayMakerFSM>();
        payment(s);
        Run("wait 2");
        return s;
    }

    static void Set(object o, string field, object value) =>
        o.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(o, value);

    // A new user's 5 tickets pay premium levels by difficulty; the timer starts below 5; too few are refused with alert and sound.
    [Fact]
    public void PremiumPlayCostsTicketsByDifficulty()
    {
        Assert.Contains("tickets 5, coins 0", Run("wallet"));
        Premium();
        Play("0 1");
        Assert.Equal(4, U.playTickets);
        Assert.True(U.hasFreeTicketWaiting);
        Play("0 6");
        Assert.Equal(1, U.playTickets);
        Assert.Equal(3, Settings.PlayTicketsForDifficulty(Difficulty.Six));
        string screen = Play("0 4");
        Assert.Contains("payment aborted", screen);
        Assert.Contains("PlayTicketsAlert", screen);
        Assert.Contains("NoTickets", Toolbox.Shared.Audio.played);
        Assert.Equal(1, U.playTickets);
    }

    // While the game runs, the timer tops the tickets up after its interval and stops.
    [Fact]
    public void FreeTicketTimerTopsUpAfterInterval()
    {
        Premium();
        Play("0 6");
        Run("wait 1");
        Assert.Equal(2, U.playTickets);
        Assert.InRange(U.behavior.secondsUntilNextFreePlayTicket, 1790, 1800);
        Set(U.behavior, "theFreeTicketTimerStart", DateTime.UtcNow.AddSeconds(-1800));
        Run("wait 1");
        Assert.Equal(5, U.playTickets);
        Assert.False(U.hasFreeTicketWaiting);
    }

    // At the start a timer that ran out fills the tickets with the reward popup; closing it shows them.
    [Fact]
    public void ExpiredTimerAtStartShowsTicketReward()
    {
        Premium();
        Play("0 6");
        PlayerPrefs.SetString("BEHAVIOR_FREE_TICKET_TIMER", DateTime.UtcNow.AddHours(-1).Ticks.ToString());
        Restart();
        string screen = Run("screen");
        Assert.Contains("3 play tickets", screen);
        Assert.Equal(5, U.playTickets);
        Assert.Equal(2, U.lockedPlayTickets);
        Run("click ShopReward(Clone)/CloseButton");
        Assert.Equal(5, U.lockedPlayTickets);
        Assert.DoesNotContain("play tickets", Run("screen"));
    }

    // The map gives back the ticket of a free level played with one.
    [Fact]
    public void MapRefundsFreeLevelTicket()
    {
        Run("map");
        Toolbox.Shared.TempData.freeLevelPlayed = true;
        Run("map");
        Assert.Equal(6, U.playTickets);
        Assert.False(Toolbox.Shared.TempData.freeLevelPlayed);
        Run("map");
        Assert.Equal(6, U.playTickets);
    }

    // A first finish without assist earns a coin that shows once it flew in.
    [Fact]
    public void SolvedLevelEarnsCoinShownAfterFly()
    {
        Map();
        Play("0 1");
        SolveBoard();
        Run("wait 3");
        Assert.Equal(1, U.goldCoins);
        Assert.Equal(0, U.lockedGoldCoins);
        Assert.Contains("coins 1", Run("back") + Run("wallet"));
    }

    // Coins unlock a world and buy a versus run; too few are refused with alert and sound.
    [Fact]
    public void CoinsPayForUnlockAndVersus()
    {
        Assert.Contains("PaymentAborted", Pay(s => U.PayToUnlock(Settings.UnlockCost[U.unlockWorldIndex], s)).ReceivedEvents);
        Assert.Contains("GoldCoinsAlert", PlayMakerFSM.BroadcastLog);
        Assert.Contains("NoTickets", Toolbox.Shared.Audio.played);
        Toolbox.Shared.ContentManager.ActivateMode(ContentMode.Premium);
        U.AddGoldCoin(60);
        Assert.Contains("PaymentFinished", Pay(s => U.PayToUnlock(Settings.UnlockCost[U.unlockWorldIndex], s)).ReceivedEvents);
        Assert.True(Toolbox.Shared.ContentManager.Active.isUnlocked);
        Assert.Equal(1, U.unlockWorldIndex);
        Assert.Contains("Splash/Opponent/Name", Run("versus"));
        Assert.Equal(0, U.goldCoins);
        Assert.True(Toolbox.Shared.VersusManager.hasActiveRun);
    }

    [Fact]
    public void WalletPaysHidesAndReportsChanges()
    {
        var w = new Wallet(3);
        var changes = new List<(int, int)>();
        w.OnBalanceChange.AddListener((a, b) => changes.Add((a, b)));
        Assert.False(w.Pay(4));
        Assert.True(w.Pay(3));
        w.Hide(2);
        w.Add(2);
        Assert.Equal((2, 0), (w.balance, w.lockedBalance));
        w.Unhide(1);
        Assert.Equal(1, w.lockedBalance);
        w.Unhide(9);
        Assert.Equal(2, w.lockedBalance);
        Assert.Equal(new[] { (3, 0), (0, 2) }, changes);
    }

    // Everything the user holds comes back at the next start; the wallets are tracked once a day.
    [Fact]
    public void StoredUserRoundTrips()
    {
        var sent = UnityEngine.Analytics.Analytics.SentEvents;
        Set(U, "theLastWalletTrackTime", DateTime.UtcNow.AddDays(-1));
        U.AddGoldCoin(7);
        U.PurchasedNoAds();
        Toolbox.Shared.TempData.selectedDiff = Difficulty.Three;
        Premium();
        Play("0 2 assist");
        sent.Clear();
        Restart();
        Assert.Equal(2, sent.Count(e => e.Key == "wallet_size"));
        sent.Clear();
        Restart();
        Assert.Equal((4, 7, true), (U.playTickets, U.goldCoins, U.hasNoAds));
        Assert.Equal((Difficulty.Two, true), (Toolbox.Shared.TempData.selectedDiff, Toolbox.Shared.TempData.assistMode));
        Assert.True(U.hasFreeTicketWaiting);
        Assert.DoesNotContain(sent, e => e.Key == "wallet_size");
    }

    // Coins and tickets still flying in when the app ends show in full at the next start.
    [Fact]
    public void StoredWalletShowsItsWholeBalance()
    {
        Finish(Toolbox.Shared.ContentManager.Free, 0, Difficulty.One);
        U.HidePlayTicket(10);
        U.AddPlayTicket(10);
        Assert.Equal((0, 5), (U.lockedGoldCoins, U.lockedPlayTickets));
        Restart();
        Assert.Contains("tickets 15, coins 1", Run("wallet"));
    }

    // Data of an older version without coins takes them from the level records.
    [Fact]
    public void OldDataMigratesCoinsFromRecords()
    {
        Map();
        Play("0 1");
        SolveBoard();
        Run("wait 3");
        U.AddGoldCoin(5);
        var user = JSON.Parse(PlayerPrefs.GetString("STORED_USER_DATA"));
        user.Remove("goldCoins");
        PlayerPrefs.SetString("STORED_USER_DATA", user.ToString());
        Restart();
        Assert.Equal(1, U.goldCoins);
        Assert.Contains("goldCoins", PlayerPrefs.GetString("STORED_USER_DATA"));
    }

    // A bought subscription is checked by the server, makes playing free of tickets and hides ads.
    [Fact]
    public void SubscriptionPlaysFreeOfTickets()
    {
        StandInStore.CompletePurchases = true;
        Toolbox.Shared.PurchaseManager.BuyProduct(PurchaseManager.ProductId.pluszle_content_subscription_m_2, r => { });
        Run("wait 1");
        Assert.Contains("POST /subscription/validate -> 200", GameServer.Log);
        Assert.Equal(ContentSubscriptionState.ServerVerified, Get<ContentSubscriptionState>(U, "theContentSubState"));
        Assert.True(U.hasNoAds);
        Premium();
        Play("0 6");
        Assert.Equal(-1, U.playTickets);
        Assert.False(U.hasFreeTicketWaiting);
    }

    // Unsubscribing keeps a day of grace, kept over a restart; then the map shows the expiry alert, whose button opens the shop.
    [Fact]
    public void GracePeriodThenExpiryAlert()
    {
        U.SubscribeContent();
        U.UnsubscribeContent();
        var grace = Get<DateTime>(U, "theUnsubscribeGracePeriodTime");
        Assert.InRange(grace, DateTime.Now.AddHours(23), DateTime.Now.AddDays(1));
        Restart();
        Assert.True(U.hasContentSubscription);
        Assert.Equal(grace, Get<DateTime>(U, "theUnsubscribeGracePeriodTime"));
        Set(U, "theUnsubscribeGracePeriodTime", DateTime.Now.AddSeconds(-1));
        U.UnsubscribeContent();
        Assert.False(U.hasContentSubscription);
        string screen = Run("map");
        Assert.Contains("Subscription ended", screen);
        Run("click AlertPrefab(Clone)/Buttons/Button1");
        Assert.NotNull(GameObject.Find("ShopPrefab(Clone)"));
        Assert.False(U.DidSubscriptionExpire());
    }

    // The server's check through CommManager: no receipt data (1), a failed verification (11, a receipt no store took payment for) or a store error (10) end the subscription at once, other codes keep it.
    [Theory]
    [InlineData("[]", 0, false)]
    [InlineData("[\"{\\\"Store\\\":\\\"GooglePlay\\\",\\\"Payload\\\":\\\"{}\\\"}\"]", 0, false)]
    [InlineData(null, 10, false)]
    [InlineData(null, 2, true)]
    public void ServerCheckEndsSubscription(string receipts, int code, bool subscribed)
    {
        U.SubscribeContent();
        if (receipts != null)
            Toolbox.Shared.CommManager.ValidateSubscriptionContent((JSONArray)JSON.Parse(receipts), U.OnServerValidatedContentSubscription);
        else
            U.OnServerValidatedContentSubscription(code);
        Run("wait 1");
        Assert.Equal(subscribed, U.hasContentSubscription);
    }

    // Entering premium content registers the profile at the server, kept and updated; default names are localized and not kept as a name; the view shows it.
    [Fact]
    public void ProfileRegistersUpdatesAndShows()
    {
        Assert.Equal("Opponent", new UserProfile().name);
        Toolbox.Shared.LocaManager.SetLanguage("de");
        Assert.Equal("Du", U.Profile.name);
        U.SubscribeContent();
        Run("map");
        Run("click Next");
        Run("map");
        Assert.NotEmpty(U.Profile.token);
        string id = U.Profile.id, name = U.Profile.name;
        Restart();
        Assert.Equal((id, name), (U.Profile.id, U.Profile.name));
        bool? ok = null;
        U.Profile.SetName("Ada");
        U.Profile.UpdateAtServer(r => ok = r);
        Run("wait 1");
        Assert.True(ok);
        Assert.Contains("POST /profile/update -> 200", GameServer.Log);
        U.AddGoldCoin(10);
        Assert.Contains("Splash/You/Name: Ada", Run("versus"));
        Assert.Equal("avatar_" + (U.Profile.iconId + 1), Game.transform.Find("Splash/You/Avatar").GetComponent<UnityEngine.UI.Image>().sprite.name);
        U.Profile.SetName("");
        Restart();
        Assert.False(U.Profile.hasCustomName);
    }
}
