using System;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Xunit;

public class StoreTests : GameTest, IDisposable
{
    User U => Toolbox.Shared.User;
    PlayMakerFSM Fsm(string root) => GameObject.Find(root + "(Clone)").GetComponent<PlayMakerFSM>();
    static void InstalledDaysAgo(double days) => PlayerPrefs.SetString("APP_INSTALL_DATE", DateTime.UtcNow.AddDays(-days).Ticks.ToString());

    public void Dispose() => StandInStore.CompletePurchases = false;

    // The shop lists its items with titles, amounts and the store's prices, also on a second start.
    [Fact]
    public void Shop_ShowsItemsWithPrices()
    {
        Restart();
        string s = Run("open UINotification/ShopPrefab");
        Assert.Contains("TicketPack2/Shop Item/Button/Price: $1.99", s);
        Assert.Contains("TicketPack2/Shop Item/Title: 50 play tickets", s);
        Assert.Contains("TicketPack2(Clone)/Amount: 50", s);
        Assert.Contains("SubYear/Shop Item/Title: Yearly subscription", s);
        Assert.Contains("RewardVideo/Shop Item/Button/Price: Not now", s);
        Assert.Equal("$1.99", Toolbox.Shared.PurchaseManager.GetBuyableByProductId("pluszle_starter_pack_2").GetLocalizedPrice());
        Assert.DoesNotContain("ShopPrefab", Run("click Side Scroll/CloseButton"));
    }

    // Unpaid store: the purchase-failed alert shows, the action sends its error event, nothing is granted.
    [Fact]
    public void Buy_Unpaid_FailsWithAlert()
    {
        Run("open UINotification/ShopPrefab");
        string s = Run("click TicketPack1/Shop Item/Button");
        Assert.Contains("AlertPrefab(Clone)/Title: Purchase failed", s);
        Assert.Contains("errorEvent", Fsm("ShopPrefab").ReceivedEvents);
        Assert.Equal(5, U.lockedPlayTickets);
        Assert.False(U.hasNoAds);
    }

    // Paid store: the graph's success branch grants the item and shows its reward, then switches to premium.
    [Theory]
    [InlineData("TicketPack2", 55, true, false)]
    [InlineData("SubMonth", -1, true, true)]
    public void Buy_Paid_GrantsAndShowsReward(string item, int tickets, bool noAds, bool subscribed)
    {
        StandInStore.CompletePurchases = true;
        Run("open UINotification/ShopPrefab");
        Run("click " + item + "/Shop Item/Button");
        PlayMakerFSM fsm = Fsm("ShopPrefab");
        Assert.Contains("succesEvent", fsm.ReceivedEvents);
        ShopReward reward = UnityEngine.Object.FindObjectOfType<ShopReward>();
        Assert.NotNull(reward.container.Find(item + "(Clone)"));
        reward.OnHide();
        Assert.Contains("ShowRewardFinished", fsm.ReceivedEvents);
        Assert.Equal(tickets, U.lockedPlayTickets);
        Assert.Equal(noAds, U.hasNoAds);
        Assert.Equal(subscribed, U.hasContentSubscription);
        Assert.False(Toolbox.Shared.ContentManager.Active.isFreeContent);
    }

    // Only a receipt signed by the store for this app counts; a bad one yields none and throws nothing.
    [Theory]
    [InlineData("valid", 1)]
    [InlineData("tampered", 0)]
    [InlineData("malformed", 0)]
    public void Receipts_AreValidated(string kind, int count)
    {
        StandInStore.CompletePurchases = true;
        Run("open UINotification/ShopPrefab");
        Run("click TicketPack1/Shop Item/Button");
        PurchaseManager pm = Toolbox.Shared.PurchaseManager;
        string receipt = pm.GetBuyableByProductId("pluszle_ticket_pack_1").nativeInfo.receipt;
        receipt = kind == "tampered" ? receipt.Replace("ticket_pack_1", "ticket_pack_3") : kind == "malformed" ? "{\"Store\":" : receipt;
        var result = (IPurchaseReceipt[])typeof(PurchaseManager).GetMethod("ValidateReceipt", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pm, new object[] { receipt });
        Assert.Equal(count, result.Length);
    }

    // A restore on this platform reports failure with its alert and the action's error event.
    [Fact]
    public void Restore_OnThisPlatform_FailsWithAlert()
    {
        Run("open UINotification/ShopPrefab");
        PlayMakerFSM fsm = Fsm("ShopPrefab");
        fsm.RunAction(new RestorePurchases { succesEvent = FsmEvent.GetFsmEvent("ok"), errorEvent = FsmEvent.GetFsmEvent("fail") });
        Assert.Contains("AlertPrefab(Clone)/Title: Restore failed", Run("screen"));
        Assert.Equal("fail", fsm.ReceivedEvents.Last());
    }

    // The subscription details page scrolls in with the product's texts and back out, clearing them.
    [Fact]
    public void SubscriptionDetails_ScrollInAndBack()
    {
        Run("open UINotification/ShopPrefab");
        ShopSideScroll scroll = UnityEngine.Object.FindObjectOfType<ShopSideScroll>();
        RectTransform contents = (RectTransform)scroll.transform.Find("Contents");
        scroll.ShowSubscriptionDetails(Toolbox.Shared.PurchaseManager.GetBuyableByProductId("pluszle_content_subscription_y_2"));
        string s = Run("wait 1");
        Assert.Contains("Details/Title: Yearly subscription", s);
        Assert.Contains("Details/Price: $1.99", s);
        Assert.Equal(-1f, contents.anchorMin.x, 2);
        Assert.Contains("SubDetails", Fsm("ShopPrefab").ReceivedEvents);
        Assert.Equal("Show", scroll.BackButton.GetComponent<Animator>().lastTrigger);
        Run("click Side Scroll/BackButton");
        s = Run("wait 1");
        Assert.Equal(0f, contents.anchorMin.x, 2);
        Assert.DoesNotContain("Details/Title", s);
        Assert.Equal("Show", scroll.CloseButton.GetComponent<Animator>().lastTrigger);
    }

    // The map offers the starter pack once a day, never to subscribers, and no more once one is bought; unpaid, its price button fails.
    [Fact]
    public void StarterPack_OfferedOnceADayUntilBought()
    {
        string s = Run("map");
        Assert.Contains("ShowStarterPack", s);
        Assert.Contains("StarterPack(Clone)/Item/Item1/Label: 30 play tickets", s);
        Assert.Contains("Purchase failed", Run("click StarterPack(Clone)/Item/Price"));
        Assert.Contains("tickets 5, coins 0", Run("wallet"));
        Assert.DoesNotContain("ShowStarterPack", Run("map"));
        PlayerPrefs.SetString("STARTER_PACK_LAST_SHOWN", "20000101");
        Assert.Contains("ShowStarterPack", Run("map"));
        StarterPackManager spm = Toolbox.Shared.StarterPackManager;
        PlayerPrefs.SetString("STARTER_PACK_LAST_SHOWN", "20000101");
        U.SubscribeContent();
        Assert.False(spm.shouldShowPopup);
        U.UnsubscribeContent(true);
        Assert.Equal(PurchaseManager.ProductId.pluszle_starter_pack_1, spm.productId);
        spm.ReceivedStarterPack(spm.productId);
        Assert.False(spm.shouldShowPopup);
        Assert.Equal(PurchaseManager.ProductId.pluszle_product_unavailable, spm.productId);
    }

    // The week since install picks the offer; the popup tracks it and the item shows its layout and texts.
    [Theory]
    [InlineData(0, 1, true, 30, 50)]
    [InlineData(8, 2, false, 100, 200)]
    [InlineData(15, 3, true, 50, 100)]
    [InlineData(22, 1, true, 30, 50)]
    public void StarterPackItem_ShowsTheOffer(int days, int offer, bool firstLayout, int tickets, int coins)
    {
        InstalledDaysAgo(days);
        UnityEngine.Analytics.Analytics.SentEvents.Clear();
        string s = Run("open StarterPack");
        StarterPackItem item = UnityEngine.Object.FindObjectOfType<StarterPackItem>();
        Assert.Contains("starter_pack_show_" + offer, UnityEngine.Analytics.Analytics.SentEvents.Select(e => e.Key));
        Assert.Equal("pluszle_starter_pack_" + offer, item.ProductId.ToString());
        Assert.Equal(firstLayout, item.config1.gameObject.activeSelf);
        Assert.Equal(!firstLayout, item.config2.gameObject.activeSelf);
        Assert.Contains("Item/Item1/Label: " + tickets + " play tickets", s);
        Assert.Contains("Item3Label: <sprite=1 tint=1><size=150%>" + coins + "</size> gold coins", s);
        Assert.Contains("Item/Price: $1.99", s);
    }

    // A paid starter pack grants its tickets and coins (no-ads for pack 2 only) and ends the offers.
    [Theory]
    [InlineData(0, "StarterPack", 35, 50, false)]
    [InlineData(8, "StarterPackNoAds", 105, 200, true)]
    public void StarterPack_Paid_GrantsAndEndsOffers(int days, string icon, int tickets, int coins, bool noAds)
    {
        InstalledDaysAgo(days);
        StandInStore.CompletePurchases = true;
        Run("open StarterPack");
        Run("click StarterPack(Clone)/Item/Price");
        ShopReward reward = UnityEngine.Object.FindObjectOfType<ShopReward>();
        Assert.NotNull(reward.container.Find(icon + "(Clone)"));
        Assert.DoesNotContain("StarterPack(Clone)", Run("click ShopReward(Clone)/CloseButton"));
        Assert.Equal(tickets, U.lockedPlayTickets);
        Assert.Equal(coins, U.lockedGoldCoins);
        Assert.Equal(noAds, U.hasNoAds);
        PlayerPrefs.SetString("STARTER_PACK_LAST_SHOWN", "20000101");
        Assert.False(Toolbox.Shared.StarterPackManager.shouldShowPopup);
        Assert.Equal(PurchaseManager.ProductId.pluszle_product_unavailable, Toolbox.Shared.StarterPackManager.productId);
    }

    // Ads load at boot; the shop's video item (when low on tickets) grants one ticket per video; subscribers see none.
    [Fact]
    public void Ads_RewardedVideoGrantsTicket()
    {
        Restart();
        Assert.Contains("InterstitialLoaded", PlayMakerFSM.BroadcastLog);
        Assert.Contains("RewardVideoUpdate", PlayMakerFSM.BroadcastLog);
        Wallet tickets = Get<Wallet>(U, "thePlayTickets");
        tickets.Pay(4);
        Assert.Contains("RewardVideo/Shop Item/Button/Price: Watch video", Run("open UINotification/ShopPrefab"));
        Run("click RewardVideo/Shop Item/Button");
        Assert.Equal(2, tickets.balance);
        U.SubscribeContent();
        Toolbox.Shared.AdManager.ShowRewardVideo();
        Assert.Equal(2, tickets.balance);
    }

    // Leaving a finished premium level's results for the map shows the interstitial, then not again within its intervals.
    [Fact]
    public void Interstitial_ShowsLeavingAFinishedLevel()
    {
        InstalledDaysAgo(2);
        PremiumUnlocked();
        for (int i = 0; i < 2; i++)
        {
            Play("0 1");
            SolveBoard();
            Run("wait 3");
            PlayMakerFSM.BroadcastLog.Clear();
            Run("back");
            Assert.Equal(i == 0, PlayMakerFSM.BroadcastLog.Contains("InterstitialOpened"));
        }
    }

    // Interstitials: not with no-ads, free content, a subscription, on the first day, or within the intervals; one that failed to load is asked for again.
    [Theory]
    [InlineData("", true)]
    [InlineData("noads", false)]
    [InlineData("free", false)]
    [InlineData("sub", false)]
    [InlineData("firstday", false)]
    [InlineData("shown", false)]
    [InlineData("turns", true)]
    [InlineData("nofill", true)]
    public void Interstitial_FollowsTheRules(string setup, bool shown)
    {
        InstalledDaysAgo(setup == "firstday" ? 0.5 : 2);
        Toolbox.Shared.ContentManager.ActivateMode(setup == "free" ? ContentMode.Free : ContentMode.Premium);
        if (setup == "nofill") { GoogleMobileAds.Api.InterstitialAd.NoFill = true; Restart(); GoogleMobileAds.Api.InterstitialAd.NoFill = false; }
        AdManager ads = Toolbox.Shared.AdManager;
        if (setup == "noads") U.PurchasedNoAds();
        if (setup == "sub") U.SubscribeContent();
        if (setup == "shown" || setup == "turns" || setup == "nofill") ads.ShowInterstitial();
        if (setup == "turns") Toolbox.Shared.TempData.levelsPlayed += 3;
        PlayMakerFSM.BroadcastLog.Clear();
        ads.ShowInterstitial();
        Assert.Equal(shown, PlayMakerFSM.BroadcastLog.Contains("InterstitialOpened"));
    }
}
