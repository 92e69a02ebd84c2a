/*
 * Reads a board from JSON into arrays indexed [col, row], while the JSON lists rows first. The row
 * and column targets are computed from the solution as sums of kept values, not read from the
 * data, and the two has-target flags are read separately.
 */
using SimpleJSON;

// Board JSON (content files, versus server, BoardPool): {"cols":3,"rows":2,"grid":[[4,1,7],[2,9,3]],"solution":[[1,0,1],[0,1,1]],"rowTargets":true,"colTargets":true} - grid and solution by row, solution 1 = kept, the target flags default to true.
public class Board
{
    public int      columnCount         { get; private set; }
    public int      rowCount            { get; private set; }
    public int[,]   grid                { get; private set; }
    public bool[,]  solution            { get; private set; }
    public bool     hasRowTargets       { get; private set; }
    public bool     hasColumnTargets    { get; private set; }
    public int[]    rowTargets          { get; private set; }
    public int[]    columnTargets       { get; private set; }

    public Board(JSONNode data)
    {
        columnCount = data["cols"].AsInt;
        rowCount = data["rows"].AsInt;
        // A missing key counts as true, so only an explicit false turns targets off.
        hasRowTargets = data["rowTargets"].IsNull || data["rowTargets"].AsBool;
        hasColumnTargets = data["colTargets"].IsNull || data["colTargets"].AsBool;

        grid = new int[columnCount, rowCount];
        solution = new bool[columnCount, rowCount];
        rowTargets = new int[rowCount];
        columnTargets = new int[columnCount];

        for (int row = 0; row < rowCount; row++)
        {
            for (int col = 0; col < columnCount; col++)
            {
                // With the example JSON, grid[2,0] is 7; the row targets come out as 4 + 7 = 11
                // and 9 + 3 = 12, and the column targets as 4, 9 and 10.
                grid[col, row] = data["grid"][row][col].AsInt;
                solution[col, row] = data["solution"][row][col].AsBool;

                if (solution[col, row])
                {
                    rowTargets[row] += grid[col, row];
                    columnTargets[col] += grid[col, row];
                }
            }
        }
    }

    /// <summary>
    /// Sums every value in the line, kept or not: row 0 of the example gives 4 + 1 + 7 = 12.
    /// </summary>
    public int GetRowTotal(int row)
    {
        int total = 0;
        for (int col = 0; col < columnCount; col++)
            total += grid[col, row];
        return total;
    }

    public int GetColTotal(int col)
    {
        int total = 0;
        for (int row = 0; row < rowCount; row++)
            total += grid[col, row];
        return total;
    }
}
