/*
 * Builds a fixed catalogue of achievement descriptors in Awake. For each year and month of paid
 * content it deals out a reproducible set of up to ten of them as an AchievementGroup.
 * GetAchievementsForContent sorts the catalogue by id, reseeds a small pseudo-random generator
 * from the year and month, shuffles the list in place and takes its head, so the same month gets
 * the same set while the catalogue is unchanged. Activate saves the outgoing group before
 * installing the next one, and Current activates lazily from the active content.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// Quantities that an AchievementTrigger compares against its threshold. The numeric values are
    /// set explicitly, so reordering members leaves them unchanged.
    /// </summary>
    public enum Goal
    {
        LevelsFinished = 1,         //During least N month's levels, finish at least M
        LevelsFullyFinished = 2,    //During least N month's levels, fully finish at least M
        VersusWins = 3,             //Win M versus matches during least N month
        VersusRunsCompleted = 4,    //Complete M versus runs during last N month
        VersusChestsOpened = 5,     //Open M chest during last N month
        VersusRunsWon = 6,          //Win a single run of least M matches
        GoldEarned = 7,             //Earn total M gold in level, all months
        AssistsUsed = 8,            //Use M assists, all months
        TotalPlayTime = 9,          //Play at least M in total, all months
        LastDifficulty = 10,        //Finished with level of difficulty M. Only makes sense as additional requirement
        LastHintsUsed = 11,         //Have used exactly M hints for last level. Only makes sense as additional requirement
        LastFinishRank = 12,        //Finish at least within top M players
        LastPlayTime = 13,          //Finish within M time for the last level. Only makes sense as additional requirement
        LastMovesTooMany = 14       //Finish with at most M moves over optimal. Only makes sense as additional requirement
    }

    /// <summary>
    /// Upper bound on a month's group size. It is also the id of the first LevelFinisher descriptor
    /// built in Awake, so changing it moves that entry within the id order the shuffle starts from.
    /// </summary>
    private const int ACHIEVEMENTS_PER_MONTH = 10;

    /// <summary>
    /// Catalogue filled once in Awake. Any GetAchievementsForContent call that passes the early
    /// return reorders it in place, so between calls it holds the last shuffle, not the order of
    /// the Add calls.
    /// </summary>
    private List<AchievementDescriptor> theDescriptors;

    /// <summary>
    /// Group in use; stays null until the first Activate, which Current triggers on demand.
    /// </summary>
    private AchievementGroup theActiveAchievements;

    /// <summary>
    /// State of two 16-bit multiply-with-carry sequences that NextRnd combines. SetRndSeed sets
    /// both from the month seed, and every draw advances them.
    /// </summary>
    private long theRndZ;
    private long theRndW;

    private bool theSuppressedFlag;

    #region Properties

    /// <summary>
    /// The first read activates the group for the content ContentManager reports as active, so
    /// reading it can build and broadcast a group as a side effect.
    /// </summary>
    public AchievementGroup Current { 
        get {
            if (theActiveAchievements == null) {
                Activate(Singleton<Toolbox>.Shared.ContentManager.Active);
            }

            return theActiveAchievements; 
        }
    }

    public bool IsSuppressed { 
        get {
            return theSuppressedFlag;
        }
        // Only clearing the flag does work. Setting false, even when it is already false, runs
        // CheckUnlocks on the current group, which may first activate one through Current. Setting
        // true only records the flag.
        set {
            theSuppressedFlag = value;

            if (!theSuppressedFlag)
                Current.CheckUnlocks();
        }
    }

    #endregion

    /// <summary>
    /// Saves the outgoing group before switching. Paid content gets its month's descriptor set and
    /// a BroadcastState call. Free content gets a group for the same year and month with no
    /// descriptors and no broadcast. If the active group already has the content's year and month,
    /// GetAchievementsForContent returns that same instance, so it is saved and kept rather than
    /// rebuilt.
    /// </summary>
    public void Activate (Content content)
    {
        if (theActiveAchievements != null) {
            theActiveAchievements.Save();
        }

        if (!content.isFreeContent) {
            theActiveAchievements = GetAchievementsForContent(content.year, content.month);

            theActiveAchievements.BroadcastState();
        } else {
            theActiveAchievements = new AchievementGroup(content.year, content.month, new List<AchievementDescriptor>());
        }
    }

    /// <summary>
    /// Builds 33 descriptors, with ids grouped in tens per category. Each takes an id, a category,
    /// a third value that is 1, 2 or 3 here, and one or more triggers. Ids must stay unique: the
    /// sort in GetAchievementsForContent treats equal ids as ties, and List.Sort does not keep ties
    /// in order, so duplicates could make a month's selection depend on earlier calls.
    /// </summary>
    private void Awake ()
    {
        theDescriptors = new List<AchievementDescriptor>();

        //Level finished, which means that after finishing a level the achievement will be updated

        theDescriptors.Add(new AchievementDescriptor(ACHIEVEMENTS_PER_MONTH, 
                                                     AchievementDescriptor.CategoryId.LevelFinisher, 1,
                                                     new AchievementTrigger(Goal.LevelsFinished, AchievementTrigger.Comparator.EqualOrGreater, 10)
                                                    ));
        
        // Same goal and comparator as the entry above with a higher threshold, so LevelFinisher
        // entries form steps of 10, 30 and 50 finished levels.
        theDescriptors.Add(new AchievementDescriptor(11, 
                                                     AchievementDescriptor.CategoryId.LevelFinisher, 2,
                                                     new AchievementTrigger(Goal.LevelsFinished, AchievementTrigger.Comparator.EqualOrGreater, 30)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(12, 
                                                     AchievementDescriptor.CategoryId.LevelFinisher, 3,
                                                     new AchievementTrigger(Goal.LevelsFinished, AchievementTrigger.Comparator.EqualOrGreater, 50)
                                                    ));

        // GoldNoHints entries pair one exact difficulty with exactly zero hints. Difficulties 1,
        // 3, 4, 5 and 6 each have their own descriptor; 2 has none.
        theDescriptors.Add(new AchievementDescriptor(20, 
                                                     AchievementDescriptor.CategoryId.GoldNoHints, 1,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 1),
                                                     new AchievementTrigger(Goal.LastHintsUsed, AchievementTrigger.Comparator.Equal, 0)
                                                    ));
        
        theDescriptors.Add(new AchievementDescriptor(21, 
                                                     AchievementDescriptor.CategoryId.GoldNoHints, 1,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 3),
                                                     new AchievementTrigger(Goal.LastHintsUsed, AchievementTrigger.Comparator.Equal, 0)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(22, 
                                                     AchievementDescriptor.CategoryId.GoldNoHints, 2,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 4),
                                                     new AchievementTrigger(Goal.LastHintsUsed, AchievementTrigger.Comparator.Equal, 0)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(23, 
                                                     AchievementDescriptor.CategoryId.GoldNoHints, 2,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 5),
                                                     new AchievementTrigger(Goal.LastHintsUsed, AchievementTrigger.Comparator.Equal, 0)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(24, 
                                                     AchievementDescriptor.CategoryId.GoldNoHints, 2,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 6),
                                                     new AchievementTrigger(Goal.LastHintsUsed, AchievementTrigger.Comparator.Equal, 0)
                                                    ));

        //Versus wins
        theDescriptors.Add(new AchievementDescriptor(30, 
                                                     AchievementDescriptor.CategoryId.VersusWins, 1,
                                                     new AchievementTrigger(Goal.VersusWins, AchievementTrigger.Comparator.EqualOrGreater, 2)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(31, 
                                                     AchievementDescriptor.CategoryId.VersusWins, 2,
                                                     new AchievementTrigger(Goal.VersusWins, AchievementTrigger.Comparator.EqualOrGreater, 5)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(32, 
                                                     AchievementDescriptor.CategoryId.VersusWins, 3,
                                                     new AchievementTrigger(Goal.VersusWins, AchievementTrigger.Comparator.EqualOrGreater, 10)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(40, 
                                                     AchievementDescriptor.CategoryId.VersusRunsCompleted, 2,
                                                     new AchievementTrigger(Goal.VersusRunsCompleted, AchievementTrigger.Comparator.EqualOrGreater, 2)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(41, 
                                                     AchievementDescriptor.CategoryId.VersusRunsCompleted, 3,
                                                     new AchievementTrigger(Goal.VersusRunsCompleted, AchievementTrigger.Comparator.EqualOrGreater, 4)
                                                    ));

        // EqualOrGreater against 1 means any reported value of 1 or more meets this trigger.
        theDescriptors.Add(new AchievementDescriptor(50, 
                                                     AchievementDescriptor.CategoryId.VersusRunsWon, 3,
                                                     new AchievementTrigger(Goal.VersusRunsWon, AchievementTrigger.Comparator.EqualOrGreater, 1)
                                                    ));

        //Complete with no redundant moves
        theDescriptors.Add(new AchievementDescriptor(60, 
                                                     AchievementDescriptor.CategoryId.FinishOptimally, 1,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 2),
                                                     new AchievementTrigger(Goal.LastMovesTooMany, AchievementTrigger.Comparator.Equal, 0)
                                                    ));

        // FinishOptimally entries need exactly zero moves over the optimum at one difficulty,
        // covering 2, 4, 5 and 6.
        theDescriptors.Add(new AchievementDescriptor(61, 
                                                     AchievementDescriptor.CategoryId.FinishOptimally, 2,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 4),
                                                     new AchievementTrigger(Goal.LastMovesTooMany, AchievementTrigger.Comparator.Equal, 0)
                                                    ));
        
        theDescriptors.Add(new AchievementDescriptor(62, 
                                                     AchievementDescriptor.CategoryId.FinishOptimally, 2,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 5),
                                                     new AchievementTrigger(Goal.LastMovesTooMany, AchievementTrigger.Comparator.Equal, 0)
                                                    ));
        
        theDescriptors.Add(new AchievementDescriptor(63, 
                                                     AchievementDescriptor.CategoryId.FinishOptimally, 3,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 6),
                                                     new AchievementTrigger(Goal.LastMovesTooMany, AchievementTrigger.Comparator.Equal, 0)
                                                    ));

        //Top 50, 10 respectively
        theDescriptors.Add(new AchievementDescriptor(70, 
                                                     AchievementDescriptor.CategoryId.Ranker, 1,
                                                     new AchievementTrigger(Goal.LastFinishRank, AchievementTrigger.Comparator.EqualOrLess, 50)
                                                    ));
        
        // Ranker triggers use EqualOrLess because a smaller rank is better. Rank 7 meets both this
        // limit of 10 and the previous one of 50, while rank 30 meets only the previous one.
        theDescriptors.Add(new AchievementDescriptor(71, 
                                                     AchievementDescriptor.CategoryId.Ranker, 3,
                                                     new AchievementTrigger(Goal.LastFinishRank, AchievementTrigger.Comparator.EqualOrLess, 10)
                                                    ));

        //Finish quickly
        theDescriptors.Add(new AchievementDescriptor(80, 
                                                     AchievementDescriptor.CategoryId.FinishInTime, 2,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 4),
                                                     new AchievementTrigger(Goal.LastPlayTime, AchievementTrigger.Comparator.Less, 120000)
                                                    ));
        
        // Less is strict, so a play time exactly equal to the limit fails. Each FinishInTime entry
        // pairs difficulty 4, 5 or 6 with its own limit.
        theDescriptors.Add(new AchievementDescriptor(81, 
                                                     AchievementDescriptor.CategoryId.FinishInTime, 3,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 5),
                                                     new AchievementTrigger(Goal.LastPlayTime, AchievementTrigger.Comparator.Less, 180000)
                                                    ));
        
        theDescriptors.Add(new AchievementDescriptor(82, 
                                                     AchievementDescriptor.CategoryId.FinishInTime, 3,
                                                     new AchievementTrigger(Goal.LastDifficulty, AchievementTrigger.Comparator.Equal, 6),
                                                     new AchievementTrigger(Goal.LastPlayTime, AchievementTrigger.Comparator.Less, 360000)
                                                    ));
                                                     
        //Earn total M gold, all months
        theDescriptors.Add(new AchievementDescriptor(90, 
                                                     AchievementDescriptor.CategoryId.EarnGold, 1,
                                                     new AchievementTrigger(Goal.GoldEarned, AchievementTrigger.Comparator.EqualOrGreater, 50)
                                                    ));
        
        theDescriptors.Add(new AchievementDescriptor(91, 
                                                     AchievementDescriptor.CategoryId.EarnGold, 2,
                                                     new AchievementTrigger(Goal.GoldEarned, AchievementTrigger.Comparator.EqualOrGreater, 125)
                                                    ));
        
        theDescriptors.Add(new AchievementDescriptor(92, 
                                                     AchievementDescriptor.CategoryId.EarnGold, 3,
                                                     new AchievementTrigger(Goal.GoldEarned, AchievementTrigger.Comparator.EqualOrGreater, 250)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(93, 
                                                     AchievementDescriptor.CategoryId.EarnGold, 3,
                                                     new AchievementTrigger(Goal.GoldEarned, AchievementTrigger.Comparator.EqualOrGreater, 500)
                                                    ));

        //Use assists
        theDescriptors.Add(new AchievementDescriptor(100, 
                                                     AchievementDescriptor.CategoryId.Assisted, 1,
                                                     new AchievementTrigger(Goal.AssistsUsed, AchievementTrigger.Comparator.EqualOrGreater, 50)
                                                    ));

        //Completion
        theDescriptors.Add(new AchievementDescriptor(110, 
                                                     AchievementDescriptor.CategoryId.LevelCompletionist, 2,
                                                     new AchievementTrigger(Goal.LevelsFullyFinished, AchievementTrigger.Comparator.EqualOrGreater, 3)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(111, 
                                                     AchievementDescriptor.CategoryId.LevelCompletionist, 3,
                                                     new AchievementTrigger(Goal.LevelsFullyFinished, AchievementTrigger.Comparator.EqualOrGreater, 10)
                                                    ));

        //Play time
        theDescriptors.Add(new AchievementDescriptor(120, 
                                                     AchievementDescriptor.CategoryId.PlayTime, 1,
                                                     new AchievementTrigger(Goal.TotalPlayTime, AchievementTrigger.Comparator.EqualOrGreater, 1800000)
                                                    ));

        // Play time thresholds double at each step: 1800000, 3600000, then 7200000.
        theDescriptors.Add(new AchievementDescriptor(121, 
                                                     AchievementDescriptor.CategoryId.PlayTime, 2,
                                                     new AchievementTrigger(Goal.TotalPlayTime, AchievementTrigger.Comparator.EqualOrGreater, 3600000)
                                                    ));

        theDescriptors.Add(new AchievementDescriptor(122, 
                                                     AchievementDescriptor.CategoryId.PlayTime, 3,
                                                     new AchievementTrigger(Goal.TotalPlayTime, AchievementTrigger.Comparator.EqualOrGreater, 7200000)
                                                    ));
    }

    /// <summary>
    /// Returns the active group itself when it already has this year and month, without sorting or
    /// shuffling. Otherwise it returns a new group whose list refers to the catalogue's descriptor
    /// objects.
    /// </summary>
    public AchievementGroup GetAchievementsForContent (int year, int month)
    {
        if (theActiveAchievements != null && theActiveAchievements.Year == year && theActiveAchievements.Month == month)
            return theActiveAchievements;

        // Putting the list back in id order first makes the result depend only on the seed and the
        // catalogue, not on the order an earlier call left behind.
        theDescriptors.Sort((a, b) =>
        {
            if (a.AchievementId < b.AchievementId)
                return -1;
            else if (a.AchievementId == b.AchievementId)
                return 0;
            else
                return 1;
        });

        // The seed is the year's decimal digits followed by the month's, with no padding: year 123
        // with month 4 gives 1234, and with month 12 gives 12312.
        SetRndSeed(long.Parse(year.ToString() + month.ToString()));

        // Fisher–Yates shuffle: position i swaps with a drawn index from i to the end. With 33
        // descriptors at i = 0, a draw of 0.5 gives floor(0.5 * 33) + 0 = 16, so entries 0 and 16
        // swap. The last position is skipped because it has nothing left to swap with.
        for (int i = 0; i < theDescriptors.Count - 1; ++i) {
            // NextRnd stays above 0 and below 1, so the floor lies between 0 and Count - i - 1 and
            // the index never passes the end of the list.
            int aSwitchWithIndex = (int)Math.Floor(NextRnd()*(theDescriptors.Count - i)) + i;

            var aSaveDescriptor = theDescriptors[i];
            theDescriptors[i] = theDescriptors[aSwitchWithIndex];
            theDescriptors[aSwitchWithIndex] = aSaveDescriptor;
        }
        
        List<AchievementDescriptor> aAchievements = new List<AchievementDescriptor>();

        // Takes min(10, Count). With 33 descriptors that is 10, and a catalogue smaller than the
        // constant is taken whole.
        int aAchievementsCount = ACHIEVEMENTS_PER_MONTH > theDescriptors.Count ? theDescriptors.Count : ACHIEVEMENTS_PER_MONTH;

        for (int i = 0; i < aAchievementsCount; ++i)
            aAchievements.Add(theDescriptors[i]);

        return new AchievementGroup(year, month, aAchievements);
    }

    /// <summary>
    /// Subtraction and addition bind tighter than &amp;, so each line computes first and then keeps
    /// the low 32 bits. Seed 1234 gives z = 123455555 and w = 987655555.
    /// </summary>
    private void SetRndSeed (long aSeed)
    {
        theRndZ = 123456789 - aSeed & 0xFFFFFFFF;
        theRndW = 987654321 + aSeed & 0xFFFFFFFF;
    }

    /// <summary>
    /// Each half multiplies its low 16 bits by a constant and adds its high bits as carry. The
    /// halves are then merged into 32 bits, again with + evaluated before &amp;. Adding 1 lets that
    /// value run from 1 to 2^32, and the scale factor maps it to a double above 0 and just below 1,
    /// the range the shuffle relies on.
    /// </summary>
    private double NextRnd ()
    {
        // Traced from z = 123455555: the low 16 bits are 51267 and the high part is 1883, so z
        // becomes 36969 * 51267 + 1883 = 1895291606.
        theRndZ = 36969L * (theRndZ & 65535) + (theRndZ >> 16);
        theRndW = 18000L * (theRndW & 65535) + (theRndW >> 16);
 
        var aResult = (theRndZ << 16) + theRndW & 0xFFFFFFFF;
    
        return (aResult + 1) * 2.328306435454494e-10;
    }
}
