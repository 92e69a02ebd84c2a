/*
 * Sends game events to Unity Analytics: every public method builds a small parameter dictionary
 * and passes it through CustomEvent under a fixed event name. Screen visits share one
 * "screen_visit" event and differ only in screen_name, which for game screens includes the
 * difficulty's event name.
 */
using System.Collections.Generic;

// The game's analytics events, each sent once to the analytics service.
public class Analytics
{
    /// <summary>
    /// Null data is sent as an empty dictionary, never as null.
    /// </summary>
    public void CustomEvent(string eventName, Dictionary<string, object> data = null)
    {
        UnityEngine.Analytics.Analytics.CustomEvent(eventName, data ?? new Dictionary<string, object>());
    }

    public void TrackWalletSize(int amount, WalletType type)
    {
        // The wallet type goes out as its enum name, the amount as a number.
        CustomEvent("wallet_size", new Dictionary<string, object> { { "type", type.ToString() }, { "amount", amount } });
    }

    public void TrackTicketsSpent(int amount, string payFor)
    {
        CustomEvent("tickets_spent", new Dictionary<string, object> { { "amount", amount }, { "for", payFor } });
    }

    public void TrackTicketsEarned(int amount)
    {
        CustomEvent("tickets_earned", new Dictionary<string, object> { { "amount", amount } });
    }

    public void TrackCoinsSpent(int amount, string payFor)
    {
        CustomEvent("coins_spent", new Dictionary<string, object> { { "amount", amount }, { "for", payFor } });
    }

    public void TrackCoinsEarned(int amount)
    {
        CustomEvent("coins_earned", new Dictionary<string, object> { { "amount", amount } });
    }

    public void TrackVersusCoinsSpent(int amount)
    {
        CustomEvent("versus_entry", new Dictionary<string, object> { { "amount", amount } });
    }

    public void TrackAchievementClaim(int amount)
    {
        CustomEvent("achievement_claim", new Dictionary<string, object> { { "amount", amount } });
    }

    public void TrackAdventureScreen()
    {
        TrackScreen("adventure");
    }

    public void TrackGameScreen(Difficulty difficulty)
    {
        // Joining "game_" with the difficulty's event name makes each difficulty count as its own
        // screen; results screens use "game_result_" the same way.
        TrackScreen("game_" + difficulty.GetNameForEvent());
    }

    public void TrackGameResultScreen(Difficulty difficulty)
    {
        TrackScreen("game_result_" + difficulty.GetNameForEvent());
    }

    public void TrackVersusScreen()
    {
        TrackScreen("versus");
    }

    public void TrackVersusResultScreen()
    {
        TrackScreen("versus_result");
    }

    public void SelectContent(string contentType, string itemId)
    {
        CustomEvent("select_content", new Dictionary<string, object> { { "content_type", contentType }, { "item_id", itemId } });
    }

    /// <summary>
    /// The product id is sent as a string, along with the price and currency code the buyable
    /// reports.
    /// </summary>
    public void Purchase(PurchaseManager.Buyable buyable)
    {
        CustomEvent("purchase", new Dictionary<string, object> {
            { "product", buyable.productId.ToString() },
            { "price", buyable.GetPrice() },
            { "currency", buyable.GetCurrencyCode() }
        });
    }

    private void TrackScreen(string screenName)
    {
        CustomEvent("screen_visit", new Dictionary<string, object> { { "screen_name", screenName } });
    }
}
