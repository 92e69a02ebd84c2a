/*
 * Makes a random square board for a game type and difficulty and hands it to a callback as a Board
 * built from the same JSON form Board reads. CreateBoard draws values and a solution, then makes
 * sure every row and column keeps at least one cell. It retries until HasOneSolution confirms the
 * targets allow exactly one solution within the search budget, or until MAX_TRIES runs out, and
 * then uses the last draw. The check lists every subset of each row that meets its target, and
 * CountSolutions combines them row by row, pruning with the column targets.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

// Makes random boards whose targets have one solution only (when found within a few tries).
public class BoardPool
{
    private const int MAX_TRIES = 20;
    /// <summary>
    /// Caps the recursive steps for one check; a search that reaches it counts as not unique.
    /// </summary>
    private const int SEARCH_BUDGET = 200000;

    /// <summary>
    /// Shared by every level of the recursion and reset at the start of each check.
    /// </summary>
    private int theSearchSteps;

    public void GetBoard(LevelPropertiesBase.GameType gameType, Difficulty difficulty, Action<Board> onBoard)
    {
        // memory boards stay smaller: 3x3 up to 5x5, the others 3x3 up to 8x8
        int size = gameType == LevelPropertiesBase.GameType.Memory ? 2 + ((int)difficulty + 1) / 2 : 2 + (int)difficulty;

        onBoard(CreateBoard(size, size));
    }

    private Board CreateBoard(int cols, int rows)
    {
        int[,] grid = new int[cols, rows];
        bool[,] solution = new bool[cols, rows];

        for (int i = 0; i < MAX_TRIES; i++)
        {
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    // Range with ints excludes the upper bound: values are 1 to 9, and each cell
                    // is kept with a 0 or 1 draw.
                    grid[col, row] = UnityEngine.Random.Range(1, 10);
                    solution[col, row] = UnityEngine.Random.Range(0, 2) == 1;
                }
            }

            // at least one kept cell in every line
            for (int row = 0; row < rows; row++)
            {
                bool any = false;
                for (int col = 0; col < cols; col++)
                    any |= solution[col, row];
                if (!any)
                    solution[UnityEngine.Random.Range(0, cols), row] = true;
            }
            // Columns come after rows; forcing a cell to kept never clears another, so both rules
            // hold afterwards.
            for (int col = 0; col < cols; col++)
            {
                bool any = false;
                for (int row = 0; row < rows; row++)
                    any |= solution[col, row];
                if (!any)
                    solution[col, UnityEngine.Random.Range(0, rows)] = true;
            }

            if (HasOneSolution(grid, solution, cols, rows))
                break;
        }

        // Written row by row, matching Board's [row][col] reading; Board works out the targets
        // again from this solution.
        JSONArray gridNode = new JSONArray();
        JSONArray solutionNode = new JSONArray();
        for (int row = 0; row < rows; row++)
        {
            JSONArray gridRow = new JSONArray();
            JSONArray solutionRow = new JSONArray();
            for (int col = 0; col < cols; col++)
            {
                gridRow.Add(grid[col, row]);
                solutionRow.Add(solution[col, row] ? 1 : 0);
            }
            gridNode.Add(gridRow);
            solutionNode.Add(solutionRow);
        }

        JSONObject node = new JSONObject();
        node.Add("cols", cols);
        node.Add("rows", rows);
        node.Add("grid", gridNode);
        node.Add("solution", solutionNode);
        node.Add("rowTargets", true);
        node.Add("colTargets", true);
        return new Board(node);
    }

    // --- uniqueness: each row takes every subset that meets its target, columns prune the search

    private bool HasOneSolution(int[,] grid, bool[,] solution, int cols, int rows)
    {
        int[] colTargets = new int[cols];
        // rest starts with each column's total of all values and loses one row's value at every
        // step down the search.
        int[] rest = new int[cols];
        List<int>[] candidates = new List<int>[rows];

        for (int row = 0; row < rows; row++)
        {
            int rowTarget = 0;
            for (int col = 0; col < cols; col++)
            {
                rest[col] += grid[col, row];
                if (solution[col, row])
                {
                    rowTarget += grid[col, row];
                    colTargets[col] += grid[col, row];
                }
            }

            candidates[row] = new List<int>();
            // The empty mask is skipped, since every row keeps a cell worth at least 1. Bit col
            // set means that cell is kept: for the row 4 1 7 with target 11, only mask 5 (4 + 7)
            // qualifies, out of the 7 non-empty masks.
            for (int mask = 1; mask < (1 << cols); mask++)
            {
                int sum = 0;
                for (int col = 0; col < cols; col++)
                {
                    if ((mask & (1 << col)) != 0)
                        sum += grid[col, row];
                }
                if (sum == rowTarget)
                    candidates[row].Add(mask);
            }
        }

        theSearchSteps = 0;
        int found = CountSolutions(grid, cols, rows, candidates, colTargets, 0, new int[cols], rest);
        // The count stops at 2, which is enough to tell; a search that ran out of budget is
        // rejected even with a count of 1, since it may be incomplete.
        return found == 1 && theSearchSteps < SEARCH_BUDGET;
    }

    // colSums: kept values so far per column; rest: values of the rows not yet decided per column
    private int CountSolutions(int[,] grid, int cols, int rows, List<int>[] candidates, int[] colTargets, int row, int[] colSums, int[] rest)
    {
        // Reaching past the last row means every column sum equals its target, since the last row
        // leaves rest at 0 and the check below then demands equality.
        if (row == rows)
            return 1;

        int found = 0;
        foreach (int mask in candidates[row])
        {
            // Every tried mask costs a step, and the search stops once a second solution is found.
            if (found >= 2 || ++theSearchSteps >= SEARCH_BUDGET)
                break;

            int[] nextSums = new int[cols];
            int[] nextRest = new int[cols];
            bool fits = true;
            for (int col = 0; col < cols && fits; col++)
            {
                nextSums[col] = colSums[col] + ((mask & (1 << col)) != 0 ? grid[col, row] : 0);
                nextRest[col] = rest[col] - grid[col, row];
                // A column fails when its kept sum already exceeds the target, or when even
                // keeping everything in the rows below could not reach it.
                fits = nextSums[col] <= colTargets[col] && nextSums[col] + nextRest[col] >= colTargets[col];
            }
            if (fits)
                found += CountSolutions(grid, cols, rows, candidates, colTargets, row + 1, nextSums, nextRest);
        }
        return found;
    }
}
