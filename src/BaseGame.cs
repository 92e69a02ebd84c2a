/*
 * Runs one puzzle level as a sequence of grid boards. For each board it builds the cells on a
 * scaled board transform and turns touch or mouse input into taps, long presses and target-line
 * taps. It checks the grid against the board's solution, then moves on to the next board or
 * scrolls the camera to a result screen. Play time is wall-clock time since a start timestamp
 * minus summed pause intervals, and a reference-counted pause also holds the clock while each
 * board animates in. Awake must run before Start and StartGame, and StartGame restores saved
 * progress before the first board is built and then applies the saved cell states to it.
 * Subclasses fill in the empty virtual hooks such as UpdateInfo, SaveGameState, SubmitResult and
 * the tutorial checks.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

using TouchPhase = UnityEngine.TouchPhase;


/// <summary>
/// Awake fetches this SwipeGesture to disable it and subscribe OnSwipe. It is only enabled again
/// once the result screen has scrolled into view.
/// </summary>
[RequireComponent(typeof(SwipeGesture))]
public class BaseGame : MonoBehaviour
{
    // ---------------------------------------
    // Constants
    // ---------------------------------------

    private const float SCREEN_SCROLL_DURATION = 0.65f;
    /// <summary>
    /// Milliseconds a press must last before it counts as a long press. HandleTouch compares it
    /// with strict greater-than against theLongPressTimerInMs, which Update grows by deltaTime*1000
    /// per frame.
    /// </summary>
    public const int LONG_PRESS_THRESHOLD = 500;



    // ---------------------------------------
    // Variables
    // ---------------------------------------

    private GameObject theCellPrefab;
    /// <summary>
    /// Prefabs loaded from Resources in Awake: target cells, the bottom-right corner cell and the
    /// tap effect spawned by TapAtPosition.
    /// </summary>
    private GameObject theCellTargetPrefab;
    private GameObject theCellCornerPrefab;
    private GameObject theCellTapPrefab;
    /// <summary>
    /// Converts screen positions to world points for cell picking, and is tweened sideways to
    /// switch between the board and the result screen.
    /// </summary>
    private Camera theGameCamera;
    private GameObject theResultInterface;
    /// <summary>
    /// Both are looked up under the interface transform in Awake, so those child names must exist
    /// in the prefab.
    /// </summary>
    protected Transform theTimerTransform;
    protected Transform theProgressTransform;

    /// <summary>
    /// Parent of the timer label, progress bar and swipe icon; LayoutInterface widens its sprite to
    /// match the screen width.
    /// </summary>
    protected RectTransform theInterfaceTransform;

    // Board
    protected readonly string[] TAP_SOUNDS = new string[] { "CellClick1", "CellClick2", "CellClick3" };

    /// <summary>
    /// Parent of every cell object. CreateBoard sets its uniform localScale per board so the whole
    /// grid, targets included, fits inside its rect.
    /// </summary>
    protected RectTransform theBoardTransform;
    protected BaseBoardProgressBar theProgressScript;
    /// <summary>
    /// Counts exclude the extra target row and column, so theGridCells can be one larger than these
    /// in each dimension.
    /// </summary>
    protected int theRows;                  // number of cell rows
    protected int theColumns;               // number of cell columns

    protected LevelPropertiesBase theLevelProperties;

    protected Board theCurrentBoard;
    /// <summary>
    /// Indexed [col, row]. Index theColumns holds the row targets, index theRows holds the column
    /// targets, and [theColumns, theRows] holds the corner cell when both target kinds exist.
    /// </summary>
    protected GameObject[,] theGridCells;
    /// <summary>
    /// Boards not yet shown, taken from the front by NextBoard. It is the same list instance as
    /// theLevelProperties.boardData, so removals change that list too. A count of zero means the
    /// current board is the last one.
    /// </summary>
    protected List<Board> theAllBoardData;
    /// <summary>
    /// Tracked so that HandleTouch never lets a press start on it.
    /// </summary>
    protected GameObject theCornerCell;

    protected TMPro.TextMeshPro theTimerLabel;

    // game
    protected bool theFirstPlay;
    /// <summary>
    /// Step counter advanced by ShowNextEndSequence; here only step 1 does anything (showing
    /// results).
    /// </summary>
    protected int theEndSequenceState;

    /// <summary>
    /// Saved and restored; RestoreGameState uses it to skip that many boards from the front of
    /// theAllBoardData.
    /// </summary>
    protected int theBoardsFinished;        // overall boards solved

    protected int theMovesMade;             // toggle an inactive cell once
    protected int theHintsUsed;             // how often hints has been used
    /// <summary>
    /// These usage counters are persisted by StoreGameState under the keys read back in
    /// RestoreGameState.
    /// </summary>
    protected int theSumActiveUsed;
    protected int theSumTotalsUsed;
    protected int theCellExcludesUsed;
    protected int theLineExcludesUsed;
    /// <summary>
    /// Gates Update and playTimeInMs. StartGame and CreateBoard set it, and BoardSolved clears it
    /// so input stops until the next board is created.
    /// </summary>
    protected bool theGameDidStart;
    protected bool theHasFinishedLevel;     // if current level is completed
    protected bool theHasFinishedBoard;     // if current board is solved

    /// <summary>
    /// Shifted backwards on restore so that playTimeInMs continues from the saved value instead of
    /// from zero.
    /// </summary>
    protected System.DateTime theGameStartTime;
    protected System.DateTime theGameFinishTime;
    /// <summary>
    /// Wall-clock moment the pause count went from 0 to 1; its distance to the resume moment is
    /// added to theTotalPauseTimeInMs.
    /// </summary>
    protected System.DateTime theGamePauseTime;
    /// <summary>
    /// Play time frozen at the last 0-to-1 pause transition; playTimeInMs returns it while paused
    /// or before the game has started.
    /// </summary>
    protected int thePausedPlayTimeInMs;
    /// <summary>
    /// Sum of all completed pause intervals, subtracted from elapsed wall-clock time.
    /// </summary>
    protected int theTotalPauseTimeInMs;
    /// <summary>
    /// Number of outstanding PauseGame(true) calls; the clock runs only while this is zero.
    /// </summary>
    protected int thePauseRefCount;

    /// <summary>
    /// True while a camera tween between board and result screen is running; exposed as
    /// isScrolling.
    /// </summary>
    private bool theScrollingFlag;

    /// <summary>
    /// Reset to 0 when a press begins and counted up in Update; -1 means the long press already
    /// fired and the timer is disarmed until the next press.
    /// </summary>
    private int theLongPressTimerInMs;

    /// <summary>
    /// Counts down from the last cell's appear delay. Input stays off until it reaches zero, and
    /// then BoardDidAppear runs once for the board.
    /// </summary>
    private int theBoardAppearTimerInMs;
    private bool theBoardDidAppear;
    private bool theLongPressDidTrigger;

    /// <summary>
    /// Cell under the finger when the press began; tap and long press act only if the same cell is
    /// still under the finger later, so dragging off cancels.
    /// </summary>
    private GameObject theStartTapCell;

    private GameObject theLevelResultScreen;

    // ---------------------------------------
    // Properties
    // ---------------------------------------

    private float CellDelay
    {
        // Per-cell stagger in seconds, smaller for wider boards; 4 columns give 0.16 / 5 = 0.032
        // s.
        get { return 0.16f / (theColumns + 1); }
    }

    public LevelPropertiesBase levelProperties
    {
        get { return theLevelProperties; }
    }

    /// <summary>
    /// Example: started 10,000 ms ago with 2,000 ms of completed pauses gives 8,000; while paused
    /// the frozen value is returned instead.
    /// </summary>
    public int playTimeInMs 
    {
        get 
        {  
            if (!theGameDidStart)
                return thePausedPlayTimeInMs;

            // Ticks are 100 ns units, so dividing by TicksPerMillisecond converts the elapsed span
            // to milliseconds before subtracting pauses.
            return thePauseRefCount > 0 ? thePausedPlayTimeInMs : (int)((System.DateTime.UtcNow.Ticks - theGameStartTime.Ticks) / System.TimeSpan.TicksPerMillisecond) - theTotalPauseTimeInMs; 
        }
    }

    public int hintsUsed
    {
        get { return theHintsUsed; }
    }

    public int sumActiveUsed 
    {
        get { return theSumActiveUsed; }
    }

    public int sumTotalsUsed
    {
        get { return theSumTotalsUsed; }
    }

    public int cellExcludesUsed
    {
        get { return theCellExcludesUsed; }
    }

    public int movesMade
    {
        get { return theMovesMade; }
    }

    public int boardsFinished
    {
        get { return theBoardsFinished; }
    }

    public bool isScrolling
    {
        get { return theScrollingFlag; }
    }

    public bool isLastBoard
    {
        // True once the current board was taken from the list and none remain, because NextBoard
        // removes each board before creating it.
        get { return theAllBoardData.Count == 0; }
    }

    public Vector3 boardTopLeft
    {
        get
        {
            // Cells are one unit wide in board space, so half a cell scaled by the board's x scale
            // reaches the outer top-left edge of cell [0, 0]. The y offset also uses the x scale,
            // which matches because CreateBoard scales uniformly.
            return theGridCells[0, 0].transform.position + new Vector3(-0.5f, 0.5f, 0f) * theBoardTransform.localScale.x;
        }
    }

    public Vector3 boardBottomRight
    {
        get
        {
            // Uses the last playable cell, not a target cell, so the result spans only the
            // playable grid.
            return theGridCells[theColumns - 1, theRows - 1].transform.position + new Vector3(+0.5f, -0.5f, 0f) * theBoardTransform.localScale.x;
        }
    }



    // ---------------------------------------
    // Game saving serialization
    // ---------------------------------------

    public static JSONNode LoadSavedGameState()
    {
        // Reads the saved JSON string. The key is deleted before the version check, so a save with
        // any version other than 1 is discarded as well.
        JSONNode state = Util.StringToJSON(PlayerPrefs.GetString("SAVED_GAME_STATE"));
        if (!state.IsNull)
        {
            // clear saved state
            PlayerPrefs.DeleteKey("SAVED_GAME_STATE");

            // check version
            if (state["v"].AsInt == 1)
            {
                return state;
            }
        }

        // Callers test IsNull on the result rather than comparing with null.
        return new JSONNull();
    }

    public static void DeleteSavedGameState()
    {
        PlayerPrefs.DeleteKey("SAVED_GAME_STATE");
    }



    // ---------------------------------------
    // Init
    // ---------------------------------------

    protected virtual void Awake()
    {
        // Takes level data from the user's active level; the board list and assist mode flag come
        // from these properties.
        theLevelProperties = Singleton<Toolbox>.Shared.User.GetActiveLevelProperties();

        theHasFinishedLevel = false;
        theEndSequenceState = 0;
        // Later removals from theAllBoardData also remove boards from the level properties list,
        // since both names refer to one list.
        theAllBoardData = theLevelProperties.boardData;

        thePauseRefCount = 0;
        // MinValue marks the timers as unset until StartGame records a real start time.
        theGameStartTime = System.DateTime.MinValue;
        theGameFinishTime = System.DateTime.MinValue;
        theGamePauseTime = System.DateTime.MinValue;
        thePausedPlayTimeInMs = 0;
        theTotalPauseTimeInMs = 0;

        // Registers this game as the active one; OnDestroy clears it again.
        Singleton<Toolbox>.Shared.User.activeGame = this;

        // grab prefab
        theCellPrefab = Resources.Load<GameObject>("Cell");
        theCellTargetPrefab = Resources.Load<GameObject>("TargetCell");
        theCellCornerPrefab = Resources.Load<GameObject>("CornerCell");
        theCellTapPrefab = Resources.Load<GameObject>("CellTap");

        theBoardTransform = transform.Find("Board") as RectTransform;
        theGameCamera = transform.Find("Game Camera").GetComponent<Camera>();
        theResultInterface = Resources.Load<GameObject>("GameFinishedInterface");

        theInterfaceTransform = transform.Find("Interface") as RectTransform;
        theTimerTransform = theInterfaceTransform.Find("TimerLabel");
        theTimerLabel = theTimerTransform.GetComponent<TMPro.TextMeshPro>();
        theProgressTransform = theInterfaceTransform.Find("Level Progression");
        theProgressScript = theProgressTransform.GetComponent<BaseBoardProgressBar>();

        // setup input
        GetComponent<SwipeGesture>().SetEnabled(false);
        // OnSwipe only matters after OnResultsVisible enables the gesture.
        GetComponent<SwipeGesture>().OnSwipe.AddListener(OnSwipe);
    }

    /// <summary>
    /// Runs after Awake has resolved the interface transforms, which LayoutInterface and
    /// InitProgress rely on.
    /// </summary>
    protected virtual void Start()
    {
        // disable ui buttons first
        DisableUIButtons();

        // init layout
        LayoutInterface();
        InitProgress();
        // Draws the info UI once before any board exists; after this, Update refreshes it each
        // frame while the game runs.
        UpdateInfo();

        // Tells state machines listening in the scene that the game view is ready; StartGame is
        // expected to be called after this.
        PlayMakerFSM.BroadcastEvent("GameLoaded");
    }

    /// <summary>
    /// The clock starts now but is paused at once (count 1), so board build-in time is not counted;
    /// Update releases this pause when the board has appeared.
    /// </summary>
    public virtual void StartGame()
    {
        theGameDidStart = true;
        theGameStartTime = System.DateTime.UtcNow;
        PauseGame(true);

        // load board and optional savegame
        JSONArray progress = null;
        // Restoring must happen before NextBoard, because RestoreGameState removes already
        // finished boards so NextBoard builds the board that was in progress.
        if (Singleton<Toolbox>.Shared.TempData.savedGameState != null)
        {
            // load game - restore saved progress            
            progress = RestoreGameState(Singleton<Toolbox>.Shared.TempData.savedGameState);
            Singleton<Toolbox>.Shared.TempData.savedGameState = null;
        }

        // With no current board this creates the front board synchronously, so theGridCells is
        // filled before saved states are applied below.
        NextBoard();

        // apply saved progress
        if (progress != null)
        {
            // Each saved row is one comma-separated string covering every slot, target and corner
            // slots included, because StoreGameState writes the full array.
            for (int r = 0; r < theGridCells.GetLength(1); r++)
            {
                string[] cols = progress[r].Value.Split(',');

                for (int c = 0; c < theGridCells.GetLength(0); c++)
                {
                    // Saved tokens for target and corner slots are passed to those cells too,
                    // including "-" written for slots that had no Cell.
                    theGridCells[c, r].GetComponent<Cell>().ForceState(cols[c]);
                }
            }
        }

        // Saves right away so a restored or new level has a stored state from the start.
        SaveGameState();
        CheckTutorialAtStart();
    }

    public string GetTitle()
    {
        return levelProperties.GetTitle();
    }

    public string GetSubtitle()
    {
        return levelProperties.GetSubtitle();
    }

    /// <summary>
    /// The button carries two button components, and both are switched so that neither reacts while
    /// disabled.
    /// </summary>
    protected void EnableUIButton(Transform button, bool isEnabled)
    {
        button.GetComponent<UnityEngine.UI.Button>().enabled = isEnabled;
        button.GetComponent<DoozyUI.UIButton>().enabled = isEnabled;
    }

    /// <summary>
    /// A fixed 0.5 s lead-in plus the per-cell stagger; with 4 columns, cell 10 appears after 0.5 +
    /// 10 * 0.032 = 0.82 s.
    /// </summary>
    private float GetCellDelay(int cellNum)
    {
        return 0.5f + (CellDelay * cellNum);
    }

    /// <summary>
    /// When the root's width differs from the screen width in units, the root and the interface
    /// sprite are stretched to the screen width.
    /// </summary>
    protected virtual void LayoutInterface()
    {
        float widthInUnits = Util.GetScreenWidthInUnits();
        RectTransform rt = transform as RectTransform;
        if (!Mathf.Approximately(rt.sizeDelta.x, widthInUnits))
        {
            // custom aspect ratio (SCALE_TO_FIT_Y mode)
            rt.sizeDelta = new Vector2(widthInUnits, rt.sizeDelta.y);
            SpriteRenderer iface = theInterfaceTransform.GetComponent<SpriteRenderer>();
            // The sprite width is the screen width minus the interface's left offset, so its right
            // edge stays at the screen edge.
            iface.size = new Vector3(widthInUnits - theInterfaceTransform.offsetMin.x, iface.size.y);
        }
    }


    // ---------------------------------------
    // Board
    // ---------------------------------------

    protected void NextBoard()
    {
        // Two paths: with no current board it takes the next board from the list; otherwise it
        // animates the current board out, and OnBoardAnimOut then calls back here with
        // theCurrentBoard cleared.
        if (theCurrentBoard == null)
        {
            // load next board

            if (!isLastBoard)
            {
                Board boardData = theAllBoardData[0];
                theAllBoardData.RemoveAt(0);
                CreateBoard(boardData);

            }
            else
            {
                // Reached when every board has been used; nothing is created and theCurrentBoard
                // stays null.
                Debug.LogError("[Game] No board data found!");
            }
        }
        else
        {
            RemoveBoardAnimated();
        }
    }

    /// <summary>
    /// Builds all cell objects for one board, then sets the appear timer and the board scale to
    /// fit.
    /// </summary>
    protected virtual void CreateBoard(Board boardData)
    {
        int cellNum = 0;

        theCurrentBoard = boardData;
        theColumns = boardData.columnCount;
        theRows = boardData.rowCount;
        // Example: a 5x4 board with both target kinds gives a [6, 5] array whose extra column and
        // row hold the targets.
        theGridCells = new GameObject[theColumns + (boardData.hasRowTargets ? 1 : 0), theRows + (boardData.hasColumnTargets ? 1 : 0)];
        theHasFinishedBoard = false;

        // create grid and optional targets
        for (int row = 0; row < theRows; row++)
        {
            // row target
            if (boardData.hasRowTargets)
            {
                // cellNum counts in row-major order over target cells as well, so the appear
                // stagger sweeps row by row; each row's target gets the earliest delay of its row.
                CreateCell(theColumns, row, boardData.rowTargets[row], isTarget: true, cellNum: cellNum++);
            }

            // cells
            for (int col = 0; col < theColumns; col++)
            {
                // The cell's initial value comes from the board's own grid, which is indexed [col,
                // row] like theGridCells.
                CreateCell(col, row, boardData.grid[col, row], isTarget: false, cellNum: cellNum++);
            }
        }

        // column targets
        if (boardData.hasColumnTargets)
        {
            for (int col = 0; col < theColumns; col++)
            {
                CreateCell(col, theRows, boardData.columnTargets[col], isTarget: true, cellNum: cellNum++);
            }
        }

        // corner bottom right
        if (boardData.hasRowTargets && boardData.hasColumnTargets)
        {
            theCornerCell = Instantiate(theCellCornerPrefab, theBoardTransform);
            // Matches the position CreateCell would give slot [theColumns, theRows] when both
            // targets exist: theColumns - theColumns/2 = theColumns/2, and theRows/2 - theRows =
            // -theRows/2.
            Vector3 pos = new Vector3(theColumns / 2f, -theRows / 2f, 0);
            theCornerCell.transform.localPosition = pos;

            Cell cell = theCornerCell.GetComponent<Cell>();
            // The corner is only asked to appear with its stagger; it does not get the Init call
            // the other cells get.
            cell.Appear(cellDelay: GetCellDelay(cellNum));
            cellNum++;

            theGridCells[theColumns, theRows] = theCornerCell;
        }

        theGameDidStart = true;
        theBoardDidAppear = false;
        // Uses the delay of the next unused cell number, so input waits until the last cell has
        // started appearing; 4x4 with both targets has 25 cells, so 0.5 + 25 * 0.032 = 1.3 s,
        // which is 1300 ms.
        theBoardAppearTimerInMs = (int)(GetCellDelay(cellNum) * 1000f);

        float minSize = Mathf.Min(theBoardTransform.rect.width, theBoardTransform.rect.height);
        // Fits the whole array into a square of the rect's smaller side; a rect of 8x10 with a 6x5
        // array gives min(8/6, 8/5) = 1.333.
        float size = Mathf.Min(minSize / theGridCells.GetLength(0), minSize / theGridCells.GetLength(1));
        theBoardTransform.localScale = new Vector3(size, size, 1);

        // The board was already removed from the list, so the progress bar gets the count of
        // boards after this one.
        UpdateProgress();
        UpdateInfo();
    }

    /// <summary>
    /// Called once per board from Update, right before the appear pause is released.
    /// </summary>
    protected virtual void BoardDidAppear()
    {
        // placeholder
    }

    /// <summary>
    /// Offsets center the full array, targets included. With 4 columns and no row targets the
    /// offset is 1.5, so columns sit at -1.5..1.5; with row targets it is 2, placing columns at
    /// -2..1 and the target at 2.
    /// </summary>
    private GameObject CreateCell(int col, int row, int value, bool isTarget, int cellNum = 0)
    {
        float centerHOffset = theCurrentBoard.hasRowTargets ? theColumns / 2f : (theColumns - 1) / 2f;
        float centerVOffset = theCurrentBoard.hasColumnTargets ? theRows / 2f : (theRows - 1) / 2f;

        GameObject cellObject = Instantiate(isTarget ? theCellTargetPrefab : theCellPrefab, theBoardTransform);
        Vector3 pos = new Vector3(col - centerHOffset, centerVOffset - row, 0);
        cellObject.transform.localPosition = pos;

        Cell cell = cellObject.GetComponent<Cell>();
        cell.Init(col, row, value, isTarget, cellDelay: GetCellDelay(cellNum));
        // Target and playable cells share the array, so a target's col or row equals theColumns or
        // theRows.
        theGridCells[col, row] = cellObject;

        return cellObject;
    }

    /// <summary>
    /// Every slot holding a Cell starts disappearing 0.02 s after the previous one, starting at 0.1
    /// s.
    /// </summary>
    private void RemoveBoardAnimated()
    {
        int cellNum = 0;
        for (int row = 0; row < theGridCells.GetLength(1); row++)
        {
            for (int col = 0; col < theGridCells.GetLength(0); col++)
            {
                if (theGridCells[col, row] != null)
                {
                    Cell cell = theGridCells[col, row].GetComponent<Cell>();
                    if (cell != null)
                    {
                        cell.Disappear(cellDelay: 0.1f + (cellNum * 0.02f));
                        cellNum++;
                    }
                }
            }
        }

        // Fires 0.3 s after the last disappear delay. Invoke finds the method by its name string,
        // so renaming OnBoardAnimOut silently stops board changes.
        Invoke("OnBoardAnimOut", 0.1f + (cellNum * 0.02f) + 0.3f);

    }

    /// <summary>
    /// Destroys every slot, targets and corner included, and clears theCurrentBoard so the next
    /// NextBoard call loads a new board.
    /// </summary>
    protected void RemoveBoard()
    {
        for (int row = 0; row < theGridCells.GetLength(1); row++)
        {
            for (int col = 0; col < theGridCells.GetLength(0); col++)
            {
                Destroy(theGridCells[col, row]);
            }
        }
        theCurrentBoard = null;
    }

    /// <summary>
    /// Completes the animated path of NextBoard: destroys the old cells, then builds the front
    /// board from the list.
    /// </summary>
    private void OnBoardAnimOut()
    {
        RemoveBoard();
        NextBoard();
    }



    // ---------------------------------------
    // update logic
    // ---------------------------------------

    protected virtual void Update()
    {
        // A timeScale of zero freezes the appear timer, input and the long-press timer together.
        if (Time.timeScale > 0 && theGameDidStart)
        {
            // Keeps counting below zero after the board has appeared; only the first crossing
            // triggers the appear step.
            theBoardAppearTimerInMs -= (int)(Time.deltaTime * 1000);
            if (!theBoardDidAppear && theBoardAppearTimerInMs <= 0)
            {
                theBoardDidAppear = true;
                BoardDidAppear();

                // Releases the pause from StartGame, or the one IsBoardSolved took when the
                // previous board was solved, so time between boards is not counted.
                PauseGame(false);
            }

            // Input is ignored until the board has appeared and after the board or level is
            // finished.
            if (theBoardDidAppear && !theHasFinishedLevel && !theHasFinishedBoard)
            {
                // mouse handling
                
                if (Input.touchCount > 0)
                {
                    // track touch finger id
                    foreach (var touch in Input.touches)
                    {
                        HandleTouch(touch.fingerId, touch.position, touch.phase);
                    }
                }
                else
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // The mouse uses a fixed id of 10; HandleTouch does not look at the id, so
                        // all fingers share the one tap and long-press state.
                        HandleTouch(10, Input.mousePosition, UnityEngine.TouchPhase.Began);
                    }

                    if (Input.GetMouseButton(0))
                    {
                        // Moved is sent every frame the button is held, including the frame it
                        // went down, so mouse presses also reach the long-press check.
                        HandleTouch(10, Input.mousePosition, UnityEngine.TouchPhase.Moved);
                    }

                    if (Input.GetMouseButtonUp(0))
                    {
                        HandleTouch(10, Input.mousePosition, UnityEngine.TouchPhase.Ended);
                    }
                }
                

                // long press detection
                if (theLongPressTimerInMs > -1)
                {
                    theLongPressTimerInMs += (int)(Time.deltaTime * 1000);
                }
            }

            // update UI
            UpdateInfo();
        }
    }

    protected virtual void UpdateInfo()
    {
    }



    // ---------------------------------------
    // progress
    // ---------------------------------------

    protected virtual void InitProgress()
    {
        // Called from Start before any board is removed, so it receives the full board count.
        theProgressScript.SetBoardAmount(theAllBoardData.Count);
    }

    protected virtual void UpdateProgress()
    {     
        theProgressScript.SetBoardsLeft(theAllBoardData.Count);
    }


    // ---------------------------------------
    // input
    // ---------------------------------------

    private void HandleTouch(int touchFingerId, Vector3 touchPosition, TouchPhase touchPhase)
    {
        // A small state machine per press: Began records the start cell and arms the timer, Moved
        // or Stationary may fire a long press, and Ended may fire a tap.
        switch (touchPhase)
        {
            case UnityEngine.TouchPhase.Began:
                theStartTapCell = null;
                theLongPressTimerInMs = 0;
                theLongPressDidTrigger = false;

                Cell cell = GetCellByPosition(touchPosition);
                // The corner cell never becomes the start cell, so it can be neither tapped nor
                // long-pressed.
                if (null != cell && cell.gameObject != theCornerCell)
                {
                    theStartTapCell = cell.gameObject;
                }
                break;

            case UnityEngine.TouchPhase.Ended:
                // restore original target values
                ShowOriginalTargetValues();

                cell = GetCellByPosition(touchPosition);
                // The release must be over the same object the press began on; releasing elsewhere
                // does nothing.
                if (cell != null && theStartTapCell == cell.gameObject)
                {
                    // Target taps fire even after a long press, but a playable cell's tap is
                    // suppressed once its long press has fired.
                    if (cell.isTarget)
                        OnTargetCellTap(cell);
                    else
                        if (!theLongPressDidTrigger)
                            OnCellTap(cell);
                }
                break;

            case UnityEngine.TouchPhase.Stationary:
            case UnityEngine.TouchPhase.Moved:
                // Setting the timer to -1 makes the long press fire at most once per press.
                if (theLongPressTimerInMs > LONG_PRESS_THRESHOLD)
                {
                    theLongPressTimerInMs = -1;
                    theLongPressDidTrigger = true;

                    cell = GetCellByPosition(touchPosition);
                    // A long press on a target cell only disarms the timer; the release then still
                    // counts as a target tap.
                    if (null != cell && theStartTapCell == cell.gameObject && !cell.isTarget)
                    {
                        OnCellLongPress(cell);
                    }
                }

                break;
        }
    }

    protected void TapAtPosition(Vector3 position)
    {
        // The inverse of the board scale cancels the parent scale; a board scale of 1.333 gives
        // the effect a local scale of 0.75.
        float s = 1 / theBoardTransform.localScale.x;   // isolate the board scale of parent so the tap cell looks proper

        GameObject go = Instantiate(theCellTapPrefab, theBoardTransform);
        go.transform.position = position;
        go.transform.localScale = new Vector3(s, s, s);
    }

    /// <summary>
    /// Takes a screen position and returns null when the point lies over an info box or hits no
    /// collider, or when the hit object has no Cell.
    /// </summary>
    private Cell GetCellByPosition(Vector3 position)
    {
        Cell cell = null;

        if (!InfoText.IsPointOnInfoBox(position))
        {
            Vector3 worldPoint = theGameCamera.ScreenToWorldPoint(position);
            // A zero direction and zero distance make the 2D raycast return the collider that
            // contains the point itself.
            RaycastHit2D hit = Physics2D.Raycast(new Vector2(worldPoint.x, worldPoint.y), Vector2.zero, 0f);
            if (hit.collider != null)
            {
                cell = hit.transform.GetComponent<Cell>();
            }
        }

        return cell;
    }

    /// <summary>
    /// A target at column theColumns marks its row, one at row theRows marks its column; in that
    /// line only idle cells are made inactive.
    /// </summary>
    protected virtual void OnTargetCellTap(Cell cell)
    {
        // find all cells in line and inactivate them
        bool didInactivateSomething = false;

        if (cell.col == theColumns)
        {
            for (int col = 0; col < theColumns; col++)
            {
                Cell c = theGridCells[col, cell.row].GetComponent<Cell>();
                if (c.isIdle)
                {
                    c.Inactivate();
                    didInactivateSomething = true;
                    // Every excluded cell counts once here, while the whole line action counts
                    // once in theLineExcludesUsed below.
                    theCellExcludesUsed++;
                   
                }
            }
        }
        else if (cell.row == theRows)
        {
            for (int row = 0; row < theRows; row++)
            {
                Cell c = theGridCells[cell.col, row].GetComponent<Cell>();
                if (c.isIdle)
                {
                    c.Inactivate();
                    didInactivateSomething = true;
                    theCellExcludesUsed++;
                }
            }
        }

        // Feedback, analytics and the line counter happen only if at least one cell changed.
        if (didInactivateSomething)
        {
            Singleton<Toolbox>.Shared.Analytics.CustomEvent("feature_target_mark");

            TapAtPosition(cell.transform.position);
            Singleton<Toolbox>.Shared.Audio.PlayRandom(TAP_SOUNDS);

            theLineExcludesUsed++;
        }
    }

    /// <summary>
    /// Toggle reports whether the state changed; only then are sound, move count, solution check
    /// and the tap effect run.
    /// </summary>
    protected virtual void OnCellTap(Cell cell)
    {
        if (cell.Toggle())
        {
            Singleton<Toolbox>.Shared.Audio.PlayRandom(TAP_SOUNDS);

            // Only changes that leave the cell active count as moves.
            if (cell.isActive)
            {
                // count only moves that activate cell
                theMovesMade++;
            }

            CheckSolution(cell.col, cell.row);
            UpdateInfo();

            TapAtPosition(cell.transform.position);          
        }
    }

    /// <summary>
    /// Idle or active cells are made inactive, and inactive cells are toggled.
    /// </summary>
    protected virtual void OnCellLongPress(Cell cell)
    {
        // Captured before the state changes, because afterwards isInactive no longer tells which
        // branch ran.
        bool did_toggle = cell.isInactive;

        // underactive or active cells goes inactive, inactive activates
        if ((cell.isIdle || cell.isActive) && cell.Inactivate() || cell.isInactive && cell.Toggle())
        {
            Singleton<Toolbox>.Shared.Audio.PlayRandom(TAP_SOUNDS);
            // Each successful long press counts as a cell exclusion, including one that toggled an
            // inactive cell.
            theCellExcludesUsed++;

            if (did_toggle)
            {
                theMovesMade++;
            }

            CheckSolution(cell.col, cell.row);
            UpdateInfo();

            TapAtPosition(cell.transform.position);
            Singleton<Toolbox>.Shared.Vibration.Vibrate(Vibration.Light);
        }
    }



    /// <summary>
    /// Compares every playable cell with the solution; target cells are not checked. On success it
    /// also sets theHasFinishedBoard and pauses the clock, so it changes state rather than only
    /// answering.
    /// </summary>
    protected bool IsBoardSolved()
    {
        for (int col = 0; col < theColumns; col++)
        {
            for (int row = 0; row < theRows; row++)
            {
                Cell cell = theGridCells[col, row].GetComponent<Cell>();
                if (!IsCellSolution(cell.col, cell.row))
                {
                    return false;
                }
            }
        }

        theHasFinishedBoard = true;
        PauseGame(true);
        return true;
    }

    /// <summary>
    /// The solution entry is a bool, so any cell that is not active matches a false entry.
    /// </summary>
    protected bool IsCellSolution(int col, int row)
    {
        bool cellIsActive = theGridCells[col, row].GetComponent<Cell>().isActive;
        return cellIsActive == theCurrentBoard.solution[col, row];
    }



    // ---------------------------------------
    // board/level complete logic
    // ---------------------------------------

    protected virtual void DisableUIButtons()
    {
    }

    /// <summary>
    /// Stops input by clearing theGameDidStart; playTimeInMs then returns the value frozen when
    /// IsBoardSolved paused.
    /// </summary>
    protected virtual void BoardSolved()
    {
        DisableUIButtons();
        theBoardsFinished++;
        theGameDidStart = false;

        Singleton<Toolbox>.Shared.Audio.Play("FinishLevel");

        // On the final board three heavy vibrations go off at 0, 0.2 and 0.4 s, timed without time
        // scaling.
        if (isLastBoard)
        {
            // every particle burst of sparkles is accompanied by a vibration
            for (int i = 0; i < 3; i++)
            {
                Singleton<Toolbox>.Shared.DelayedCallUnscaled(i * 0.2f, () => { Singleton<Toolbox>.Shared.Vibration.Vibrate(Vibration.Heavy); });
            }
        }

    }

    /// <summary>
    /// Kept apart from OnBoardDidSolve so each can be overridden on its own.
    /// </summary>
    protected virtual void OnBoardSolved()
    {
        OnBoardDidSolve();
    }

    protected virtual void OnBoardDidSolve()
    {
        // The last board finishes the level: it counts the level as played, deletes the saved
        // state, starts the end sequence and submits the result. Any other board animates out to
        // the next one.
        if (isLastBoard)
        {
            theHasFinishedLevel = true;

            Singleton<Toolbox>.Shared.TempData.levelsPlayed++;

            DeleteSavedGameState();

            // show results
            ShowNextEndSequence();

            SubmitResult();
        }
        else
        {
            NextBoard();
        }

        // Runs after both paths, so it sees the updated board count or finished flag.
        CheckTutorialAfterBoard();
    }

    /// <summary>
    /// Does nothing once the board is finished. Assist mode locks each completed row or column at
    /// once; otherwise the whole array is locked in a staggered sweep when the board is solved.
    /// </summary>
    protected virtual void CheckSolution(int col, int row)
    {
        if (!theHasFinishedBoard)
        {
            if (levelProperties.assistModeEnabled)
            {
                // check for assist mode - lock lines if matching
                bool justSolved = LockLinesIfSolved(col, row);

                // Line locking runs first, so the final move's lines are locked before the
                // board-solved flow starts.
                if (IsBoardSolved())
                {
                    BoardSolved();
                    OnBoardSolved();
                    // Clearing the flag stops the line-solve sound and vibration from playing over
                    // the board-finished feedback.
                    justSolved = false; // board solved will also show feedback
                }

                if (justSolved)
                {
                    Singleton<Toolbox>.Shared.Audio.Play("Solve");
                    Singleton<Toolbox>.Shared.Vibration.Vibrate(Vibration.Light);
                }
            }
            else
            {
                if (IsBoardSolved())
                {
                    // clear all targets with a little delay for a nice visual feedback
                    int cellNum = 0;
                    // Locks every slot row by row with the cell stagger; with 4 columns and both
                    // targets (5x5 slots) the last lock starts at 24 * 0.032 = 0.768 s.
                    for (int row2 = 0; row2 < theGridCells.GetLength(1); row2++)
                    {
                        for (int col2 = 0; col2 < theGridCells.GetLength(0); col2++)
                        {
                            // Every slot must hold a Cell here, the corner included, or
                            // GetComponent returns null.
                            theGridCells[col2, row2].GetComponent<Cell>().LockWithDelay(cellNum * CellDelay);
                            cellNum++;
                        }
                    }

                    BoardSolved();
                    // Delayed in scaled time until just after the last lock, 0.8 s in the example
                    // above.
                    Singleton<Toolbox>.Shared.DelayedCallScaled(cellNum * CellDelay, OnBoardSolved);
                }
            }
        }
    }

    /// <summary>
    /// Checks only the row and the column through the changed cell, each only if the board has
    /// targets for it. It returns true if either line was locked, and lines that were already
    /// locked are locked again.
    /// </summary>
    protected bool LockLinesIfSolved(int col, int row)
    {
        bool lockAll;
        bool lockedSomething = false;

        if (theCurrentBoard.hasRowTargets)
        {
            lockAll = true;
            for (int col_i = 0; col_i < theColumns; col_i++)
            {
                if (!IsCellSolution(col_i, row))
                {
                    lockAll = false;
                    break;
                }
            }
            if (lockAll)
            {
                LockRow(row);
                lockedSomething = true;
            }
        }

        if (theCurrentBoard.hasColumnTargets)
        {
            lockAll = true;
            for (int row_i = 0; row_i < theRows; row_i++)
            {
                if (!IsCellSolution(col, row_i))
                {
                    lockAll = false;
                    break;
                }
            }
            if (lockAll)
            {
                LockColumn(col);
                lockedSomething = true;
            }
        }

        return lockedSomething;
    }

    /// <summary>
    /// Runs over the full array width, so the row's target cell is locked too.
    /// </summary>
    private void LockRow(int row)
    {
        for (int col = 0; col < theGridCells.GetLength(0); col++)
        {
            theGridCells[col, row].GetComponent<Cell>().Lock();
        }
    }

    /// <summary>
    /// Runs over the full array height, so the column's target cell is locked too.
    /// </summary>
    private void LockColumn(int col)
    {
        for (int row = 0; row < theGridCells.GetLength(1); row++)
        {
            theGridCells[col, row].GetComponent<Cell>().Lock();
        }
    }



    // ---------------------------------------
    // level/game result screens
    // ---------------------------------------

    protected virtual void ShowNextEndSequence()
    {
        // Each call moves one step on; with only step 1 handled here, later calls do nothing
        // unless a subclass overrides this.
        theEndSequenceState++;
        switch (theEndSequenceState)
        {
            case 1:
                ShowResults();
                break;
        }
    }

    protected virtual void ShowResults()
    {  
        theProgressScript.SetCompleted();
        // Adds this level's play time and the sum of all assist uses to the achievement goals; 2
        // hints, 1 active sum and 3 total sums add 6.
        Singleton<Toolbox>.Shared.AchievementManager.Current.AddToGoalValue(AchievementManager.Goal.TotalPlayTime, playTimeInMs);
        Singleton<Toolbox>.Shared.AchievementManager.Current.AddToGoalValue(AchievementManager.Goal.AssistsUsed, theHintsUsed + theSumActiveUsed + theSumTotalsUsed);

        Util.ShowNote("note_level_finish".Localized(), blinkSymbol: true);

        InfoText.HideAll();

        // visual fx
        PlayMakerFSM.BroadcastEvent("GameFinished");

        // animate screen results to the center
        RectTransform rt = transform as RectTransform;

        // prepare screen
        theLevelResultScreen = CreateLevelResultScreen();

        // slide right
        theScrollingFlag = true;
        // The result screen sits one root width to the right, so moving the camera x to that width
        // centers it. The 1.2 s delay comes first, and the completion handler is found by name on
        // this object.
        iTween.MoveTo(theGameCamera.gameObject, iTween.Hash("x", rt.sizeDelta.x, "time", SCREEN_SCROLL_DURATION, "delay", 1.2f, "easeType", iTween.EaseType.linear, "onComplete", "OnResultsVisible", "onCompleteTarget", gameObject));
    }

    /// <summary>
    /// Runs when the slide-in tween ends; it passes EndGameShowGame to the result screen as its way
    /// back to the board.
    /// </summary>
    private void OnResultsVisible()
    {
        // activate result screen functions
        theLevelResultScreen.GetComponent<LevelResultScreen>().ShowResults(EndGameShowGame);
        // Swiping becomes possible only from here on, so OnSwipe cannot scroll during play.
        GetComponent<SwipeGesture>().SetEnabled(true);
        theScrollingFlag = false;

        // activate swipe icon
        GameObject icon = theInterfaceTransform.FindChildren("Swipe icon results")[0].gameObject;
        icon.SetActive(true);
        // Adds a listener on each call, so the icon gets one listener per finished level.
        icon.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(EndGameShowResult);
    }

    /// <summary>
    /// Instantiates the result interface under the root, sized to the root width and offset one
    /// width to the right of the board view.
    /// </summary>
    protected virtual GameObject CreateLevelResultScreen()
    {
        if (theResultInterface == null)
        {
            Debug.LogError("[BaseGame] ResultInterface resource not set!");
        }

        RectTransform rt = transform as RectTransform;
        GameObject screen = Instantiate(theResultInterface, rt);
        screen.GetComponent<RectTransform>().sizeDelta = new Vector2(rt.sizeDelta.x, 0);
        SpriteRenderer renderer = screen.GetComponent<SpriteRenderer>();
        renderer.size = new Vector3(rt.sizeDelta.x, renderer.size.y);

        ((RectTransform)screen.transform).offsetMin = new Vector2(rt.sizeDelta.x, 0);
        ((RectTransform)screen.transform).offsetMax = new Vector2(rt.sizeDelta.x, 0);

        // The screen receives this game so it can read results such as play time and counters.
        screen.GetComponent<LevelResultScreen>().Set(this);
        return screen;
    }


    // ---------------------------------------
    // game controls
    // ---------------------------------------

    protected virtual void CheckTutorialAtStart()
    {

    }


    /// <summary>
    /// Called after every solved board, after NextBoard or the end sequence has started.
    /// </summary>
    protected virtual void CheckTutorialAfterBoard()
    {

    }

    public virtual void OnHintTap()
    {
        // placeholder
    }

    /// <summary>
    /// Puts each line's total on its target cell until the next release, when
    /// ShowOriginalTargetValues restores it. It does nothing after the board or level is finished.
    /// </summary>
    public virtual void OnShowTotalSums()
    {
        if (!theHasFinishedBoard && !theHasFinishedLevel)
        {
            if (theCurrentBoard.hasRowTargets)
            {
                for (int row = 0; row < theCurrentBoard.rowCount; row++)
                {
                    theGridCells[theColumns, row].GetComponent<Cell>().ShowTemporaryTargetValue(theCurrentBoard.GetRowTotal(row));
                }
            }

            if (theCurrentBoard.hasColumnTargets)
            {
                for (int col = 0; col < theCurrentBoard.columnCount; col++)
                {
                    theGridCells[col, theRows].GetComponent<Cell>().ShowTemporaryTargetValue(theCurrentBoard.GetColTotal(col));
                }
            }

            // Counted per use, not per line shown; it feeds the assist total in ShowResults.
            theSumTotalsUsed++;

            Singleton<Toolbox>.Shared.Analytics.CustomEvent("feature_sum_total");
        }
    }

    /// <summary>
    /// Sums activeVal across each line's playable cells and shows it on that line's target; cells
    /// reporting 3, 0 and 2 show 5.
    /// </summary>
    public virtual void OnShowActiveSums()
    {
        if (!theHasFinishedBoard && !theHasFinishedLevel)
        {
            if (theCurrentBoard.hasRowTargets)
            {
                for (int row = 0; row < theCurrentBoard.rowCount; row++)
                {
                    int activeSum = 0;
                    for (int col = 0; col < theCurrentBoard.columnCount; col++)
                    {
                        activeSum += theGridCells[col, row].GetComponent<Cell>().activeVal;
                    }
                    theGridCells[theColumns, row].GetComponent<Cell>().ShowTemporaryTargetValue(activeSum);
                }
            }

            if (theCurrentBoard.hasColumnTargets)
            {
                for (int col = 0; col < theCurrentBoard.columnCount; col++)
                {
                    int activeSum = 0;
                    for (int row = 0; row < theCurrentBoard.rowCount; row++)
                    {
                        activeSum += theGridCells[col, row].GetComponent<Cell>().activeVal;
                    }
                    theGridCells[col, theRows].GetComponent<Cell>().ShowTemporaryTargetValue(activeSum);
                }
            }

            // Counted once per call, like theSumTotalsUsed.
            theSumActiveUsed++;

            Singleton<Toolbox>.Shared.Analytics.CustomEvent("feature_sum_active");
        }
    }

    /// <summary>
    /// Guarded because a release can arrive while no board exists, between RemoveBoard and
    /// CreateBoard.
    /// </summary>
    private void ShowOriginalTargetValues()
    {
        if (theCurrentBoard != null)
        {
            if (theCurrentBoard.hasRowTargets)
            {
                for (int row = 0; row < theCurrentBoard.rowCount; row++)
                {
                    theGridCells[theColumns, row].GetComponent<Cell>().ShowOriginalTargetValue();
                }
            }

            if (theCurrentBoard.hasColumnTargets)
            {
                for (int col = 0; col < theCurrentBoard.columnCount; col++)
                {
                    theGridCells[col, theRows].GetComponent<Cell>().ShowOriginalTargetValue();
                }
            }
        }
    }


    /// <summary>
    /// Called from outside this class; overridden by games that keep a move history.
    /// </summary>
    public virtual void UndoBoardStateFromHistory()
    {
        // placeholder
    }


    // ---------------------------------------
    // Game saving serialization
    // ---------------------------------------

    protected virtual JSONArray RestoreGameState(JSONNode from)
    {
        // Moves the start time back by the saved play time, so an in-progress save at 90,000 ms
        // continues counting from 90 s.
        thePausedPlayTimeInMs = from["time"].AsInt;
        theGameStartTime = System.DateTime.UtcNow.AddMilliseconds(-thePausedPlayTimeInMs);
        // Pauses from before the save are already excluded from the saved time, so the sum
        // restarts at zero.
        theTotalPauseTimeInMs = 0;

        theBoardsFinished = from["boards"].AsInt;

        theMovesMade = from["moves"].AsInt;
        theHintsUsed = from["hints"].AsInt;
        theSumActiveUsed = from["sumactive"].AsInt;
        theSumTotalsUsed = from["sumtotals"].AsInt;
        theCellExcludesUsed = from["cellexcl"].AsInt;
        theLineExcludesUsed = from["lineexcl"].AsInt;

        // Keeps the current retry count when the save has no retries entry.
        Singleton<Toolbox>.Shared.TempData.levelRetries = !string.IsNullOrEmpty(from["retries"].Value) ? from["retries"].AsInt : Singleton<Toolbox>.Shared.TempData.levelRetries;

        // Drops the finished boards so NextBoard resumes on the board in progress; if the save
        // lists more boards than remain, RemoveAt throws.
        for (int i = 0; i < theBoardsFinished; i++)
        {
            theAllBoardData.RemoveAt(0);
        }

        return from["grid"].AsArray;
    }

    /// <summary>
    /// Version 1 matches the check in LoadSavedGameState. Difficulty and assist flags are written
    /// but not read back in RestoreGameState.
    /// </summary>
    protected virtual void StoreGameState(JSONNode into)
    {
        into.Add("v", new JSONNumber(1));
        into.Add("diff", new JSONNumber((int)Singleton<Toolbox>.Shared.TempData.selectedDiff));
        into.Add("assist", new JSONBool(Singleton<Toolbox>.Shared.TempData.assistMode));

        // Read through playTimeInMs, so pauses are already excluded.
        into.Add("time", new JSONNumber(playTimeInMs));    
        
        into.Add("boards", new JSONNumber(theBoardsFinished));

        into.Add("moves", new JSONNumber(theMovesMade));
        into.Add("hints", new JSONNumber(theHintsUsed));
        into.Add("sumactive", new JSONNumber(theSumActiveUsed));
        into.Add("sumtotals", new JSONNumber(theSumTotalsUsed));
        into.Add("cellexcl", new JSONNumber(theCellExcludesUsed));
        into.Add("lineexcl", new JSONNumber(theLineExcludesUsed));

        into.Add("retries", new JSONNumber(Singleton<Toolbox>.Shared.TempData.levelRetries));

        // One string per array row, such as "a,b,-", covering target and corner slots so StartGame
        // can apply states by index.
        JSONArray grid = new JSONArray();

        for (int r = 0; r < theGridCells.GetLength(1); r++)
        {
            List<string> row = new List<string>();
            for (int c = 0; c < theGridCells.GetLength(0); c++)
            {
                GameObject go = theGridCells[c, r];
                Cell cell = go != null ? go.GetComponent<Cell>() : null;

                // "-" stands for an empty slot or an object without a Cell; StartGame passes it to
                // ForceState like any other token.
                row.Add(cell != null ? cell.activeStateName : "-");
            }

            grid.Add(string.Join(",", row.ToArray()));
        }

        into.Add("grid", grid);
    }


    /// <summary>
    /// Called by StartGame after a board is set up; subclasses decide where the state is stored.
    /// </summary>
    public virtual void SaveGameState()
    {
        // placeholder
    }


    // ---------------------------------------
    // swipe and scroll
    // ---------------------------------------

    public void EndGameShowResult()
    {
        // Slides the camera to the result screen; the flag stays set until the completion handler,
        // found by name, clears it.
        theScrollingFlag = true;
        RectTransform rt = transform as RectTransform;
        iTween.MoveTo(theGameCamera.gameObject, iTween.Hash("x", rt.sizeDelta.x, "time", SCREEN_SCROLL_DURATION, "easeType", iTween.EaseType.linear, "onComplete", "OnEndGameShowResultComplete", "onCompleteTarget", gameObject));
    }

    void OnEndGameShowResultComplete() 
    {
        theScrollingFlag = false;
    }

    public void EndGameShowGame()
    {
        theScrollingFlag = true;
        // Slides the camera back to x = 0, where the board view sits.
        iTween.MoveTo(theGameCamera.gameObject, iTween.Hash("x", 0, "time", SCREEN_SCROLL_DURATION, "easeType", iTween.EaseType.linear, "onComplete", "OnEndGameShowGameComplete", "onCompleteTarget", gameObject));
    }

    public void OnEndGameShowGameComplete()
    {
        theScrollingFlag = false;
    }

    /// <summary>
    /// Lets outside code stop swipe scrolling, for example while another screen covers the game.
    /// </summary>
    public void DisableSwipeGesture()
    {
        GetComponent<SwipeGesture>().SetEnabled(false);
    }


    // ---------------------------------------
    // Game logic
    // ---------------------------------------

    protected virtual void SubmitResult()
    {
        // placeholder
    }


    // ---------------------------------------
    // Life cycle events
    // ---------------------------------------

    protected void PauseGame(bool pauseStatus)
    {
        // Read before the count changes, because playTimeInMs depends on the count.
        int oldPlayTimeInMs = playTimeInMs;

        thePauseRefCount += pauseStatus ? 1 : -1;
        // Only the 0-to-1 transition freezes time; nested pauses do not touch the frozen value.
        // Example: pausing at 12,000 ms and resuming 3 s later adds 3,000 to the pause total, so
        // play time resumes at 12,000.
        if (thePauseRefCount == 1 && pauseStatus)
        {
            thePausedPlayTimeInMs = oldPlayTimeInMs;
            theGamePauseTime = System.DateTime.UtcNow;

        }
        else if (thePauseRefCount == 0 && !pauseStatus)
        {
            theTotalPauseTimeInMs += (int)((System.DateTime.UtcNow.Ticks - theGamePauseTime.Ticks) / System.TimeSpan.TicksPerMillisecond);
        }

        // An unmatched resume takes the count to -1, which skips the add above and is clamped back
        // to zero here.
        if (thePauseRefCount < 0)
        {
            thePauseRefCount = 0;
        }
    }

    /// <summary>
    /// Public entry for outside pause requests; calls must be paired, because the pause is
    /// reference counted.
    /// </summary>
    public virtual void OnPause(bool pauseStatus)
    {
        PauseGame(pauseStatus);
    }



    // ---------------------------------------
    // Input events
    // ---------------------------------------

    private void OnSwipe(SwipeDirection direction)
    {
        // A left swipe shows the results and a right swipe shows the board; other directions are
        // ignored.
        switch (direction)
        {
            case SwipeDirection.Left:
                EndGameShowResult();
                break;
            case SwipeDirection.Right:
                EndGameShowGame();
                break;
        }
    }



    // ---------------------------------------
    // Life cycle 
    // ---------------------------------------

    protected virtual void OnApplicationPause(bool pause)
    {
        // placeholder
    }

    /// <summary>
    /// Hides any open info boxes and, when the toolbox still exists, removes this game as the
    /// active game.
    /// </summary>
    private void OnDestroy()
    {
        InfoText.HideAll();

        // might be destroyed when user returns to menu
        if (Singleton<Toolbox>.Shared != null)
        {
            Singleton<Toolbox>.Shared.User.activeGame = null;
        }
    }
}
