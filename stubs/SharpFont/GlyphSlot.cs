// Stand-in for the SharpFont library (a .NET binding of FreeType 2): GlyphSlot (FT_GlyphSlot) and
// GlyphMetrics (FT_Glyph_Metrics), the face's loaded glyph.
using System;

namespace SharpFont
{
    /// <summary>
    /// The slot of a face that holds the last loaded glyph.
    /// </summary>
    public unsafe class GlyphSlot
    {
        private IntPtr reference;

        internal GlyphSlot(IntPtr reference)
        {
            this.reference = reference;
        }

        /// <summary>
        /// The loaded glyph's metrics, in 26.6 pixels.
        /// </summary>
        public GlyphMetrics Metrics
        {
            get { return new GlyphMetrics(((FT_GlyphSlotRec*)reference)->metrics); }
        }

        /// <summary>
        /// The bitmap that RenderGlyph made.
        /// </summary>
        public FTBitmap Bitmap
        {
            get { return new FTBitmap(&((FT_GlyphSlotRec*)reference)->bitmap); }
        }

        /// <summary>
        /// Renders the loaded glyph into the slot's bitmap (FT_Render_Glyph).
        /// </summary>
        public void RenderGlyph(RenderMode mode)
        {
            FT.Check(FT.FT_Render_Glyph(reference, (int)mode), "FT_Render_Glyph");
        }

        /// <summary>
        /// Copies the loaded glyph into a standalone Glyph (FT_Get_Glyph).
        /// </summary>
        public Glyph GetGlyph()
        {
            IntPtr glyph;
            FT.Check(FT.FT_Get_Glyph(reference, out glyph), "FT_Get_Glyph");
            return new Glyph(glyph);
        }
    }

    /// <summary>
    /// Metrics of a loaded glyph.
    /// </summary>
    public struct GlyphMetrics
    {
        private FT_Glyph_Metrics metrics;

        internal GlyphMetrics(FT_Glyph_Metrics metrics)
        {
            this.metrics = metrics;
        }

        /// <summary>The glyph's width.</summary>
        public Fixed26Dot6 Width
        {
            get { return Fixed26Dot6.FromRaw(metrics.width); }
        }

        /// <summary>The glyph's height.</summary>
        public Fixed26Dot6 Height
        {
            get { return Fixed26Dot6.FromRaw(metrics.height); }
        }

        /// <summary>From the pen position to the glyph's left edge.</summary>
        public Fixed26Dot6 HorizontalBearingX
        {
            get { return Fixed26Dot6.FromRaw(metrics.horiBearingX); }
        }

        /// <summary>From the baseline to the glyph's top edge.</summary>
        public Fixed26Dot6 HorizontalBearingY
        {
            get { return Fixed26Dot6.FromRaw(metrics.horiBearingY); }
        }

        /// <summary>The horizontal advance.</summary>
        public Fixed26Dot6 HorizontalAdvance
        {
            get { return Fixed26Dot6.FromRaw(metrics.horiAdvance); }
        }
    }
}
