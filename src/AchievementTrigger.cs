/// <summary>
/// One condition of an achievement: it reads the named goal from a group and compares it to a fixed
/// threshold with one of four comparators, e.g. EqualOrLess with threshold 2 passes for a value of
/// 1. A goal still at the unset value fails every comparator.
/// </summary>
public class AchievementTrigger {
    public enum Comparator { EqualOrGreater, Equal, EqualOrLess, Less }
    
    public AchievementManager.Goal Target { get; private set; }
    public Comparator CompareMethod { get; private set; }
    public int Threshold { get; private set; }
    
    public AchievementTrigger(AchievementManager.Goal aTarget, Comparator aCompareMethod, int aTriggerValue) {
        Target = aTarget;
        CompareMethod = aCompareMethod;
        Threshold = aTriggerValue;
    }

    public bool Compare(AchievementGroup aGroup) {
        int goalValue = aGroup.GetGoalValue(Target);
        if (goalValue != AchievementGroup.DEFAULT_GOAL_VALUE) {
            switch (CompareMethod) {
                case Comparator.EqualOrGreater: return (goalValue >= Threshold); 
                case Comparator.Equal: return (goalValue == Threshold); 
                case Comparator.EqualOrLess: return (goalValue <= Threshold); 
                case Comparator.Less: return (goalValue < Threshold); 
            }
        }
        return false;
    }
}
