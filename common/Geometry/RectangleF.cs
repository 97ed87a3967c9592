using System;

namespace Brivizo
{
    /// <summary>
    /// A rectangle with double position and size. Negative sizes are kept as they are, so
    /// Right is always X + Width and Bottom is always Y + Height; sprite flipping relies on this.
    /// </summary>
    public struct RectangleF
    {
        /// <summary>
        /// The left edge.
        /// </summary>
        public double X;
        /// <summary>
        /// The top edge.
        /// </summary>
        public double Y;
        /// <summary>
        /// The width; may be negative.
        /// </summary>
        public double Width;
        /// <summary>
        /// The height; may be negative.
        /// </summary>
        public double Height;

        /// <summary>
        /// The rectangle with every value 0; also the result of intersecting rectangles that do
        /// not overlap.
        /// </summary>
        public static readonly RectangleF Empty = new RectangleF(0, 0, 0, 0);

        /// <summary>
        /// Creates a rectangle from its position and size.
        /// </summary>
        public RectangleF(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Creates a rectangle from its top-left corner and size.
        /// </summary>
        public RectangleF(PointF location, SizeF size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        /// <summary>
        /// Creates a rectangle from its edges.
        /// </summary>
        public static RectangleF FromLTRB(double left, double top, double right, double bottom)
        {
            return new RectangleF(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// X.
        /// </summary>
        public double Left => X;
        /// <summary>
        /// Y.
        /// </summary>
        public double Top => Y;
        /// <summary>
        /// X + Width, which is left of X when Width is negative.
        /// </summary>
        public double Right => X + Width;
        /// <summary>
        /// Y + Height, which is above Y when Height is negative.
        /// </summary>
        public double Bottom => Y + Height;
        /// <summary>
        /// The point (X, Y).
        /// </summary>
        public PointF Location => new PointF(X, Y);
        /// <summary>
        /// The width and height.
        /// </summary>
        public SizeF Size => new SizeF(Width, Height);

        /// <summary>
        /// Whether this rectangle overlaps the area between the given edges (touching edges do
        /// not count). A negative size covers the area between its two edges.
        /// </summary>
        public bool Intersects(double left, double top, double right, double bottom)
        {
            return Math.Min(Left, Right) < right && Math.Max(Left, Right) > left
                && Math.Min(Top, Bottom) < bottom && Math.Max(Top, Bottom) > top;
        }

        /// <summary>
        /// The area both rectangles cover. Rectangles that only touch give a zero-size
        /// rectangle; rectangles that do not meet give <see cref="Empty"/>.
        /// </summary>
        public static RectangleF Intersect(RectangleF a, RectangleF b)
        {
            double left = Math.Max(a.Left, b.Left);
            double top = Math.Max(a.Top, b.Top);
            double right = Math.Min(a.Right, b.Right);
            double bottom = Math.Min(a.Bottom, b.Bottom);
            if (right < left || bottom < top)
                return Empty;
            return FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Equal position and size.
        /// </summary>
        public static bool operator ==(RectangleF a, RectangleF b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        /// <summary>
        /// Different position or size.
        /// </summary>
        public static bool operator !=(RectangleF a, RectangleF b)
        {
            return !(a == b);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is RectangleF other && this == other;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y, Width, Height);
        }
    }
}
