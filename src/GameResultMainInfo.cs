/*
 * Fills the end-of-level panel for the main mode from a MainGame and its LevelPropertiesMain.
 * SetData must run first: it sets up the coin, copies the play stats into labels and, for expert
 * play outside free content, looks up a rank bracket from the app config and stores its
 * percentage. ShowResults then spins the coin. ShowTips uses the stored percentage to pick at most
 * one one-time tip and re-enables achievements.
 */
using UnityEngine;
using TMPro;

public class GameResultMainInfo : GameResultInfo
{
    #region attributes

    public TextMeshPro titleLabel;

    public GameObject coinModel;

    public TextMeshPro sweetTalkLabel;

    public Transform infoContainer;

    public TextMeshPro compareLabel;
    public TextMeshPro rankTopLabel;

    public SpriteRenderer compareIcon;
    public Sprite[] compareIconSprites;
    public Sprite thumbsUpSprite;

    public TextMeshPro timeLabel;
    public TextMeshPro movesLabelTop;
    public TextMeshPro movesLabelBottom;
    public TextMeshPro hintsLabel;
    public TextMeshPro sumActiveLabel;
    public TextMeshPro sumTotalsLabel;
    public TextMeshPro excludesLabel;

    /// <summary>
    /// Stays 100 unless SetData finds a rank bracket. ShowTips shows the rank tip only for values
    /// below 100, so 100 means no rank.
    /// </summary>
    private int theFinishRankPercentage = 100;

    #endregion attributes

    #region getters

    public MainGame GameData => theGameData as MainGame;

    /// <summary>
    /// The cast returns null for other property types, so every use below assumes a main-mode
    /// level.
    /// </summary>
    public LevelPropertiesMain LevelProperties => GameData.levelProperties as LevelPropertiesMain;

    #endregion getters

    #region public methods

    public override void SetData(BaseGame gameData)
    {
        base.SetData(gameData);

        Coin coin = coinModel.GetComponent<Coin>();
        coin.SetDifficulty((int)LevelProperties.difficulty);
        // There are four coin types: assist mode picks a hint coin and expert play a normal one.
        // Difficulty Six picks the 6 variant, and every other difficulty gets the 9 variant.
        coin.SetType(
            LevelProperties.assistModeEnabled 
            ? (LevelProperties.difficulty == Difficulty.Six ? CoinType.Hint6 : CoinType.Hint9)
            : (LevelProperties.difficulty == Difficulty.Six ? CoinType.Normal6 : CoinType.Normal9)
        );

        titleLabel.SetText("level_finish_subtitle".Localized());

        sweetTalkLabel.SetText(LevelProperties.GetSweetTalk());

        timeLabel.SetText(Util.GetFormattedTimeShort(GameData.playTimeInMs));
        hintsLabel.SetText(GameData.hintsUsed.ToString());
        sumActiveLabel.SetText(GameData.sumActiveUsed.ToString());
        sumTotalsLabel.SetText(GameData.sumTotalsUsed.ToString());
        excludesLabel.SetText(GameData.cellExcludesUsed.ToString());
        // Rich-text underline tags wrap the move count; the bottom label shows the level's
        // solutionSteps for comparison.
        movesLabelTop.SetText("<u>" + GameData.movesMade + "</u>");
        movesLabelBottom.SetText(LevelProperties.solutionSteps.ToString());

        bool foundRank = false;
        // Ranks are only computed for expert play on non-free content; otherwise foundRank stays
        // false and the thumbs-up fallback below is used.
        if (!LevelProperties.assistModeEnabled && !Toolbox.Shared.ContentManager.Active.isFreeContent)
        {
            int[] rankAmountsPercentages = Toolbox.Shared.AppConfig.GlobalAveragePercentages;
            // The row is chosen by (int)difficulty - 1, so a difficulty with value 1 reads row 0.
            int[] rankAmountsTimes = Toolbox.Shared.AppConfig.GlobalAverageTimes[(int)LevelProperties.difficulty - 1];
            // Picks the first threshold, in array order, that the play time does not exceed.
            // Example: with thresholds 60000, 90000, 120000, a time of 95000 ms stops at i = 2. If
            // the time fits no threshold, or the matching index has no percentage or sprite, no
            // rank is set.
            for (int i = 0; i < rankAmountsTimes.Length; i++)
            {
                if (GameData.playTimeInMs <= rankAmountsTimes[i])
                {
                    if (rankAmountsPercentages.Length > i && compareIconSprites.Length > i)
                    {
                        theFinishRankPercentage = rankAmountsPercentages[i];

                        compareLabel.SetText(theFinishRankPercentage + "%");
                        compareIcon.sprite = compareIconSprites[i];
                        Toolbox.Shared.AchievementManager.Current.SetGoalValue(AchievementManager.Goal.LastFinishRank, theFinishRankPercentage);
                        compareIcon.gameObject.GetComponent<Animator>().Play("RankBadgeHighlight");
                        rankTopLabel.SetText("line_top".Localized());

                        if (i == 0)
                        {
                            sweetTalkLabel.SetText("level_finish_rank_best".Localized());
                        }
                        else
                        {
                            // Seconds behind the next better bracket: 95000 ms against the
                            // previous threshold 90000 gives 5.00. Values under 0.1 are raised to
                            // 0.1, so the message never shows zero.
                            float finishDiff = (GameData.playTimeInMs - rankAmountsTimes[i - 1]) / 1000.0f;
                            if (finishDiff < 0.1f)
                            {
                                finishDiff = 0.1f;
                            }
                            string diffText = "<color=#82a6bf>" + "line_seconds".Localized(finishDiff.ToString("N2")) + "</color>";

                            sweetTalkLabel.SetText("level_finish_rank_can_improve".Localized(diffText));
                        }

                        foundRank = true;
                    }
                    // Stops at the first matching bracket even when that bracket lacked a
                    // percentage or sprite.
                    break;
                }
            }
        }

        if (!foundRank)
        {
            rankTopLabel.SetText(string.Empty);
            compareLabel.SetText(string.Empty);
            compareIcon.sprite = thumbsUpSprite;
        }
    }

    public override void ShowResults()
    {
        coinModel.GetComponent<Animator>().SetTrigger("Spin");
    }

    public override float ShowTips()
    {
        // At most one tip per call: the rank tip is checked only if the easy-mode tip did not
        // appear.
        bool tipShown = false;

        if (PlayerPrefs.GetInt("INFO_SEEN_EASY_MODE_NO_REWARD", 0) == 0 && LevelProperties.assistModeEnabled)
        {
            InfoText.ShowBelow("tutorial_easy_no_reward".Localized(), coinModel.gameObject, true, 10.0f, 0.0f);

            // Each PlayerPrefs flag is set once its tip is shown, so each tip appears only once
            // while those prefs persist.
            PlayerPrefs.SetInt("INFO_SEEN_EASY_MODE_NO_REWARD", 1);

            tipShown = true;
        }

        if (!tipShown && theFinishRankPercentage < 100 && PlayerPrefs.GetInt("INFO_SEEN_RANK_INFO", 0) == 0)
        {
            InfoText.ShowAbove("tip_explain_rank".Localized(theFinishRankPercentage.ToString()), compareLabel.gameObject, true, 10.0f, 0.0f);

            PlayerPrefs.SetInt("INFO_SEEN_RANK_INFO", 1);

            tipShown = true;
        }

        // Undoes the goal reset and suppression done in MainGame.Start, now that the results are
        // shown.
        Toolbox.Shared.AchievementManager.IsSuppressed = false;
        Toolbox.Shared.AchievementManager.Current.ResetLevelGoals();

        // Returns 2 when a tip was shown and 0 otherwise.
        return tipShown ? 2.0f : 0;
    }

    #endregion public methods
}
