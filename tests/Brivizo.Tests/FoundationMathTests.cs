using System;
using System.Globalization;
using Brivizo.Easing;
using Xunit;

namespace Brivizo.Tests
{
    /// <summary>
    /// Rules of the shared geometry, colour and number types that drawing and layout rest on.
    /// </summary>
    public class FoundationMathTests
    {
        const double Eps = 1e-9;

        static void AssertVector(Vector4 expected, Vector4 actual)
        {
            Assert.Equal(expected.X, actual.X, 9);
            Assert.Equal(expected.Y, actual.Y, 9);
            Assert.Equal(expected.Z, actual.Z, 9);
            Assert.Equal(expected.W, actual.W, 9);
        }

        // Points are row vectors: v * M, which is Transpose(M) * v as Mode7 computes it.
        static Vector4 Apply(Matrix4 m, double x, double y, double z)
        {
            return Matrix4.Transpose(m) * new Vector4(x, y, z, 1);
        }

        [Fact]
        public void OrthographicProjectionOfScreenSpriteMapsPixelsToClipSpace()
        {
            // ScreenSprite's projection: Y grows downwards, 0 at the top.
            Matrix4 m = Matrix4.CreateOrthographicOffCenter(0, 800, 600, 0.0, 0.0, -1.0);
            // Top-left at depth 0 on the near plane, bottom-right at depth 1 on the far plane.
            AssertVector(new Vector4(-1, 1, -1, 1), Apply(m, 0, 0, 0));
            AssertVector(new Vector4(1, -1, 1, 1), Apply(m, 800, 600, 1));
            AssertVector(new Vector4(0, 0, 0, 1), Apply(m, 400, 300, 0.5));
        }

        [Fact]
        public void MatrixProductAppliesTheLeftMatrixFirst()
        {
            Matrix4 scaleThenMove = Matrix4.Scale(2) * Matrix4.CreateTranslation(10, 0, 0);
            Matrix4 moveThenScale = Matrix4.CreateTranslation(10, 0, 0) * Matrix4.Scale(2);
            AssertVector(new Vector4(12, 0, 0, 1), Apply(scaleThenMove, 1, 0, 0));
            AssertVector(new Vector4(22, 0, 0, 1), Apply(moveThenScale, 1, 0, 0));

            // A quarter turn about +Y is counter-clockwise seen from above: +X goes to -Z.
            Matrix4 turn = Matrix4.CreateFromAxisAngle(new Vector3(0, 2, 0), Math.PI / 2);
            AssertVector(new Vector4(0, 0, -1, 1), Apply(turn, 1, 0, 0));
            AssertVector(new Vector4(1, 0, 0, 1), Apply(turn, 0, 0, 1));
        }

        [Fact]
        public void PerspectiveOffCentreMapsTheNearPlaneCornersAndShiftsWithM32()
        {
            Matrix4 p = Matrix4.CreatePerspectiveOffCenter(-2, 2, -1, 1, 1, 100);
            // The eye looks down -Z: the near plane's top-right corner lands on (1, 1, -1).
            Vector4 clip = Apply(p, 2, 1, -1);
            Assert.Equal(1, clip.W, 9);
            AssertVector(new Vector4(1, 1, -1, 1), clip);
            Vector4 far = Apply(p, 0, 0, -100);
            Assert.Equal(1, far.Z / far.W, 9);

            // Mode7 moves the horizon by writing M32: a point straight ahead lands at -M32.
            p.M32 = 0.5;
            Vector4 centre = Apply(p, 0, 0, -10);
            Assert.Equal(-0.5, centre.Y / centre.W, 9);
        }

        [Fact]
        public void RectangleFKeepsNegativeSizesAndIntersectsTakesEdges()
        {
            // SpriteBatch flips a source rectangle by swapping its edges.
            var src = new RectangleF(10, 0, 20, 5);
            var flipped = new RectangleF(src.Right, src.Top, -src.Width, src.Height);
            Assert.Equal(30, flipped.Left);
            Assert.Equal(10, flipped.Right);
            Assert.Equal(-20, flipped.Width);

            // Intersects takes left, top, right, bottom, not x, y, width, height.
            var rect = new RectangleF(250, 0, 10, 10);
            Assert.False(rect.Intersects(100, 0, 200, 100));
            Assert.True(rect.Intersects(100, 0, 255, 100));
            // Touching edges do not count; a negative width still covers its area.
            Assert.False(new RectangleF(200, 0, 10, 10).Intersects(100, 0, 200, 100));
            Assert.True(new RectangleF(205, 0, -10, 10).Intersects(100, 0, 200, 100));
        }

        [Fact]
        public void IntersectWithoutOverlapIsEmpty()
        {
            var a = new Rectangle(0, 0, 10, 10);
            Assert.True(Rectangle.Intersect(a, new Rectangle(20, 0, 5, 5)) == Rectangle.Empty);
            Assert.True(Rectangle.Intersect(a, new Rectangle(5, 5, 10, 10)) == Rectangle.FromLTRB(5, 5, 10, 10));
            // Touching rectangles meet in a zero-size rectangle on the shared edge.
            Assert.True(Rectangle.Intersect(a, new Rectangle(10, 2, 5, 5)) == new Rectangle(10, 2, 0, 5));

            var f = new RectangleF(0, 0, 10, 10);
            Assert.True(RectangleF.Intersect(f, new RectangleF(0, 11, 5, 5)) == RectangleF.Empty);
            Assert.True(RectangleF.Intersect(f, new RectangleF(-5, 2.5, 10, 5)) == new RectangleF(0, 2.5, 5, 5));
        }

        [Fact]
        public void ColorPacksRedIntoTheLowByteAndMultipliesPremultiplied()
        {
            var c = new Color(0x11, 0x22, 0x33, 0x44);
            Assert.Equal(0x44332211u, c.Packed);
            Assert.True(new Color(c.Packed) == c);
            Assert.True(new Color(unchecked((int)0xFF0000FF)) == new Color(255, 0, 0, 255));
            // Straight colour in: R, G and B are scaled by A.
            Assert.True(new Color(0x800080FFu, false) == new Color(128, 64, 0, 128));

            var tint = new Color(128, 128, 128, 128);
            Assert.True(Color.White * c == c);
            Assert.True(c * Color.Transparent == Color.Transparent);
            Assert.True(Color.White * tint == tint);
            Assert.True(new Color(200, 100, 50, 255) * tint == new Color(100, 50, 25, 128));
            // Scaling by a number scales opacity: every channel, alpha included, and it saturates.
            Assert.True(new Color(200, 100, 50, 250) * 0.5 == new Color(100, 50, 25, 125));
            Assert.True(new Color(200, 100, 50, 250) * 2 == new Color(255, 200, 100, 255));

            HdrColor h = new Color(255, 0, 51, 255);
            Assert.Equal(1f, h.R);
            Assert.Equal(0.2f, h.B, 6);
            Assert.True(ColorHelper.Unmultiply(new Color(64, 32, 0, 128)) == new Color(128, 64, 0, 128));
            Assert.True(ColorHelper.Unmultiply(Color.Transparent) == Color.Transparent);
        }

        [Fact]
        public void CalcRoundingClampingAndWrapping()
        {
            Assert.Equal(3, Calc.Round(2.5));
            Assert.Equal(-3, Calc.Round(-2.5));
            Assert.Equal(-1, Calc.Floor(-0.5));
            Assert.Equal(-2, (-1.5).Floor());
            Assert.Equal(2, Calc.Ceiling(1.01));

            Assert.Equal(5, 9.Clamp(0, 5));
            Assert.Equal(0f, Calc.Clamp(-0.5f, 0, 1));
            Assert.Equal(1.0, Calc.Clamp(1.5, 0, 1));

            Assert.Equal(-Math.PI / 2, (3 * Math.PI / 2).Wrap(-Math.PI, Math.PI), 9);
            Assert.Equal(Math.PI / 2, Calc.Wrap(-3 * Math.PI / 2, -Math.PI, Math.PI), 9);
            Assert.Equal(-Math.PI, Calc.Wrap(Math.PI, -Math.PI, Math.PI), 9);

            Assert.False(Calc.IsPowerOfTwo(0));
            Assert.True(Calc.IsPowerOfTwo(1));
            Assert.False(Calc.IsPowerOfTwo(96));
            Assert.Equal(256, Calc.Pow(2, 8));
            Assert.Equal(30, Calc.Center(100, 40, CenterOptions.X));
        }

        [Fact]
        public void ParsingUsesTheInvariantCulture()
        {
            var saved = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.True(Calc.TryParseNumber("1.5", out double d));
                Assert.Equal(1.5, d);
                Assert.True(Calc.TryParseInt("-42", out int i));
                Assert.Equal(-42, i);
                Assert.False(Calc.TryParseInt("4.2", out _));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void RotatingUpByTheRotationOfAVectorPointsAlongIt()
        {
            // Mode7's SetCamera overloads agree only if (0, 1).Rotate(v.GetRotation()) is along v.
            foreach (var v in new[] { new Vector2(1, 0), new Vector2(0, 1), new Vector2(-3, -4) })
            {
                Vector2 dir = new Vector2(0, 1).Rotate(v.GetRotation()) * v.Length();
                Assert.Equal(v.X, dir.X, 9);
                Assert.Equal(v.Y, dir.Y, 9);
            }
        }

        [Fact]
        public void EasingsRunFromZeroToOne()
        {
            Assert.Equal(0, CircleEase.Out.Ease(0), 9);
            Assert.Equal(Math.Sqrt(0.75), CircleEase.Out.Ease(0.5), 9);
            Assert.Equal(1, CircleEase.Out.Ease(1), 9);
            var quad = new PowerEase(2, EaseMode.InOut);
            Assert.Equal(0.125, quad.Ease(0.25), 9);
            Assert.Equal(0.5, quad.Ease(0.5), 9);
            Assert.Equal(0.875, quad.Ease(0.75), 9);
        }
    }
}
