// Daily time attack: boards from the BoardPool, one at a time (the game asks for the next), within timeLimit (ms).
public class LevelPropertiesTimeAttack : LevelPropertiesBase
{
    public int timeLimit { get { return 120000; } }

    public LevelPropertiesTimeAttack() : base(GameType.TimeAttack)
    {
    }

    public override void Prepare()
    {
        base.Prepare();

        Toolbox.Shared.BoardPool.GetBoard(gameType, theDifficultyLevel, (aBoard) => theBoardData.Add(aBoard));
    }
}
