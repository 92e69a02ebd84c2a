/*
 * Reads a level's boards from its JSON for one difficulty, choosing the nearest available
 * difficulty when the requested one has none, and counts the cells marked in their solutions.
 */
using SimpleJSON;

// A level of a content: its boards keyed by difficulty ({"1":[board,...],"3":[...]}).
public class LevelPropertiesMain : LevelPropertiesBase
{
    private int         theLevelId;
    private JSONNode    theLevelData;
    private int         theSolutionSteps;

    public int levelId          { get { return theLevelId; } }
    public int solutionSteps    { get { return theSolutionSteps; } }

    public LevelPropertiesMain(int aLevelId, JSONNode aLevelData) : base(GameType.Main)
    {
        theLevelId = aLevelId;
        theLevelData = aLevelData;
    }

    public override bool HasContentForDifficulty(Difficulty diff)
    {
        // A difficulty whose key holds no boards counts as having no content.
        return theLevelData[((int)diff).ToString()].Count > 0;
    }

    public override void Prepare()
    {
        base.Prepare();

        // a difficulty the level lacks falls back to the nearest easier one, else the easiest it has
        Difficulty difficulty = theDifficultyLevel;
        // First steps down: a request for Four in a level with only "1" and "3" settles on Three.
        // A request for One with only "3" finds nothing below and climbs to Three; with no boards
        // at all it ends at Six.
        while (difficulty > Difficulty.One && !HasContentForDifficulty(difficulty))
            difficulty--;
        while (difficulty < Difficulty.Six && !HasContentForDifficulty(difficulty))
            difficulty++;
        theDifficultyLevel = difficulty;

        // solutionSteps is the number of true solution cells across all boards of the chosen
        // difficulty, counted from zero.
        theSolutionSteps = 0;
        foreach (JSONNode node in theLevelData[((int)theDifficultyLevel).ToString()].Children)
        {
            Board board = new Board(node);
            theBoardData.Add(board);

            for (int row = 0; row < board.rowCount; row++)
            {
                for (int col = 0; col < board.columnCount; col++)
                {
                    if (board.solution[col, row])
                        theSolutionSteps++;
                }
            }
        }
    }

    public override string GetTitle()
    {
        return "level_title".Localized((theLevelId + 1).ToString());
    }
}
