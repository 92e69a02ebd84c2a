/*
 * Holds the fixed definition of an achievement: its id, reward, category and the triggers that
 * must all hold. The category picks the localized description text and which trigger thresholds
 * fill it in. HasCompletedAllTriggers evaluates every trigger against a group's goal values.
 */
using UnityEngine;

public class AchievementDescriptor {
    /// <summary>
    /// Values start at 1 and count up; GetDescription switches on them, and any value outside these
    /// yields an empty description.
    /// </summary>
    public enum CategoryId {
        LevelFinisher = 1,
        GoldNoHints,
        VersusWins,
        VersusRunsCompleted,
        VersusRunsWon,
        FinishOptimally,
        Ranker,
        FinishInTime,
        EarnGold,
        Assisted,
        LevelCompletionist,
        PlayTime
    }

    public int AchievementId { get; private set; }
    public int RewardAmount { get; private set; }

    private readonly AchievementTrigger[] theTriggers;
    private CategoryId theCategoryId;
    
    public AchievementDescriptor(int anAchievementId, CategoryId aCategoryId, int aRewardAmount, params AchievementTrigger[] aTriggerList) {
        AchievementId = anAchievementId;
        theCategoryId = aCategoryId;
        RewardAmount = aRewardAmount;
        theTriggers = aTriggerList;
    }
    
    public string GetDescription() {
        switch (theCategoryId) {
            // Most categories read only the first trigger's threshold, so a descriptor needs at
            // least one trigger; FinishInTime also reads a second one.
            case CategoryId.LevelFinisher: return Extensions.Localized("achievement_finish_level", theTriggers[0].Threshold.ToString());
            case CategoryId.GoldNoHints: return Extensions.Localized("achievement_no_hints", theTriggers[0].Threshold.ToString());
            case CategoryId.VersusWins: return Extensions.Localized("achievement_versus_wins", theTriggers[0].Threshold.ToString());
            case CategoryId.VersusRunsCompleted: return Extensions.Localized("achievement_versus_runs_completed", theTriggers[0].Threshold.ToString());
            case CategoryId.VersusRunsWon: return Extensions.Localized("achievement_versus_run_finished"); 
            case CategoryId.FinishOptimally: return Extensions.Localized("achievement_minimal_moves", theTriggers[0].Threshold.ToString());
            case CategoryId.Ranker: return Extensions.Localized("achievement_finish_rank", theTriggers[0].Threshold.ToString());
            // The second threshold is divided by 60 and then by 1000 with integer division before
            // flooring, e.g. 150000 gives 2.
            case CategoryId.FinishInTime: return Extensions.Localized("achievement_in_time", theTriggers[0].Threshold.ToString(), Mathf.FloorToInt(theTriggers[1].Threshold / 60 / 1000).ToString());
            case CategoryId.EarnGold: return Extensions.Localized("achievement_earn_gold", theTriggers[0].Threshold.ToString());
            case CategoryId.Assisted: return Extensions.Localized("achievement_assists", theTriggers[0].Threshold.ToString());
            case CategoryId.LevelCompletionist: return Extensions.Localized("achievement_completionist", theTriggers[0].Threshold.ToString());
            case CategoryId.PlayTime: return Extensions.Localized("achievement_play_time", Mathf.FloorToInt(theTriggers[0].Threshold / 60 / 1000).ToString());
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Counts the passing triggers and compares that with the total, so every trigger is evaluated,
    /// and an empty trigger list counts as completed.
    /// </summary>
    public bool HasCompletedAllTriggers(AchievementGroup aGroup) {
        int success = 0;
        foreach (AchievementTrigger trigger in theTriggers) {
            if (trigger.Compare(aGroup)) success++;
        }
        return (success == theTriggers.Length);
    }
}
