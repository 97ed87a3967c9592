// Stand-in for the SharpFont library (a .NET binding of FreeType 2): Fixed26Dot6 and FTVector26Dot6,
// FreeType's 26.6 fixed-point number (FT_F26Dot6 / FT_Pos) and vector (FT_Vector).
namespace SharpFont
{
    /// <summary>
    /// A 26.6 fixed-point value: the raw integer holds 64ths.
    /// </summary>
    public struct Fixed26Dot6
    {
        private int value;

        private Fixed26Dot6(int rawValue)
        {
            value = rawValue;
        }

        internal static Fixed26Dot6 FromRaw(nint rawValue)
        {
            return new Fixed26Dot6((int)rawValue);
        }

        /// <summary>
        /// The raw 26.6 value (64ths; font units for unscaled values).
        /// </summary>
        public int Value
        {
            get { return value; }
        }

        /// <summary>
        /// A whole number, so 2 becomes the raw value 128.
        /// </summary>
        public static implicit operator Fixed26Dot6(int value)
        {
            return new Fixed26Dot6(value * 64);
        }

        /// <summary>
        /// Rounded to the nearest 64th.
        /// </summary>
        public static explicit operator Fixed26Dot6(double value)
        {
            return new Fixed26Dot6((int)System.Math.Round(value * 64d));
        }

        /// <summary>
        /// The value as a double, so the raw 96 becomes 1.5.
        /// </summary>
        public static explicit operator double(Fixed26Dot6 value)
        {
            return value.value / 64d;
        }

        /// <summary>Adds two values.</summary>
        public static Fixed26Dot6 operator +(Fixed26Dot6 left, Fixed26Dot6 right)
        {
            return new Fixed26Dot6(left.value + right.value);
        }

        /// <summary>Subtracts two values.</summary>
        public static Fixed26Dot6 operator -(Fixed26Dot6 left, Fixed26Dot6 right)
        {
            return new Fixed26Dot6(left.value - right.value);
        }
    }

    /// <summary>
    /// A vector of two 26.6 values (FT_Vector).
    /// </summary>
    public struct FTVector26Dot6
    {
        private Fixed26Dot6 x;
        private Fixed26Dot6 y;

        /// <summary>Creates a vector.</summary>
        public FTVector26Dot6(Fixed26Dot6 x, Fixed26Dot6 y)
        {
            this.x = x;
            this.y = y;
        }

        internal FTVector26Dot6(FT_Vector vector)
        {
            x = Fixed26Dot6.FromRaw(vector.x);
            y = Fixed26Dot6.FromRaw(vector.y);
        }

        internal FT_Vector ToNative()
        {
            return new FT_Vector { x = x.Value, y = y.Value };
        }

        /// <summary>The horizontal component.</summary>
        public Fixed26Dot6 X
        {
            get { return x; }
        }
    }
}
