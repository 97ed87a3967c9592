using System;

namespace Brivizo
{
    /// <summary>
    /// A three-dimensional vector with double components.
    /// </summary>
    public struct Vector3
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
        /// The Z component.
        /// </summary>
        public double Z;

        /// <summary>
        /// The vector (0, 0, 0).
        /// </summary>
        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        /// <summary>
        /// The vector (0, 0, 1).
        /// </summary>
        public static readonly Vector3 UnitZ = new Vector3(0, 0, 1);

        /// <summary>
        /// Creates a vector from its components.
        /// </summary>
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The length of the vector.
        /// </summary>
        public double Length()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// Component-wise sum.
        /// </summary>
        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>
        /// Component-wise difference.
        /// </summary>
        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Negates every component.
        /// </summary>
        public static Vector3 operator -(Vector3 v)
        {
            return new Vector3(-v.X, -v.Y, -v.Z);
        }

        /// <summary>
        /// Scales every component.
        /// </summary>
        public static Vector3 operator *(Vector3 v, double scale)
        {
            return new Vector3(v.X * scale, v.Y * scale, v.Z * scale);
        }

        /// <summary>
        /// Divides every component.
        /// </summary>
        public static Vector3 operator /(Vector3 v, double divisor)
        {
            return new Vector3(v.X / divisor, v.Y / divisor, v.Z / divisor);
        }
    }
}
