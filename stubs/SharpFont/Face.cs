// Stand-in for the SharpFont library (a .NET binding of FreeType 2): Face (FT_Face) and BBox, a font
// face loaded from the font file's bytes.
using System;
using System.Runtime.InteropServices;

namespace SharpFont
{
    /// <summary>
    /// A font face loaded from memory.
    /// </summary>
    public unsafe class Face : IDisposable
    {
        private IntPtr reference;
        /// <summary>
        /// FreeType reads the file from this copy for the face's whole life.
        /// </summary>
        private IntPtr memory;

        /// <summary>
        /// Opens face number faceIndex of a font file held in memory (FT_New_Memory_Face).
        /// </summary>
        public Face(Library library, byte[] file, int faceIndex)
        {
            memory = Marshal.AllocHGlobal(file.Length);
            Marshal.Copy(file, 0, memory, file.Length);
            int error = FT.FT_New_Memory_Face(library.Reference, memory, file.Length, faceIndex, out reference);
            if (error != 0)
                Marshal.FreeHGlobal(memory);
            FT.Check(error, "FT_New_Memory_Face");
        }

        private FT_FaceRec* Rec
        {
            get { return (FT_FaceRec*)reference; }
        }

        /// <summary>Typographic ascender in font units.</summary>
        public short Ascender
        {
            get { return Rec->ascender; }
        }

        /// <summary>Typographic descender in font units (negative below the baseline).</summary>
        public short Descender
        {
            get { return Rec->descender; }
        }

        /// <summary>Baseline-to-baseline distance in font units.</summary>
        public short Height
        {
            get { return Rec->height; }
        }

        /// <summary>Box enclosing all glyphs, in font units.</summary>
        public BBox BBox
        {
            get { return new BBox(Rec->bbox); }
        }

        /// <summary>Font units per EM square.</summary>
        public ushort UnitsPerEM
        {
            get { return Rec->units_per_EM; }
        }

        /// <summary>The face's active size.</summary>
        public FTSize Size
        {
            get { return new FTSize(Rec->size); }
        }

        /// <summary>The glyph slot that LoadGlyph fills.</summary>
        public GlyphSlot Glyph
        {
            get { return new GlyphSlot(Rec->glyph); }
        }

        /// <summary>Whether the face has kerning data (FT_HAS_KERNING).</summary>
        public bool HasKerning
        {
            get { return (Rec->face_flags & FT.FaceFlagKerning) != 0; }
        }

        /// <summary>The family name, or null.</summary>
        public string FamilyName
        {
            get { return Marshal.PtrToStringUTF8(Rec->family_name); }
        }

        /// <summary>
        /// Sets the size in points at the given resolutions; a width of 0 means the same as the height.
        /// </summary>
        public void SetCharSize(Fixed26Dot6 width, Fixed26Dot6 height, uint horizontalResolution, uint verticalResolution)
        {
            FT.Check(FT.FT_Set_Char_Size(reference, width.Value, height.Value, horizontalResolution, verticalResolution), "FT_Set_Char_Size");
        }

        /// <summary>
        /// The glyph index of a character code, 0 when the face has no glyph for it.
        /// </summary>
        public uint GetCharIndex(uint charCode)
        {
            return FT.FT_Get_Char_Index(reference, charCode);
        }

        /// <summary>
        /// Loads a glyph into the glyph slot.
        /// </summary>
        public void LoadGlyph(uint glyphIndex, LoadFlags flags, LoadTarget target)
        {
            FT.Check(FT.FT_Load_Glyph(reference, glyphIndex, (int)flags | (int)target), "FT_Load_Glyph");
        }

        /// <summary>
        /// The kerning between two glyph indices.
        /// </summary>
        public FTVector26Dot6 GetKerning(uint leftGlyph, uint rightGlyph, KerningMode mode)
        {
            FT_Vector kerning;
            FT.Check(FT.FT_Get_Kerning(reference, leftGlyph, rightGlyph, (uint)mode, out kerning), "FT_Get_Kerning");
            return new FTVector26Dot6(kerning);
        }

        /// <summary>
        /// The PostScript name of the face, or null.
        /// </summary>
        public string GetPostscriptName()
        {
            return Marshal.PtrToStringUTF8(FT.FT_Get_Postscript_Name(reference));
        }

        /// <summary>
        /// Frees the face and its copy of the font file.
        /// </summary>
        public void Dispose()
        {
            if (reference == IntPtr.Zero)
                return;
            FT.FT_Done_Face(reference);
            Marshal.FreeHGlobal(memory);
            reference = IntPtr.Zero;
        }
    }

    /// <summary>
    /// A bounding box in font units (FT_BBox).
    /// </summary>
    public struct BBox
    {
        private FT_BBox box;

        internal BBox(FT_BBox box)
        {
            this.box = box;
        }

        /// <summary>The horizontal minimum.</summary>
        public int Left
        {
            get { return (int)box.xMin; }
        }

        /// <summary>The vertical minimum.</summary>
        public int Bottom
        {
            get { return (int)box.yMin; }
        }

        /// <summary>The horizontal maximum.</summary>
        public int Right
        {
            get { return (int)box.xMax; }
        }

        /// <summary>The vertical maximum.</summary>
        public int Top
        {
            get { return (int)box.yMax; }
        }
    }
}
