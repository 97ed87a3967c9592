using System;

namespace Brivizo
{
    /// <summary>
    /// A four-dimensional vector with double components; also a row of a <see cref="Matrix4"/>.
    /// </summary>
    public struct Vector4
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
        /// The W component.
        /// </summary>
        public double W;

        /// <summary>
        /// The vector (0, 0, 0, 0).
        /// </summary>
        public static readonly Vector4 Zero = new Vector4(0, 0, 0, 0);

        /// <summary>
        /// Creates a vector from its components.
        /// </summary>
        public Vector4(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// Creates a vector from a three-dimensional one and a W component.
        /// </summary>
        public Vector4(Vector3 v, double w)
            : this(v.X, v.Y, v.Z, w)
        {
        }

        internal double Dot(Vector4 other)
        {
            return X * other.X + Y * other.Y + Z * other.Z + W * other.W;
        }
    }
}
