// A versus match: the opponent's board at the match's difficulty.
public class LevelPropertiesVersus : LevelPropertiesBase
{
    private VersusMatch theVersusData;

    public VersusMatch versusData { get { return theVersusData; } }

    public LevelPropertiesVersus(VersusMatch aMatch) : base(GameType.Versus)
    {
        theVersusData = aMatch;
    }

    public override void Prepare()
    {
        base.Prepare();

        theDifficultyLevel = theVersusData.Difficulty;
        theBoardData.Add(theVersusData.BoardData);
    }
}
