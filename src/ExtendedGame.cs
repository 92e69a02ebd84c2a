/*
 * Adds a hint feature and totals and sum buttons on top of BaseGame. Awake finds the buttons under
 * the interface transform and routes the hint toggle to OnHint, which shows the hint decoration
 * over the board or hides it. InitProgress sets a hint allowance from the board sizes, UpdateInfo
 * shows how many are left and locks the button once none remain, and HintCell reveals one cell's
 * solution, counting it as a hint and a move. The buttons start disabled, are enabled when a board
 * appears, and shrink away when results are shown.
 */
using DoozyUI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ExtendedGame : BaseGame {
    #region Local Vars
    protected int theHintsLimit;
    protected GameObject theTotalsButton;
    protected UIButton theTotalsButtonScript;
    protected GameObject theSumButton;
    protected UIButton theSumButtonScript;
    protected GameObject theHintButton;
    protected UIButton theHintButtonScript;
    protected TextMeshPro theHintButtonLabel;

    public HintDecoration hintDecoration;
    #endregion

    #region Unity events

    protected override void Awake() {
        base.Awake();

        // Find buttons
        theTotalsButton = theInterfaceTransform.FindChildren("Totals")[0].gameObject;
        theTotalsButtonScript = theTotalsButton.GetComponent<UIButton>();
        theSumButton = theInterfaceTransform.FindChildren("Sum")[0].gameObject;
        theSumButtonScript = theSumButton.GetComponent<UIButton>();

        theHintButton = theInterfaceTransform.Find("Buttons").Find("Hint").gameObject;
        // OnHint reads the toggle's isOn state itself, so the listener only has to report that a
        // toggle happened.
        theHintButton.GetComponent<ToggleButton>().OnToggle.AddListener(OnHint);
        theHintButtonScript = theHintButton.GetComponent<UIButton>();
        theHintButtonLabel = theHintButton.transform.Find("Label").GetComponent<TextMeshPro>();
    }

    protected override void Start() {
        base.Start();
        EnableUIButton(theTotalsButton.transform, false);
        EnableUIButton(theSumButton.transform, false);
    }
    #endregion

    #region Progress
    protected override void InitProgress() {
        base.InitProgress();

        theHintsLimit = 0;
        foreach(Board board in theAllBoardData) {
            // Each board allows a tenth of its cells, rounded up, and all boards share one pool: a
            // 5 by 5 board gives ceil(2.5) = 3 hints, and a 1 by 1 board still gives 1.
            theHintsLimit += (int)Math.Ceiling(board.columnCount * board.rowCount * 0.1);
        }
    }

    protected override void BoardDidAppear() {
        base.BoardDidAppear();
        EnableUIButton(theTotalsButton.transform, true);
        EnableUIButton(theSumButton.transform, true);
        EnableUIButton(theHintButton.transform, true);
    }

    protected override void DisableUIButtons() {
        base.DisableUIButtons();
        EnableUIButton(theTotalsButton.transform, false);
        EnableUIButton(theSumButton.transform, false);

        // The toggle is switched off before the button is disabled, so it cannot stay in the on
        // state.
        theHintButtonScript.GetComponent<ToggleButton>().Off();
        EnableUIButton(theHintButton.transform, false);
    }

    protected override void UpdateInfo() {
        base.UpdateInfo();
        int hintsLeft = theHintsLimit - theHintsUsed;
        theHintButtonLabel.SetText(hintsLeft > 0 ? hintsLeft.ToString() : string.Empty);
        // Once the pool is used up, all three components are turned off so the button no longer
        // reacts.
        if(theHintsUsed >= theHintsLimit) {
            theHintButton.GetComponent<Button>().enabled = false;
            theHintButton.GetComponent<UIButton>().enabled = false;
            theHintButton.GetComponent<ToggleButton>().Disable();
        }
    }

    protected override void ShowResults() {
        base.ShowResults();
        iTween.ScaleTo(theHintButton, new Vector3(0f, 0f), 0.7f);
        iTween.ScaleTo(theSumButton, new Vector3(0f, 0f), 0.85f);
        iTween.ScaleTo(theTotalsButton, new Vector3(0f, 0f), 1f);
    }
    #endregion

    #region Events
    protected void HintCell(Cell cell) {
        // The counters and feedback change only when Hint returns true; the solution array is
        // indexed by column, then row.
        if(cell.Hint(theCurrentBoard.solution[cell.col, cell.row])) {
            CheckSolution(cell.col, cell.row);
            // Hint mode ends after each revealed cell, so every further hint needs the toggle
            // pressed again.
            DeactivateHintState();
            ++theHintsUsed;
            ++theMovesMade;

            TapAtPosition(cell.transform.position);
            Toolbox.Shared.Analytics.CustomEvent("feature_hint");

            Toolbox.Shared.Audio.PlayRandom(TAP_SOUNDS);

            Toolbox.Shared.Vibration.Vibrate(Vibration.Light);
        }
    }

    public void OnHint() {
        if(theHintButton.GetComponent<ToggleButton>().isOn) {
            ActivateHintState();
        } else {
            DeactivateHintState();
        }
    }

    private void ActivateHintState() {
        if(!theHasFinishedBoard && !theHasFinishedLevel) {
            Toolbox.Shared.Audio.Play("HintOn");
            hintDecoration.Show(boardTopLeft, boardBottomRight);
        }
    }

    private void DeactivateHintState() {
        Toolbox.Shared.Audio.Play("HintOff");
        hintDecoration.Hide();
        theHintButton.GetComponent<ToggleButton>().Off();
    }
    #endregion
}
