using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test boots the scene as the start does, with its own empty data folder.
public abstract class GameTest
{
    protected string DataDir;

    protected GameTest()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        Host.Boot();
    }

    // Boots again on the same data folder, as a new start of the app.
    protected void Restart()
    {
        Host.Boot();
    }

    protected string Run(string command)
    {
        return Host.Execute(command);
    }

    // The map as the player finds it, the day's starter pack offer that it opens closed.
    protected string Map()
    {
        string screen = Run("map");
        return GameObject.Find("StarterPack(Clone)") == null ? screen : screen + Run("click StarterPack(Clone)/CloseButton");
    }

    // A level played from that map.
    protected string Play(string level)
    {
        if (UnityEngine.Object.FindObjectOfType<Adventure>() == null)
            Map();
        return Run("play " + level);
    }

    protected static T Get<T>(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (f != null)
                return (T)f.GetValue(target);
        }
        throw new MissingFieldException(field);
    }

    // The premium month, unlocked (as coins or a subscription would) and entered before, so no first-visit gift.
    protected static void PremiumUnlocked()
    {
        Toolbox.Shared.ContentManager.ActivateMode(ContentMode.Premium);
        Toolbox.Shared.ContentManager.Active.Unlock();
        Toolbox.Shared.User.behavior.OnEnteredPremiumContent();
    }

    // A level finished as a played one is recorded (a restart clears what the map would show of it).
    protected static void Finish(Content c, int level, Difficulty d, bool assist = false) => c.SetLevelRecord(level, d, assist, 1000, 0, 0, 0, 1, 0, 0);

    // The free content's first levels finished on the easiest difficulty, as the next start finds them.
    protected void FinishFreeLevels(int count)
    {
        for (int level = 0; level < count; level++)
            Finish(Toolbox.Shared.ContentManager.Free, level, Difficulty.One);
        Restart();
    }

    protected BaseGame Game => Toolbox.Shared.User.activeGame;

    protected Board CurrentBoard => Get<Board>(Game, "theCurrentBoard");

    // Taps every cell of the current board's solution.
    protected string SolveBoard()
    {
        Board board = CurrentBoard;
        string screen = null;
        for (int r = 0; r < board.rowCount; r++)
            for (int c = 0; c < board.columnCount; c++)
                if (board.solution[c, r])
                    screen = Run("tap " + c + " " + r);
        return screen;
    }
}
