/*
 * Holds one month's set of achievements together with the goal counters their triggers are
 * measured against, and persists both to PlayerPrefs under a key built from the year and month.
 * Goals are split into world goals, which accumulate and are saved, and level goals, which
 * describe the last played level, are reset by ResetLevelGoals and are never saved. Callers update
 * goals through AddToGoalValue or SetGoalValue and then call CheckUnlocks, which unlocks
 * achievements, queues notifications, saves, and broadcasts the claim state to PlayMaker.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class AchievementGroup {
    private Dictionary<AchievementManager.Goal, int> theWorldGoals;
    private Dictionary<AchievementManager.Goal, int> theLevelGoals;

    public AchievementGroup(int aYear, int aMonth, List<AchievementDescriptor> aDescriptorList) {
        Year = aYear;
        Month = aMonth;
        
        List = new List<Achievement>();
        theWorldGoals =  new Dictionary<AchievementManager.Goal, int>();
        theLevelGoals =  new Dictionary<AchievementManager.Goal, int>();
        
        // Initialize a collection of goals
        theWorldGoals.Add(AchievementManager.Goal.LevelsFinished, DEFAULT_GOAL_VALUE);
        theWorldGoals.Add(AchievementManager.Goal.LevelsFullyFinished, DEFAULT_GOAL_VALUE);
        theWorldGoals.Add(AchievementManager.Goal.VersusWins, DEFAULT_GOAL_VALUE);
        theWorldGoals.Add(AchievementManager.Goal.VersusRunsCompleted, DEFAULT_GOAL_VALUE);
        theWorldGoals.Add(AchievementManager.Goal.VersusChestsOpened, DEFAULT_GOAL_VALUE);
        theWorldGoals.Add(AchievementManager.Goal.VersusRunsWon, DEFAULT_GOAL_VALUE);
        theWorldGoals.Add(AchievementManager.Goal.GoldEarned, DEFAULT_GOAL_VALUE);
        theWorldGoals.Add(AchievementManager.Goal.AssistsUsed, DEFAULT_GOAL_VALUE);
        theWorldGoals.Add(AchievementManager.Goal.TotalPlayTime, DEFAULT_GOAL_VALUE);
        theLevelGoals.Add(AchievementManager.Goal.LastDifficulty, DEFAULT_GOAL_VALUE);
        theLevelGoals.Add(AchievementManager.Goal.LastHintsUsed, DEFAULT_GOAL_VALUE);
        theLevelGoals.Add(AchievementManager.Goal.LastFinishRank, DEFAULT_GOAL_VALUE);
        theLevelGoals.Add(AchievementManager.Goal.LastPlayTime, DEFAULT_GOAL_VALUE);
        theLevelGoals.Add(AchievementManager.Goal.LastMovesTooMany, DEFAULT_GOAL_VALUE);

        
        // Initialize completion state when available
        var jsonState = Util.StringToJSON(PlayerPrefs.GetString(PlayerPrefsKeys.GetAchievementProgressKey(Year.ToString() + Month.ToString())));

        // Initialize states of the achievements
        foreach (var achievementDescriptor in aDescriptorList) {
            // An achievement absent from the saved state gets a null state and starts out neither
            // completed nor claimed.
            var achievementsJson = !jsonState.IsNull ? jsonState["a"].AsObject : null;
            var achievementJson = achievementsJson != null && !achievementsJson.IsNull ? achievementsJson[achievementDescriptor.AchievementId.ToString()].AsObject : null;
            var achievement = new Achievement(this, achievementDescriptor, achievementJson);
            List.Add(achievement);
        }

        // Initialize states of the goals
        if (!jsonState.IsNull && !jsonState["g"].IsNull) {
            var keys = new List<AchievementManager.Goal>(theWorldGoals.Keys);
            foreach (var key in keys) {
                theWorldGoals[key] = jsonState["g"][((int)key).ToString()].AsInt;
            }
        }
    }

    public static int DEFAULT_GOAL_VALUE = -1;

    public readonly int Year;
    public readonly int Month;
    public readonly List<Achievement> List;

    public int GetGoalValue(AchievementManager.Goal aGoal) {
        // A goal found in neither dictionary makes the level-goal lookup throw
        // KeyNotFoundException.
        return theWorldGoals.ContainsKey(aGoal) ? theWorldGoals[aGoal] : theLevelGoals[aGoal];
    }

    public void AddToGoalValue(AchievementManager.Goal aGoal, int aValue) {
        if (theWorldGoals.ContainsKey(aGoal)) {
            // An unset goal is treated as zero before adding, e.g. adding 3 to -1 gives 3, not 2.
            if (theWorldGoals[aGoal] == DEFAULT_GOAL_VALUE) theWorldGoals[aGoal] = 0;
            theWorldGoals[aGoal] += aValue;
        }

        if (theLevelGoals.ContainsKey(aGoal)) {
            if (theLevelGoals[aGoal] == DEFAULT_GOAL_VALUE) theLevelGoals[aGoal] = 0;
            theLevelGoals[aGoal] += aValue;
        }
    }

    public void SetGoalValue(AchievementManager.Goal aGoal, int aValue) {
        if (theWorldGoals.ContainsKey(aGoal)) theWorldGoals[aGoal] = aValue;
        if (theLevelGoals.ContainsKey(aGoal)) theLevelGoals[aGoal] = aValue;
    }

    /// <summary>
    /// Level goals go back to unset so that the next level's checks don't see values left from the
    /// previous one.
    /// </summary>
    public void ResetLevelGoals() {
        var keys = new List<AchievementManager.Goal>(theLevelGoals.Keys);
        foreach (var key in keys) {
            theLevelGoals[key] = DEFAULT_GOAL_VALUE;
        }
    }

    public void CheckUnlocks() {
        // While the manager is suppressed, nothing is unlocked, saved or broadcast.
        if (Singleton<Toolbox>.Shared.AchievementManager.IsSuppressed) return;
        
        int unlockCount = 0;
        foreach (var achievement in List) {
            if (achievement.Unlock()) {
                unlockCount++;
                float displayTime = 3f;
                // The first unlock shows at once and each following one waits 3.5 seconds more,
                // e.g. the third starts after 7 seconds, so 3-second notes do not overlap.
                Singleton<Toolbox>.Shared.DelayedCallUnscaled((displayTime + 0.5f) * (unlockCount - 1), () => {  // chain the notes over time
                    var note = DoozyUI.UIManager.ShowNotification("UINotification/AchievementNotePrefab", displayTime);
                    note.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>().SetText(achievement.Info.GetDescription());
                    Singleton<Toolbox>.Shared.Audio.Play("AchievementUnlocked");
                });
            }
        }
        
        // Saving and broadcasting happen even when nothing was unlocked, so goal changes made
        // before this call are persisted.
        Save();
        BroadcastState();
    }

    public bool CanClaimRewards() {
        foreach (var achievement in List) {
            if (achievement.CanClaim) return true;
        }

        return false;
    }
    
    /// <summary>
    /// An empty list counts as fully completed and claimed.
    /// </summary>
    public bool IsFullyCompletedAndClaimed() {
        foreach (var achievement in List) {
            if (!achievement.IsClaimed) return false;
        }

        return true;
    }

    public void Save() {
        var json = new JSONObject();
        var achievementsJson = new JSONObject();
        var goalsJson = new JSONObject();

        foreach (var achievement in List) {
            var achievementJson = new JSONObject();
            achievementJson.Add("co", new JSONBool(achievement.IsCompleted));
            achievementJson.Add("cl", new JSONBool(achievement.IsClaimed));
        
            achievementsJson.Add(achievement.Info.AchievementId.ToString(), achievementJson);
        }
        
        foreach (var goal in theWorldGoals) {
            goalsJson.Add(((int)goal.Key).ToString(), goal.Value);
        }
        
        json.Add("a", achievementsJson);
        json.Add("g", goalsJson);
        
        PlayerPrefs.SetString(PlayerPrefsKeys.GetAchievementProgressKey(Year.ToString() + Month.ToString()), Util.JSONToString(json));
    }
    
    /// <summary>
    /// Exactly one event is sent, checked in this priority: something to claim, then everything
    /// claimed, otherwise work remaining.
    /// </summary>
    public void BroadcastState() {
        if (CanClaimRewards()) {
            PlayMakerFSM.BroadcastEvent("AchievementsToClaim");
        }
        else if (IsFullyCompletedAndClaimed()) {
            PlayMakerFSM.BroadcastEvent("AchievementsFullyCompleted");
        }
        else {
            PlayMakerFSM.BroadcastEvent("AchievementsToComplete");
        }
    }
}
