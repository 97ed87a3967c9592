using System;
using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
    /// <summary>
    /// Buffers to clear; the values are GL's clear bits.
    /// </summary>
    [Flags]
    public enum ClearOptions
    {
        Color = GL.COLOR_BUFFER_BIT,
        Depth = GL.DEPTH_BUFFER_BIT,
        Stencil = GL.STENCIL_BUFFER_BIT,
        DepthStencil = Depth | Stencil,
        Default = Color | Depth | Stencil
    }

    /// <summary>
    /// Shader stage; the values are GL's shader types.
    /// </summary>
    public enum ShaderType
    {
        Vertex = GL.VERTEX_SHADER,
        Fragment = GL.FRAGMENT_SHADER,
        Geometry = GL.GEOMETRY_SHADER
    }

    /// <summary>
    /// Whether a shader parameter is a uniform or a vertex attribute.
    /// </summary>
    public enum ShaderParamType
    {
        Uniform,
        Attribute
    }

    /// <summary>
    /// GL buffer binding target.
    /// </summary>
    public enum BufferTarget
    {
        Unknown = 0,
        ArrayBuffer = GL.ARRAY_BUFFER,
        ElementArrayBuffer = GL.ELEMENT_ARRAY_BUFFER
    }

    /// <summary>
    /// GL buffer usage hint.
    /// </summary>
    public enum BufferUsage
    {
        Unknown = 0,
        Stream = GL.STREAM_DRAW,
        Static = GL.STATIC_DRAW
    }

    /// <summary>
    /// Shaders the device compiles itself.
    /// </summary>
    public enum BuiltinShader
    {
        BatchVertex,
        BatchFragment,
        BatchRectangle,
        CompressedFontVertex,
        CompressedFontFragment,
        UncompressedFontVertex,
        UncompressedFontFragment,
        VideoBatchVertex,
        VideoBatchFragment
    }

    /// <summary>
    /// Programs the device links from the built-in shaders.
    /// </summary>
    public enum BuiltinProgram
    {
        Batch,
        BatchRectangle,
        CompressedFont,
        UncompressedFont,
        VideoBatch
    }
}
