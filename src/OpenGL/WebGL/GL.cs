/*
 * Static facade over a single IGLProvider, created as FNAGL by Init. Most methods forward straight
 * to the provider, so Init must run first; only the ES3 and ANGLE members initialise lazily. Cull
 * face, blend equation and blend function state are mirrored in static fields, so identical
 * repeated calls skip the provider and GetParameter answers those queries from the mirror. Helpers
 * map index and vertex buffer wrappers, and CLR element types, onto the typed-array overloads and
 * GL type enums. ThrowErrors drains the GL error queue into one GLError.
 */
using System;
using Brivizo.Collections;
using Brivizo.Vertices;

namespace Brivizo.OpenGL.WebGL
{
	public static partial class GL
	{
		#region Members

		/// <summary>
		/// GLSL 1.20 has no precision qualifiers, so highp, mediump and lowp are defined as empty
		/// macros to let shaders written for GLSL ES compile on desktop.
		/// </summary>
		public static readonly string ShaderHeaderDesktop = "#version 120" + Environment.NewLine +
			"#define highp" + Environment.NewLine +
			"#define mediump" + Environment.NewLine +
			"#define lowp" + Environment.NewLine;
		public static readonly string ShaderHeaderWebGL = "#version 100" + Environment.NewLine;

		/// <summary>
		/// Null until Init runs; every forwarding method dereferences it, so calling them earlier
		/// throws a NullReferenceException.
		/// </summary>
		private static IGLProvider provider;
		private static bool initialized;

		#endregion // Members

		#region Methods

		/// <summary>
		/// Idempotent: the initialized flag makes later calls return early, so the provider is
		/// created only once.
		/// </summary>
		public static void Init()
		{
			if (initialized)
				return;

			provider = new FNAGL();

			initialized = true;
		}

		/// <summary>
		/// Reading this property creates the provider on demand, unlike most other members.
		/// </summary>
		public static bool CanForceES3 { get { if (provider == null) Init(); return provider.CanForceES3; } }
		/// <summary>
		/// Lazily initialises like CanForceES3; whether forcing is supported should be checked
		/// through CanForceES3 first.
		/// </summary>
		public static void ForceES3()
		{
			if (provider == null)
				Init();

			provider.ForceES3();
		}

		/// <summary>
		/// Same lazy initialisation as CanForceES3, but queries ANGLE support instead.
		/// </summary>
		public static bool CanForceANGLE { get { if (provider == null) Init(); return provider.CanForceANGLE; } }
		public static void ForceANGLE()
		{
			if (provider == null)
				Init();

			provider.ForceANGLE();
		}

		/// <summary>
		/// True: Will always try to detect errors
		/// False: Only detects error when ThrowErrors(alwaysCheck = true)
		/// </summary>
		public static bool Debug { get; set; }
		/// <summary>
		/// GL can hold several error flags at once, so GetError is called until it returns NO_ERROR
		/// and every code is collected. For example, queued INVALID_ENUM and INVALID_VALUE produce
		/// one GLError listing both. When neither Debug nor alwaysCheck is set, GetError is never
		/// called and queued errors remain for a later check.
		/// </summary>
		public static void ThrowErrors(bool alwaysCheck = false)
		{
			if (Debug | alwaysCheck)
			{
				var err = new GLError();
				int error;
				while ((error = GetError()) != Gl.NO_ERROR)
					err.Add(error);

				if (err.HasErrors) throw err;
			}
		}

		/// <summary>
		/// Maps a CLR element type to the GL type enum used for vertex attributes, e.g. float to
		/// Gl.FLOAT and sbyte to Gl.BYTE; any other type, such as double, throws ArgumentException.
		/// </summary>
		public static int GetVertexAttribPointerType<T>()
		{
			// Type is a float?
			if (typeof(T) == typeof(float))
				return Gl.FLOAT;

			// Type is an unsigned short?
			if (typeof(T) == typeof(ushort))
				return Gl.UNSIGNED_SHORT;

			// Type is a byte?
			if (typeof(T) == typeof(byte))
				return Gl.UNSIGNED_BYTE;

			// Type is an integer?
			if (typeof(T) == typeof(int))
				return Gl.INT;

			// Type is an unsigned integer?
			if (typeof(T) == typeof(uint))
				return Gl.UNSIGNED_INT;

			// Type is a short?
			if (typeof(T) == typeof(short))
				return Gl.SHORT;

			// Type is an sbyte?
			if (typeof(T) == typeof(sbyte))
				return Gl.BYTE;

			// throw exception
			throw new ArgumentException("Cannot get OpenGL type for type " + typeof(T).Name);
		}

		/// <summary>
		/// The header text comes from the provider, which picks between the desktop and WebGL
		/// variants above.
		/// </summary>
		public static string GetShaderHeader()
			=> provider.GetShaderHeader();

		public static void GetUnclampedFloatingPointFormat(int inFormat, FloatType type, out int format, out int pixelType)
			=> provider.GetUnclampedFloatingPointFormat(inFormat, type, out format, out pixelType);

		public static void StencilMask(uint mask)
			=> provider.StencilMask(mask);

		public static void StencilFunc(int func, int sref, uint mask)
			=> provider.StencilFunc(func, sref, mask);

		public static void StencilOp(int fail, int zfail, int zpass)
			=> provider.StencilOp(fail, zfail, zpass);

		/// <summary>
		/// Converts to HdrColor and goes through the HdrColor overload, so both paths end at the
		/// same provider call.
		/// </summary>
		public static void ClearColor(Color color)
			=> ClearColor((HdrColor)color);

		/// <summary>
		/// A UInt16 index buffer uploads its Shorts array; any other type is treated as 32-bit and
		/// uploads Ints.
		/// </summary>
		public static void BufferData(int target, IndexBufferData data, int usage)
		{
			if (data.Type == IndexBufferType.UInt16)
				BufferData(target, data.Shorts, usage);
			else
				BufferData(target, data.Ints, usage);
		}

		/// <summary>
		/// The byte count comes from the chosen array's ByteLength, so the whole array is written
		/// at offset.
		/// </summary>
		public static void BufferSubData(int target, int offset, IndexBufferData data)
		{
			if (data.Type == IndexBufferType.UInt16)
				BufferSubData(target, offset, data.Shorts.ByteLength, data.Shorts);
			else
				BufferSubData(target, offset, data.Ints.ByteLength, data.Ints);
		}
		/// <summary>
		/// Same 16/32-bit choice as above, but the caller sets how many bytes to write.
		/// </summary>
		public static void BufferSubData(int target, int offset, int size, IndexBufferData data)
		{
			if (data.Type == IndexBufferType.UInt16)
				BufferSubData(target, offset, size, data.Shorts);
			else
				BufferSubData(target, offset, size, data.Ints);
		}

		/// <summary>
		/// GetData's return type decides which typed-array overload below is called.
		/// </summary>
		public static void BufferData(int target, VertexBufferData data, int usage)
			=> BufferData(target, data.GetData(), usage);

		public static void BufferSubData(int target, int offset, int size, VertexBufferData data)
			=> BufferSubData(target, offset, size, data.GetData());
		/// <summary>
		/// Writes the whole vertex buffer, taking the size from its ByteLength.
		/// </summary>
		public static void BufferSubData(int target, int offset, VertexBufferData data)
			=> BufferSubData(target, offset, data.ByteLength, data.GetData());

		public static void DepthMask(bool writeDepth)
			=> provider.DepthMask(writeDepth);

		public static void DrawBuffers(params int[] attachments)
			=> provider.DrawBuffers(attachments);

		public static void DrawArrays(int mode, int first, int count)
			=> provider.DrawArrays(mode, first, count);



		public static GLFramebuffer CreateFramebuffer()
			=> provider.CreateFramebuffer();

		public static void BindFramebuffer(int target, GLFramebuffer buffer)
			=> provider.BindFramebuffer(target, buffer);

		public static GLRenderbuffer CreateRenderbuffer()
			=> provider.CreateRenderbuffer();

		public static void BindRenderbuffer(int target, GLRenderbuffer buffer)
			=> provider.BindRenderbuffer(target, buffer);

		public static void RenderbufferStorage(int target, int internalFormat, int width, int height)
			=> provider.RenderbufferStorage(target, internalFormat, width, height);

		public static void FramebufferTexture2D(int target, int attachment, int texTarget, GLTexture texture, int level)
			=> provider.FramebufferTexture2D(target, attachment, texTarget, texture, level);

		public static void FramebufferRenderbuffer(int target, int attachment, int renderbufferTarget, GLRenderbuffer renderbuffer)
			=> provider.FramebufferRenderbuffer(target, attachment, renderbufferTarget, renderbuffer);

		public static int CheckFramebufferStatus(int target)
			=> provider.CheckFramebufferStatus(target);

		public static void DeleteFramebuffer(GLFramebuffer framebuffer)
			=> provider.DeleteFramebuffer(framebuffer);

		public static void DeleteRenderbuffer(GLRenderbuffer renderbuffer)
			=> provider.DeleteRenderbuffer(renderbuffer);



		// Cache to skip redundant state changes.
		// This has to be done here, BEFORE the provider call happens.
		private static int cullFace = Gl.BACK;
		/// <summary>
		/// The initial values match GL's default state (back-face culling, FUNC_ADD, ONE/ZERO), so
		/// the cache is correct only while state is changed through these methods and not by direct
		/// provider calls.
		/// </summary>
		private static int blendEquationRgb = Gl.FUNC_ADD;
		private static int blendEquationAlpha = Gl.FUNC_ADD;
		private static int blendSrcRgb = Gl.ONE;
		private static int blendDstRgb = Gl.ZERO;
		private static int blendSrcAlpha = Gl.ONE;
		private static int blendDstAlpha = Gl.ZERO;

		/// <summary>
		/// Skips the provider when the mode equals the cached one; the cache is updated before the
		/// call.
		/// </summary>
		public static void CullFace(int mode)
		{
			if (cullFace == mode)
				return;

			cullFace = mode;
			provider.CullFace(mode);
		}

		/// <summary>
		/// Skips only when both the RGB and alpha equations already equal mode. For example, after
		/// BlendEquationSeparate(FUNC_ADD, MAX), BlendEquation(FUNC_ADD) still reaches the provider
		/// because alpha differs, and then both cached values become FUNC_ADD.
		/// </summary>
		public static void BlendEquation(int mode)
		{
			if (blendEquationRgb == mode && blendEquationAlpha == mode)
				return;

			blendEquationRgb = mode;
			blendEquationAlpha = mode;
			provider.BlendEquation(mode);
		}

		/// <summary>
		/// Cached separately per channel so that BlendEquation and GetParameter stay consistent
		/// with it.
		/// </summary>
		public static void BlendEquationSeparate(int modeRgb, int modeAlpha)
		{
			if (modeRgb == blendEquationRgb && modeAlpha == blendEquationAlpha)
				return;

			blendEquationRgb = modeRgb;
			blendEquationAlpha = modeAlpha;
			provider.BlendEquationSeparate(modeRgb, modeAlpha);
		}

		/// <summary>
		/// Sets the RGB and alpha factors together, so it skips only when all four cached factors
		/// already match src and dest.
		/// </summary>
		public static void BlendFunc(int src, int dest)
		{
			if (blendSrcRgb == src && blendSrcAlpha == src && blendDstRgb == dest && blendDstAlpha == dest)
				return;

			blendSrcRgb = src;
			blendSrcAlpha = src;
			blendDstRgb = dest;
			blendDstAlpha = dest;
			provider.BlendFunc(src, dest);
		}

		/// <summary>
		/// Argument order is srcRgb, dstRgb, srcAlpha, dstAlpha, matching GL, while the comparisons
		/// below list the cached fields in a different order.
		/// </summary>
		public static void BlendFuncSeparate(int srcRgb, int dstRgb, int srcAlpha, int dstAlpha)
		{
			if (blendSrcRgb == srcRgb && blendSrcAlpha == srcAlpha && blendDstRgb == dstRgb && blendDstAlpha == dstAlpha)
				return;

			blendSrcRgb = srcRgb;
			blendSrcAlpha = srcAlpha;
			blendDstRgb = dstRgb;
			blendDstAlpha = dstAlpha;
			provider.BlendFuncSeparate(srcRgb, dstRgb, srcAlpha, dstAlpha);
		}

		/// <summary>
		/// Depth function, enable/disable flags and the other calls below are not cached; each call
		/// reaches the provider.
		/// </summary>
		public static void DepthFunc(int func)
			=> provider.DepthFunc(func);

		public static void Enable(int target)
			=> provider.Enable(target);

		public static void Disable(int target)
			=> provider.Disable(target);

		public static void UniformMatrix4(GLUniformLocation location, bool transpose, Matrix4 matrix)
			=> provider.UniformMatrix4(location, transpose, matrix);

		public static void Uniform1(GLUniformLocation location, int value)
			=> provider.Uniform1(location, value);

		public static void Uniform1(GLUniformLocation location, float value)
			=> provider.Uniform1(location, value);

		public static void Uniform2(GLUniformLocation location, int v0, int v1)
			=> provider.Uniform2(location, v0, v1);

		public static void Uniform2(GLUniformLocation location, float v0, float v1)
			=> provider.Uniform2(location, v0, v1);

		public static void Uniform3(GLUniformLocation location, int v0, int v1, int v2)
			=> provider.Uniform3(location, v0, v1, v2);

		public static void Uniform3(GLUniformLocation location, float v0, float v1, float v2)
			=> provider.Uniform3(location, v0, v1, v2);

		public static void Uniform4(GLUniformLocation location, int v0, int v1, int v2, int v3)
			=> provider.Uniform4(location, v0, v1, v2, v3);

		public static void Uniform4(GLUniformLocation location, float v0, float v1, float v2, float v3)
			=> provider.Uniform4(location, v0, v1, v2, v3);

		/// <summary>
		/// The last argument is a byte offset into the bound element buffer, not an index count.
		/// </summary>
		public static void DrawElements(int mode, int indexCount, int indexType, int indexOffsetBytes)
			=> provider.DrawElements(mode, indexCount, indexType, indexOffsetBytes);

		public static void TexParameter(int target, int pname, int param)
			=> provider.TexParameter(target, pname, param);
		public static void TexParameter(int target, int pname, float param)
			=> provider.TexParameter(target, pname, param);

		public static void ActiveTexture(int unit)
			=> provider.ActiveTexture(unit);

		public static void UseProgram(ShaderProgram program)
			=> provider.UseProgram(program);

		/// <summary>
		/// Kept for older callers; the ShaderProgram overload is preferred.
		/// </summary>
		[Obsolete("Use UseProgram(ShaderProgram program) instead")]
		public static void UseProgram(GLProgram program)
			=> provider.UseProgram(program);

		public static void Viewport(Rectangle rectangle)
			=> provider.Viewport(rectangle);

		public static void ClearColor(HdrColor color)
			=> provider.ClearColor(color);

		public static void ClearDepth(float depth)
			=> provider.ClearDepth(depth);

		public static void ClearStencil(int stencil)
			=> provider.ClearStencil(stencil);

		public static void Clear(int mask)
			=> provider.Clear(mask);

		public static GLShader CreateShader(int type)
			=> provider.CreateShader(type);

		public static void ShaderSource(GLShader shader, string source)
			=> provider.ShaderSource(shader, source);

		public static void CompileShader(GLShader shader)
			=> provider.CompileShader(shader);

		public static int GetShaderParameter(GLShader shader, int pname)
			=> provider.GetShaderParameter(shader, pname);

		public static string GetShaderInfoLog(GLShader shader)
			=> provider.GetShaderInfoLog(shader);

		public static GLProgram CreateProgram()
			=> provider.CreateProgram();

		public static void AttachShader(GLProgram program, GLShader shader)
			=> provider.AttachShader(program, shader);

		public static void LinkProgram(GLProgram program)
			=> provider.LinkProgram(program);

		public static int GetProgramParameter(GLProgram program, int pname)
			=> provider.GetProgramParameter(program, pname);

		public static string GetProgramInfoLog(GLProgram program)
			=> provider.GetProgramInfoLog(program);

		/// <summary>
		/// Any nonzero LINK_STATUS value counts as linked.
		/// </summary>
		public static bool GetProgramLinkStatus(GLProgram program)
			=> GetProgramParameter(program, Gl.LINK_STATUS) != 0;

		public static GLUniformLocation GetUniformLocation(GLProgram program, string name)
			=> provider.GetUniformLocation(program, name);

		public static GLAttributeLocation GetAttribLocation(GLProgram program, string name)
			=> provider.GetAttribLocation(program, name);

		public static GLTexture CreateTexture()
			=> provider.CreateTexture();

		public static void BindTexture(int target, GLTexture texture)
			=> provider.BindTexture(target, texture);

		public static void PixelStore(int pname, int param)
			=> provider.PixelStore(pname, param);

		/// <summary>
		/// T names the element type the provider should read from the untyped TypedArray.
		/// </summary>
		public static void TexSubImage2D<T>(int target, int level, int x, int y, int width, int height, int format, int type, TypedArray pixels)
			where T : struct
			=> provider.TexSubImage2D<T>(target, level, x, y, width, height, format, type, pixels);

		/// <summary>
		/// This overload gives no premultiplyAlpha choice; the versions below take it explicitly.
		/// </summary>
		[Obsolete("Use the version with premultiplyAlpha")]
		public static void TexSubImage2D(int target, int level, int x, int y, CanvasPixelData pixels)
			=> provider.TexSubImage2D(target, level, x, y, pixels);
		public static void TexSubImage2D(int target, int level, int x, int y, CanvasPixelData pixels, bool premultiplyAlpha)
			=> provider.TexSubImage2D(target, level, x, y, pixels, premultiplyAlpha);
		public static void TexSubImage2D(int target, int level, int x, int y, int width, int height, ByteArray pixels, bool premultiplyAlpha)
			=> provider.TexSubImage2D(target, level, x, y, width, height, pixels, premultiplyAlpha);
		public static void TexSubImage2D(int target, int level, int x, int y, Canvas canvas, bool premultiplyAlpha)
			=> provider.TexSubImage2D(target, level, x, y, canvas, premultiplyAlpha);

		public static void TexImage2D<T>(int target, int level, int internalFormat, int width, int height, int format, int type, TypedArray pixels)
			where T : struct
			=> provider.TexImage2D<T>(target, level, internalFormat, width, height, format, type, pixels);

		public static void TexImage2D(int target, int level, int internalFormat, int width, int height, int format, int type)
			=> provider.TexImage2D(target, level, internalFormat, width, height, format, type);

		[Obsolete("Use the version with premultiplyAlpha")]
		public static void TexImage2D(int target, int level, int internalFormat, CanvasPixelData pixels)
			=> provider.TexImage2D(target, level, internalFormat, pixels);
		public static void TexImage2D(int target, int level, int internalFormat, CanvasPixelData pixels, bool premultiplyAlpha)
			=> provider.TexImage2D(target, level, internalFormat, pixels, premultiplyAlpha);
		public static void TexImage2D(int target, int level, int internalFormat, Canvas canvas, bool premultiplyAlpha)
			=> provider.TexImage2D(target, level, internalFormat, canvas, premultiplyAlpha);

		public static void GenerateMipmap(int target)
			=> provider.GenerateMipmap(target);

		public static int GetError()
			=> provider.GetError();

		public static void DeleteTexture(GLTexture texture)
			=> provider.DeleteTexture(texture);

		public static void DeleteShader(GLShader shader)
			=> provider.DeleteShader(shader);

		public static void DeleteProgram(GLProgram program)
			=> provider.DeleteProgram(program);

		public static void DetachShader(GLProgram program, GLShader shader)
			=> provider.DetachShader(program, shader);

		public static GLBuffer CreateBuffer()
			=> provider.CreateBuffer();

		public static void DeleteBuffer(GLBuffer buffer)
			=> provider.DeleteBuffer(buffer);

		public static void DeleteBuffers(params GLBuffer[] buffers)
			=> provider.DeleteBuffers(buffers);

		/// <summary>
		/// Passes only a size and usage, with no source data.
		/// </summary>
		public static void BufferDataNull(int target, int size, int usage)
			=> provider.BufferDataNull(target, size, usage);

		/// <summary>
		/// Explicit-size overloads: size is in bytes and may cover less than the whole array.
		/// </summary>
		public static void BufferSubData<T>(int target, int offset, int size, TypedArray data)
			where T : struct
			=> provider.BufferSubData<T>(target, offset, size, data);
		public static void BufferSubData(int target, int offset, int size, DoubleArray data)
			=> provider.BufferSubData(target, offset, size, data);
		public static void BufferSubData(int target, int offset, int size, FloatArray data)
			=> provider.BufferSubData(target, offset, size, data);
		public static void BufferSubData(int target, int offset, int size, UIntArray data)
			=> provider.BufferSubData(target, offset, size, data);
		public static void BufferSubData(int target, int offset, int size, IntArray data)
			=> provider.BufferSubData(target, offset, size, data);
		public static void BufferSubData(int target, int offset, int size, UShortArray data)
			=> provider.BufferSubData(target, offset, size, data);
		public static void BufferSubData(int target, int offset, int size, ShortArray data)
			=> provider.BufferSubData(target, offset, size, data);
		public static void BufferSubData(int target, int offset, int size, SByteArray data)
			=> provider.BufferSubData(target, offset, size, data);
		public static void BufferSubData(int target, int offset, int size, ByteArray data)
			=> provider.BufferSubData(target, offset, size, data);
		/// <summary>
		/// Overloads without a size leave the byte count to the provider.
		/// </summary>
		public static void BufferSubData<T>(int target, int offset, TypedArray data)
			where T : struct
			=> provider.BufferSubData<T>(target, offset, data);
		public static void BufferSubData(int target, int offset, DoubleArray data)
			=> provider.BufferSubData(target, offset, data);
		public static void BufferSubData(int target, int offset, FloatArray data)
			=> provider.BufferSubData(target, offset, data);
		public static void BufferSubData(int target, int offset, UIntArray data)
			=> provider.BufferSubData(target, offset, data);
		public static void BufferSubData(int target, int offset, IntArray data)
			=> provider.BufferSubData(target, offset, data);
		public static void BufferSubData(int target, int offset, UShortArray data)
			=> provider.BufferSubData(target, offset, data);
		public static void BufferSubData(int target, int offset, ShortArray data)
			=> provider.BufferSubData(target, offset, data);
		public static void BufferSubData(int target, int offset, SByteArray data)
			=> provider.BufferSubData(target, offset, data);
		public static void BufferSubData(int target, int offset, ByteArray data)
			=> provider.BufferSubData(target, offset, data);

		/// <summary>
		/// Explicit-size BufferData overloads, one per typed-array kind, all forwarded unchanged.
		/// </summary>
		public static void BufferData<T>(int target, int size, TypedArray data, int usage)
			where T : struct
			=> provider.BufferData<T>(target, size, data, usage);
		public static void BufferData(int target, int size, DoubleArray data, int usage)
			=> provider.BufferData(target, size, data, usage);
		public static void BufferData(int target, int size, FloatArray data, int usage)
			=> provider.BufferData(target, size, data, usage);
		public static void BufferData(int target, int size, UIntArray data, int usage)
			=> provider.BufferData(target, size, data, usage);
		public static void BufferData(int target, int size, IntArray data, int usage)
			=> provider.BufferData(target, size, data, usage);
		public static void BufferData(int target, int size, UShortArray data, int usage)
			=> provider.BufferData(target, size, data, usage);
		public static void BufferData(int target, int size, ShortArray data, int usage)
			=> provider.BufferData(target, size, data, usage);
		public static void BufferData(int target, int size, SByteArray data, int usage)
			=> provider.BufferData(target, size, data, usage);
		public static void BufferData(int target, int size, ByteArray data, int usage)
			=> provider.BufferData(target, size, data, usage);
		/// <summary>
		/// BufferData overloads without a size, where the array itself determines how much is
		/// uploaded.
		/// </summary>
		public static void BufferData<T>(int target, TypedArray data, int usage)
			where T : struct
			=> provider.BufferData<T>(target, data, usage);
		public static void BufferData(int target, DoubleArray data, int usage)
			=> provider.BufferData(target, data, usage);
		public static void BufferData(int target, FloatArray data, int usage)
			=> provider.BufferData(target, data, usage);
		public static void BufferData(int target, UIntArray data, int usage)
			=> provider.BufferData(target, data, usage);
		public static void BufferData(int target, IntArray data, int usage)
			=> provider.BufferData(target, data, usage);
		public static void BufferData(int target, UShortArray data, int usage)
			=> provider.BufferData(target, data, usage);
		public static void BufferData(int target, ShortArray data, int usage)
			=> provider.BufferData(target, data, usage);
		public static void BufferData(int target, SByteArray data, int usage)
			=> provider.BufferData(target, data, usage);
		public static void BufferData(int target, ByteArray data, int usage)
			=> provider.BufferData(target, data, usage);

		public static void BindBuffer(int target, GLBuffer buffer)
			=> provider.BindBuffer(target, buffer);

		public static void EnableVertexAttribArray(GLAttributeLocation index)
			=> provider.EnableVertexAttribArray(index);

		public static void DisableVertexAttribArray(GLAttributeLocation index)
			=> provider.DisableVertexAttribArray(index);

		/// <summary>
		/// Type is a GL enum such as one from GetVertexAttribPointerType; stride and offset are in
		/// bytes.
		/// </summary>
		public static void VertexAttribPointer(GLAttributeLocation index, int size, int type, bool normalized, int stride, int offset)
			=> provider.VertexAttribPointer(index, size, type, normalized, stride, offset);

		/// <summary>
		/// Blend and cull-face queries are answered from the static cache without a provider round
		/// trip; for example, after BlendFunc(ONE, ONE), BLEND_DST_RGB returns ONE. Any other
		/// parameter is asked of the provider.
		/// </summary>
		public static int GetParameter(GLGetParameterInt pname)
		{
			switch (pname)
			{
				case GLGetParameterInt.BLEND_DST_ALPHA:
					return blendDstAlpha;
				case GLGetParameterInt.BLEND_DST_RGB:
					return blendDstRgb;
				case GLGetParameterInt.BLEND_SRC_ALPHA:
					return blendSrcAlpha;
				case GLGetParameterInt.BLEND_SRC_RGB:
					return blendSrcRgb;
				case GLGetParameterInt.CULL_FACE_MODE:
					return cullFace;
				case GLGetParameterInt.BLEND_EQUATION_RGB:
					return blendEquationRgb;
				case GLGetParameterInt.BLEND_EQUATION_ALPHA:
					return blendEquationAlpha;
				default:
					return provider.GetParameter(pname);
			}
		}

		#endregion // Methods
	}
}
