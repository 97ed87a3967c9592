using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
    /// <summary>
    /// Whether a stencil state turns the stencil test on, off, or leaves it as it is.
    /// </summary>
    public enum StencilMode
    {
        DontCare = 0,
        Disabled,
        Enabled
    }

    /// <summary>
    /// Stencil comparison; the values are GL's.
    /// </summary>
    public enum StencilFunc
    {
        Default = 0,
        Never = GL.NEVER,
        Less = GL.LESS,
        Equal = GL.EQUAL,
        LessEqual = GL.LEQUAL,
        Greater = GL.GREATER,
        NotEqual = GL.NOTEQUAL,
        GreaterEqual = GL.GEQUAL,
        Always = GL.ALWAYS
    }

    /// <summary>
    /// Stencil buffer action; the values are GL's.
    /// </summary>
    public enum StencilOp
    {
        Default = 0,
        Keep = GL.KEEP,
        Replace = GL.REPLACE,
        Increment = GL.INCR,
        Decrement = GL.DECR,
        Invert = GL.INVERT,
        IncrementWrap = GL.INCR_WRAP,
        DecrementWrap = GL.DECR_WRAP
    }
}
