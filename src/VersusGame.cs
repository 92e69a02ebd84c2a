/*
 * Runs a versus round against a recorded opponent on top of ExtendedGame. Awake fills both profile
 * views and the versus progress bar from properties.versusData, and BoardDidAppear passes the
 * opponent's time to the progress bar. ShowResults posts the player's time and hints before the
 * base result flow. The timer shows tenths below an hour. The public PlayMaker hooks move the
 * opponent avatar or play sounds.
 */
using UnityEngine;
using DoozyUI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using TMPro;

public class VersusGame : ExtendedGame
{
    #region attributes

    public TextMeshProUGUI theVersusLabel;

    public PlayerProfileView theYourView;
    public PlayerProfileView theOpponentView;

    public GameObject theOpponentAvatar;

    public GameObject theSplash;
    public SpriteRenderer theSplashBackground;

    #endregion attributes

    #region getters

    public LevelPropertiesVersus properties => theLevelProperties as LevelPropertiesVersus;

    /// <summary>
    /// Hides the base progress script with a cast; the result is null if the progress bar is not a
    /// BoardVersusProgressBar.
    /// </summary>
    public new BoardVersusProgressBar progressScript => theProgressScript as BoardVersusProgressBar;

    #endregion getters

    #region lifecycle

    protected override void Awake()
    {
        base.Awake();

        PlayMakerFSM.BroadcastEvent("ContentIsUnlocked");

        theVersusLabel.SetText("line_versus".Localized());

        theYourView.ShowInfo(Toolbox.Shared.User.Profile);
        theOpponentView.ShowInfo(properties.versusData.Opponent);

        progressScript.ShowInfo(properties.versusData.Opponent);

        Toolbox.Shared.Analytics.SelectContent("VERSUS", "Round" + (properties.versusData.Round + 1));
    }

    protected override void Start()
    {
        base.Start();

        Toolbox.Shared.Analytics.TrackVersusScreen();
    }
    #endregion lifecycle

    #region protected methods

    protected override void LayoutInterface()
    {
        base.LayoutInterface();

        if (theProgressTransform is RectTransform progressRect)
        {
            // Only the first board's size is used.
            Board board = levelProperties.boardData[0];

            // Cell size is the smaller of side/columns and side/rows, taken on the board's shorter
            // side, and the bar width matches the board's column span. Example: a 600 by 800 board
            // with 6 columns and 9 rows gives min(100, 66.7) = 66.7 and a width of 400.
            float minBoardSide = Mathf.Min(theBoardTransform.rect.width, theBoardTransform.rect.height);
            float minCellSize = Mathf.Min(minBoardSide / board.columnCount, minBoardSide / board.rowCount);

            progressRect.sizeDelta = new Vector2(board.columnCount * minCellSize, 0);
        }

        var interfaceSprite = theInterfaceTransform.GetComponent<SpriteRenderer>();
        // The splash background takes the interface sprite's size so it covers the same area.
        theSplashBackground.size = interfaceSprite.size;
    }

    protected override void BoardDidAppear()
    {
        base.BoardDidAppear();

        theProgressScript.SetProgress(properties.versusData.TimeInMs);
    }

    protected override void OnCellTap(Cell cell)
    {
        if (theHintButton.GetComponent<ToggleButton>().isOn)
        {
            HintCell(cell);
        }
        else
        {
            // Unlike MainGame, taps are not recorded in an undo history.
            base.OnCellTap(cell);
        }
    }

    protected override void UpdateInfo()
    {
        base.UpdateInfo();

        System.TimeSpan t = System.TimeSpan.FromSeconds(playTimeInMs / 1000.0f);

        // Under a minute the timer shows seconds and tenths, and under an hour minutes, seconds
        // and tenths. Beyond that it shows hours without tenths. Example: 75300 ms gives 01:15.3.
        if (playTimeInMs < 60 * 1000)
        {
            theTimerLabel.SetText(string.Format("{0:D2}.{1:D1}", t.Seconds, (t.Milliseconds / 100)));
        }
        else if (playTimeInMs < 60 * 60 * 1000)
        {
            theTimerLabel.SetText(string.Format("{0:D2}:{1:D2}.{2:D1}", t.Minutes, t.Seconds, (t.Milliseconds / 100)));
        }
        else
        {
            theTimerLabel.SetText(string.Format("{0:D1}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds));
        }
    }

    protected override void ShowResults()
    {
        // The result is posted before base.ShowResults runs.
        Toolbox.Shared.VersusManager.PostResult(properties.versusData, playTimeInMs, theHintsUsed);

        base.ShowResults();

        Toolbox.Shared.Analytics.TrackVersusResultScreen();
    }

    public override void OnPause(bool pauseStatus)
    {
        // NOT resigning the Versus Game here as for now we can switch between VC games
        // while waiting for opponent to finish
    }

    /// <summary>
    /// Called from PlayMaker.
    /// </summary>
    public void MoveOpponentAvatar()
    {
        // The avatar moves into the splash. Its target is progressScript.opponent's world
        // position, converted to canvas coordinates with the camera on the object named UI Camera.
        theOpponentAvatar.transform.SetParent(theSplash.transform);

        Vector2 newPos = theSplash.GetComponent<Canvas>().WorldToCanvas(progressScript.opponent, GameObject.Find("UI Camera").GetComponent<Camera>()); 
        RectTransform opponentRect = theOpponentAvatar.GetComponent<RectTransform>();

        // Moves over 0.75 s and shrinks to 0.47 scale over 0.7 s, both easing out.
        opponentRect.DOAnchorPos(newPos, 0.75f).SetEase(Ease.OutCubic);
        opponentRect.DOScale(0.47f, 0.7f).SetEase(Ease.OutCubic);
    }

    /// <summary>
    /// Called from PlayMaker.
    /// </summary>
    public void HideOpponentAvatar()
    {
        theOpponentAvatar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called from PlayMaker.
    /// </summary>
    public void PlayersSlideIn()
    {
        Toolbox.Shared.Audio.Play("VersusSlideIn");
    }
    /// <summary>
    /// Called from PlayMaker.
    /// </summary>
    public void PlayersSlideOut()
    {
        Toolbox.Shared.Audio.Play("VersusSlideOut");
    }
    /// <summary>
    /// Called from PlayMaker.
    /// </summary>
    public void VersusAppear()
    {
        Toolbox.Shared.Audio.Play("VersusAppear");
    }

    protected override void OnApplicationPause(bool pause)
    { 
        // NOT resigning game here as for now we can switch between VC games
        // while waiting for opponent to finish
    }

    #endregion protected methods
}
