using Brivizo.Bitwise;
using System;
using System.Linq;

namespace Brivizo.Gif
{
    /// <summary>
    /// The 7-byte logical screen descriptor: width and height (little endian), packed flags,
    /// background index and aspect ratio.
    /// </summary>
    internal class GifLogicalScreenDescriptor
    {
        private ushort canvasWidth;
        private ushort canvasHeight;
        /// <summary>
        /// Default flags 0x01: no global table flag, and a size field of 1, meaning 4 entries.
        /// </summary>
        private byte flags = 0x01;

        private byte bgColor;
        private byte aspectRatio;

        /// <summary>
        /// Flag layout: bit 7 global table, bits 4-6 color resolution, bit 3 sorted, bits 0-2 table
        /// size.
        /// </summary>
        const byte colorResolutionMask = 0b0111_0000; //0x70
        const byte colorTableSizeMask = 0b0000_0111; //0x07

        public GifLogicalScreenDescriptor() { }

        public GifLogicalScreenDescriptor(IBinaryReader reader)
        {
            canvasWidth = reader.ReadUInt16();
            canvasHeight = reader.ReadUInt16();
            flags = reader.ReadByte();
            bgColor = reader.ReadByte();
            aspectRatio = reader.ReadByte();
        }
        
        /// <summary>
        /// Same order and widths as the constructor reads, 7 bytes in all.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.WriteUInt16(canvasWidth);
            writer.WriteUInt16(canvasHeight);
            writer.WriteByte(flags);
            writer.WriteByte(bgColor);
            writer.WriteByte(aspectRatio);
        }

        /// <summary>
        /// Gets or sets the width of the canvas.
        /// </summary>
        public ushort Width
        {
            get
            {
                return canvasWidth;
            }
            set
            {
                canvasWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the canvas.
        /// </summary>
        public ushort Height
        {
            get
            {
                return canvasHeight;
            }
            set
            {
                canvasHeight = value;
            }
        }

        /// <summary>
        /// Returns true if the GIF defines a global color table.
        /// </summary>
        public bool HasGlobalColorTable
        {
            get
            {
                return GifHelper.IsSet(flags, 0x80);
            }
            set
            {
                flags = GifHelper.Set(flags, (byte)0x80, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the colors in the global color table are sorted from most frequently used to least.
        /// </summary>
        public bool Sorted
        {
            get
            {
                return GifHelper.IsSet(flags, 0x08);
            }
            set
            {
                flags = GifHelper.Set(flags, (byte)0x08, value);
            }
        }

        /// <summary>
        /// Gets or sets the number of bits per primary color available to the original image. This is used to define the GIF color depth.
        /// </summary>
        /// <remarks>Recommended to be 0.</remarks>
        [Obsolete("Recommend default value of zero.")]
        public byte ColorResolution
        {
            get
            {
                return (byte)((flags & colorResolutionMask) >> 4);
            }
            set
            {
                // Only three bits survive: 9 shifts to 0x90, is masked to 0x10, and reads back as
                // 1.
                byte size = (byte)(Cast.ToByte(value << 4) & colorResolutionMask);
                // The field is cleared first because Set only ORs bits in.
                flags = GifHelper.Unset(flags, colorResolutionMask);
                flags = GifHelper.Set(flags, size);
            }
        }

        /// <summary>
        /// Gets or sets the number of bits in the global color table.
        /// </summary>
        public byte GlobalColorTableSize
        {
            get
            {
                // Returns the exponent field, not the entry count; EntriesFromColorTableSize
                // converts it, so 7 means 256 entries.
                return (byte)(flags & colorTableSizeMask);
            }
            set
            {
                // Bits above the low three are dropped, so 9 is stored as 1.
                byte size = (byte)(value & colorTableSizeMask);
                flags = GifHelper.Unset(flags, colorTableSizeMask);
                flags = GifHelper.Set(flags, size);
            }
        }

        /// <summary>
        /// Gets or sets the desired index into the Global Color Table for the Background Color. If the Global Color Table Flag is 0, this field should be zero, and the Background Color is considered to be RGB:0,0,0.
        /// </summary>
        public byte BackgroundColor
        {
            get
            {
                return bgColor;
            }
            set
            {
                bgColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the Pixel Aspect Ratio is used to specify the approximate pixel aspect ratio of the original image.
        /// </summary>
        /// <remarks>Recommended to be 0.</remarks>
        [Obsolete("Recommend default value of zero.")]
        public byte AspectRatio
        {
            get
            {
                return aspectRatio;
            }
            set
            {
                aspectRatio = value;
            }
        }
    }
}
