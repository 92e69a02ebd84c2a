/*
 * Tests the daily memory and time attack modes, versus matches and runs, and the board pool. The
 * tests drive the game with text commands and reach private game fields by reflection. The versus
 * tests also check the gold-coin fee, the server log, and how wins and losses move the run and the
 * achievement goals.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using TMPro;
using UnityEngine;
using Xunit;

public class DailyAndVersusTests : GameTest
{
    /// <summary>
    /// True while any non-target cell's label shows text, that is, while the numbers are visible.
    /// </summary>
    private bool NumbersShown => Game.transform.Find("Board").GetComponentsInChildren<Cell>()
        .Any(c => !c.isTarget && c.transform.Find("Label").GetComponent<TMP_Text>().text != "");

    /// <summary>
    /// Reads a named TMP_Text field of the result panel of type T through Get, so private fields
    /// work too.
    /// </summary>
    private string ResultText<T>(string label) where T : GameResultInfo
        => Get<TMP_Text>(Game.GetComponentInChildren<T>(), label).text;

    [Fact]
    public void DailyMemoryHidesNumbersShowsThemOnHintAndEndsWithTimeAndHints()
    {
        string screen = Run("daily memory 1");
        Assert.IsType<MemoryGame>(Game);
        // The game opens with a 3-second wait during which the numbers show and taps are ignored.
        Assert.Contains("WaitTimerLabel: 3", screen);
        Assert.True(NumbersShown);
        Run("tap 0 0");
        Assert.False(Get<GameObject[,]>(Game, "theGridCells")[0, 0].GetComponent<Cell>().isActive);

        // After the wait the numbers hide. A hint shows them again for under two seconds.
        Run("wait 4");
        Assert.False(NumbersShown);
        Run("hint");
        Assert.True(NumbersShown);
        Run("wait 2");
        Assert.False(NumbersShown);
        Run("tap 0 0");
        Assert.True(Get<GameObject[,]>(Game, "theGridCells")[0, 0].GetComponent<Cell>().isActive);
        // Returns (0,0) to idle, so SolveBoard, which only taps solution cells, starts from an
        // untouched board.
        Run("tap 0 0");

        // Three solve-and-wait rounds end the game. The result shows one hint and the game's own
        // play time.
        for (int i = 0; i < 3; i++)
        {
            SolveBoard();
            Run("wait 6");
        }
        Assert.Contains("GameFinished", string.Join(",", PlayMakerFSM.BroadcastLog));
        Assert.Equal("1", ResultText<GameResultMemoryInfo>("hintsLabel"));
        Assert.Equal(Util.GetFormattedTimeShort(Game.playTimeInMs), ResultText<GameResultMemoryInfo>("timeLabel"));
    }

    [Fact]
    public void DailyTimeAttackBringsNewBoardsUntilTheClockRunsOut()
    {
        Run("daily timeattack 1");
        Assert.IsType<TimeAttackGame>(Game);
        Board first = CurrentBoard;
        SolveBoard();
        string screen = Run("wait 3");
        Assert.NotSame(first, CurrentBoard);
        // A new board object has replaced the first, and one of three boards is counted.
        Assert.Contains("Level Progression/Label: 1/3", screen);

        TimeAttackGame game = (TimeAttackGame)Game;
        // Setting the private pause total to minus the time limit makes the clock run out by the
        // next wait.
        typeof(BaseGame).GetField("theTotalPauseTimeInMs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(game, -game.properties.timeLimit);
        Run("wait 3");
        Assert.Contains("GameFinished", string.Join(",", PlayMakerFSM.BroadcastLog));
        Assert.Equal("1", ResultText<GameResultTimeAttackInfo>("boardsLabel"));
    }

    [Fact]
    public void VersusTakesTheFeeAndShowsBothTimesAfterSolving()
    {
        GameServer.Log.Clear();
        Toolbox.Shared.ContentManager.ActivateMode(ContentMode.Premium);
        Toolbox.Shared.ContentManager.Active.Unlock();
        // With no gold coins the fee can't be paid, so no game starts and the coin alert shows.
        string screen = Run("versus");
        Assert.Contains("payment aborted", screen);
        Assert.Contains("GoldCoinsAlert", screen);
        Assert.Null(Game);

        // Adds exactly the entry fee. After the match starts, nothing stays locked.
        Toolbox.Shared.User.AddGoldCoin(Toolbox.Shared.VersusManager.entryFee);
        screen = Run("versus");
        VersusGame game = Assert.IsType<VersusGame>(Game);
        Assert.Equal(0, Toolbox.Shared.User.lockedGoldCoins);
        VersusMatch match = game.properties.versusData;
        Assert.Contains(match.Opponent.name, screen);
        Assert.Equal(match.TimeInMs, Get<int>(game.progressScript, "theOpponentTimeInMs"));
        Assert.True(Toolbox.Shared.VersusManager.hasActiveRun);

        SolveBoard();
        Run("wait 4");
        Assert.Equal(1, Toolbox.Shared.VersusManager.wins);
        Assert.True(Toolbox.Shared.VersusManager.hasActiveRun);
        Assert.Contains("POST /versus/result -> 200", GameServer.Log);
        GameResultVersusInfo info = Game.GetComponentInChildren<GameResultVersusInfo>();
        Assert.NotEqual("", info.playerTimeLabel.text);
        Assert.Contains(info.reward.Cast<Transform>(), t => t.name.StartsWith("Chest1"));

        // Entering again continues the run at round 1 and locks no coins.
        Run("versus");
        Assert.Equal(1, ((VersusGame)Game).properties.versusData.Round);
        Assert.Equal(0, Toolbox.Shared.User.lockedGoldCoins);
    }

    [Theory]
    [InlineData(LevelPropertiesBase.GameType.Memory, Difficulty.One, 3)]
    [InlineData(LevelPropertiesBase.GameType.Memory, Difficulty.Six, 5)]
    [InlineData(LevelPropertiesBase.GameType.TimeAttack, Difficulty.Six, 8)]
    public void BoardPoolMakesBoardOfAskedSizeWhoseSolutionMeetsItsTargets(LevelPropertiesBase.GameType type, Difficulty difficulty, int size)
    {
        Board board = null;
        // The board is read right after the call, so GetBoard must call back before it returns.
        Toolbox.Shared.BoardPool.GetBoard(type, difficulty, b => board = b);
        Assert.Equal(size, board.columnCount);
        Assert.Equal(size, board.rowCount);
        // Grids are indexed [column, row]. Row i sums grid[c, i] over its solution columns, and
        // column i sums grid[i, r] over its solution rows.
        for (int i = 0; i < size; i++)
        {
            Assert.Equal(board.rowTargets[i], Enumerable.Range(0, size).Where(c => board.solution[c, i]).Sum(c => board.grid[c, i]));
            Assert.Equal(board.columnTargets[i], Enumerable.Range(0, size).Where(r => board.solution[i, r]).Sum(r => board.grid[i, r]));
            Assert.True(board.rowTargets[i] > 0 && board.columnTargets[i] > 0);
        }
        // For 3x3 boards each of the 512 cell subsets is tried as a mask, where bit row*3+column
        // marks a cell. Exactly one mask may meet every target, so the solution is unique. For
        // example, mask 5 (bits 0 and 2) picks cells (0,0) and (2,0).
        if (size == 3)
            Assert.Equal(1, Enumerable.Range(0, 512).Count(m => Enumerable.Range(0, 3).All(i =>
                Enumerable.Range(0, 3).Where(c => (m >> (i * 3 + c) & 1) == 1).Sum(c => board.grid[c, i]) == board.rowTargets[i] &&
                Enumerable.Range(0, 3).Where(r => (m >> (r * 3 + i) & 1) == 1).Sum(r => board.grid[i, r]) == board.columnTargets[i])));
    }

    [Fact]
    public void VersusRunGoesOnAfterWinsAndEndsOnLossOrFiveWins()
    {
        VersusManager versus = Toolbox.Shared.VersusManager;
        // A one-cell match. Posting 4000 wins each round here, while posting 5000 below loses.
        VersusMatch match = new VersusMatch(0, "x", "Rival", 1, "en", 0, 5000, 2, "{\"cols\":1,\"rows\":1,\"grid\":[[1]],\"solution\":[[1]]}");
        versus.Enter();
        for (int i = 0; i < 4; i++)
            versus.PostResult(match, 4000, 0);
        // Four wins and the active run survive a restart.
        Restart();
        versus = Toolbox.Shared.VersusManager;
        Assert.True(versus.hasActiveRun && versus.hasPlayedVersus);
        Assert.Equal(4, versus.wins);

        versus.PostResult(match, 4000, 0);
        Assert.False(versus.hasActiveRun);
        Assert.Equal(5, versus.wins);
        AchievementGroup goals = Toolbox.Shared.AchievementManager.Current;
        Assert.Equal(1, goals.GetGoalValue(AchievementManager.Goal.VersusRunsWon));
        Assert.Equal(1, goals.GetGoalValue(AchievementManager.Goal.VersusRunsCompleted));

        versus.Enter();
        // A loss ends the new run at once and resets wins to 0. Runs completed rises to 2, runs
        // won stays 1, and VersusWins keeps all five.
        versus.PostResult(match, 5000, 0);
        Assert.False(versus.hasActiveRun);
        Assert.Equal(0, versus.wins);
        Assert.Equal(1, goals.GetGoalValue(AchievementManager.Goal.VersusRunsWon));
        Assert.Equal(2, goals.GetGoalValue(AchievementManager.Goal.VersusRunsCompleted));
        Assert.Equal(5, goals.GetGoalValue(AchievementManager.Goal.VersusWins));
    }
}
