// Stand-in for the SharpFont library (a .NET binding of FreeType 2): the native FreeType calls and
// record layouts behind it, as P/Invoke over libfreetype.so.6. Layouts follow the FreeType 2 headers
// for 64-bit Linux, where FT_Long, FT_Pos and FT_Fixed are 64 bits wide.
using System;
using System.Runtime.InteropServices;

namespace SharpFont
{
    /// <summary>
    /// The FreeType entry points the wrappers call.
    /// </summary>
    internal static class FT
    {
        private const string Lib = "libfreetype.so.6";

        [DllImport(Lib)]
        internal static extern int FT_Init_FreeType(out IntPtr library);

        [DllImport(Lib)]
        internal static extern int FT_New_Memory_Face(IntPtr library, IntPtr fileBase, nint fileSize, nint faceIndex, out IntPtr face);

        [DllImport(Lib)]
        internal static extern int FT_Done_Face(IntPtr face);

        [DllImport(Lib)]
        internal static extern int FT_Set_Char_Size(IntPtr face, nint charWidth, nint charHeight, uint horzResolution, uint vertResolution);

        [DllImport(Lib)]
        internal static extern uint FT_Get_Char_Index(IntPtr face, nuint charcode);

        [DllImport(Lib)]
        internal static extern int FT_Load_Glyph(IntPtr face, uint glyphIndex, int loadFlags);

        [DllImport(Lib)]
        internal static extern int FT_Get_Kerning(IntPtr face, uint leftGlyph, uint rightGlyph, uint kernMode, out FT_Vector kerning);

        [DllImport(Lib)]
        internal static extern IntPtr FT_Get_Postscript_Name(IntPtr face);

        [DllImport(Lib)]
        internal static extern int FT_Render_Glyph(IntPtr slot, int renderMode);

        [DllImport(Lib)]
        internal static extern int FT_Get_Glyph(IntPtr slot, out IntPtr glyph);

        [DllImport(Lib)]
        internal static extern void FT_Done_Glyph(IntPtr glyph);

        [DllImport(Lib)]
        internal static extern int FT_Glyph_Stroke(ref IntPtr glyph, IntPtr stroker, [MarshalAs(UnmanagedType.U1)] bool destroy);

        [DllImport(Lib)]
        internal static extern int FT_Glyph_To_Bitmap(ref IntPtr glyph, int renderMode, ref FT_Vector origin, [MarshalAs(UnmanagedType.U1)] bool destroy);

        [DllImport(Lib)]
        internal static extern int FT_Stroker_New(IntPtr library, out IntPtr stroker);

        [DllImport(Lib)]
        internal static extern void FT_Stroker_Set(IntPtr stroker, nint radius, int lineCap, int lineJoin, nint miterLimit);

        [DllImport(Lib)]
        internal static extern void FT_Stroker_Done(IntPtr stroker);

        /// <summary>
        /// FT_FACE_FLAG_KERNING in FT_FaceRec.face_flags.
        /// </summary>
        internal const long FaceFlagKerning = 1 << 6;

        /// <summary>
        /// Throws for a non-zero FreeType error code.
        /// </summary>
        internal static void Check(int error, string function)
        {
            // Any non-zero code throws an InvalidOperationException whose message carries the code
            // in hex and the function name; SharpFont instead throws its FreeTypeException, which
            // carries the FreeType error as an Error value.
            if (error != 0)
                throw new InvalidOperationException(string.Format("FreeType error 0x{0:X2} in {1}", error, function));
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_Vector
    {
        public nint x;
        public nint y;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_BBox
    {
        public nint xMin, yMin, xMax, yMax;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_Generic
    {
        public IntPtr data;
        public IntPtr finalizer;
    }

    /// <summary>
    /// FT_FaceRec up to the charmap field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_FaceRec
    {
        public nint num_faces;
        public nint face_index;
        public nint face_flags;
        public nint style_flags;
        public nint num_glyphs;
        public IntPtr family_name;
        public IntPtr style_name;
        public int num_fixed_sizes;
        public IntPtr available_sizes;
        public int num_charmaps;
        public IntPtr charmaps;
        public FT_Generic generic;
        public FT_BBox bbox;
        public ushort units_per_EM;
        public short ascender;
        public short descender;
        public short height;
        public short max_advance_width;
        public short max_advance_height;
        public short underline_position;
        public short underline_thickness;
        public IntPtr glyph;
        public IntPtr size;
        public IntPtr charmap;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_Size_Metrics
    {
        public ushort x_ppem;
        public ushort y_ppem;
        public nint x_scale;
        public nint y_scale;
        public nint ascender;
        public nint descender;
        public nint height;
        public nint max_advance;
    }

    /// <summary>
    /// FT_SizeRec up to its metrics.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_SizeRec
    {
        public IntPtr face;
        public FT_Generic generic;
        public FT_Size_Metrics metrics;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_Glyph_Metrics
    {
        public nint width;
        public nint height;
        public nint horiBearingX;
        public nint horiBearingY;
        public nint horiAdvance;
        public nint vertBearingX;
        public nint vertBearingY;
        public nint vertAdvance;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_Bitmap
    {
        public uint rows;
        public uint width;
        public int pitch;
        public IntPtr buffer;
        public ushort num_grays;
        public byte pixel_mode;
        public byte palette_mode;
        public IntPtr palette;
    }

    /// <summary>
    /// FT_GlyphSlotRec up to bitmap_top.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_GlyphSlotRec
    {
        public IntPtr library;
        public IntPtr face;
        public IntPtr next;
        public uint glyph_index;
        public FT_Generic generic;
        public FT_Glyph_Metrics metrics;
        public nint linearHoriAdvance;
        public nint linearVertAdvance;
        public FT_Vector advance;
        public int format;
        public FT_Bitmap bitmap;
        public int bitmap_left;
        public int bitmap_top;
    }

    /// <summary>
    /// FT_BitmapGlyphRec: FT_GlyphRec root, then left, top and the bitmap.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FT_BitmapGlyphRec
    {
        public IntPtr library;
        public IntPtr clazz;
        public int format;
        public FT_Vector advance;
        public int left;
        public int top;
        public FT_Bitmap bitmap;
    }
}
