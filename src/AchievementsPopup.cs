/*
 * Fills the achievements popup for the active content's year and month with labels, one
 * instantiated row per achievement stacked in a scroll area, and a one-time tip about claiming
 * rewards.
 */
using UnityEngine;
using TMPro;

public class AchievementsPopup : MonoBehaviour {
    public TextMeshProUGUI yearLabel;
    public TextMeshProUGUI monthLabel;
    public GameObject scrollContent;
    public Transform achievementInfoElement;
    public GameObject infoAnchor;

    private AchievementGroup theAchievementsGroup;
    
    private readonly string[] theMonthKeys = {
        "month_jan",
        "month_feb",
        "month_mar",
        "month_apr",
        "month_may",
        "month_jun",
        "month_jul",
        "month_aug",
        "month_sep",
        "month_oct",
        "month_nov",
        "month_dec"
    };

    private void Start() {
        Content alreadyActiveContent = Singleton<Toolbox>.Shared.ContentManager.Active;
        // The active content is captured before this access, so Show uses that year and month even
        // if accessing Current changes the active content.
        _ = Singleton<Toolbox>.Shared.AchievementManager.Current; // activates the active content when no map did yet (free: none)
        Show(alreadyActiveContent.year, alreadyActiveContent.month);
    }
    
    private void Show(int year, int month) {
        theAchievementsGroup = Singleton<Toolbox>.Shared.AchievementManager.GetAchievementsForContent(year, month);
        
        yearLabel.SetText(Extensions.Localized("year", year.ToString()));
        // Month is 1-based, so month 1 maps to index 0, "month_jan"; a value outside 1 to 12
        // throws.
        monthLabel.SetText(Extensions.Localized(theMonthKeys[month - 1]));

        bool hasClaimableAchievement = false;
        
        for (int index = 0; index < theAchievementsGroup.List.Count; index++) {
            Achievement achievement = theAchievementsGroup.List[index];
            GameObject achievementInfo = Instantiate(achievementInfoElement, scrollContent.transform).gameObject;
            // Rows are 75 units apart and the content height is 75 per row, e.g. 4 achievements
            // give a 300-high area with the last row at -225.
            achievementInfo.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -75 * index);
            achievementInfo.GetComponent<AchievementInfoElement>().Show(gameObject, achievement);

            hasClaimableAchievement = hasClaimableAchievement || achievement.CanClaim;
        }
        
        RectTransform contentRectTransform = scrollContent.GetComponent<RectTransform>();
        contentRectTransform.sizeDelta = new Vector2(contentRectTransform.sizeDelta.x, 75 * theAchievementsGroup.List.Count);
        
        // The tip appears at most once; the flag is set only after the tip is actually shown,
        // which requires a claimable achievement.
        if (PlayerPrefs.GetInt("INFO_SEEN_CLAIM_ACHIEVEMENT", 0) == 0 && hasClaimableAchievement) {
            InfoText.ShowAbove(Extensions.Localized("tip_achievement_claim_reward"), infoAnchor, false, 0f, 0.2f);
            PlayerPrefs.SetInt("INFO_SEEN_CLAIM_ACHIEVEMENT", 1);
        }
    }
}
