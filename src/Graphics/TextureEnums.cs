using System;
using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
    /// <summary>
    /// Texture filtering. The min and mag bits are tested on their own, so Linear is both.
    /// </summary>
    [Flags]
    public enum TextureFilter
    {
        Nearest = 0,
        MinLinear = 1,
        MagLinear = 2,
        Linear = MinLinear | MagLinear
    }

    /// <summary>
    /// Texture wrapping per axis: a set bit clamps that axis, a clear bit repeats it.
    /// </summary>
    [Flags]
    public enum TextureWrap
    {
        Repeat = 0,
        ClampS = 1,
        ClampT = 2,
        Clamp = ClampS | ClampT,
        /// <summary>
        /// Repeats along S only (T is clamped).
        /// </summary>
        RepeatS = ClampT
    }

    /// <summary>
    /// Depth buffer of a render target; the value is the GL renderbuffer format.
    /// </summary>
    public enum DepthPrecision
    {
        Bpp16 = GL.DEPTH_COMPONENT16,
        None = -1,
        Bpp24NotSupported = -2,
        Bpp32NotSupported = -3
    }

    /// <summary>
    /// Float width of unclamped float textures.
    /// </summary>
    public enum FloatType
    {
        Single,
        Half
    }
}
