using System;

namespace Brivizo
{
    /// <summary>
    /// A premultiplied RGBA colour with float channels, where 1 is full intensity and values
    /// above 1 are allowed. A <see cref="Color"/> converts to it implicitly; there is no
    /// conversion back.
    /// </summary>
    public struct HdrColor
    {
        /// <summary>
        /// The red channel.
        /// </summary>
        public float R;
        /// <summary>
        /// The green channel.
        /// </summary>
        public float G;
        /// <summary>
        /// The blue channel.
        /// </summary>
        public float B;
        /// <summary>
        /// The alpha channel.
        /// </summary>
        public float A;

        /// <summary>
        /// Opaque white (every channel 1).
        /// </summary>
        public static readonly HdrColor White = new HdrColor(255, 255, 255, 255);

        /// <summary>
        /// Creates a colour from 8-bit channels, mapping 0..255 to 0..1.
        /// </summary>
        public HdrColor(byte r, byte g, byte b, byte a)
        {
            R = r / 255f;
            G = g / 255f;
            B = b / 255f;
            A = a / 255f;
        }

        internal HdrColor(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Linear interpolation channel by channel: a at t = 0, b at t = 1. With clamp, t is
        /// first limited to 0..1.
        /// </summary>
        public static HdrColor Lerp(HdrColor a, HdrColor b, double t, bool clamp = true)
        {
            if (clamp)
                t = Math.Clamp(t, 0, 1);
            float f = (float)t;
            return new HdrColor(a.R + (b.R - a.R) * f, a.G + (b.G - a.G) * f, a.B + (b.B - a.B) * f, a.A + (b.A - a.A) * f);
        }

        /// <summary>
        /// Multiplies channel by channel (tinting).
        /// </summary>
        public static HdrColor operator *(HdrColor a, HdrColor b)
        {
            return new HdrColor(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);
        }

        /// <summary>
        /// Scales all four channels, which for a premultiplied colour scales its opacity.
        /// </summary>
        public static HdrColor operator *(HdrColor color, double scale)
        {
            float f = (float)scale;
            return new HdrColor(color.R * f, color.G * f, color.B * f, color.A * f);
        }

        /// <summary>
        /// Equal channels.
        /// </summary>
        public static bool operator ==(HdrColor a, HdrColor b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        }

        /// <summary>
        /// Different channels.
        /// </summary>
        public static bool operator !=(HdrColor a, HdrColor b)
        {
            return !(a == b);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is HdrColor other && this == other;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return HashCode.Combine(R, G, B, A);
        }
    }
}
