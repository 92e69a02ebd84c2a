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
        int before = aGroup.GetGoalValue(Target);
        if (before != AchievementGroup.DEFAULT_GOAL_VALUE) {
            switch (CompareMethod) {
                case Comparator.EqualOrGreater: return (before >= Threshold); 
                case Comparator.Equal: return (before == Threshold); 
                case Comparator.EqualOrLess: return (before <= Threshold); 
                case Comparator.Less: return (before < Threshold); 
            }
        }
        return false;
    }
}
