/*
 * Runs the main puzzle mode on top of ExtendedGame, adding an undo history, first-play tracking,
 * tutorial prompts for free content, saving and result submission. Before each tap or long press
 * outside hint mode, the board's per-cell active state names are snapshotted into theHistory.
 * UndoBoardStateFromHistory pops and reapplies snapshots, then rechecks the solution. Start
 * suppresses achievements for the level. ShowResults feeds achievements the final stats and writes
 * the level record, and SubmitResult sends a signed form of the same numbers.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using DoozyUI;
using TMPro;

public class MainGame : ExtendedGame
{
    #region attributes

    private Transform theTimerTutorialPoint;
    private Transform theProgressTutorialPoint;

    private Transform theMovesTransform;
    private TextMeshPro theMovesLabel;

    /// <summary>
    /// A list of stored active states used for undo-ing.
    /// </summary>
    private List<string[,]> theHistory;

    #endregion attributes

    #region getters

    public LevelPropertiesMain properties => theLevelProperties as LevelPropertiesMain;

    #endregion getters

    #region lifecycle

    protected override void Awake()
    {
        base.Awake();

        theHistory = new List<string[,]>();

        // Children are looked up by name in the interface, timer and progress transforms; the two
        // tutorial pointers only anchor tip text in the tutorial checks.
        theMovesTransform = theInterfaceTransform.Find("MovesLabel");
        theMovesLabel = theMovesTransform.GetComponent<TextMeshPro>();

        theTimerTutorialPoint = theTimerTransform.Find("Tutorial Pointer");
        theProgressTutorialPoint = theProgressTransform.Find("Tutorial Pointer");
    }

    protected override void Start()
    {
        base.Start();

        // True when the record for this level at this difficulty is not finished; SubmitResult
        // sends it as the first flag.
        theFirstPlay = !Toolbox.Shared.ContentManager.Active.GetLevelRecordInfo(properties.levelId).GetDifficultyRecord(properties.difficulty).isFinished;

        if (Toolbox.Shared.ContentManager.Active.isFreeContent)
        {
            // Free-content events use a 1-based level number: levelId 0 logs free_start_1.
            Toolbox.Shared.Analytics.CustomEvent(string.Format("free_start_{0}",properties.levelId + 1));
        }
        else
        {
            Toolbox.Shared.Analytics.CustomEvent(string.Format("start_{0}", properties.difficulty.GetNameForEvent()));
        }

        Toolbox.Shared.Analytics.TrackGameScreen(properties.difficulty);

        StartGame();

        // Goals are reset and achievements suppressed for the level; GameResultMainInfo.ShowTips
        // lifts the suppression once results are shown.
        Toolbox.Shared.AchievementManager.Current.ResetLevelGoals();
        Toolbox.Shared.AchievementManager.IsSuppressed = true;
    }

    #endregion lifecycle

    #region protected methods

    protected override void UpdateInfo()
    {
        base.UpdateInfo();

        theTimerLabel.SetText(Util.GetFormattedTime(playTimeInMs, false));

        theMovesLabel.SetText(theMovesMade.ToString());
    }

    protected override void ShowResults()
    {
        base.ShowResults();

        Toolbox.Shared.AchievementManager.Current.AddToGoalValue(AchievementManager.Goal.LevelsFinished, 1);

        Toolbox.Shared.AchievementManager.Current.SetGoalValue(AchievementManager.Goal.LastPlayTime, playTimeInMs);
        Toolbox.Shared.AchievementManager.Current.SetGoalValue(AchievementManager.Goal.LastHintsUsed, theHintsUsed);
        // Stores the extra moves beyond the solution length: 27 moves on a 22-step solution stores
        // 5.
        Toolbox.Shared.AchievementManager.Current.SetGoalValue(AchievementManager.Goal.LastMovesTooMany, theMovesMade-properties.solutionSteps);
        Toolbox.Shared.AchievementManager.Current.SetGoalValue(AchievementManager.Goal.LastDifficulty, (int)properties.difficulty);

        // Persists the full stat set, including assist mode, as the record for this level and
        // difficulty.
        Toolbox.Shared.ContentManager.Active.SetLevelRecord(properties.levelId, properties.difficulty, properties.assistModeEnabled,
            playTimeInMs, theHintsUsed, theSumActiveUsed, theSumTotalsUsed, theMovesMade, theCellExcludesUsed, theLineExcludesUsed);

        Toolbox.Shared.Analytics.TrackGameResultScreen(properties.difficulty);
    }

    protected override void CreateBoard(Board boardData)
    {
        // A new board starts with an empty history, so undo never applies states from a previous
        // board's grid.
        theHistory = new List<string[,]>();

        base.CreateBoard(boardData);
    }

    protected override void OnTargetCellTap(Cell cell)
    {
        // In hint mode target taps are ignored; otherwise the pre-move board is snapshotted before
        // the base handler changes it.
        if (!theHintButton.GetComponent<ToggleButton>().isOn)
        {
            SaveBoardStateToHistory();
            base.OnTargetCellTap(cell);
        }
    }

    protected override void OnCellTap(Cell cell)
    {
        // Hint mode routes the tap to HintCell and records no undo step.
        if (theHintButton.GetComponent<ToggleButton>().isOn)
        {
            HintCell(cell);
        }
        else
        {
            SaveBoardStateToHistory();
            base.OnCellTap(cell);
        }
    }

    protected override void OnCellLongPress(Cell cell)
    {
        if (!theHintButton.GetComponent<ToggleButton>().isOn)
        {
            SaveBoardStateToHistory();
            base.OnCellLongPress(cell);
        }
    }

    /// <summary>
    /// Returns a 2D array of all Cell active states.
    /// </summary>
    /// <returns></returns>
    private string[,] GetBoardState()
    {
        // Grid slots without a Cell component store null, and Undo skips those slots when
        // restoring.
        string[,] state = new string[theGridCells.GetLength(0), theGridCells.GetLength(1)];
        for (int j = 0; j < theGridCells.GetLength(1); j++)
        {
            for (int i = 0; i < theGridCells.GetLength(0); i++)
            {
                Cell actCell = theGridCells[i, j].GetComponent<Cell>();
                state[i, j] = actCell != null ? actCell.activeStateName : null;
            }
        }
        return state;
    }

    private bool CompareBoardStates(string[,] state1, string[,] state2)
    {
        // Different dimensions count as different states; otherwise strings compare by value, and
        // two nulls are equal.
        if (state1.GetLength(0) != state2.GetLength(0) || state1.GetLength(1) != state2.GetLength(1))
        {
            return false;
        }
        for (int j = 0; j < state1.GetLength(1); j++)
        {
            for (int i = 0; i < state1.GetLength(0); i++)
            {
                if (state1[i, j] != state2[i, j])
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Stores the current state.
    /// </summary>
    private void SaveBoardStateToHistory()
    {
        // Do not save state if it is the same as the last state.
        string[,] newState = GetBoardState();
        // Skips consecutive duplicates, so a move that changed nothing does not add an entry
        // identical to the one before it.
        if (theHistory.Count == 0 || !CompareBoardStates(newState, theHistory[theHistory.Count - 1]))
        {
            theHistory.Add(GetBoardState());
        }
    }

    /// <summary>
    /// Double check for duplicate states that may appear if there was a bug when undoing states.
    /// </summary>
    private void TrimHistory()
    {
        if (theHistory.Count > 1 && CompareBoardStates(theHistory[theHistory.Count - 2], theHistory[theHistory.Count - 1]))
        {
            Debug.Log("Removing last entry of history because of duplicate");

            theHistory.RemoveAt(theHistory.Count - 1);
        }
    }

    /// <summary>
    /// Returns true if board state changed or there is nothing to undo.
    /// </summary>
    /// <returns></returns>
    private bool Undo()
    {
        // Empty history returns true, which also ends the retry loop in UndoBoardStateFromHistory.
        if (theHistory.Count > 0)
        {
            string[,] previousState = GetBoardState();

            string[,] lastState = theHistory[theHistory.Count - 1];
            // The entry is popped even if restoring it leaves the board unchanged; the false
            // result then tells the caller to undo again.
            theHistory.RemoveAt(theHistory.Count - 1);

            for (int j = 0; j < theGridCells.GetLength(1); j++)
            {
                for (int i = 0; i < theGridCells.GetLength(0); i++)
                {
                    Cell actCell = theGridCells[i, j].GetComponent<Cell>();
                    if (actCell != null)
                    {
                        actCell.SetState(lastState[i, j]);
                    }
                }
            }

            string[,] currentState = GetBoardState();

            Toolbox.Shared.Analytics.CustomEvent("feature_undo");

            // True only when restoring changed at least one cell's state name.
            return !CompareBoardStates(previousState, currentState);

        }
        else
        {
            return true;
        }
    }

    public override void UndoBoardStateFromHistory()
    {
        // Keeps popping until an undo changes the board or the history runs out. Example: if the
        // top entry equals the current board, the first call returns false and the second restores
        // the entry below it.
        if (!Undo())
        {
            while (!Undo())
            {
            }
        }

        // Assist mode rechecks every cell position for solved lines to lock, and fires
        // OnBoardSolved if the restored board is solved. Expert mode runs CheckSolution from the
        // top-left cell instead.
        if (levelProperties.assistModeEnabled)
        {
            for (int row = 0; row < theRows; row++)
            {
                for (int column = 0; column < theColumns; column++)
                {
                    LockLinesIfSolved(column, row);
                }
            }

            if (IsBoardSolved())
            {
                OnBoardSolved();
            }
        }
        else
        {
            CheckSolution(0, 0);
        }
    }

    #endregion protected methods

    #region private methods

    protected override void CheckTutorialAtStart()
    {
        base.CheckTutorialAtStart();

        // Tutorial handling applies only to free content; levelId is 0-based, so case 0 is the
        // first level.
        if (Toolbox.Shared.ContentManager.Active.isFreeContent)
        {
            int highestLevel = Toolbox.Shared.ContentManager.Active.highestLevel;

            switch (properties.levelId)
            {
                // MainGameLevel 1
                case 0:
                    // Hint and totals buttons stay hidden until highestLevel reaches 4, and the
                    // sum button until it reaches 7. Cases 0 to 3 apply both rules, cases 4 to 6
                    // only the sum rule, and cases 7 and 8 neither.
                    if (highestLevel < 4)
                    {
                        theHintButton.SetActive(false);
                        theTotalsButton.SetActive(false);
                    }

                    if (highestLevel < 7)
                    {
                        theSumButton.SetActive(false);
                    }

                    InfoText.ShowAbove("tutorial_tapping_cells".Localized(), theBoardTransform.gameObject);
                    break;

                // MainGameLevel 2
                case 1:
                    if (highestLevel < 4)
                    {
                        theHintButton.SetActive(false);
                        theTotalsButton.SetActive(false);
                    }

                    if (highestLevel < 7)
                    {
                        theSumButton.SetActive(false);
                    }

                    InfoText.ShowBelow("tutorial_play_time".Localized(), theTimerTutorialPoint.gameObject, true);
                    break;

                // MainGameLevel 3
                case 2:
                    if (highestLevel < 4)
                    {
                        theHintButton.SetActive(false);
                        theTotalsButton.SetActive(false);
                    }

                    if (highestLevel < 7)
                    {
                        theSumButton.SetActive(false);
                    }

                    InfoText.ShowAbove("tutorial_grid".Localized(), theBoardTransform.gameObject, false, 12.0f);
                    break;

                // MainGameLevel 4
                case 3:
                    if (highestLevel < 4)
                    {
                        theHintButton.SetActive(false);
                        theTotalsButton.SetActive(false);
                    }

                    if (highestLevel < 7)
                    {
                        theSumButton.SetActive(false);
                    }
                    // Level id 3 hides buttons but shows no tutorial text.
                    break;

                // MainGameLevel 5
                case 4:
                    if (highestLevel < 7)
                    {
                        theSumButton.SetActive(false);
                    }

                    InfoText.ShowAbove("tutorial_info_hint".Localized(), theHintButton, true, 12.0f, 0.8f);
                    break;

                // MainGameLevel 6
                case 5:
                    if (highestLevel < 7)
                    {
                        theSumButton.SetActive(false);
                    }

                    InfoText.ShowAbove("tutorial_target_sums".Localized(), theTotalsButton, true, 12.0f, 1.0f);
                    break;

                // MainGameLevel 7
                case 6:
                    if (highestLevel < 7)
                    {
                        theSumButton.SetActive(false);
                    }

                    InfoText.ShowAbove("tutorial_exclude".Localized(), theBoardTransform.gameObject, false);
                    break;

                // MainGameLevel 8
                case 7:
                    InfoText.ShowAbove("tutorial_active_sum".Localized(), theSumButton, true, 14.0f, 0.8f);
                    break;

                // MainGameLevel 9
                case 8:
                    InfoText.ShowAbove("tutorial_mark_line".Localized(), theBoardTransform.gameObject, false);
                    break;
            }
        }
    }

    protected override void CheckTutorialAfterBoard()
    {
        base.CheckTutorialAfterBoard();

        // Shown once, after the first finished board of a level that is still in progress,
        // anchored at the progress pointer.
        if (theBoardsFinished == 1 && !theHasFinishedLevel && PlayerPrefs.GetInt("INFO_SEEN_MULTI_BOARD", 0) == 0)
        {
            InfoText.ShowBelow("tutorial_multi_boards".Localized(), theProgressTutorialPoint.gameObject, true);

            PlayerPrefs.SetInt("INFO_SEEN_MULTI_BOARD", 1);
        }
    }

    protected override void StoreGameState(SimpleJSON.JSONNode into)
    {
        base.StoreGameState(into);

        // Adds levelId alongside the fields written by the base class.
        into.Add("levelId", new SimpleJSON.JSONNumber(properties.levelId));
    }

    public override void SaveGameState()
    {
        // Only an unfinished level is saved; a finished level deletes the saved state instead. A
        // null JSON string is stored as an empty string.
        if (!theHasFinishedLevel)
        {
            SimpleJSON.JSONObject saveNode = new SimpleJSON.JSONObject();
            StoreGameState(saveNode);

            PlayerPrefs.SetString("SAVED_GAME_STATE", Util.JSONToString(saveNode) ?? string.Empty);
        }
        else
        {
            DeleteSavedGameState();
        }
    }

    protected override void SubmitResult()
    {
        // Seconds since the Unix epoch, with a fractional part. Numbers use the invariant culture,
        // so their format does not depend on the device locale.
        string date = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds.ToString(CultureInfo.InvariantCulture);
        string content = Toolbox.Shared.ContentManager.Active.id;
        string level = properties.levelId.ToString(CultureInfo.InvariantCulture);
        string difficulty = ((int)properties.difficulty).ToString();
        string time = playTimeInMs.ToString(CultureInfo.InvariantCulture);
        string moves = theMovesMade.ToString(CultureInfo.InvariantCulture);
        string minMoves = properties.solutionSteps.ToString(CultureInfo.InvariantCulture);
        string excludes = theCellExcludesUsed.ToString(CultureInfo.InvariantCulture);
        string hints = theHintsUsed.ToString(CultureInfo.InvariantCulture);
        string retries = Toolbox.Shared.TempData.levelRetries.ToString(CultureInfo.InvariantCulture);
        // first and expert are 1/0 flags; expert is the inverse of assist mode.
        string first = theFirstPlay ? "1" : "0";
        string expert = properties.assistModeEnabled ? "0" : "1";

        // The same values are both signed here and sent as the form fields below.
        string sign = Toolbox.Shared.CommManager.SignData(date, content, level, difficulty, time, moves, minMoves, excludes, hints, retries, first, expert);

        Dictionary<string, string> form = new Dictionary<string, string>
        {
            {"date", date},
            {"content", content},
            {"level", level},
            {"difficulty", difficulty},
            {"time", time},
            {"moves", moves},
            {"minmoves", minMoves},
            {"excludes", excludes},
            {"hints", hints},
            {"retries", retries},
            {"first", first},
            {"expert", expert}
        };

        Toolbox.Shared.CommManager.PostRequest("https://game-server.example", "/game/result", form, null, sign, null, null);
    }

    protected override void OnApplicationPause(bool pause)
    { 
        // Only going into pause saves state and broadcasts Pause to PlayMaker; resuming does
        // nothing here.
        if (pause)
        {
            SaveGameState();
            PlayMakerFSM.BroadcastEvent("Pause");
        }
    }

    #endregion private methods
}
