// Stand-in for the SharpFont library (a .NET binding of FreeType 2): FTSize (FT_Size) and
// SizeMetrics (FT_Size_Metrics), the scaled metrics of a face at its current size.
using System;

namespace SharpFont
{
    /// <summary>
    /// A face's size object. It belongs to the face: FreeType updates it in place on every
    /// SetCharSize and frees it with the face.
    /// </summary>
    public unsafe class FTSize
    {
        private IntPtr reference;

        internal FTSize(IntPtr reference)
        {
            this.reference = reference;
        }

        /// <summary>
        /// The metrics at the current size, in 26.6 pixels.
        /// </summary>
        public SizeMetrics Metrics
        {
            get { return new SizeMetrics(((FT_SizeRec*)reference)->metrics); }
        }
    }

    /// <summary>
    /// Scaled size metrics.
    /// </summary>
    public struct SizeMetrics
    {
        private FT_Size_Metrics metrics;

        internal SizeMetrics(FT_Size_Metrics metrics)
        {
            this.metrics = metrics;
        }

        /// <summary>The ascender in 26.6 pixels.</summary>
        public Fixed26Dot6 Ascender
        {
            get { return Fixed26Dot6.FromRaw(metrics.ascender); }
        }

        /// <summary>The descender in 26.6 pixels (negative).</summary>
        public Fixed26Dot6 Descender
        {
            get { return Fixed26Dot6.FromRaw(metrics.descender); }
        }

        /// <summary>The baseline-to-baseline distance in 26.6 pixels.</summary>
        public Fixed26Dot6 Height
        {
            get { return Fixed26Dot6.FromRaw(metrics.height); }
        }
    }
}
