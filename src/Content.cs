/*
 * Loads one content's JSON from Resources, reads its header fields and builds one LevelRecord per
 * level from the records saved in PlayerPrefs. The progress properties read only those records.
 * SetLevelRecord stores a finished result, saves every record again and leaves in TempData the
 * gold coins earned, whether the world was finished, or which level to focus next, and it adds to
 * the fully-finished achievement goal. An unlock is stored as a PlayerPrefs flag, but free content
 * and a subscription also count as unlocked.
 */
using UnityEngine;
using SimpleJSON;

// One content (the free tutorial or a month) from Resources/Content/<id>.json:
// {"id":"202612","year":26,"month":12,"title":"month_dec","free":false,"world":"World_202612","ambient":2,
//  "levels":[{"1":[board,...],"2":[board,...]}, ...]} - a level's boards keyed by difficulty (Board.cs gives a board's form).
// The records are kept in PlayerPrefs under LEVEL_RECORDS_<id>, an unlock under CONTENT_UNLOCKED_<id>.
public class Content
{
    private JSONNode        theData;
    private LevelRecord[]   theRecords;

    public string   id              { get; private set; }
    public int      year            { get; private set; }
    public int      month           { get; private set; }
    public string   title           { get; private set; }
    public bool     isFreeContent   { get; private set; }

    public int levelCount { get { return theRecords.Length; } }

    public bool isUnlocked
    {
        get { return isFreeContent || Toolbox.Shared.User.hasContentSubscription || PlayerPrefs.GetInt("CONTENT_UNLOCKED_" + id, 0) == 1; }
    }

    // the first unfinished level, at most the last
    public int highestLevel
    {
        get
        {
            // If levels 0 and 1 are finished and 2 is not, this returns 2; with every level
            // finished it returns the last index.
            for (int i = 0; i < levelCount; i++)
            {
                if (!theRecords[i].GetBestRecord().isFinished)
                    return i;
            }
            return levelCount - 1;
        }
    }

    public bool hasFinishedLastLevel
    {
        get { return theRecords[levelCount - 1].GetBestRecord().isFinished; }
    }

    public int goldCoinCount
    {
        get
        {
            int count = 0;
            foreach (LevelRecord record in theRecords)
                count += record.goldCount;
            return count;
        }
    }

    public Content(string aId)
    {
        theData = JSON.Parse(Resources.Load<TextAsset>("Content/" + aId).text);

        id = theData["id"].Value;
        year = theData["year"].AsInt;
        month = theData["month"].AsInt;
        title = theData["title"].Value;
        isFreeContent = theData["free"].AsBool;

        JSONNode saved = Util.StringToJSON(PlayerPrefs.GetString("LEVEL_RECORDS_" + id));
        theRecords = new LevelRecord[theData["levels"].Count];
        for (int i = 0; i < theRecords.Length; i++)
            theRecords[i] = saved.IsNull ? new LevelRecord() : new LevelRecord(saved[i]);
    }

    public void Unlock()
    {
        PlayerPrefs.SetInt("CONTENT_UNLOCKED_" + id, 1);
    }

    public LevelPropertiesMain GetLevelProperties(int levelId)
    {
        if (levelId < 0 || levelId >= levelCount)
            return null;

        return new LevelPropertiesMain(levelId, theData["levels"][levelId]);
    }

    public LevelRecord GetLevelRecordInfo(int levelId)
    {
        return theRecords[levelId];
    }

    public void SetLevelRecord(int levelId, Difficulty difficulty, bool assistMode, int playTimeInMs, int hintsUsed, int sumActiveUsed, int sumTotalsUsed, int movesMade, int cellExcludesUsed, int lineExcludesUsed)
    {
        LevelRecord record = theRecords[levelId];
        TempData tempData = Toolbox.Shared.TempData;

        // These are read before the new result is stored, since storing it changes them.
        int oldHighest = highestLevel;
        bool wasFinished = record.GetBestRecord().isFinished;
        bool wasGold = record.GetDifficultyRecord(difficulty).isGold;
        bool wasFullyFinished = IsFullyFinished(levelId);

        LevelRecord.DifficultyRecord result = new LevelRecord.DifficultyRecord(difficulty);
        result.isFinished = true;
        result.assistModeUsed = assistMode;
        result.playTimeInMs = playTimeInMs;
        result.hintsUsed = hintsUsed;
        result.sumActiveUsed = sumActiveUsed;
        result.sumTotalsUsed = sumTotalsUsed;
        result.movesMade = movesMade;
        result.cellExcludesUsed = cellExcludesUsed;
        result.lineExcludesUsed = lineExcludesUsed;
        record.SetDifficultyRecord(result);
        SaveRecords();

        // one gold coin for each difficulty first finished without assist
        tempData.goldCoinsEarned = !wasGold && result.isGold ? 1 : 0;
        if (tempData.goldCoinsEarned > 0)
        {
            // The coin is counted but hidden, so a counter can reveal it later; CoinFly calls
            // UnhideGoldCoin on arrival.
            Toolbox.Shared.User.HideGoldCoin(tempData.goldCoinsEarned);
            Toolbox.Shared.User.AddGoldCoin(tempData.goldCoinsEarned);
        }

        // Only a level's first finish moves the map on. With highest level 3, finishing level 3
        // makes level 4 highest and sets the focus to 4; finishing level 5 instead leaves the
        // highest at 3 and sets no focus.
        if (!wasFinished)
        {
            if (levelId == levelCount - 1)
                tempData.finishedCurrentWorld = true;
            else if (highestLevel != oldHighest)
                tempData.focusLevel = new FocusLevelInfo(highestLevel, FocusLevelInfo.Type.Locked);
        }

        // Counted only on the change to fully finished, so replaying a finished level adds
        // nothing.
        if (!wasFullyFinished && IsFullyFinished(levelId))
            Toolbox.Shared.AchievementManager.Current.AddToGoalValue(AchievementManager.Goal.LevelsFullyFinished, 1);
    }

    public GameObject GetWorldResource()
    {
        return Resources.Load<GameObject>(theData["world"].Value);
    }

    public int GetWorldAmbientSoundId()
    {
        return theData["ambient"].AsInt;
    }

    private bool IsFullyFinished(int levelId)
    {
        // Difficulties without boards in the level are skipped, so a level with only "1" and "3"
        // is full once those two are finished.
        LevelPropertiesMain level = GetLevelProperties(levelId);
        foreach (Difficulty difficulty in System.Enum.GetValues(typeof(Difficulty)))
        {
            if (level.HasContentForDifficulty(difficulty) && !theRecords[levelId].GetDifficultyRecord(difficulty).isFinished)
                return false;
        }
        return true;
    }

    private void SaveRecords()
    {
        // Every level is written on each save, replacing the whole stored array.
        JSONArray data = new JSONArray();
        foreach (LevelRecord record in theRecords)
            data.Add(record.ToJSON());

        PlayerPrefs.SetString("LEVEL_RECORDS_" + id, Util.JSONToString(data));
    }
}
