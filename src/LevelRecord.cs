/*
 * Keeps one level's best results, one DifficultyRecord per difficulty, in a dictionary that holds
 * only difficulties with a stored result. The JSON constructor fills it, SetDifficultyRecord
 * replaces an entry only when IsBetterThan says the new record wins, and ToJSON writes it back in
 * the same short-key shape. Lookups for a difficulty without an entry get a fresh, unfinished
 * record that is not stored. GetBestRecord and goldCount summarise the stored entries.
 */
using System.Collections.Generic;
using SimpleJSON;

// The best result of one level per difficulty, as JSON: {"3":{"a":false,"t":41000,"h":0,"sa":1,"st":0,"m":12,"ce":2,"le":1}, ...}
public class LevelRecord
{
    /// <summary>
    /// Stats of one play of one difficulty; a new one is unfinished, with every counter at zero.
    /// </summary>
    public class DifficultyRecord
    {
        public Difficulty   difficulty;
        public bool         isFinished;
        public bool         assistModeUsed;
        public int          playTimeInMs;
        public int          hintsUsed;
        public int          sumActiveUsed;
        public int          sumTotalsUsed;
        public int          movesMade;
        public int          cellExcludesUsed;
        public int          lineExcludesUsed;

        public DifficultyRecord(Difficulty aDifficulty)
        {
            difficulty = aDifficulty;
        }

        /// <summary>
        /// Gold needs both a finish and no assist mode, so an unfinished record is never gold.
        /// </summary>
        public bool isGold { get { return isFinished && !assistModeUsed; } }

        // finished beats unfinished, gold beats assisted, then the faster time
        public bool IsBetterThan(DifficultyRecord other)
        {
            if (isFinished != other.isFinished)
                return isFinished;
            if (isGold != other.isGold)
                return isGold;
            // Reached only when both records share finished and gold state: 30000 ms beats 41000
            // ms, and equal times return false, so a tie does not replace the stored record.
            return playTimeInMs < other.playTimeInMs;
        }
    }

    /// <summary>
    /// Keyed by difficulty, so each difficulty has at most one entry.
    /// </summary>
    private Dictionary<Difficulty, DifficultyRecord> theRecords = new Dictionary<Difficulty, DifficultyRecord>();

    public LevelRecord()
    {
    }

    public LevelRecord(JSONNode data)
    {
        // Each enum value is looked up under its number as text, such as "3"; keys that match no
        // difficulty are ignored.
        foreach (Difficulty difficulty in System.Enum.GetValues(typeof(Difficulty)))
        {
            JSONNode node = data[((int)difficulty).ToString()];
            if (node.IsObject)
            {
                DifficultyRecord record = new DifficultyRecord(difficulty);
                // Finished is not written to JSON, so any stored entry is read back as finished.
                record.isFinished = true;
                record.assistModeUsed = node["a"].AsBool;
                record.playTimeInMs = node["t"].AsInt;
                record.hintsUsed = node["h"].AsInt;
                record.sumActiveUsed = node["sa"].AsInt;
                record.sumTotalsUsed = node["st"].AsInt;
                record.movesMade = node["m"].AsInt;
                record.cellExcludesUsed = node["ce"].AsInt;
                record.lineExcludesUsed = node["le"].AsInt;
                theRecords[difficulty] = record;
            }
        }
    }

    public DifficultyRecord GetDifficultyRecord(Difficulty difficulty)
    {
        DifficultyRecord record;
        // The fallback is not stored, so changing it does not touch the dictionary.
        return theRecords.TryGetValue(difficulty, out record) ? record : new DifficultyRecord(difficulty);
    }

    // the highest finished difficulty, any gold one before an assisted one; an unfinished record when none
    public DifficultyRecord GetBestRecord()
    {
        DifficultyRecord best = null;
        foreach (DifficultyRecord record in theRecords.Values)
        {
            // A gold record replaces a non-gold best, a non-gold one never replaces a gold best,
            // and among equals the higher difficulty wins; for example, an assisted Four and a
            // gold Two give Two in either iteration order.
            if (best == null || record.isGold && !best.isGold || record.isGold == best.isGold && record.difficulty > best.difficulty)
                best = record;
        }
        // With no entries the result is an unfinished record of difficulty One.
        return best ?? new DifficultyRecord(Difficulty.One);
    }

    public int goldCount
    {
        get
        {
            int count = 0;
            foreach (DifficultyRecord record in theRecords.Values)
            {
                if (record.isGold)
                    count++;
            }
            return count;
        }
    }

    // keeps the record when it beats the stored one
    public bool SetDifficultyRecord(DifficultyRecord record)
    {
        // Compared with the stored record or, when there is none, a fresh unfinished one with time
        // 0; a finished record always beats that fresh one.
        if (!record.IsBetterThan(GetDifficultyRecord(record.difficulty)))
            return false;

        theRecords[record.difficulty] = record;
        return true;
    }

    public JSONNode ToJSON()
    {
        JSONObject data = new JSONObject();
        foreach (DifficultyRecord record in theRecords.Values)
        {
            JSONObject node = new JSONObject();
            node.Add("a", record.assistModeUsed);
            node.Add("t", record.playTimeInMs);
            node.Add("h", record.hintsUsed);
            node.Add("sa", record.sumActiveUsed);
            node.Add("st", record.sumTotalsUsed);
            node.Add("m", record.movesMade);
            node.Add("ce", record.cellExcludesUsed);
            node.Add("le", record.lineExcludesUsed);
            // Keys are the difficulty numbers as text, the same form the JSON constructor reads.
            data.Add(((int)record.difficulty).ToString(), node);
        }
        return data;
    }
}
