/*
 * Holds GPU rendering plumbing: an immutable record for one batched draw, a base class that owns a
 * fixed ring of GL buffers and rotates through them, and a bundle of built-in shaders, effects and
 * textures. BufferObject allocates its buffers once and hands out the current one through
 * GLBuffer. On Dispose it frees them through GL; on finalization it hands them to the graphics
 * device captured at construction.
 */
namespace Brivizo;

using System;
using System.Collections.Generic;
using Brivizo.OpenGL.WebGL;

public readonly struct BatchDrawCall
{
	public readonly Texture Texture;
	public readonly TextureFilter Filter;
	public readonly TextureWrap Wrap;
	public readonly Rectangle Viewport;
	public readonly int Offset;
	public readonly int Items;
	public readonly Effect CustomEffect;
	public readonly string Program;

	/// <summary>
	/// Takes items before offset, the reverse of the field order, so positional callers must pass
	/// the count first.
	/// </summary>
	public BatchDrawCall(Texture texture, TextureFilter filter, TextureWrap wrap, Rectangle viewport, int items, int offset, Effect customEffect, string program)
	{
		this.Texture = texture;
		this.Filter = filter;
		this.Wrap = wrap;
		this.Viewport = viewport;
		this.Items = items;
		this.Offset = offset;
		this.CustomEffect = customEffect;
		this.Program = program;
	}
}

public abstract class BufferObject : IDisposable
{
	protected List<GLBuffer> buffers;
	protected int curBuffer;
	GraphicsDevice graphicsDevice;

	/// <summary>
	/// Creates count GL buffers up front, and captures GraphicsDevice.Current so the finalizer can
	/// reach the device later.
	/// </summary>
	public BufferObject(int count, int size)
	{
        this.buffers = new List<GLBuffer>(count);
        while (this.buffers.Count < count)
            this.buffers.Add(GL.CreateBuffer());
        graphicsDevice = GraphicsDevice.Current;
    }

	/// <summary>
	/// Round-robin over the buffers: with three buffers, curBuffer goes 0, 1, 2, 0.
	/// </summary>
	public virtual void SwapBuffers()
	{
		this.curBuffer++;
		if (this.curBuffer >= this.buffers.Count)
		{
			this.curBuffer = 0;
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	bool disposed;
	protected virtual void Dispose(bool disposing)
	{
		if (disposed) return;
		if (disposing)
		{
			if (this.buffers != null && this.buffers.Count > 0)
			{
				if (this.buffers.Count == 1)
					GL.DeleteBuffer(this.buffers[0]);
				else
					GL.DeleteBuffers(this.buffers.ToArray());
			}
		}
		disposed = true;
	}

	/// <summary>
	/// Runs only when Dispose was never called, since Dispose suppresses finalization; the GL
	/// handles go to the captured device instead of being deleted here.
	/// </summary>
	~BufferObject() { Dispose(false);
		if (this.buffers != null && this.buffers.Count > 0)
		{
			if (this.buffers.Count == 1)
				graphicsDevice.Finalize(this.buffers[0]);
			else
				graphicsDevice.Finalize(this.buffers.ToArray());
		}
	}

	public GLBuffer GLBuffer { get { return buffers[curBuffer]; } }
}

public class BuiltinAssets
{
	public BuiltinAssets(
	    Dictionary<BuiltinShader, Shader> shaders,
	    Dictionary<BuiltinProgram, ShaderProgram> shaderPrograms,
	    Effect basicEffect,
	    Effect fontEffect,
	    Texture noneTexture,
	    Texture whiteTexture
	)
	{
		this.Shaders = shaders;
		this.ShaderPrograms = shaderPrograms;
		this.BasicEffect = basicEffect;
		this.FontEffect = fontEffect;
		this.NoneTexture = noneTexture;
		this.WhiteTexture = whiteTexture;
	}

	public Dictionary<BuiltinShader, Shader> Shaders { get; protected set; }
	public Dictionary<BuiltinProgram, ShaderProgram> ShaderPrograms { get; protected set; }

	public Effect BasicEffect { get; protected set; }
	public Effect FontEffect { get; protected set; }
	/// <summary>
	/// The only publicly settable member, and the constructor does not set it, so callers assign it
	/// afterwards.
	/// </summary>
	public Effect VideoEffect { get; set; }
	public Texture NoneTexture { get; protected set; }
	public Texture WhiteTexture { get; protected set; }
}
