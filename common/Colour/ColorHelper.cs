namespace Brivizo
{
    /// <summary>
    /// Colour conversions.
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// Undoes premultiplication: R, G and B are divided by A. A colour with A = 0 is
        /// returned as it is.
        /// </summary>
        public static Color Unmultiply(Color color)
        {
            if (color.A == 0)
                return color;
            int a = color.A;
            return new Color(
                (byte)System.Math.Min(255, (color.R * 255 + a / 2) / a),
                (byte)System.Math.Min(255, (color.G * 255 + a / 2) / a),
                (byte)System.Math.Min(255, (color.B * 255 + a / 2) / a),
                color.A);
        }

        /// <summary>
        /// Undoes premultiplication: R, G and B are divided by A. A colour with A = 0 is
        /// returned as it is.
        /// </summary>
        public static HdrColor Unmultiply(HdrColor color)
        {
            if (color.A == 0)
                return color;
            return new HdrColor(color.R / color.A, color.G / color.A, color.B / color.A, color.A);
        }
    }
}
