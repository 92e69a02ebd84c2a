/*
 * Session state held only in memory and reached through Toolbox.TempData: the chosen level and
 * difficulty, map flags and play counters.
 */
using SimpleJSON;

public class TempData
{
    /// <summary>
    /// VersusManager.LoadNextMatch puts the fetched match here.
    /// </summary>
    public LevelPropertiesBase  selectedLevel;
    public Difficulty           selectedDiff = Difficulty.One;
    public bool                 assistMode;
    public JSONNode             savedGameState;

    public bool                 firstAdventureLoad = true;
    public bool                 finishedCurrentWorld;
    public FocusLevelInfo       focusLevel;
    public int                  lastUnlockedLevel;
    public int                  goldCoinsEarned;

    public bool                 freeLevelPlayed;
    public int                  levelRetries;
    public int                  levelsPlayed;
}
