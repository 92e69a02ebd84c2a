/*
 * Tracks one achievement's completed and claimed flags, restoring them from a saved JSON state and
 * only moving them forward: Unlock marks completion once all of the descriptor's triggers pass
 * against the owning group, and Claim, allowed only after completion, marks it claimed, saves the
 * group and returns the reward.
 */
using SimpleJSON;
using UnityEngine;

public class Achievement {
    public readonly AchievementGroup Group;
    public readonly AchievementDescriptor Info;
    
    public Achievement(AchievementGroup aParent, AchievementDescriptor aDescriptor, JSONObject aState = null) {
        Group = aParent;
        Info = aDescriptor;
        IsClaimed = false;
        IsCompleted = false;
        
        if (aState != null && !aState.IsNull) {
            IsClaimed = aState["cl"].AsBool;
            IsCompleted = aState["co"].AsBool;
        }
    }

    public bool CanClaim {
        get { return IsCompleted && !IsClaimed; }
    }

    public bool IsClaimed { get; private set;  }
    public bool IsCompleted { get; private set;  }
    
    public bool Unlock() {
        if (!IsCompleted && Info.HasCompletedAllTriggers(Group)) {
            IsCompleted = true;
            Singleton<Toolbox>.Shared.Analytics.CustomEvent("achievement_unlock");
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Returns 0 when the achievement is not yet completed or is already claimed, so repeated calls
    /// pay out only once.
    /// </summary>
    public int Claim() {
        if ((!IsClaimed) && IsCompleted) {
            IsClaimed = true;
            Group.Save();
            Group.BroadcastState();
            Singleton<Toolbox>.Shared.Analytics.TrackAchievementClaim(Info.RewardAmount);
            return Info.RewardAmount;
        }
        return 0;
    }
}
