/*
 * Shows a versus result: a reward chest chosen by the current win count, both profiles with their
 * times, and an animated winner reveal. Awake caches the animators and profile views and sizes the
 * background to the parent sprite. SetData builds the chest and fills the labels, and ShowResults
 * starts the pending screen animation. Animation events later call TimeSlideOut, OnShowWinner and
 * OnShowChestCollect. The last two compare the player's time with the opponent's, and a strictly
 * lower time wins, so a tie counts as the opponent's win.
 */
using TMPro;
using UnityEngine;

public class GameResultVersusInfo : GameResultInfo
{
    public Transform reward;
    public ParticleSystem particleEffect;
    public Transform player;
    public Transform opponent;
    public TextMeshProUGUI playerTimeLabel;
    public TextMeshProUGUI opponentTimeLabel;

    private PlayerProfileView       thePlayerProfileView;
    private PlayerProfileView       theOpponentProfileView;
    private Animator                theScreenAnimator;
    private Animator                theChestAnimator;

    public VersusGame               GameData        { get { return theGameData as VersusGame; } }
    public LevelPropertiesVersus    LevelProperties { get { return GameData.levelProperties as LevelPropertiesVersus; } }


    /// <summary>
    /// Expects a child named "View" holding a PlayerProfileView under both player and opponent;
    /// Find returns null otherwise and the GetComponent call then throws.
    /// </summary>
    private void Awake()
    {
        theScreenAnimator = GetComponent<Animator>();
        thePlayerProfileView = player.Find("View").GetComponent<PlayerProfileView>();
        theOpponentProfileView = opponent.Find("View").GetComponent<PlayerProfileView>();
        SetBackgroundWidth();
    }

    public override void SetData(BaseGame gameData)
    {
        base.SetData(gameData);

        int chestType = Toolbox.Shared.VersusManager.wins;
        GameObject chest = Instantiate<GameObject>(Resources.Load<GameObject>(GetChestPrefabName(chestType)), reward);
        // Copies reward's layer onto the chest and its direct children so they render with the
        // reward; deeper descendants keep their own layer.
        chest.layer = reward.gameObject.layer;
        theChestAnimator = chest.GetComponent<Animator>();
        foreach(Transform t in chest.transform)
        {
            t.gameObject.layer = reward.gameObject.layer;
        }

        thePlayerProfileView.ShowInfo(Toolbox.Shared.User.Profile);
        playerTimeLabel.SetText(GetFormattedTime(GameData.playTimeInMs));

        theOpponentProfileView.ShowInfo(LevelProperties.versusData.Opponent);
        opponentTimeLabel.SetText(GetFormattedTime(LevelProperties.versusData.TimeInMs));
    }

    private void SetBackgroundWidth()
    {
        GameObject background = transform.Find("Background").gameObject;
        if (background != null)
        {
            SpriteRenderer bg = transform.parent.GetComponent<SpriteRenderer>();
            SpriteRenderer sr = background.GetComponent<SpriteRenderer>();
            sr.size = new Vector2(bg.size.x, sr.size.y);
            // Scale grows linearly from 0.75 at a background width of 4.5 to 0.85 at 7.8 and is
            // clamped outside that range; e.g. width 6.15 gives 0.75 + 0.5 × 0.1 = 0.8.
            float catScale = 0.75f + Mathf.Clamp((bg.size.x - 4.5f) / (7.8f - 4.5f), 0, 1) * 0.1f;
            player.localScale = new Vector3(catScale, catScale, catScale);
            opponent.localScale = new Vector3(catScale, catScale, catScale);
        }
    }

    public override void ShowResults()
    {
        base.ShowResults();
        theScreenAnimator.Play("GameVersusResultPending");
    }


    #region Animation Signals

    public void TimeSlideOut()
    {
        Toolbox.Shared.Audio.Play("VersusTimeSlideOut");
    }

    public void OnShowWinner()
    {
        if(GameData.playTimeInMs < LevelProperties.versusData.TimeInMs)
        {
            player.GetComponent<Animator>().Play("Won");
            opponent.GetComponent<Animator>().Play("Lost");
            Toolbox.Shared.Audio.Play("VersusYouWin");
        }
        else
        {
            opponent.GetComponent<Animator>().Play("Won");
            player.GetComponent<Animator>().Play("Lost");
            Toolbox.Shared.Audio.Play("VersusOpponentWin");
        }
    }

    public void OnShowChestCollect()
    {
        if (GameData.playTimeInMs < LevelProperties.versusData.TimeInMs)
        {
            theChestAnimator.Play("CollectWin");
        }
        else
        {
            theChestAnimator.Play("CollectLose");
        }
        particleEffect.Play();
        Toolbox.Shared.Audio.Play("VersusChestCollect");
    }

    private string GetChestPrefabName(int aChestType)
    {
        // Win counts 1 to 5 map to the matching chest; 0, negatives and anything above 5 fall back
        // to Chest0.
        switch (aChestType)
        {
            case 5:
                return "VersusChests/Chest5";
            case 4:
                return "VersusChests/Chest4";
            case 3:
                return "VersusChests/Chest3";
            case 2:
                return "VersusChests/Chest2";
            case 1:
                return "VersusChests/Chest1";
            default:
                return "VersusChests/Chest0";
        }
    }

    /// <summary>
    /// Returns a fixed 4 for every versus result, whatever the game state.
    /// </summary>
    public override float ShowTips()
    {
        return 4;
    }

    #endregion
    /// <summary>
    /// Picks the format by size: under a minute shows seconds and hundredths, e.g. 45500 ms gives
    /// "45.50"; under an hour adds minutes, e.g. 83250 ms gives "01:23.25"; otherwise hours,
    /// minutes and seconds without hundredths, e.g. 3725000 ms gives "1:02:05".
    /// </summary>
    private string GetFormattedTime(int timeInMs)
    {
        System.TimeSpan ts = System.TimeSpan.FromSeconds(timeInMs / 1000f);
        if (timeInMs < 60 * 1000)         // 60 second
        {
            return string.Format("{0:D2}.{1:D2}", ts.Seconds, ts.Milliseconds / 10);
        }
        else if (timeInMs < 60 * 60 * 1000)   // 60 minutes
        {
            return string.Format("{0:D2}:{1:D2}.{2:D2}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
        }
        else
        {
            return string.Format("{0:D1}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        }
    }
}
