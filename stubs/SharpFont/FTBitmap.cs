// Stand-in for the SharpFont library (a .NET binding of FreeType 2): FTBitmap (FT_Bitmap), a
// rendered glyph image owned by a glyph slot or bitmap glyph.
using System;

namespace SharpFont
{
    /// <summary>
    /// A view of a rendered glyph's pixels.
    /// </summary>
    public unsafe class FTBitmap
    {
        private FT_Bitmap* bitmap;

        internal FTBitmap(FT_Bitmap* bitmap)
        {
            this.bitmap = bitmap;
        }

        /// <summary>Pixels per row.</summary>
        public int Width
        {
            get { return (int)bitmap->width; }
        }

        /// <summary>Number of rows.</summary>
        public int Rows
        {
            get { return (int)bitmap->rows; }
        }

        /// <summary>Bytes from one row to the next (negative when rows run upwards).</summary>
        public int Pitch
        {
            get { return bitmap->pitch; }
        }

        /// <summary>The first byte of the first row.</summary>
        public IntPtr Buffer
        {
            get { return bitmap->buffer; }
        }

        /// <summary>How pixels are stored.</summary>
        public PixelMode PixelMode
        {
            get { return (PixelMode)bitmap->pixel_mode; }
        }
    }
}
