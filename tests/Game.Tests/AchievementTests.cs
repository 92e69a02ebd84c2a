/*
 * Tests the achievement system through the shared AchievementManager and through AchievementGroup
 * objects built directly. One test plays a premium level and reads the achievements popup. It
 * tracks each listed element by the last Lock, Complete or Claim event its state machine received.
 * The other tests cover the per-month seeded pick, trigger comparators, goal defaults and resets,
 * per-month saving of states and goals, and how suppression holds back unlock notes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Goal = AchievementManager.Goal;
using Cmp = AchievementTrigger.Comparator;

public class AchievementTests : GameTest
{
    private AchievementManager Manager => Toolbox.Shared.AchievementManager;

    /// <summary>
    /// Gives one entry per listed element, in hierarchy order. Last throws if an element has
    /// received none of the three events.
    /// </summary>
    private string[] States() => GameObject.Find("DoozyUI").GetComponentsInChildren<AchievementInfoElement>().Select(e => e.fsm.ReceivedEvents.Last(n => n == "Lock" || n == "Complete" || n == "Claim")).ToArray();

    // Free content lists none; a premium level unlocks two, the popup claims the first and keeps it.
    [Fact]
    public void PopupListsMonthAndClaimsCompletedAchievement()
    {
        Assert.DoesNotContain("AchievementInfoElement", Run("open AchievementsPopup"));
        Run("click AchievementsPopup(Clone)/CloseButton");
        PremiumUnlocked();
        Play("0 5");
        SolveBoard();
        Run("wait 8");
        Run("map");
        string popup = Run("open AchievementsPopup");
        Assert.Contains("Year: 2026", popup);
        Assert.Contains("Month: December", popup);
        Assert.Contains("Tap a finished achievement", popup);
        // Finishing one level completed two of the ten listed achievements, the first and the
        // sixth.
        string[] states = { "Complete", "Lock", "Lock", "Lock", "Lock", "Complete", "Lock", "Lock", "Lock", "Lock" };
        Assert.Equal(states, States());

        // The sixth is still completed but unclaimed, hence AchievementsToClaim.
        Assert.Contains("AchievementsToClaim", Run("click AchievementInfoElement(Clone)"));
        Run("wait 2");
        Assert.Contains("coins 4", Run("wallet"));
        Assert.Equal("Claim", States()[0]);
        Assert.Contains("AchievementClaimed", Toolbox.Shared.Audio.played);

        Restart();
        Run("map");
        popup = Run("open AchievementsPopup");
        // The claim survives the restart. The tap hint is gone even though the sixth is still
        // unclaimed.
        states[0] = "Claim";
        Assert.Equal(states, States());
        Assert.DoesNotContain("Tap a finished achievement", popup);
    }

    [Fact]
    public void SeededPickIsFixedPerMonth()
    {
        int[] Ids(int year, int month) => Manager.GetAchievementsForContent(year, month).List.Select(a => a.Info.AchievementId).ToArray();
        int[] december = { 81, 90, 32, 121, 91, 23, 21, 30, 100, 31 };
        Assert.Equal(december, Ids(26, 12));
        Assert.Equal(new[] { 23, 120, 122, 11, 81, 40, 121, 50, 31, 10 }, Ids(26, 11));
        // Asking another month in between gives the same ids again, so the pick depends only on
        // the year and month passed.
        Assert.Equal(december, Ids(26, 12));
    }

    [Theory]
    [InlineData(Cmp.EqualOrGreater, false, true, true)]
    [InlineData(Cmp.Equal, false, true, false)]
    [InlineData(Cmp.EqualOrLess, true, true, false)]
    [InlineData(Cmp.Less, true, false, false)]
    public void TriggerComparesGoalWithThreshold(Cmp comparator, bool below, bool at, bool above)
    {
        var group = new AchievementGroup(26, 11, new List<AchievementDescriptor>());
        var trigger = new AchievementTrigger(Goal.LastPlayTime, comparator, 5);
        // Sets LastPlayTime to 4, 5 and 6 in turn against threshold 5. For Cmp.Less only 4 passes:
        // true, false, false.
        bool[] results = new[] { 4, 5, 6 }.Select(v => { group.SetGoalValue(Goal.LastPlayTime, v); return trigger.Compare(group); }).ToArray();
        Assert.Equal(new[] { below, at, above }, results);
    }

    [Fact]
    public void DefaultGoalValueMeetsNoTriggerAndCountsFromZero()
    {
        var group = new AchievementGroup(26, 11, new List<AchievementDescriptor>());
        var top50 = new AchievementTrigger(Goal.LastFinishRank, Cmp.EqualOrLess, 50);
        Assert.Equal(AchievementGroup.DEFAULT_GOAL_VALUE, group.GetGoalValue(Goal.LastFinishRank));
        // The unset rank reads as the default, which the EqualOrLess 50 trigger rejects.
        Assert.False(top50.Compare(group));

        group.AddToGoalValue(Goal.LevelsFinished, 1);
        // The rank then passes, so additions to an unset goal start from zero, not from the
        // default.
        group.AddToGoalValue(Goal.LastFinishRank, 10);
        Assert.Equal(1, group.GetGoalValue(Goal.LevelsFinished));
        Assert.True(top50.Compare(group));

        // ResetLevelGoals returns the rank to the default but keeps LevelsFinished at 1.
        group.ResetLevelGoals();
        Assert.False(top50.Compare(group));
        Assert.Equal(1, group.GetGoalValue(Goal.LevelsFinished));
    }

    [Fact]
    public void GroupSavesAndLoadsStatesAndWorldGoalsPerMonth()
    {
        AchievementDescriptor Finish(int id, int reward, int levels) => new AchievementDescriptor(id, AchievementDescriptor.CategoryId.LevelFinisher, reward, new AchievementTrigger(Goal.LevelsFinished, Cmp.EqualOrGreater, levels));
        var descriptors = new List<AchievementDescriptor> { Finish(10, 2, 2), Finish(11, 1, 2), Finish(12, 3, 3) };
        var group = new AchievementGroup(26, 11, descriptors);
        // Two finished levels meet ids 10 and 11, which need 2, but not id 12, which needs 3.
        group.AddToGoalValue(Goal.LevelsFinished, 2);
        group.SetGoalValue(Goal.LastHintsUsed, 0);
        group.CheckUnlocks();
        // The first claim returns reward 2. Claiming the same achievement again returns 0.
        Assert.Equal(2, group.List[0].Claim());
        Assert.Equal(0, group.List[0].Claim());
        Assert.Equal("AchievementsToClaim", PlayMakerFSM.BroadcastLog.Last());

        Restart();
        var loaded = new AchievementGroup(26, 11, descriptors);
        Assert.Equal(new[] { (true, true), (true, false), (false, false) }, loaded.List.Select(a => (a.IsCompleted, a.IsClaimed)));
        Assert.Equal(2, loaded.GetGoalValue(Goal.LevelsFinished));
        // LevelsFinished is reloaded, but LastHintsUsed comes back as the default, so it is not
        // stored.
        Assert.Equal(AchievementGroup.DEFAULT_GOAL_VALUE, loaded.GetGoalValue(Goal.LastHintsUsed));
        Assert.Equal(1, loaded.List[1].Claim());
        // With 10 and 11 claimed, only 12 is left, hence AchievementsToComplete.
        Assert.Equal("AchievementsToComplete", PlayMakerFSM.BroadcastLog.Last());

        // Another month has its own goals and states, so it starts from defaults.
        var otherMonth = new AchievementGroup(26, 10, descriptors);
        Assert.Equal(AchievementGroup.DEFAULT_GOAL_VALUE, otherMonth.GetGoalValue(Goal.LevelsFinished));
        Assert.DoesNotContain(otherMonth.List, a => a.IsCompleted);
        // An empty group has nothing left to complete or claim.
        new AchievementGroup(26, 9, new List<AchievementDescriptor>()).BroadcastState();
        Assert.Equal("AchievementsFullyCompleted", PlayMakerFSM.BroadcastLog.Last());
    }

    // Unlocks wait while suppressed; then each shows its note, one after another, with its sound.
    [Fact]
    public void SuppressedUnlocksWaitAndNotesFollowOneAnother()
    {
        Toolbox.Shared.ContentManager.ActivateMode(ContentMode.Premium);
        AchievementGroup group = Manager.Current;
        Manager.IsSuppressed = true;
        // 125 gold meets the triggers of List[1] and List[4], whose notes read 50 and 125 gold.
        group.AddToGoalValue(Goal.GoldEarned, 125);
        group.CheckUnlocks();
        Assert.False(group.List[1].IsCompleted);

        // Clearing IsSuppressed runs the held check by itself, without a CheckUnlocks call.
        Manager.IsSuppressed = false;
        Assert.True(group.List[1].IsCompleted && group.List[4].IsCompleted);
        string first = Run("wait 1");
        Assert.Contains("AchievementNotePrefab(Clone)/Label: Earn 50 gold coins", first);
        Assert.DoesNotContain("Earn 125", first);
        string second = Run("wait 3");
        Assert.Contains("AchievementNotePrefab(Clone)/Label: Earn 125 gold coins", second);
        Assert.DoesNotContain("Earn 50", second);
        Assert.Equal(2, Toolbox.Shared.Audio.played.Count(s => s == "AchievementUnlocked"));
    }
}
