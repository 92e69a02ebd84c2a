// Daily memory game: three boards from the BoardPool; the numbers hide after hideAfterTime, a hint shows them for hintTime (ms).
public class LevelPropertiesMemory : LevelPropertiesBase
{
    private const int BOARD_COUNT = 3;

    public int hideAfterTime    { get { return 2000 + 1000 * (int)difficulty; } }
    public int hintTime         { get { return 1500; } }

    public LevelPropertiesMemory() : base(GameType.Memory)
    {
    }

    public override void Prepare()
    {
        base.Prepare();

        for (int i = 0; i < BOARD_COUNT; i++)
            Toolbox.Shared.BoardPool.GetBoard(gameType, theDifficultyLevel, (aBoard) => theBoardData.Add(aBoard));
    }
}
