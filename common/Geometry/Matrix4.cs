using System;

namespace Brivizo
{
    /// <summary>
    /// A 4x4 matrix of doubles, stored as four rows. Points are row vectors multiplied on the
    /// left (v * M), so a chain A * B applies A first. The rows are uploaded to GL as they are,
    /// which GLSL reads as columns.
    /// </summary>
    public struct Matrix4
    {
        /// <summary>
        /// The first row.
        /// </summary>
        public Vector4 Row0;
        /// <summary>
        /// The second row.
        /// </summary>
        public Vector4 Row1;
        /// <summary>
        /// The third row.
        /// </summary>
        public Vector4 Row2;
        /// <summary>
        /// The fourth row; it holds the translation.
        /// </summary>
        public Vector4 Row3;

        /// <summary>
        /// The identity matrix.
        /// </summary>
        static readonly Matrix4 Identity = new Matrix4(
            1, 0, 0, 0,
            0, 1, 0, 0,
            0, 0, 1, 0,
            0, 0, 0, 1);

        /// <summary>
        /// Creates a matrix from its sixteen values, row by row.
        /// </summary>
        public Matrix4(
            double m11, double m12, double m13, double m14,
            double m21, double m22, double m23, double m24,
            double m31, double m32, double m33, double m34,
            double m41, double m42, double m43, double m44)
        {
            Row0 = new Vector4(m11, m12, m13, m14);
            Row1 = new Vector4(m21, m22, m23, m24);
            Row2 = new Vector4(m31, m32, m33, m34);
            Row3 = new Vector4(m41, m42, m43, m44);
        }

        Matrix4(Vector4 row0, Vector4 row1, Vector4 row2, Vector4 row3)
        {
            Row0 = row0;
            Row1 = row1;
            Row2 = row2;
            Row3 = row3;
        }

        /// <summary>
        /// Row 3, column 2 (1-based): the vertical off-centre term of a perspective matrix.
        /// </summary>
        public double M32
        {
            get { return Row2.Y; }
            set { Row2.Y = value; }
        }

        Vector4 Column0 => new Vector4(Row0.X, Row1.X, Row2.X, Row3.X);
        Vector4 Column1 => new Vector4(Row0.Y, Row1.Y, Row2.Y, Row3.Y);
        Vector4 Column2 => new Vector4(Row0.Z, Row1.Z, Row2.Z, Row3.Z);
        Vector4 Column3 => new Vector4(Row0.W, Row1.W, Row2.W, Row3.W);

        /// <summary>
        /// A uniform scale.
        /// </summary>
        public static Matrix4 Scale(double scale)
        {
            return Scale(scale, scale, scale);
        }

        /// <summary>
        /// A scale along each axis.
        /// </summary>
        public static Matrix4 Scale(double x, double y, double z)
        {
            return new Matrix4(
                x, 0, 0, 0,
                0, y, 0, 0,
                0, 0, z, 0,
                0, 0, 0, 1);
        }

        /// <summary>
        /// The transpose of a matrix.
        /// </summary>
        public static Matrix4 Transpose(Matrix4 matrix)
        {
            return new Matrix4(matrix.Column0, matrix.Column1, matrix.Column2, matrix.Column3);
        }

        /// <summary>
        /// A translation by a vector.
        /// </summary>
        public static Matrix4 CreateTranslation(Vector3 translation)
        {
            return CreateTranslation(translation.X, translation.Y, translation.Z);
        }

        /// <summary>
        /// A translation by x, y, z.
        /// </summary>
        public static Matrix4 CreateTranslation(double x, double y, double z)
        {
            Matrix4 result = Identity;
            result.Row3 = new Vector4(x, y, z, 1);
            return result;
        }

        /// <summary>
        /// A rotation by angle radians around an axis (normalised here). Seen from the tip of the
        /// axis the rotation is counter-clockwise for row vectors.
        /// </summary>
        public static Matrix4 CreateFromAxisAngle(Vector3 axis, double angle)
        {
            double length = axis.Length();
            double x = axis.X / length, y = axis.Y / length, z = axis.Z / length;
            // Row vectors turn by the transpose of the column-vector rotation, hence -angle.
            double cos = Math.Cos(-angle);
            double sin = Math.Sin(-angle);
            double t = 1 - cos;
            return new Matrix4(
                t * x * x + cos, t * x * y - sin * z, t * x * z + sin * y, 0,
                t * x * y + sin * z, t * y * y + cos, t * y * z - sin * x, 0,
                t * x * z - sin * y, t * y * z + sin * x, t * z * z + cos, 0,
                0, 0, 0, 1);
        }

        /// <summary>
        /// A perspective projection for the view volume whose near plane spans left..right and
        /// bottom..top. Eye-space -Z looks into the screen; clip W is -Z.
        /// </summary>
        public static Matrix4 CreatePerspectiveOffCenter(double left, double right, double bottom, double top, double zNear, double zFar)
        {
            double x = 2 * zNear / (right - left);
            double y = 2 * zNear / (top - bottom);
            double a = (right + left) / (right - left);
            double b = (top + bottom) / (top - bottom);
            double c = -(zFar + zNear) / (zFar - zNear);
            double d = -(2 * zFar * zNear) / (zFar - zNear);
            return new Matrix4(
                x, 0, 0, 0,
                0, y, 0, 0,
                a, b, c, -1,
                0, 0, d, 0);
        }

        /// <summary>
        /// An orthographic projection that maps left..right to -1..1, bottom..top to -1..1 and
        /// -zNear..-zFar to -1..1.
        /// </summary>
        public static Matrix4 CreateOrthographicOffCenter(double left, double right, double bottom, double top, double zNear, double zFar)
        {
            double invRL = 1 / (right - left);
            double invTB = 1 / (top - bottom);
            double invFN = 1 / (zFar - zNear);
            return new Matrix4(
                2 * invRL, 0, 0, 0,
                0, 2 * invTB, 0, 0,
                0, 0, -2 * invFN, 0,
                -(right + left) * invRL, -(top + bottom) * invTB, -(zFar + zNear) * invFN, 1);
        }

        /// <summary>
        /// The matrix product a * b: with row vectors, a applies first.
        /// </summary>
        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            Vector4 c0 = b.Column0, c1 = b.Column1, c2 = b.Column2, c3 = b.Column3;
            return new Matrix4(
                a.Row0.Dot(c0), a.Row0.Dot(c1), a.Row0.Dot(c2), a.Row0.Dot(c3),
                a.Row1.Dot(c0), a.Row1.Dot(c1), a.Row1.Dot(c2), a.Row1.Dot(c3),
                a.Row2.Dot(c0), a.Row2.Dot(c1), a.Row2.Dot(c2), a.Row2.Dot(c3),
                a.Row3.Dot(c0), a.Row3.Dot(c1), a.Row3.Dot(c2), a.Row3.Dot(c3));
        }

        /// <summary>
        /// The matrix times a column vector (M * v). Transpose(M) * v equals the row-vector
        /// product v * M.
        /// </summary>
        public static Vector4 operator *(Matrix4 matrix, Vector4 vector)
        {
            return new Vector4(matrix.Row0.Dot(vector), matrix.Row1.Dot(vector), matrix.Row2.Dot(vector), matrix.Row3.Dot(vector));
        }
    }
}
