using System;

namespace Brivizo
{
    /// <summary>
    /// A point with double coordinates.
    /// </summary>
    public struct PointF
    {
        /// <summary>
        /// The X coordinate.
        /// </summary>
        public double X;
        /// <summary>
        /// The Y coordinate.
        /// </summary>
        public double Y;

        /// <summary>
        /// The point (0, 0).
        /// </summary>
        public static readonly PointF Zero = new PointF(0, 0);

        /// <summary>
        /// Creates a point from its coordinates.
        /// </summary>
        public PointF(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
