using System;

namespace Brivizo
{
    /// <summary>
    /// A two-dimensional vector with double components.
    /// </summary>
    public struct Vector2
    {
        /// <summary>
        /// The X component.
        /// </summary>
        public double X;
        /// <summary>
        /// The Y component.
        /// </summary>
        public double Y;

        /// <summary>
        /// The vector (0, 0).
        /// </summary>
        public static readonly Vector2 Zero = new Vector2(0, 0);

        /// <summary>
        /// Creates a vector from its components.
        /// </summary>
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// The length of the vector.
        /// </summary>
        public double Length()
        {
            return Math.Sqrt(X * X + Y * Y);
        }

        /// <summary>
        /// The squared length of the vector.
        /// </summary>
        public double LengthSquared()
        {
            return X * X + Y * Y;
        }

        /// <summary>
        /// Scales this vector in place to length 1. A zero vector is left as it is.
        /// </summary>
        public void Normalize()
        {
            double length = Length();
            if (length == 0)
                return;
            X /= length;
            Y /= length;
        }

        /// <summary>
        /// The angle of this vector, measured from (0, 1) counter-clockwise, so that
        /// (0, 1).Rotate(v.GetRotation()) points along v.
        /// </summary>
        public double GetRotation()
        {
            return Math.Atan2(-X, Y);
        }

        /// <summary>
        /// Returns this vector rotated counter-clockwise by angle radians.
        /// </summary>
        public Vector2 Rotate(double angle)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            return new Vector2(X * cos - Y * sin, X * sin + Y * cos);
        }

        /// <summary>
        /// Returns the vector with both components rounded down.
        /// </summary>
        public Vector2 Floor()
        {
            return new Vector2(Math.Floor(X), Math.Floor(Y));
        }

        /// <summary>
        /// Scales both components.
        /// </summary>
        public static Vector2 operator *(Vector2 vector, double scale)
        {
            return new Vector2(vector.X * scale, vector.Y * scale);
        }

        /// <summary>
        /// Component-wise difference.
        /// </summary>
        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Component-wise equality.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        /// <summary>
        /// Component-wise inequality.
        /// </summary>
        public static bool operator !=(Vector2 a, Vector2 b)
        {
            return !(a == b);
        }

        /// <summary>
        /// A point converts to the vector with the same coordinates.
        /// </summary>
        public static implicit operator Vector2(PointF point)
        {
            return new Vector2(point.X, point.Y);
        }

        /// <summary>
        /// A vector converts to the point with the same coordinates.
        /// </summary>
        public static implicit operator PointF(Vector2 vector)
        {
            return new PointF(vector.X, vector.Y);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Vector2 other && this == other;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y);
        }
    }
}
