// Stand-in for the SharpFont library (a .NET binding of FreeType 2): the enums the framework uses,
// with FreeType's values.
using System;

namespace SharpFont
{
    /// <summary>
    /// FT_LOAD_XXX flags for Face.LoadGlyph.
    /// </summary>
    [Flags]
    public enum LoadFlags
    {
        /// <summary>FT_LOAD_DEFAULT.</summary>
        Default = 0
    }

    /// <summary>
    /// FT_LOAD_TARGET_XXX hinting targets for Face.LoadGlyph.
    /// </summary>
    public enum LoadTarget
    {
        /// <summary>FT_LOAD_TARGET_NORMAL.</summary>
        Normal = 0
    }

    /// <summary>
    /// FT_Kerning_Mode.
    /// </summary>
    public enum KerningMode
    {
        /// <summary>FT_KERNING_UNSCALED: values in font units.</summary>
        Unscaled = 2
    }

    /// <summary>
    /// FT_Render_Mode.
    /// </summary>
    public enum RenderMode
    {
        /// <summary>FT_RENDER_MODE_NORMAL: 8-bit anti-aliased coverage.</summary>
        Normal = 0
    }

    /// <summary>
    /// FT_Pixel_Mode of an FTBitmap.
    /// </summary>
    public enum PixelMode : byte
    {
        /// <summary>FT_PIXEL_MODE_GRAY: one coverage byte per pixel.</summary>
        Gray = 2
    }

    /// <summary>
    /// FT_Stroker_LineCap.
    /// </summary>
    public enum StrokerLineCap
    {
        /// <summary>FT_STROKER_LINECAP_ROUND.</summary>
        Round = 1
    }

    /// <summary>
    /// FT_Stroker_LineJoin.
    /// </summary>
    public enum StrokerLineJoin
    {
        /// <summary>FT_STROKER_LINEJOIN_ROUND.</summary>
        Round = 0
    }
}
