public class AppConfig
{
    // The game's server, and the secret both sides sign requests with (the server stand-in
    // stubs/GameServer.cs is configured with the same value, as a deployed server would be)
    public const string ServerHost = "https://game.example";
    public const string SigningSecret = "c0ffee-signing-secret-7d1e";

    // Free play tickets: refilled up to this amount, after this interval
    public int AutoRenewPlayTickets = 5;
    public int AutoRenewPlayTicketsIntervalInSeconds = 1800;

    // Interstitials: after this many games or this many seconds (0 = off)
    public int InterstitialTurnInterval = 3;
    public int InterstitialTimeInterval = 300;

    // Finish rank: the top percentage reached when finishing within the time at the same index,
    // times in ms by difficulty (One..Six)
    public int[] GlobalAveragePercentages = { 1, 5, 10, 25, 50 };
    public int[][] GlobalAverageTimes =
    {
        new int[] { 8000, 12000, 18000, 30000, 60000 },
        new int[] { 15000, 25000, 40000, 60000, 120000 },
        new int[] { 30000, 45000, 70000, 100000, 180000 },
        new int[] { 45000, 70000, 100000, 150000, 240000 },
        new int[] { 60000, 90000, 140000, 200000, 360000 },
        new int[] { 90000, 140000, 200000, 300000, 480000 }
    };

    // Versus: coins for a run, wins that complete a run
    public int VersusEntryFee = 10;
    public int VersusRunLength = 5;
}
