// Stand-in for the SharpFont library (a .NET binding of FreeType 2): Glyph (FT_Glyph) and
// BitmapGlyph (FT_BitmapGlyph), standalone glyph images that can be stroked and rendered.
using System;

namespace SharpFont
{
    /// <summary>
    /// A standalone glyph image, copied out of a glyph slot.
    /// </summary>
    public class Glyph : IDisposable
    {
        internal IntPtr Reference;

        internal Glyph(IntPtr reference)
        {
            Reference = reference;
        }

        /// <summary>
        /// Returns a stroked copy of this outline glyph (FT_Glyph_Stroke). With destroy set, this
        /// glyph is freed on success.
        /// </summary>
        public Glyph Stroke(Stroker stroker, bool destroy)
        {
            IntPtr result = Reference;
            FT.Check(FT.FT_Glyph_Stroke(ref result, stroker.Reference, destroy), "FT_Glyph_Stroke");
            if (destroy)
                Reference = IntPtr.Zero;
            return new Glyph(result);
        }

        /// <summary>
        /// Turns this glyph into a bitmap glyph in place (FT_Glyph_To_Bitmap). With destroy set, the
        /// previous image is freed.
        /// </summary>
        public void ToBitmap(RenderMode renderMode, FTVector26Dot6 origin, bool destroy)
        {
            FT_Vector nativeOrigin = origin.ToNative();
            FT.Check(FT.FT_Glyph_To_Bitmap(ref Reference, (int)renderMode, ref nativeOrigin, destroy), "FT_Glyph_To_Bitmap");
        }

        /// <summary>
        /// This glyph seen as the bitmap glyph that ToBitmap made. Both share one native glyph, so
        /// dispose only one of them.
        /// </summary>
        public BitmapGlyph ToBitmapGlyph()
        {
            return new BitmapGlyph(Reference);
        }

        /// <summary>
        /// Frees the glyph (FT_Done_Glyph).
        /// </summary>
        public void Dispose()
        {
            if (Reference == IntPtr.Zero)
                return;
            FT.FT_Done_Glyph(Reference);
            Reference = IntPtr.Zero;
        }
    }

    /// <summary>
    /// A glyph rendered to a bitmap.
    /// </summary>
    public unsafe class BitmapGlyph : Glyph
    {
        internal BitmapGlyph(IntPtr reference) : base(reference)
        {
        }

        /// <summary>From the origin to the bitmap's left edge, in pixels.</summary>
        public int Left
        {
            get { return ((FT_BitmapGlyphRec*)Reference)->left; }
        }

        /// <summary>From the origin up to the bitmap's top row, in pixels.</summary>
        public int Top
        {
            get { return ((FT_BitmapGlyphRec*)Reference)->top; }
        }

        /// <summary>The rendered pixels.</summary>
        public FTBitmap Bitmap
        {
            get { return new FTBitmap(&((FT_BitmapGlyphRec*)Reference)->bitmap); }
        }
    }
}
