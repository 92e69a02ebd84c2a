/*
 * Shows one achievement as a row. Show writes its description and sends the PlayMaker FSM a Claim,
 * Complete or Lock event, hooking the row's Button to Claim only when the achievement is completed
 * but unclaimed. Claim collects the reward and animates it as coins flying from the icon.
 */
using UnityEngine;
using TMPro;

public class AchievementInfoElement : MonoBehaviour
{
    private GameObject theParentPopup;
    private Achievement theAchievement;

    public TextMeshProUGUI label;

    public GameObject icon;

    public PlayMakerFSM fsm;

    public void Show (GameObject popup, Achievement anAchievement)
    {
        theParentPopup = popup;
        theAchievement = anAchievement;

        label.SetText(anAchievement.Info.GetDescription());

        // Claimed is tested before completed, so an achievement that is both shows as claimed and
        // gets no click handler.
        if (anAchievement.IsClaimed)
            fsm.SendEvent("Claim");
        else if (anAchievement.IsCompleted) {
            fsm.SendEvent("Complete");

            gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Claim);
        } else
            fsm.SendEvent("Lock");
    }

    private void Claim ()
    {
        int aClaimedAmount = theAchievement.Claim();

        if (aClaimedAmount > 0) {
            Singleton<Toolbox>.Shared.Audio.Play("AchievementClaimed");

            Singleton<Toolbox>.Shared.User.HideGoldCoin(aClaimedAmount);
            Singleton<Toolbox>.Shared.User.AddGoldCoin(aClaimedAmount);

            for (int i = 0; i < aClaimedAmount; ++i) {
                // Each delayed lambda needs its own copy, since it would otherwise read the loop
                // variable's final value. Coins launch 0.15 seconds apart, so 3 coins start at 0,
                // 0.15 and 0.3 seconds.
                int aCoinIndex = i;
                Singleton<Toolbox>.Shared.DelayedCallUnscaled(i*0.15f, () => {
                    GameObject aCoinFly = CoinFly.Spawn();
                    aCoinFly.GetComponent<RectTransform>().anchoredPosition = GameObject.Find("DoozyUI").GetComponent<Canvas>().WorldToCanvas(icon, null);
                    aCoinFly.GetComponent<CoinFly>().Init(-90f, -45f, 22.5f, aCoinIndex);
                });
            }

            fsm.SendEvent("Claim");
        }
    }
}
