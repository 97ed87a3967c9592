using System;

namespace Brivizo
{
    /// <summary>
    /// A point with integer coordinates.
    /// </summary>
    public struct Point
    {
        /// <summary>
        /// The X coordinate.
        /// </summary>
        public int X;
        /// <summary>
        /// The Y coordinate.
        /// </summary>
        public int Y;

        /// <summary>
        /// The point (0, 0).
        /// </summary>
        public static readonly Point Zero = new Point(0, 0);

        /// <summary>
        /// Creates a point from its coordinates.
        /// </summary>
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
