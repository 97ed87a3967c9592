using System;

namespace Brivizo
{
    /// <summary>
    /// A rectangle with integer position and size. Right and Bottom are exclusive.
    /// </summary>
    public struct Rectangle
    {
        /// <summary>
        /// The left edge.
        /// </summary>
        public int X;
        /// <summary>
        /// The top edge.
        /// </summary>
        public int Y;
        /// <summary>
        /// The width.
        /// </summary>
        public int Width;
        /// <summary>
        /// The height.
        /// </summary>
        public int Height;

        /// <summary>
        /// The rectangle with every value 0; also the result of intersecting rectangles that do
        /// not overlap.
        /// </summary>
        public static readonly Rectangle Empty = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Creates a rectangle from its position and size.
        /// </summary>
        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Creates a rectangle from its top-left corner and size.
        /// </summary>
        public Rectangle(Point location, Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        /// <summary>
        /// Creates a rectangle from its edges.
        /// </summary>
        public static Rectangle FromLTRB(int left, int top, int right, int bottom)
        {
            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// The left edge (X).
        /// </summary>
        public int Left => X;
        /// <summary>
        /// The top edge (Y).
        /// </summary>
        public int Top => Y;
        /// <summary>
        /// X + Width.
        /// </summary>
        public int Right => X + Width;
        /// <summary>
        /// Y + Height.
        /// </summary>
        public int Bottom => Y + Height;
        /// <summary>
        /// The top-left corner.
        /// </summary>
        public Point Location => new Point(X, Y);
        /// <summary>
        /// The width and height.
        /// </summary>
        public Size Size => new Size(Width, Height);

        /// <summary>
        /// The area both rectangles cover. Rectangles that only touch give a zero-size
        /// rectangle; rectangles that do not meet give <see cref="Empty"/>.
        /// </summary>
        public static Rectangle Intersect(Rectangle a, Rectangle b)
        {
            int left = Math.Max(a.Left, b.Left);
            int top = Math.Max(a.Top, b.Top);
            int right = Math.Min(a.Right, b.Right);
            int bottom = Math.Min(a.Bottom, b.Bottom);
            if (right < left || bottom < top)
                return Empty;
            return FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Equal position and size.
        /// </summary>
        public static bool operator ==(Rectangle a, Rectangle b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        /// <summary>
        /// Different position or size.
        /// </summary>
        public static bool operator !=(Rectangle a, Rectangle b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The same rectangle in doubles.
        /// </summary>
        public static implicit operator RectangleF(Rectangle rect)
        {
            return new RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Truncates every value of a double rectangle toward zero.
        /// </summary>
        public static explicit operator Rectangle(RectangleF rect)
        {
            return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Rectangle other && this == other;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y, Width, Height);
        }
    }
}
