using System;
using Brivizo.Serialization.Streaming;

namespace Brivizo
{
    /// <summary>
    /// An 8-bit RGBA colour with premultiplied alpha: R, G and B are already scaled by A.
    /// In JSON it is an object with the keys r, g, b and a (0..255 each).
    /// </summary>
    public readonly struct Color : IJsonStreamWriter, IMappable<Color>
    {
        /// <summary>
        /// The red channel.
        /// </summary>
        public readonly byte R;
        /// <summary>
        /// The green channel.
        /// </summary>
        public readonly byte G;
        /// <summary>
        /// The blue channel.
        /// </summary>
        public readonly byte B;
        /// <summary>
        /// The alpha channel.
        /// </summary>
        public readonly byte A;

        /// <summary>
        /// Opaque white.
        /// </summary>
        public static readonly Color White = new Color(255, 255, 255, 255);
        /// <summary>
        /// Opaque black.
        /// </summary>
        public static readonly Color Black = new Color(0, 0, 0, 255);
        /// <summary>
        /// Fully transparent (every channel 0).
        /// </summary>
        public static readonly Color Transparent = new Color(0, 0, 0, 0);
        /// <summary>
        /// Fully transparent black; the same value as <see cref="Transparent"/>.
        /// </summary>
        public static readonly Color TransparentBlack = new Color(0, 0, 0, 0);

        /// <summary>
        /// Creates a colour from premultiplied channels.
        /// </summary>
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Creates a colour from a packed value in the layout of <see cref="Packed"/> (R in the
        /// low byte, A in the high byte). If premultiplied is false, R, G and B are scaled by A.
        /// </summary>
        public Color(uint packed, bool premultiplied = true)
        {
            byte r = (byte)packed;
            byte g = (byte)(packed >> 8);
            byte b = (byte)(packed >> 16);
            byte a = (byte)(packed >> 24);
            if (!premultiplied)
            {
                r = (byte)((r * a + 127) / 255);
                g = (byte)((g * a + 127) / 255);
                b = (byte)((b * a + 127) / 255);
            }
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Creates a colour from the bits of a packed value, as the uint constructor does.
        /// </summary>
        public Color(int packed, bool premultiplied = true)
            : this(unchecked((uint)packed), premultiplied)
        {
        }

        /// <summary>
        /// Reads an object with the keys r, g, b and a, each a whole number 0..255. A missing
        /// or unknown key throws <see cref="StreamingJsonTempException"/>.
        /// </summary>
        public Color(IJsonReader reader)
        {
            R = G = B = A = 0;
            if (!reader.IsObject())
                throw new StreamingJsonTempException();
            bool readR = false, readG = false, readB = false, readA = false;
            foreach (var field in reader.ReadObject())
            {
                if (!reader.IsInteger())
                    throw new StreamingJsonTempException();
                switch (field.Key)
                {
                case "r":
                    readR = true;
                    R = reader.ReadUInt8();
                    break;
                case "g":
                    readG = true;
                    G = reader.ReadUInt8();
                    break;
                case "b":
                    readB = true;
                    B = reader.ReadUInt8();
                    break;
                case "a":
                    readA = true;
                    A = reader.ReadUInt8();
                    break;
                default:
                    throw new StreamingJsonTempException();
                }
            }
            if (!readR || !readG || !readB || !readA)
                throw new StreamingJsonTempException();
        }

        /// <summary>
        /// Writes the object that the reader constructor reads.
        /// </summary>
        public void WriteJson(IJsonWriter writer)
        {
            using (writer.WriteObject())
            {
                writer.Write(R, "r");
                writer.Write(G, "g");
                writer.Write(B, "b");
                writer.Write(A, "a");
            }
        }

        /// <summary>
        /// Builds a colour from an object with the keys r, g, b and a; this instance is not used.
        /// </summary>
        public Color FromJson(JsonValue json)
        {
            return new Color((byte)(double)json["r"], (byte)(double)json["g"], (byte)(double)json["b"], (byte)(double)json["a"]);
        }

        /// <summary>
        /// The colour as one 32-bit value in SDL's ABGR8888 layout: R in the low byte, then G,
        /// B, and A in the high byte (the bytes R, G, B, A in memory on little-endian machines).
        /// </summary>
        public uint Packed => (uint)(R | G << 8 | B << 16 | A << 24);

        /// <summary>
        /// The channels scaled to 0..1.
        /// </summary>
        public Vector4 ToVector4()
        {
            return new Vector4(R / 255d, G / 255d, B / 255d, A / 255d);
        }

        /// <summary>
        /// Multiplies channel by channel (tinting), where 255 stands for 1.
        /// </summary>
        public static Color operator *(Color a, Color b)
        {
            return new Color(
                (byte)((a.R * b.R + 127) / 255),
                (byte)((a.G * b.G + 127) / 255),
                (byte)((a.B * b.B + 127) / 255),
                (byte)((a.A * b.A + 127) / 255));
        }

        /// <summary>
        /// Scales all four channels, which for a premultiplied colour scales its opacity.
        /// Results are rounded and kept within 0..255.
        /// </summary>
        public static Color operator *(Color color, double scale)
        {
            return new Color(Scale(color.R, scale), Scale(color.G, scale), Scale(color.B, scale), Scale(color.A, scale));
        }

        static byte Scale(byte channel, double scale)
        {
            return (byte)Math.Clamp(Math.Round(channel * scale), 0, 255);
        }

        /// <summary>
        /// The same colour with float channels in 0..1.
        /// </summary>
        public static implicit operator HdrColor(Color color)
        {
            return new HdrColor(color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// Equal channels.
        /// </summary>
        public static bool operator ==(Color a, Color b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        }

        /// <summary>
        /// Different channels.
        /// </summary>
        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Color other && this == other;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return (int)Packed;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"[Color: R={R}, G={G}, B={B}, A={A}]";
        }
    }
}
