/*
 * Tracks when the free-ticket wait started, whether premium content was entered, and the count and
 * time of reward videos. Every change writes all four values to PlayerPrefs through Store. Restore
 * reads them back, and until it runs the getters show defaults. Times are kept as UTC ticks in
 * strings, and DateTime.MinValue means not set.
 */
using System;
using UnityEngine;

// What the user did over time: the free ticket timer, the first visit to premium content and
// the reward videos watched; kept in PlayerPrefs.
public class UserBehavior
{
    private const string FREE_TICKET_TIMER = "BEHAVIOR_FREE_TICKET_TIMER";
    private const string ENTERED_PREMIUM = "BEHAVIOR_ENTERED_PREMIUM";
    private const string REWARD_VIDEOS = "BEHAVIOR_REWARD_VIDEOS";
    private const string LAST_REWARD_VIDEO = "BEHAVIOR_LAST_REWARD_VIDEO";

    private DateTime theFreeTicketTimerStart = DateTime.MinValue;
    private bool theEnteredPremiumFlag;
    private int theRewardVideoCount;
    private DateTime theLastRewardVideoTime = DateTime.MinValue;

    public bool hasFreeTicketWaiting
    {
        get { return theFreeTicketTimerStart != DateTime.MinValue; }
    }

    public int secondsSinceFreePlayTicketTimer
    {
        get
        {
            if (!hasFreeTicketWaiting)
                return 0;
            // Clamped at 0, so a clock set back before the start gives 0 rather than a negative
            // count.
            return (int)Math.Max(0, (DateTime.UtcNow - theFreeTicketTimerStart).TotalSeconds);
        }
    }

    public int secondsUntilNextFreePlayTicket
    {
        get
        {
            if (!hasFreeTicketWaiting)
                return 0;
            // With a 3600 s interval and 1000 s elapsed, this gives 2600. Once the interval has
            // passed it stays at 0 until the timer is reset.
            return Math.Max(0, Toolbox.Shared.AppConfig.AutoRenewPlayTicketsIntervalInSeconds - secondsSinceFreePlayTicketTimer);
        }
    }

    public bool HasEnteredPremiumContentBefore
    {
        get { return theEnteredPremiumFlag; }
    }

    public void SetFreePlayTicketTimer(bool active)
    {
        theFreeTicketTimerStart = active ? DateTime.UtcNow : DateTime.MinValue;
        Store();
    }

    public void OnEnteredPremiumContent()
    {
        theEnteredPremiumFlag = true;
        Store();
    }

    public void OnRewardVideo()
    {
        theRewardVideoCount++;
        theLastRewardVideoTime = DateTime.UtcNow;
        Store();
    }

    public void Restore()
    {
        theFreeTicketTimerStart = ReadTime(FREE_TICKET_TIMER);
        theEnteredPremiumFlag = PlayerPrefs.GetInt(ENTERED_PREMIUM, 0) == 1;
        theRewardVideoCount = PlayerPrefs.GetInt(REWARD_VIDEOS, 0);
        theLastRewardVideoTime = ReadTime(LAST_REWARD_VIDEO);
    }

    private void Store()
    {
        // Stored as text because PlayerPrefs has no long type. An unset time saves as 0.
        PlayerPrefs.SetString(FREE_TICKET_TIMER, theFreeTicketTimerStart.Ticks.ToString());
        PlayerPrefs.SetInt(ENTERED_PREMIUM, theEnteredPremiumFlag ? 1 : 0);
        PlayerPrefs.SetInt(REWARD_VIDEOS, theRewardVideoCount);
        PlayerPrefs.SetString(LAST_REWARD_VIDEO, theLastRewardVideoTime.Ticks.ToString());
    }

    private static DateTime ReadTime(string key)
    {
        long ticks;
        // A missing or unparsable value gives MinValue. A stored 0 also reads back equal to
        // MinValue, since DateTime equality ignores Kind.
        if (long.TryParse(PlayerPrefs.GetString(key, string.Empty), out ticks))
            return new DateTime(ticks, DateTimeKind.Utc);
        return DateTime.MinValue;
    }
}
