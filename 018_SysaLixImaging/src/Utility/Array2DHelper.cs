/*
 * Flattens a grid into one sequence along a back-and-forth path. It walks whole columns or whole
 * rows starting from the chosen corner, and reverses direction on each following column or row, so
 * each one begins next to where the previous one ended. Three overloads do the same walk over a
 * flat row-major list, a rectangular array and a jagged array. Each is a lazy iterator: nothing,
 * not even the size reads, runs until the caller starts enumerating, so index errors surface only
 * then. A direction or start position outside the handled values yields an empty sequence.
 */
using System.Collections.Generic;

namespace SysaLix.Imaging.Utility
{
    /// <summary>
    /// 将二维数组转换为一维数组
    /// </summary>
    public static class Array2DHelper
    {
        /// <summary>
        /// Z字型路径遍历
        /// </summary>
        /// <param name="nCols">列数</param>
        /// <param name="nRows">行数</param>
        /// <param name="startPos">起始位置：左上，右上，左下，右下</param>
        /// <param name="direction">水平或垂直</param>
        public static IEnumerable<T> ZPath<T>(this IList<T> items, int nCols, int nRows, StartPos startPos, Direction direction)
        {
            // Direction.Y walks column by column. For a 2x2 list a, b, c, d in row-major order
            // starting at LeftTop, column 0 downward gives a, c, then column 1 upward gives d, b.
            if (direction == Direction.Y)
            {
                if (startPos == StartPos.LeftTop || startPos == StartPos.LeftBottom)
                {
                    // A top start walks the first column downward; a bottom start walks it upward.
                    bool ascY = startPos == StartPos.LeftTop;

                    for (int x = 0; x < nCols; x++)
                    {
                        // Row-major index: the element at column x, row y sits at x + y * nCols,
                        // so items must hold at least nCols * nRows entries or enumeration throws
                        // when it reaches a missing one.
                        if (ascY)
                            for (int y = 0; y < nRows; y++)
                                yield return items[x + y * nCols];
                        else
                            for (int y = nRows - 1; y >= 0; y--)
                                yield return items[x + y * nCols];

                        // Toggling after each column makes the next column start at the same end
                        // where this one finished.
                        ascY = !ascY;
                    }
                }
                else if (startPos == StartPos.RightTop || startPos == StartPos.RightBottom)
                {
                    // Right-side starts take the columns from nCols - 1 down to 0, with the same
                    // alternation; for the 2x2 example, RightTop gives b, d, c, a.
                    bool ascY = startPos == StartPos.RightTop;

                    for (int x = nCols - 1; x >= 0; x--)
                    {
                        if (ascY)
                            for (int y = 0; y < nRows; y++)
                                yield return items[x + y * nCols];
                        else
                            for (int y = nRows - 1; y >= 0; y--)
                                yield return items[x + y * nCols];

                        ascY = !ascY;
                    }
                }
            }
            else if (direction == Direction.X)
            {
                // Direction.X walks row by row. Here the loop variable x counts rows and y counts
                // columns, despite their names. The same 2x2 list from LeftTop gives a, b, then d,
                // c.
                if (startPos == StartPos.LeftTop || startPos == StartPos.RightTop)
                {
                    // Only LeftTop walks the first row left to right; RightTop starts right to
                    // left, giving b, a, c, d.
                    bool ascY = startPos == StartPos.LeftTop;

                    for (int x = 0; x < nRows; x++)
                    {
                        if (ascY)
                            for (int y = 0; y < nCols; y++)
                                yield return items[y + x * nCols];
                        else
                            for (int y = nCols - 1; y >= 0; y--)
                                yield return items[y + x * nCols];

                        ascY = !ascY;
                    }
                }
                else if (startPos == StartPos.LeftBottom || startPos == StartPos.RightBottom)
                {
                    // Bottom starts take the rows from nRows - 1 upward; for the 2x2 example,
                    // LeftBottom gives c, d, b, a.
                    bool ascY = startPos == StartPos.LeftBottom;

                    // RightBottom begins with the flag false, so it walks the bottom row right to
                    // left: d, c, a, b.
                    for (int x = nRows - 1; x >= 0; x--)
                    {
                        if (ascY)
                            for (int y = 0; y < nCols; y++)
                                yield return items[y + x * nCols];
                        else
                            for (int y = nCols - 1; y >= 0; y--)
                                yield return items[y + x * nCols];

                        ascY = !ascY;
                    }
                }
            }
        }

        public static IEnumerable<T> ZPath<T>(this T[,] items, StartPos startPos, Direction direction)
        {
            // GetLength(0) is the row count and GetLength(1) the column count. items[row, column]
            // replaces the flat index, and the walk is otherwise the same as the list overload.
            int nX = items.GetLength(1);
            int nY = items.GetLength(0);

            if (direction == Direction.Y)
            {
                if (startPos == StartPos.LeftTop || startPos == StartPos.LeftBottom)
                {
                    bool ascY = startPos == StartPos.LeftTop;

                    for (int x = 0; x < nX; x++)
                    {
                        if (ascY)
                            for (int y = 0; y < nY; y++)
                                yield return items[y, x];
                        else
                            for (int y = nY - 1; y >= 0; y--)
                                yield return items[y, x];

                        ascY = !ascY;
                    }
                }
                else if (startPos == StartPos.RightTop || startPos == StartPos.RightBottom)
                {
                    bool ascY = startPos == StartPos.RightTop;

                    for (int x = nX - 1; x >= 0; x--)
                    {
                        if (ascY)
                            for (int y = 0; y < nY; y++)
                                yield return items[y, x];
                        else
                            for (int y = nY - 1; y >= 0; y--)
                                yield return items[y, x];

                        ascY = !ascY;
                    }
                }
            }
            else if (direction == Direction.X)
            {
                if (startPos == StartPos.LeftTop || startPos == StartPos.RightTop)
                {
                    bool ascY = startPos == StartPos.LeftTop;

                    for (int x = 0; x < nY; x++)
                    {
                        // Here items[x, y] means row x, column y, matching the row-by-row walk.
                        if (ascY)
                            for (int y = 0; y < nX; y++)
                                yield return items[x, y];
                        else
                            for (int y = nX - 1; y >= 0; y--)
                                yield return items[x, y];

                        ascY = !ascY;
                    }
                }
                else if (startPos == StartPos.LeftBottom || startPos == StartPos.RightBottom)
                {
                    bool ascY = startPos == StartPos.LeftBottom;

                    for (int x = nY - 1; x >= 0; x--)
                    {
                        if (ascY)
                            for (int y = 0; y < nX; y++)
                                yield return items[x, y];
                        else
                            for (int y = nX - 1; y >= 0; y--)
                                yield return items[x, y];

                        ascY = !ascY;
                    }
                }
            }
        }

        public static IEnumerable<T> ZPath<T>(this T[][] items, StartPos startPos, Direction direction)
        {
            // The column count comes from the first row only, so a shorter row throws
            // IndexOutOfRangeException when the walk reaches it. An empty outer array throws on
            // items[0] at the first MoveNext, not at the call.
            int nX = items[0].Length;
            int nY = items.Length;

            if (direction == Direction.Y)
            {
                if (startPos == StartPos.LeftTop || startPos == StartPos.LeftBottom)
                {
                    bool ascY = startPos == StartPos.LeftTop;

                    for (int x = 0; x < nX; x++)
                    {
                        if (ascY)
                            for (int y = 0; y < nY; y++)
                                yield return items[y][x];
                        else
                            for (int y = nY - 1; y >= 0; y--)
                                yield return items[y][x];

                        ascY = !ascY;
                    }
                }
                else if (startPos == StartPos.RightTop || startPos == StartPos.RightBottom)
                {
                    bool ascY = startPos == StartPos.RightTop;

                    for (int x = nX - 1; x >= 0; x--)
                    {
                        if (ascY)
                            for (int y = 0; y < nY; y++)
                                yield return items[y][x];
                        else
                            for (int y = nY - 1; y >= 0; y--)
                                yield return items[y][x];

                        ascY = !ascY;
                    }
                }
            }
            else if (direction == Direction.X)
            {
                if (startPos == StartPos.LeftTop || startPos == StartPos.RightTop)
                {
                    bool ascY = startPos == StartPos.LeftTop;

                    for (int x = 0; x < nY; x++)
                    {
                        // As in the other overloads, x is the row and y the column in the
                        // row-by-row branch.
                        if (ascY)
                            for (int y = 0; y < nX; y++)
                                yield return items[x][y];
                        else
                            for (int y = nX - 1; y >= 0; y--)
                                yield return items[x][y];

                        ascY = !ascY;
                    }
                }
                else if (startPos == StartPos.LeftBottom || startPos == StartPos.RightBottom)
                {
                    bool ascY = startPos == StartPos.LeftBottom;

                    for (int x = nY - 1; x >= 0; x--)
                    {
                        if (ascY)
                            for (int y = 0; y < nX; y++)
                                yield return items[x][y];
                        else
                            for (int y = nX - 1; y >= 0; y--)
                                yield return items[x][y];

                        ascY = !ascY;
                    }
                }
            }
        }
    }
}
