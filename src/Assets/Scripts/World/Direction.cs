/*
 * Numbers the six grid directions so that the lower ones (South, West, Down) are 0–2 and each
 * opposite sits three higher. The parallel arrays, indexed by these numbers, give the row, column
 * and floor offsets, the opposite direction and a display name.
 */
using UnityEngine;

public static class Direction
{
    public const int South = 0;
    public const int West = 1;
    public const int Down = 2;

    public const int North = 3;
    public const int East = 4;
    public const int Up = 5;

    public const int Length = 6;

    public static readonly int[] AdjacentRow   = new int[]{ -1,  0,  0,  1,  0,  0 };
    public static readonly int[] AdjacentCol   = new int[]{  0, -1,  0,  0,  1,  0 };
    public static readonly int[] AdjacentFloor = new int[]{  0,  0, -1,  0,  0,  1 };

    public static readonly int[] CardinalDirection = new int[]{ South, West, North, East };

    public static readonly int[] OppositeDirection = new int[]{ North, East, Up, South, West, Down };

    public static readonly string[] ToText = new string[]{ "South", "West", "Down", "North", "East", "Up" };

    /// <summary>
    /// True only for South, West and Down, since each of them is numbered below North (3).
    /// </summary>
    public static bool IsLowerDirection(int directionIndex)
    {
        return (directionIndex < North);
    }

    /// <summary>
    /// dRow is checked first, so (-1, 1) still returns South. Pairs that match no case, such as (0,
    /// 0), log an error and return South.
    /// </summary>
    public static int FromDRowDCol(int dRow, int dCol)
    {
        if (dRow == -1)
            return South;

        if (dRow == 1)
            return North;

        if (dRow == 0)
        {
            if (dCol == -1)
                return West;

            if (dCol == 1)
                return East;
        }

        Debug.LogError("Invalid row (" + dRow + ") and col (" + dCol + ") combination.");
        return South;
    }
}
