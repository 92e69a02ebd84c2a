using System;
using UnityEngine;

public static class Settings
{
    private const string APP_INSTALL_DATE = "APP_INSTALL_DATE";

    // Coins to unlock a premium content without a subscription, by how many were unlocked before
    public static readonly int[] UnlockCost = { 50, 100, 150 };

    // Play tickets per game, by difficulty (One..Six)
    private static readonly int[] thePlayTickets = { 1, 1, 2, 2, 3, 3 };

    // UTC time of the first run, kept from then on
    public static DateTime AppInstallDate
    {
        get
        {
            string stored = PlayerPrefs.GetString(APP_INSTALL_DATE, string.Empty);
            long ticks;
            if (!long.TryParse(stored, out ticks))
            {
                ticks = DateTime.UtcNow.Ticks;
                PlayerPrefs.SetString(APP_INSTALL_DATE, ticks.ToString());
            }
            return new DateTime(ticks, DateTimeKind.Utc);
        }
    }

    public static int PlayTicketsForDifficulty(Difficulty difficulty)
    {
        return thePlayTickets[Mathf.Clamp((int)difficulty - 1, 0, thePlayTickets.Length - 1)];
    }
}
