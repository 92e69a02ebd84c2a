/// <summary>
/// Builds the PlayerPrefs key for one content's achievement progress by appending its content key
/// to a fixed prefix.
/// </summary>
public static class PlayerPrefsKeys
{
    public const string ACHIEVEMENT_PROGRESS = "ACHIEVEMENT_PROGRESS_";

    public static string GetAchievementProgressKey(string aContentKey)
    {
        return ACHIEVEMENT_PROGRESS + aContentKey;
    }
}
