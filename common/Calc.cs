using System;
using System.Globalization;

namespace Brivizo
{
    /// <summary>
    /// Which axis a <see cref="Calc.Center"/> offset is for.
    /// </summary>
    [Flags]
    public enum CenterOptions
    {
        /// <summary>
        /// The horizontal axis.
        /// </summary>
        X = 1,
        /// <summary>
        /// The vertical axis.
        /// </summary>
        Y = 2,
    }

    /// <summary>
    /// Number helpers. Floor, Clamp and Wrap can also be called as extensions (x.Floor()).
    /// </summary>
    public static class Calc
    {
        /// <summary>
        /// Rounds to the nearest integer; halves round away from zero.
        /// </summary>
        public static int Round(double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The largest integer not above value.
        /// </summary>
        public static int Floor(this double value)
        {
            return (int)Math.Floor(value);
        }

        /// <summary>
        /// The smallest integer not below value.
        /// </summary>
        public static int Ceiling(double value)
        {
            return (int)Math.Ceiling(value);
        }

        /// <summary>
        /// Removes the fractional part.
        /// </summary>
        public static double Truncate(double value)
        {
            return Math.Truncate(value);
        }

        /// <summary>
        /// Limits value to min..max.
        /// </summary>
        public static int Clamp(this int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Limits value to min..max.
        /// </summary>
        public static float Clamp(this float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Limits value to min..max.
        /// </summary>
        public static double Clamp(this double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Brings value into min..max (max excluded) by adding or removing whole ranges, e.g. an
        /// angle into -π..π.
        /// </summary>
        public static double Wrap(this double value, double min, double max)
        {
            double range = max - min;
            double offset = (value - min) % range;
            if (offset < 0)
                offset += range;
            return min + offset;
        }

        /// <summary>
        /// Linear interpolation: a at t = 0, b at t = 1.
        /// </summary>
        public static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// The integer power x^y for y ≥ 0.
        /// </summary>
        public static int Pow(int x, int y)
        {
            int result = 1;
            for (int i = 0; i < y; i++)
                result *= x;
            return result;
        }

        /// <summary>
        /// The smaller of two integers.
        /// </summary>
        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        /// <summary>
        /// Whether value is 1, 2, 4, 8, ...
        /// </summary>
        public static bool IsPowerOfTwo(int value)
        {
            return value > 0 && (value & (value - 1)) == 0;
        }

        /// <summary>
        /// The offset that centres something of the given size inside a container of the given
        /// size, along the axis that options names.
        /// </summary>
        public static double Center(double container, double size, CenterOptions options)
        {
            return (container - size) / 2;
        }

        /// <summary>
        /// Parses a number written with the invariant culture ("1.5", "-2e3").
        /// </summary>
        public static bool TryParseNumber(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Parses an integer written with the invariant culture.
        /// </summary>
        public static bool TryParseInt(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }
}
