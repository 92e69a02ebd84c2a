/*
 * Runs the memory mode: each board's cells are shown for hideAfterTime milliseconds, then hidden,
 * and the player taps from memory. GameState drives the cycle. Wait counts down, and HideCells
 * sends HideCell to every cell's HintCell FSM. Each cell's fade-out event decrements
 * theFadeRefCount, and reaching zero enters Play. A hint shows the cells again for hintTime in
 * HintWait, and the same hide path then returns to Play. Solving a board sets Finished until the
 * next board appears.
 */
using DoozyUI;
using TMPro;
using UnityEngine;

public class MemoryGame : BaseGame
{
    #region enumerations

    private enum GameState
    {
        Init,
        Wait,
        Play,
        HintWait,
        Finished
    }

    #endregion enumerations

    #region attributes

    private Transform theWaitTimerTransform;
    private TextMeshPro theWaitTimerLabel;

    private GameObject theHintButton;
    private UIButton theHintButtonScript;

    private GameState theState;

    /// <summary>
    /// Countdown in milliseconds for the current reveal, loaded from hideAfterTime or hintTime.
    /// </summary>
    private int theWaitTimeInMs;

    /// <summary>
    /// Number of cell fade-outs still expected before play can start; reset to rows times columns
    /// whenever cells are shown.
    /// </summary>
    private int theFadeRefCount;

    #endregion attributes

    #region getters

    /// <summary>
    /// Turns false once the countdown reaches zero, which is what Update detects to hide the cells
    /// once.
    /// </summary>
    private bool isWaiting => (theState == GameState.Wait || theState == GameState.HintWait) && theWaitTimeInMs > 0;

    public LevelPropertiesMemory properties => theLevelProperties as LevelPropertiesMemory;

    #endregion getters

    #region lifecycle

    protected override void Awake()
    {
        base.Awake();

        theWaitTimeInMs = properties.hideAfterTime;

        theState = GameState.Init;

        theWaitTimerTransform = theInterfaceTransform.Find("WaitTimerLabel");
        theWaitTimerLabel = theWaitTimerTransform.GetComponent<TextMeshPro>();

        theHintButton = theInterfaceTransform.Find("Buttons").Find("Hint").gameObject;
        theHintButtonScript = theHintButton.GetComponent<UIButton>();

        Toolbox.Shared.Analytics.SelectContent("DAILY", "Memory");
    }

    protected override void Update()
    {
        base.Update();

        if (isWaiting)
        {
            // Frame time in truncated whole milliseconds: at 60 fps each frame subtracts 16 ms.
            theWaitTimeInMs -= (int)(Time.deltaTime * 1000.0f);

            // Checked again after subtracting, so HideCells runs only on the frame the countdown
            // crosses zero.
            if (!isWaiting)
            {
                HideCells();
            }
        }
    }

    #endregion lifecycle

    #region protected methods

    protected override void UpdateInfo()
    {
        base.UpdateInfo();

        theTimerLabel.SetText(Util.GetFormattedTime(playTimeInMs, false));
        // Rounds the remaining time up: 2500 ms shows 3 and 1 ms shows 1.
        theWaitTimerLabel.SetText(Mathf.CeilToInt(theWaitTimeInMs / 1000.0f).ToString());
    }

    protected override void OnBoardDidSolve()
    {
        base.OnBoardDidSolve();

        // Stops the started flag and reloads the full reveal time for the next board.
        theGameDidStart = false;

        theWaitTimeInMs = properties.hideAfterTime;

        ShowHourglass();

        theState = GameState.Finished;

        UpdateInfo();
    }

    protected override void BoardDidAppear()
    {
        base.BoardDidAppear();

        theGameDidStart = false;

        for (int j = 0; j < theRows; j++)
        {
            for (int i = 0; i < theColumns; i++)
            {
                // Listeners are cleared first, so repeated boards do not register
                // OnCellLabelFadeOut more than once per cell.
                theGridCells[i, j].GetComponent<Cell>().FadeOutEvent.RemoveAllListeners();
                theGridCells[i, j].GetComponent<Cell>().FadeOutEvent.AddListener(OnCellLabelFadeOut);
            }
        }

        theFadeRefCount = theRows * theColumns;

        theState = GameState.Wait;
    }

    protected override void DisableUIButtons()
    {
        base.DisableUIButtons();

        EnableUIButton(theHintButton.transform, false);
    }

    #endregion protected methods

    #region private methods

    private void HideCells()
    {
        theGameDidStart = true;

        EnableUIButton(theHintButton.transform, true);

        HideHourglass();

        for (int j = 0; j < theRows; j++)
        {
            for (int i = 0; i < theColumns; i++)
            {
                // Every grid cell is expected to have a HintCell child carrying a PlayMakerFSM.
                theGridCells[i, j].transform.FindChildren("HintCell")[0].GetComponent<PlayMakerFSM>().SendEvent("HideCell");
            }
        }
    }

    private void OnCellLabelFadeOut()
    {
        // Extra fade events after the count hits zero are ignored, so the state changes to Play
        // only once.
        if (theFadeRefCount > 0)
        {
            theFadeRefCount--;
            if (theFadeRefCount <= 0)
            {
                theState = GameState.Play;
            }
        }
    }

    private void ShowCells()
    {
        theFadeRefCount = theRows * theColumns;

        for (int j = 0; j < theRows; j++)
        {
            for (int i = 0; i < theColumns; i++)
            {
                theGridCells[i, j].transform.FindChildren("HintCell")[0].GetComponent<PlayMakerFSM>().SendEvent("ShowCell");
            }
        }
    }

    protected override void OnCellTap(Cell cell)
    {
        if (theState == GameState.Play)
        {
            base.OnCellTap(cell);
        }
    }

    protected override void OnCellLongPress(Cell cell)
    {
        // Ignore
    }

    protected override void ShowResults()
    {
        base.ShowResults();

        iTween.ScaleTo(theHintButton, new Vector3(0.0f, 0.0f), 0.7f);
    }

    public override void OnHintTap()
    {
        // Hints only work during Play on an unfinished board. The cells are shown again and the
        // countdown restarts with hintTime, while HintWait blocks taps.
        if (!theHasFinishedBoard && !theHasFinishedLevel && theState == GameState.Play)
        {
            theHintsUsed++;

            theState = GameState.HintWait;

            ShowCells();

            theWaitTimeInMs = properties.hintTime;
        }
    }

    protected override void OnTargetCellTap(Cell cell)
    {
        // Ignore
    }

    private void ShowHourglass()
    {
        GetComponent<Animator>().Play("GameMemoryHourglassShow");
    }

    private void HideHourglass()
    {
        GetComponent<Animator>().Play("GameMemoryHourglassHide");
    }

    #endregion private methods
}
