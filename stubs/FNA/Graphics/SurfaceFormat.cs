// Stand-in for FNA (Microsoft.Xna.Framework.Graphics): only the members the Brivizo framework calls.

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Texture pixel formats (the ones SurfaceFormatExtensions names).
    /// </summary>
    public enum SurfaceFormat
    {
        Color,
        Bgr565,
        Bgra5551,
        Bgra4444,
        NormalizedByte2,
        NormalizedByte4,
        Rgba1010102,
        Rg32,
        Rgba64,
        Alpha8,
        Single,
        Vector2,
        Vector4,
        HalfSingle,
        HalfVector2,
        HalfVector4,
        ColorBgraEXT
    }
}
