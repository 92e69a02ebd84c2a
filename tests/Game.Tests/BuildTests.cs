/*
 * Plays the free content's first level on difficulty One from the map to the end, then checks the
 * saved record and the finish broadcast.
 */
using System.Linq;
using Xunit;

public class BuildTests : GameTest
{
    [Fact]
    public void MainLevelOfFreeContentPlaysToSolved()
    {
        Assert.Contains("level 1: Unlock", Map());
        string screen = Play("0 1");
        Assert.IsType<MainGame>(Game);
        Assert.Contains(">", screen);

        SolveBoard();
        string after = Run("wait 3");

        Assert.True(Toolbox.Shared.ContentManager.Free.GetLevelRecordInfo(0).GetDifficultyRecord(Difficulty.One).isFinished);
        Assert.Contains("GameFinished", after);
    }
}
