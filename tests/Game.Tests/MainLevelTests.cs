/*
 * Plays free and premium levels with text commands, reading cells, boards and counters from the
 * active game by reflection. The tests cover taps, holds and target taps, assist, hints, totals
 * and sums, undo, multi-board levels and pause-resume. They also cover the finish screen, ticket
 * payment, and the Board, Cell and LevelRecord classes used directly. Tests that need later levels
 * first finish the earlier free levels and restart.
 */
using System.Threading;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class MainLevelTests : GameTest
{
    /// <summary>
    /// Returns the Cell at the given column and row of the active game's grid.
    /// </summary>
    private Cell C(int col, int row) => Get<GameObject[,]>(Game, "theGridCells")[col, row].GetComponent<Cell>();

    [Fact] // level 1: 3 7 >10 / 1 4 >1 / >4 >7
    public void TapHoldAndTargetTapChangeCellsAndCountKeptMoves()
    {
        Assert.Contains("TimerLabel: 00:00", Play("0 1"));
        // A tap makes an idle cell active, and a second tap returns it to idle. A hold makes a
        // cell inactive.
        Run("tap 0 0");
        Assert.True(C(0, 0).isActive);
        Run("tap 0 0");
        Assert.True(C(0, 0).isIdle);
        Run("hold 1 1");
        Assert.True(C(1, 1).isInactive);
        // Tapping row 1's target cell also changes its row, here making the untouched (0,1)
        // inactive.
        Run("tap 1 0");
        Run("tap 2 1");
        Assert.True(C(0, 1).isInactive && C(1, 0).isActive && C(0, 0).isIdle);
        Assert.Contains("MovesLabel: 3", Run("hold 0 1"));
        string s = Run("hold 1 0");
        Assert.True(C(0, 1).isActive && C(1, 0).isInactive);
        Assert.Contains("MovesLabel: 3", s);
        // Sleeps over a second of real time so the timer moves past 00:00.
        Thread.Sleep(1100);
        Assert.DoesNotContain("TimerLabel: 00:00", Run("screen"));
    }

    [Fact]
    public void SolvedBoardLocksAndTheNextBoardComesInWithItsTipOnce()
    {
        FinishFreeLevels(2);
        Play("2 1");
        Board first = CurrentBoard;
        // The solved board locks, shown by the starred [9], and its cells refuse Toggle.
        Assert.Contains("[9]*", SolveBoard());
        Assert.False(C(2, 0).Toggle());
        // The second of two boards comes in with the multi-board tip. PlayerPrefs marks the tip as
        // seen, so it shows only once.
        string s = Run("wait 2");
        Assert.NotSame(first, CurrentBoard);
        Assert.Contains("Label: 1/2", s);
        Assert.Contains("more than one board", s);
        Assert.Equal(1, PlayerPrefs.GetInt("INFO_SEEN_MULTI_BOARD"));
        SolveBoard();
        Assert.Contains("Label: 2/2", Run("wait 3"));
    }

    [Fact]
    public void AssistLocksAMatchingLineAtOnce()
    {
        AndroidJavaObject.Vibrations.Clear();
        Play("0 1 assist");
        Toolbox.Shared.Audio.played.Clear();
        // Row 0 is 3 and 7 with target 10. The 3 alone doesn't match, but 3 + 7 = 10 locks both
        // cells with a sound and a vibration.
        Run("tap 0 0");
        Assert.DoesNotContain("Solve", Toolbox.Shared.Audio.played);
        Assert.Contains("[3]*  [7]*", Run("tap 1 0"));
        Assert.Contains("Solve", Toolbox.Shared.Audio.played);
        Assert.Contains(AndroidJavaObject.Vibrations, v => v.method == "vibrate");
        // Undo reverts the hold but not the locked row. Its cells still refuse Toggle, while (0,1)
        // is idle again.
        Run("hold 0 1");
        Run("undo");
        Assert.False(C(1, 1).Toggle() || C(0, 0).Toggle());
        Assert.True(C(0, 1).isIdle && C(0, 1).Toggle());
    }

    [Fact] // premium 4x4 board: ceil(16 * 0.1) = 2 hints
    public void HintRevealsAndLocksTheTappedCellUpToTheLimit()
    {
        PremiumUnlocked();
        Assert.Contains("Hint/Label: 2", Play("0 1"));
        // An armed hint sets the tapped cell to its solution state and locks it.
        Run("hint");
        Assert.Contains("Hint/Label: 1", Run("tap 1 0"));
        Assert.Equal(CurrentBoard.solution[1, 0], C(1, 0).isActive);
        Assert.False(C(1, 0).Toggle());
        Run("hint");
        // Once both hints are used the label is gone, and a further hint leaves (2,0) free to
        // toggle.
        Assert.DoesNotContain("Hint/Label", Run("tap 0 0"));
        Run("hint");
        Run("tap 2 0");
        Assert.True(C(2, 0).isActive && C(2, 0).Toggle());
        Assert.Equal(2, Game.hintsUsed);
    }

    [Fact]
    public void TotalsAndSumsShowOnTargetsUntilTheNextTouch()
    {
        FinishFreeLevels(7); // the tutorial shows both buttons from then on
        Play("0 1");
        Run("tap 0 0");
        // Totals sum every value in a line: row 1 is 1 + 4 = 5 and column 1 is 7 + 4 = 11.
        string s = Run("totals");
        Assert.Contains(">5", s);
        Assert.Contains(">11", s);
        // Sums count active cells only. With just 3 active, row 0 shows 3 and row 1 shows 0.
        s = Run("sums");
        Assert.Contains(">3", s);
        Assert.Contains(">0", s);
        // The next touch restores the targets, so row 1 shows its target 1.
        s = Run("tap 1 1");
        Assert.Contains(">1\n", s);
        Assert.DoesNotContain(">0", s);
        Assert.Equal((1, 1), (Game.sumTotalsUsed, Game.sumActiveUsed));
    }

    [Fact]
    public void UndoStepsBackOneChangeAtATime()
    {
        Play("0 1");
        Run("undo");
        Run("tap 0 0");
        Run("tap 2 0");
        Run("tap 2 0");
        Run("hold 0 1");
        Assert.True(C(0, 1).isInactive && C(1, 0).isInactive);
        // Undos revert changes latest first. The hold on (0,1) goes first, and the last undo takes
        // (0,0) back to idle.
        Run("undo");
        Assert.True(C(0, 1).isIdle && C(1, 0).isInactive);
        Run("undo");
        Assert.True(C(1, 0).isIdle && C(0, 0).isActive);
        Run("undo");
        Run("undo");
        Assert.True(C(0, 0).isIdle);
    }

    [Fact] // a premium level, so the rank against AppConfig's averages shows; finished where a comma is the decimal separator
    public void FinishedLevelShowsResultsSwipesAndSendsASignedResult()
    {
        GameServer.Log.Clear();
        PremiumUnlocked();
        Play("0 1");
        Run("totals");
        Run("hold 1 0");
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // The finish runs with a comma as decimal separator. The culture is restored after, since
        // the tests run one by one in a single process.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("") { NumberFormat = { NumberDecimalSeparator = "," } };
        SolveBoard();
        string s = Run("wait 0.5");
        System.Globalization.CultureInfo.CurrentCulture = culture;
        Assert.Contains("Well done!", s);
        Assert.Contains("MovesTop: <u>9</u>", s);
        Assert.Contains("MovesBottom: 9", s);
        Assert.Contains("SumTotals: 1", s);
        Assert.Contains("Excludes: 1", s);
        Assert.Contains("Compare: 1%", s);
        Coin coin = Game.GetComponentInChildren<Coin>();
        Assert.Equal((1, CoinType.Normal9), (coin.difficulty, coin.type));
        Assert.Contains("POST /game/result -> 200", GameServer.Log);
        Transform camera = Game.transform.Find("Game Camera");
        // The camera moves right to the rank. A right swipe brings it back to x 0 (two decimals),
        // and a left swipe moves it over again.
        Assert.Contains("top 1%", Run("wait 2"));
        Assert.True(camera.position.x > 1);
        Run("swipe right");
        Assert.Equal(0, camera.position.x, 2);
        Run("swipe left");
        Assert.True(camera.position.x > 1);
    }

    [Fact]
    public void FinishedLevelIsKeptOnTheMapAndItsCoinReachesTheWallet()
    {
        Play("0 2");
        SolveBoard();
        Run("wait 3");
        // The map keeps level 1 complete with gold on difficulty 2 and unlocks level 2. The record
        // also survives a restart.
        string map = Run("back");
        Assert.Contains("level 1: Complete difficulty 2 gold", map);
        Assert.Contains("level 2: Unlock", map);
        Assert.Contains("coins 1", Run("wallet"));
        Restart();
        Assert.Contains("level 1: Complete difficulty 2 gold", Run("map"));
    }

    [Fact]
    public void PausedGameResumesAfterANewStart()
    {
        FinishFreeLevels(2);
        Play("2 1 assist");
        // Solves the first of two boards so the pause falls on the second.
        SolveBoard();
        Run("wait 2");
        Run("tap 0 0");
        Run("hold 0 1");
        Run("tap 1 0");
        Run("pause");
        // The saved play time. Resume must go on from no less than this.
        int time = JSON.Parse(PlayerPrefs.GetString("SAVED_GAME_STATE"))["time"].AsInt;
        Restart();
        string s = Run("resume");
        Assert.Equal(7, CurrentBoard.grid[0, 0]);
        Assert.True(C(0, 1).isInactive && C(2, 0).activeStateName == "idleLocked" && Toolbox.Shared.TempData.assistMode);
        Assert.False(C(0, 0).Toggle());
        Assert.Contains("MovesLabel: 9", s);
        Assert.Contains("Label: 1/2", s);
        Assert.True(Game.playTimeInMs >= time);
    }

    [Fact]
    public void PremiumPlayWithTooFewTicketsDoesNotStart()
    {
        PremiumUnlocked();
        Play("0 6");
        Run("back");
        Toolbox.Shared.Audio.played.Clear();
        // The first difficulty 6 play left 2 tickets, too few for a second play.
        string s = Play("0 6");
        Assert.Contains("payment aborted", s);
        Assert.Contains("PlayTicketsAlert", s);
        Assert.Contains("NoTickets", Toolbox.Shared.Audio.played);
        Assert.Null(Game);
        Assert.Equal(2, Toolbox.Shared.User.playTickets);
    }

    [Fact]
    public void BoardTargetsSumTheSolutionAndTotalsEveryValue()
    {
        Board b = new Board(JSON.Parse("{\"cols\":3,\"rows\":2,\"grid\":[[4,1,7],[2,9,3]],\"solution\":[[1,0,1],[0,1,1]],\"colTargets\":false}"));
        // Targets are derived even when colTargets is false. Rows are 4 + 7 = 11 and 9 + 3 = 12,
        // and columns are 4, 9 and 7 + 3 = 10.
        Assert.Equal(new[] { 11, 12 }, b.rowTargets);
        Assert.Equal(new[] { 4, 9, 10 }, b.columnTargets);
        Assert.True(b.hasRowTargets && !b.hasColumnTargets && b.solution[2, 1] && !b.solution[1, 0]);
        // Totals sum every value: 4 + 1 + 7 = 12, 2 + 9 + 3 = 14, and column 2 is 7 + 3 = 10.
        Assert.Equal((12, 14, 10), (b.GetRowTotal(0), b.GetRowTotal(1), b.GetColTotal(2)));
    }

    [Fact]
    public void CellStateChangesAndRefusals()
    {
        Cell c = Object.Instantiate(Resources.Load<GameObject>("Cell")).GetComponent<Cell>();
        c.Init(0, 0, 5, false);
        Assert.True(c.Toggle() && c.activeVal == 5);
        Assert.True(c.Toggle() && c.isIdle && c.activeVal == 0);
        Assert.True(c.Inactivate());
        Assert.False(c.Inactivate());
        Assert.True(c.Toggle() && c.isActive);
        // After Lock the cell refuses Toggle, Inactivate and Hint. ForceState to idle keeps the
        // refusal, but SetState makes Hint and Toggle work again.
        c.Lock();
        Assert.False(c.Toggle() || c.Inactivate() || c.Hint(false));
        c.ForceState(Cell.STATE_IDLE);
        Assert.False(c.Toggle());
        c.SetState(Cell.STATE_INACTIVE);
        Assert.True(c.Hint(false) && c.activeStateName == "inactiveLocked");
        c.SetState(Cell.STATE_ACTIVE);
        Assert.True(c.Toggle());
        c.ForceState("activeLocked");
        Assert.False(c.Toggle() || !c.isActive);
        Cell t = Object.Instantiate(Resources.Load<GameObject>("TargetCell")).GetComponent<Cell>();
        // A target cell refuses every change and stays idle even after ForceState to active.
        t.Init(2, 0, 9, true);
        t.ForceState(Cell.STATE_ACTIVE);
        Assert.False(t.Toggle() || t.Inactivate() || t.Hint(true) || !t.isIdle);
    }

    private static LevelRecord.DifficultyRecord R(Difficulty d, bool assist, int time) =>
        new LevelRecord.DifficultyRecord(d) { isFinished = true, assistModeUsed = assist, playTimeInMs = time };

    [Fact]
    public void LevelRecordKeepsTheBestPerDifficultyAndGoldBeforeAssisted()
    {
        LevelRecord r = new LevelRecord();
        Assert.False(r.GetBestRecord().isFinished);
        // Two without assist beats Four with assist, so unassisted finishes rank first.
        Assert.True(r.SetDifficultyRecord(R(Difficulty.Two, false, 5000)));
        Assert.True(r.SetDifficultyRecord(R(Difficulty.Four, true, 5000)));
        Assert.Equal(Difficulty.Two, r.GetBestRecord().difficulty);
        Assert.True(r.SetDifficultyRecord(R(Difficulty.Three, false, 9000)));
        // An assisted 1000 doesn't replace the unassisted 9000, and a slower 9500 doesn't either.
        // The faster 8000 does.
        Assert.False(r.SetDifficultyRecord(R(Difficulty.Three, true, 1000)));
        Assert.False(r.SetDifficultyRecord(R(Difficulty.Three, false, 9500)));
        Assert.True(r.SetDifficultyRecord(R(Difficulty.Three, false, 8000)));
        LevelRecord loaded = new LevelRecord(r.ToJSON());
        Assert.Equal((Difficulty.Three, 8000), (loaded.GetBestRecord().difficulty, loaded.GetBestRecord().playTimeInMs));
        Assert.True(loaded.GetDifficultyRecord(Difficulty.Four).assistModeUsed);
        // After the JSON round trip, Three at 8000 is best, the assisted Four is kept, and gold
        // counts the two unassisted finishes.
        Assert.Equal(2, loaded.goldCount);
    }

    [Fact]
    public void SetLevelRecordGivesCoinsFocusLevelAndLastLevel()
    {
        Content c = Toolbox.Shared.ContentManager.Free;
        TempData t = Toolbox.Shared.TempData;
        c.SetLevelRecord(0, Difficulty.One, true, 1000, 0, 0, 0, 3, 0, 0);
        // An assisted finish earns no gold coin and focuses level 1 as Locked.
        Assert.Equal((0, 1, FocusLevelInfo.Type.Locked), (t.goldCoinsEarned, t.focusLevel.levelId, t.focusLevel.type));
        t.focusLevel = null;
        c.SetLevelRecord(0, Difficulty.One, false, 2000, 0, 0, 0, 3, 0, 0);
        // An unassisted finish earns one unlocked gold coin.
        Assert.Equal((1, 1, 0), (t.goldCoinsEarned, Toolbox.Shared.User.goldCoins, Toolbox.Shared.User.lockedGoldCoins));
        Assert.Null(t.focusLevel);
        c.SetLevelRecord(0, Difficulty.One, false, 1500, 0, 0, 0, 3, 0, 0);
        // A faster finish replaces the time but earns no further coin.
        Assert.Equal(0, t.goldCoinsEarned);
        c.SetLevelRecord(8, Difficulty.One, false, 1000, 0, 0, 0, 3, 0, 0);
        Assert.True(t.finishedCurrentWorld);
        Assert.Null(t.focusLevel);
        Restart();
        Assert.Equal(1500, Toolbox.Shared.ContentManager.Free.GetLevelRecordInfo(0).GetBestRecord().playTimeInMs);
        // After restart, the best time of 1500 and the two gold coins, for levels 0 and 8, are
        // read back.
        Assert.Equal(2, Toolbox.Shared.ContentManager.GetGoldCoinCount());
    }
}
