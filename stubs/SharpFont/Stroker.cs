// Stand-in for the SharpFont library (a .NET binding of FreeType 2): Stroker (FT_Stroker), which
// turns outlines into their stroked border.
using System;

namespace SharpFont
{
    /// <summary>
    /// An outline stroker.
    /// </summary>
    public class Stroker : IDisposable
    {
        internal IntPtr Reference;

        /// <summary>
        /// Creates a stroker (FT_Stroker_New).
        /// </summary>
        public Stroker(Library library)
        {
            FT.Check(FT.FT_Stroker_New(library.Reference, out Reference), "FT_Stroker_New");
        }

        /// <summary>
        /// Sets the radius (26.6 pixels), caps, joins and miter limit (16.16) (FT_Stroker_Set).
        /// </summary>
        public void Set(int radius, StrokerLineCap lineCap, StrokerLineJoin lineJoin, int miterLimit)
        {
            FT.FT_Stroker_Set(Reference, radius, (int)lineCap, (int)lineJoin, miterLimit);
        }

        /// <summary>
        /// Frees the stroker (FT_Stroker_Done).
        /// </summary>
        public void Dispose()
        {
            if (Reference == IntPtr.Zero)
                return;
            FT.FT_Stroker_Done(Reference);
            Reference = IntPtr.Zero;
        }
    }
}
