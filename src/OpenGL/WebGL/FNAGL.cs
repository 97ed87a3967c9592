/*
 * Implements the IGLProvider calls on top of the OpenGL entry points FNA loads. Nearly every
 * method gets the current FNAGraphicsDevice through Funcs and passes its arguments on, casting
 * handle types such as GLTexture or GLProgram to the uint or int names GL expects. Arrays, strings
 * and pixel data reach native code through a WrappedPointer whose using block covers the native
 * call. A few methods do more than pass arguments on. ANGLE and ES3 selection set environment
 * variables and check for DLLs on disk, and UnclampFloatFormat maps base formats to float formats.
 * Strings are sent as null-terminated ASCII, and texture uploads can premultiply alpha in place.
 * The only shared state is a per-thread 16-float scratch array for matrix uniforms; the ES3 and
 * ANGLE flags are read from the device each time they are used.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Brivizo.Collections;
using Brivizo.DotNet;
using Brivizo.OpenGL.WebGL;

namespace Brivizo.OpenGL.WebGL
{
	// IGLProvider implementation targeting FNA.
	class FNAGL : IGLProvider
	{
		// For performance: prevents reallocating huge arrays each time UniformMatrix4 is called.
		[ThreadStatic] private static float[] _matrixFloats;

		/// <summary>
		/// Always true, because ForceES3 only sets an environment variable and needs no platform or
		/// library check.
		/// </summary>
		public bool CanForceES3 => true;

		/// <summary>
		/// The variable is set for this process only, and a context that has already been created
		/// is not changed by it.
		/// </summary>
		public void ForceES3()
		{
			// This variable is used by FNA to try to force the use of OpenGL ES 3 contexts.
			Environment.SetEnvironmentVariable("FNA_OPENGL_FORCE_ES3", "1");
		}

		/// <summary>
		/// Relative paths resolve against the process's current directory. The check passes when
		/// libGLESv2.dll and libEGL.dll sit together in that directory, or together in an x86 or
		/// x64 subdirectory. Having one DLL in one place and the other elsewhere is not enough.
		/// </summary>
		public bool HasAngleLibs
		{
			get
			{
				// First, just check for unspecified architecture:
				if (File.Exists("libGLESv2.dll") && File.Exists("libEGL.dll"))
					return true;

				// If not found, check for architecture-specific libs:
				return (File.Exists(Platform.CombinePaths("x86", "libGLESv2.dll")) && File.Exists(Platform.CombinePaths("x86", "libEGL.dll"))) || (File.Exists(Platform.CombinePaths("x64", "libGLESv2.dll")) && File.Exists(Platform.CombinePaths("x64", "libEGL.dll")));
			}
		}

		public bool CanForceANGLE
		{
			get
			{
				// Any non-NT platform returns false before touching the file system, so the
				// missing-library message is only printed on Windows.
				if (Environment.OSVersion.Platform != PlatformID.Win32NT)
					return false;    // Not relevant: only matters on Windows

				// HasAngleLibs is evaluated twice here, once for the log line and once for the
				// result, and each time repeats the file checks.
				if(!HasAngleLibs)
				{
					Console.WriteLine("CanForceANGLE: correct platform (Windows NT or later) but ANGLE libraries not found. Are libGLESv2.dll and libEGL.dll packaged with the game?");
				}

				return HasAngleLibs;
			}
		}

		/// <summary>
		/// The OS is not checked here; only the two ANGLE libraries are required. If they are
		/// missing, OpenGLException is thrown before any variable is set, so a failed call leaves
		/// the environment unchanged.
		/// </summary>
		public void ForceANGLE()
		{
			if (!HasAngleLibs)
				throw new OpenGLException("ForceANGLE: correct platform (Windows NT or later) but ANGLE libraries not found. Are libGLESv2.dll and libEGL.dll packaged with the game?");

			// Each missing D3D shader compiler DLL is only reported on the console, and none of
			// them stops ANGLE from being forced.
			if (!File.Exists("d3dcompiler_43.dll"))
				Console.WriteLine("Forcing ANGLE but 'd3dcompiler_43.dll' not found. This may cause issues on some rare systems.");
			if (!File.Exists("d3dcompiler_46.dll"))
				Console.WriteLine("Forcing ANGLE but 'd3dcompiler_46.dll' not found. This may cause issues on some rare systems.");
			if (!File.Exists("d3dcompiler_47.dll"))
				Console.WriteLine("Forcing ANGLE but 'd3dcompiler_47.dll' not found. This may cause issues on some rare systems.");

			// Both variables are set together, so forcing ANGLE also requests ES3 the same way
			// ForceES3 does.
			Environment.SetEnvironmentVariable("FNA_OPENGL_FORCE_ES3", "1");
			Environment.SetEnvironmentVariable("SDL_OPENGL_ES_DRIVER", "1");
		}

		/// <summary>
		/// This is resolved anew on every access. The current device is preferred over the default
		/// one, and InvalidOperationException is thrown if neither exists or the provider is not an
		/// FNAGraphicsDevice. Every GL wrapper below goes through this property, so each wrapper
		/// call repeats the lookup.
		/// </summary>
		public FNAGLFunctions Funcs
		{
			get
			{
				var device = GraphicsDevice.Current ?? GraphicsDevice.Default;

				if (device == null)
					throw new InvalidOperationException("Cannot access OpenGL functions: no GraphicsDevice is available.");

				var fnaDevice = device.GraphicsDeviceProvider as FNAGraphicsDevice;

				if (fnaDevice == null)
					throw new InvalidOperationException("Cannot access OpenGL functions: GraphicsDevice's provider is not of type FNAGraphicsDevice.");

				return fnaDevice.GLFunctions;
			}
		}

		/// <summary>
		/// Static and read from the device each time, with the same lookup and exceptions as Funcs.
		/// GetShaderHeader and the texture upload methods branch on it.
		/// </summary>
		public static bool UseES3
		{
			get
			{
				var device = GraphicsDevice.Current ?? GraphicsDevice.Default;

				if (device == null)
					throw new InvalidOperationException("Cannot access OpenGL functions: no GraphicsDevice is available.");

				var fnaDevice = device.GraphicsDeviceProvider as FNAGraphicsDevice;

				if (fnaDevice == null)
					throw new InvalidOperationException("Cannot access OpenGL functions: GraphicsDevice's provider is not of type FNAGraphicsDevice.");

				return fnaDevice.UseES3;
			}
		}

		/// <summary>
		/// Uses the same lookup and exceptions as UseES3, but returns the device's ANGLE flag.
		/// </summary>
		public static bool UseANGLE
		{
			get
			{
				var device = GraphicsDevice.Current ?? GraphicsDevice.Default;

				if (device == null)
					throw new InvalidOperationException("Cannot access OpenGL functions: no GraphicsDevice is available.");

				var fnaDevice = device.GraphicsDeviceProvider as FNAGraphicsDevice;

				if (fnaDevice == null)
					throw new InvalidOperationException("Cannot access OpenGL functions: GraphicsDevice's provider is not of type FNAGraphicsDevice.");

				return fnaDevice.UseANGLE;
			}
		}

		/// <summary>
		/// Picks the shader preamble from UseES3, so it throws like Funcs when no FNA device is
		/// available.
		/// </summary>
		public string GetShaderHeader()
		{
			if (UseES3)
				return GL.ShaderHeaderWebGL;
			else
				return GL.ShaderHeaderDesktop;
		}

		// Used by Renderbuffer's forcef32
		public void GetUnclampedFloatingPointFormat(int inFormat, FloatType type, out int format, out int pixelType)
		{
			// For example, RGBA with FloatType.Single gives RGBA32F and FLOAT; with any other
			// FloatType it gives RGBA16F and HALF_FLOAT.
			format = UnclampFloatFormat(inFormat, type);
			pixelType = (type == FloatType.Single) ? GL.FLOAT : GL.HALF_FLOAT;
		}

		/// <summary>
		/// Maps base formats to sized float internal formats. FloatType.Single picks the 32-bit
		/// variant and every other type picks the 16-bit one. LUMINANCE and ALPHA both become
		/// red-only and LUMINANCE_ALPHA becomes red-green. Any format not listed, including one
		/// that is already sized, comes back unchanged.
		/// </summary>
		public int UnclampFloatFormat(int format, FloatType type)
		{
			switch (format)
			{
				case (GL.RGBA):
				{
					//Put values into float formats, based on the type
					if (type == FloatType.Single)
					{
						return GL.RGBA32F;
					}
					else
					{
						return GL.RGBA16F;
					}
				}
				case (GL.RGB):
				{
					//Put values into float formats, based on the type
					if (type == FloatType.Single)
					{
						return GL.RGB32F;
					}
					else
					{
						return GL.RGB16F;
					}
				}
				case (GL.LUMINANCE):
				case (GL.ALPHA):
				{
					//Single channel formats map to red-only float formats
					if (type == FloatType.Single)
					{
						return GL.R32F;
					}
					else
					{
						return GL.R16F;
					}
				}
				case (GL.LUMINANCE_ALPHA):
				{
					//Two channel formats map to red-green float formats
					if (type == FloatType.Single)
					{
						return GL.RG32F;
					}
					else
					{
						return GL.RG16F;
					}
				}
			}
			//any other format is returned unchanged
			return format;
		}

		public void DepthMask(bool writeDepth)
		{
			Funcs.glDepthMask.Invoke(writeDepth);
		}

		/// <summary>
		/// The array length is used as the count, so an empty array passes zero. The wrapper is
		/// disposed as soon as the native call returns.
		/// </summary>
		public void DrawBuffers(params int[] attachments)
		{
			using (var p = new WrappedPointer(attachments))
				Funcs.glDrawBuffers.Invoke(attachments.Length, p);
		}

		public void DrawArrays(int mode, int first, int count)
		{
			Funcs.glDrawArrays.Invoke(mode, first, count);
		}

		/// <summary>
		/// Generates a single name and reinterprets the uint as a GLFramebuffer; the other create
		/// methods follow the same one-name pattern.
		/// </summary>
		public GLFramebuffer CreateFramebuffer()
		{
			uint num;
			Funcs.glGenFramebuffers.Invoke(1, out num);
			return (GLFramebuffer)num;
		}

		public void BindFramebuffer(int target, GLFramebuffer buffer)
		{
			Funcs.glBindFramebuffer.Invoke(target, (uint)buffer);
		}

		public GLRenderbuffer CreateRenderbuffer()
		{
			uint num;
			Funcs.glGenRenderbuffers.Invoke(1, out num);
			return (GLRenderbuffer)num;
		}

		public void BindRenderbuffer(int target, GLRenderbuffer buffer)
		{
			Funcs.glBindRenderbuffer.Invoke(target, (uint)buffer);
		}

		public void RenderbufferStorage(int target, int internalFormat, int width, int height)
		{
			Funcs.glRenderbufferStorage.Invoke(target, internalFormat, width, height);
		}

		public void FramebufferTexture2D(int target, int attachment, int texTarget, GLTexture texture, int level)
		{
			Funcs.glFramebufferTexture2D.Invoke(target, attachment, texTarget, (uint)texture, level);
		}

		public void FramebufferRenderbuffer(int target, int attachment, int renderbufferTarget, GLRenderbuffer renderbuffer)
		{
			Funcs.glFramebufferRenderbuffer.Invoke(target, attachment, renderbufferTarget, (uint)renderbuffer);
		}

		public int CheckFramebufferStatus(int target)
		{
			return Funcs.glCheckFramebufferStatus.Invoke(target);
		}

		public void DeleteFramebuffer(GLFramebuffer framebuffer)
		{
			// The handle is copied to a local uint so it can be passed by ref as a one-element
			// array with a count of 1.
			uint f = (uint)framebuffer;
			Funcs.glDeleteFramebuffers.Invoke(1, ref f);
		}

		public void DeleteRenderbuffer(GLRenderbuffer renderbuffer)
		{
			uint r = (uint)renderbuffer;
			Funcs.glDeleteRenderbuffers.Invoke(1, ref r);
		}

		public void CullFace(int mode)
		{
			Funcs.glCullFace.Invoke(mode);
		}

		public void BlendEquation(int mode)
		{
			Funcs.glBlendEquation.Invoke(mode);
		}

		public void BlendEquationSeparate(int modeRgb, int modeAlpha)
		{
			Funcs.glBlendEquationSeparate.Invoke(modeRgb, modeAlpha);
		}

		public void BlendFunc(int src, int dest)
		{
			Funcs.glBlendFunc.Invoke(src, dest);
		}

		public void BlendFuncSeparate(int srcRgb, int dstRgb, int srcAlpha, int dstAlpha)
		{
			Funcs.glBlendFuncSeparate.Invoke(srcRgb, dstRgb, srcAlpha, dstAlpha);
		}

		public void DepthFunc(int func)
		{
			Funcs.glDepthFunc.Invoke(func);
		}

		public void Enable(int target)
		{
			Funcs.glEnable.Invoke(target);
		}

		public void Disable(int target)
		{
			Funcs.glDisable.Invoke(target);
		}

		/// <summary>
		/// ThreadStatic fields get no per-thread initializer, so the array is created lazily on
		/// first use in each thread. After that, each thread reuses its own 16 floats.
		/// </summary>
		private static float[] matrixFloats => _matrixFloats ?? (_matrixFloats = new float[16]);

		public void UniformMatrix4(GLUniformLocation location, bool transpose, Matrix4 matrix)
		{
			// The scratch array is overwritten on every call and handed to GL straight away, so
			// its contents only mean something during this call.
			var floats = matrixFloats;
			// Rows are written one after another: Row0 fills indices 0 to 3 and Row3 fills 12 to
			// 15, with each component cast to float. When transpose is false, GL reads the 16
			// values column by column, so each row here becomes a column in the shader.
			floats[0] = (float)matrix.Row0.X;
			floats[1] = (float)matrix.Row0.Y;
			floats[2] = (float)matrix.Row0.Z;
			floats[3] = (float)matrix.Row0.W;
			floats[4] = (float)matrix.Row1.X;
			floats[5] = (float)matrix.Row1.Y;
			floats[6] = (float)matrix.Row1.Z;
			floats[7] = (float)matrix.Row1.W;
			floats[8] = (float)matrix.Row2.X;
			floats[9] = (float)matrix.Row2.Y;
			floats[10] = (float)matrix.Row2.Z;
			floats[11] = (float)matrix.Row2.W;
			floats[12] = (float)matrix.Row3.X;
			floats[13] = (float)matrix.Row3.Y;
			floats[14] = (float)matrix.Row3.Z;
			floats[15] = (float)matrix.Row3.W;

			// One matrix is uploaded, so the count is 1.
			using (var p = new WrappedPointer(floats))
				Funcs.glUniformMatrix4fv.Invoke((int)location, 1, transpose, p);
		}

		public void Uniform1(GLUniformLocation location, int value)
		{
			// Uniform locations are cast to int; GL accepts a location of -1 and ignores the call.
			Funcs.glUniform1i.Invoke((int)location, value);
		}

		public void Uniform1(GLUniformLocation location, float value)
		{
			Funcs.glUniform1f.Invoke((int)location, value);
		}

		public void Uniform2(GLUniformLocation location, int v0, int v1)
		{
			Funcs.glUniform2i.Invoke((int)location, v0, v1);
		}

		public void Uniform2(GLUniformLocation location, float v0, float v1)
		{
			Funcs.glUniform2f.Invoke((int)location, v0, v1);
		}

		public void Uniform3(GLUniformLocation location, int v0, int v1, int v2)
		{
			Funcs.glUniform3i.Invoke((int)location, v0, v1, v2);
		}

		public void Uniform3(GLUniformLocation location, float v0, float v1, float v2)
		{
			Funcs.glUniform3f.Invoke((int)location, v0, v1, v2);
		}

		public void Uniform4(GLUniformLocation location, int v0, int v1, int v2, int v3)
		{
			Funcs.glUniform4i.Invoke((int)location, v0, v1, v2, v3);
		}

		public void Uniform4(GLUniformLocation location, float v0, float v1, float v2, float v3)
		{
			Funcs.glUniform4f.Invoke((int)location, v0, v1, v2, v3);
		}

		public void DrawElements(int mode, int indexCount, int indexType, int indexOffsetBytes)
		{
			// The byte offset into the bound element buffer is passed as a pointer value. For
			// example, starting at the seventh UNSIGNED_SHORT index means an offset of 6 * 2 = 12.
			Funcs.glDrawElements.Invoke(mode, indexCount, indexType, new IntPtr(indexOffsetBytes));
		}

		public void TexParameter(int target, int pname, int param)
		{
			Funcs.glTexParameteri.Invoke(target, pname, param);
		}

		public void TexParameter(int target, int pname, float param)
		{
			Funcs.glTexParameterf.Invoke(target, pname, param);
		}

		public void ActiveTexture(int unit)
		{
			Funcs.glActiveTexture.Invoke(unit);
		}

		public void UseProgram(ShaderProgram program)
		{
			// The program is recorded before binding, so VertexArrayObject.CurrentProgram is
			// updated even if the GL call then throws.
			VertexArrayObject.CurrentProgram = program;
			UseProgram((GLProgram)program);
		}

		public void UseProgram(GLProgram program)
		{
			Funcs.glUseProgram.Invoke((uint)program);
		}

		public void Viewport(Rectangle rectangle)
		{
			// Left and Top are passed unchanged as GL's x and y, with Width and Height as the
			// size.
			Funcs.glViewport.Invoke(rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height);
		}

		public void ClearColor(HdrColor color)
		{
			Funcs.glClearColor.Invoke(color.R, color.G, color.B, color.A);
		}

		public void ClearDepth(float depth)
		{
			// Uses whichever entry point FNA loaded: glClearDepth when present, otherwise
			// glClearDepthf, the variant OpenGL ES provides.
			if(Funcs.glClearDepth != null)
				Funcs.glClearDepth.Invoke(depth);
			else
				Funcs.glClearDepthf.Invoke(depth);
		}

		public void ClearStencil(int stencil)
		{
			Funcs.glClearStencil.Invoke(stencil);
		}

		public void Clear(int mask)
		{
			Funcs.glClear.Invoke(mask);
		}

		public GLShader CreateShader(int type)
		{
			// The returned id is cast directly; GL returns 0 when shader creation fails.
			return (GLShader)Funcs.glCreateShader.Invoke(type);
		}

		/// <summary>
		/// Any byte order mark is stripped before encoding, and ASCII encoding turns any non-ASCII
		/// character into '?' before the compiler sees it.
		/// </summary>
		public void ShaderSource(GLShader shader, string source)
		{
			// The source is passed to the native call as a null-terminated ASCII string.
			var bytes = Encoding.ASCII.GetBytes(StringHelper.StripByteOrderMark(source) + "\0");
			// For example, a 13-character source becomes 14 bytes, so the length is 13.
			var length = bytes.Length - 1; // don't include null terminator, per OpenGL docs
			using (var p = new WrappedPointer(bytes))
			{
				// The pointer and length are copied to locals so they can be passed by ref as
				// one-element arrays, matching a source count of 1.
				var ptr = p.Pointer;
				Funcs.glShaderSource.Invoke((uint)shader, 1, ref ptr, ref length);
			}
		}

		public void CompileShader(GLShader shader)
		{
			Funcs.glCompileShader.Invoke((uint)shader);
		}

		public int GetShaderParameter(GLShader shader, int pname)
		{
			int x;
			// Only single-valued parameters fit, since one int is read back.
			Funcs.glGetShaderiv.Invoke((uint)shader, pname, out x);
			return x;
		}

		public string GetShaderInfoLog(GLShader shader)
		{
			int i;
			// The log length is queried first to size the buffer. A length of 0 means there is no
			// log and returns an empty string without a second native call.
			Funcs.glGetShaderiv.Invoke((uint)shader, GL.INFO_LOG_LENGTH, out i);

			if (i == 0)
				return string.Empty;

			uint length;
			var bytes = new byte[i];
			using (var p = new WrappedPointer(bytes))
				Funcs.glGetShaderInfoLog.Invoke((uint)shader, (uint)bytes.Length, out length, p);

			// The decoded string covers all i bytes of the buffer sized from INFO_LOG_LENGTH.
			try
			{
				// Transform from UTF8 if applicable
				return Encoding.UTF8.GetString(bytes, 0, i);
			}
			catch
			{
				// Fallback to ASCII if not UTF8 or invalid bytes or what have you
				return Encoding.ASCII.GetString(bytes, 0, i);
			}
		}

		public GLProgram CreateProgram()
		{
			return (GLProgram)Funcs.glCreateProgram.Invoke();
		}

		public void AttachShader(GLProgram program, GLShader shader)
		{
			Funcs.glAttachShader.Invoke((uint)program, (uint)shader);
		}

		public void LinkProgram(GLProgram program)
		{
			Funcs.glLinkProgram.Invoke((uint)program);
		}

		public int GetProgramParameter(GLProgram program, int pname)
		{
			int x;
			Funcs.glGetProgramiv.Invoke((uint)program, pname, out x);
			return x;
		}

		public string GetProgramInfoLog(GLProgram program)
		{
			int i;
			// Follows the same two steps as GetShaderInfoLog: query the length and return empty on
			// 0, otherwise read into a buffer of that size and decode it.
			Funcs.glGetProgramiv.Invoke((uint)program, GL.INFO_LOG_LENGTH, out i);

			if (i == 0)
				return string.Empty;

			uint length;
			var bytes = new byte[i];
			using (var p = new WrappedPointer(bytes))
				Funcs.glGetProgramInfoLog.Invoke((uint)program, (uint)bytes.Length, out length, p);
			
			try
			{
				// Transform from UTF8 if applicable
				return Encoding.UTF8.GetString(bytes, 0, i);
			}
			catch
			{
				// Fallback to ASCII if not UTF8 or invalid bytes or what have you
				return Encoding.ASCII.GetString(bytes, 0, i);
			}
		}

		public GLUniformLocation GetUniformLocation(GLProgram program, string name)
		{
			// Names are sent as null-terminated ASCII with any byte order mark removed. GL returns
			// -1 for a name that is not an active uniform, and that -1 is passed through
			// unchanged.
			var bytes = Encoding.ASCII.GetBytes(StringHelper.StripByteOrderMark(name) + "\0");
			int id;
			using (var p = new WrappedPointer(bytes))
				id = Funcs.glGetUniformLocation.Invoke((uint)program, p);
			return (GLUniformLocation)id;
		}

		public GLAttributeLocation GetAttribLocation(GLProgram program, string name)
		{
			// Uses the same encoding as GetUniformLocation; an unknown attribute name gives -1.
			var bytes = Encoding.ASCII.GetBytes(StringHelper.StripByteOrderMark(name) + "\0");
			int id;
			using (var p = new WrappedPointer(bytes))
				id = Funcs.glGetAttribLocation.Invoke((uint)program, p);
			return (GLAttributeLocation)id;
		}

		public GLTexture CreateTexture()
		{
			uint num;
			Funcs.glGenTextures.Invoke(1, out num);
			return (GLTexture)num;
		}

		public void BindTexture(int target, GLTexture texture)
		{
			Funcs.glBindTexture.Invoke(target, (uint)texture);
		}

		public void PixelStore(int pname, int param)
		{
			Funcs.glPixelStorei.Invoke(pname, param);
		}

		private byte[] ConvertPixelDataOES(CanvasPixelData data, bool premultiplyAlpha)
		{
			return ConvertPixelDataOES((byte[])data, premultiplyAlpha);
		}

		/// <summary>
		/// Returns the same array it was given, so the caller's buffer holds the premultiplied
		/// values afterward.
		/// </summary>
		private byte[] ConvertPixelDataOES(byte[] pixels, bool premultiplyAlpha)
		{
			if (premultiplyAlpha)
			{
				// Modify the array in place.
				PremultiplyAlpha(pixels);
			}

			return pixels;
		}

		private void PremultiplyAlpha(byte[] pixels)
		{
			// Each iteration handles one 4-byte RGBA pixel and touches only its own bytes, so the
			// parallel loop needs no locking. Any trailing bytes beyond a multiple of 4 are left
			// alone.
			System.Threading.Tasks.Parallel.For(0, pixels.Length / 4, (i) =>
			{
				i *= 4;
				var r = pixels[i + 0];
				var g = pixels[i + 1];
				var b = pixels[i + 2];
				// Alpha is scaled to the range 0 to 1 and stays unchanged in the array. For
				// example, r = 200 with a = 128 gives 200 * 0.502 = 100.4, which the byte cast
				// truncates to 100. Running this twice on the same pixels premultiplies them
				// twice.
				var a = pixels[i + 3] / 255.0;
				pixels[i + 0] = (byte)(r * a);
				pixels[i + 1] = (byte)(g * a);
				pixels[i + 2] = (byte)(b * a);
			});
		}

		private void TexSubImage2DAny(int target, int level, int x, int y, int width, int height, int format, int type, Array pixels)
		{
			// The array is wrapped only for the length of the native call.
			using (var p = new WrappedPointer(pixels))
				Funcs.glTexSubImage2D.Invoke(target, level, x, y, width, height, format, type, p.Pointer);
		}

		public void TexSubImage2D<T>(int target, int level, int x, int y, int width, int height, int format, int type, TypedArray pixels) where T : struct
		{
			// Format and type come from the caller; only the underlying array is taken from the
			// TypedArray.
			TexSubImage2DAny(target, level, x, y, width, height, format, type, pixels.UnderlyingObject);
		}

		/// <summary>
		/// Always uploads RGBA unsigned bytes, so pixels must hold width * height * 4 bytes in that
		/// layout. Both branches premultiply the caller's array in place when asked.
		/// </summary>
		public void TexSubImage2D(int target, int level, int x, int y, int width, int height, ByteArray pixels, bool premultiplyAlpha)
		{
			var bytes = (byte[])pixels.UnderlyingObject;
			if (!UseES3)
			{
				if (premultiplyAlpha)
				{
					PremultiplyAlpha(bytes);
				}
				TexSubImage2DAny(target, level, x, y, width, height, GL.RGBA, GL.UNSIGNED_BYTE, bytes);
			}
			else
				TexSubImage2DAny(target, level, x, y, width, height, GL.RGBA, GL.UNSIGNED_BYTE, ConvertPixelDataOES(bytes, premultiplyAlpha));
		}

		public void TexSubImage2D(int target, int level, int x, int y, CanvasPixelData pixels)
		{
			// Defaults to no premultiplication.
			TexSubImage2D(target, level, x, y, pixels, false);
		}
		public void TexSubImage2D(int target, int level, int x, int y, CanvasPixelData pixels, bool premultiplyAlpha)
		{
			// Width and height come from the pixel data itself, and the byte array taken from it
			// is the one premultiplied when requested.
			if (!UseES3)
			{
				var bytes = (byte[])pixels;
				if (premultiplyAlpha)
				{
					PremultiplyAlpha(bytes);
				}
				TexSubImage2DAny(target, level, x, y, pixels.Width, pixels.Height, GL.RGBA, GL.UNSIGNED_BYTE, bytes);
			}
			else
				TexSubImage2DAny(target, level, x, y, pixels.Width, pixels.Height, GL.RGBA, GL.UNSIGNED_BYTE, ConvertPixelDataOES(pixels, premultiplyAlpha));
		}

		public void TexSubImage2D(int target, int level, int x, int y, Canvas canvas, bool premultiplyAlpha)
		{

			if (!UseES3)
			{
				// Pixel data is fetched from the canvas at call time and uploaded with the
				// canvas's own width and height.
				var pixels = (byte[])canvas.GetPixelData();
				if (premultiplyAlpha)
				{
					PremultiplyAlpha(pixels);
				}
				TexSubImage2DAny(target, level, x, y, canvas.Width, canvas.Height, GL.RGBA, GL.UNSIGNED_BYTE, pixels);
			}
			else
			{
				var pixels = canvas.GetPixelData();
				TexSubImage2DAny(target, level, x, y, canvas.Width, canvas.Height, GL.RGBA, GL.UNSIGNED_BYTE, ConvertPixelDataOES(pixels, premultiplyAlpha));
			}
		}

		private void TexImage2DAny(int target, int level, int internalFormat, int width, int height, int format, int type, Array pixels)
		{
			// A null array passes a zero pointer, which makes GL allocate the texture storage
			// without filling it.
			if (pixels == null)
				Funcs.glTexImage2D.Invoke(target, level, internalFormat, width, height, 0, format, type, IntPtr.Zero);
			else
				using (var p = new WrappedPointer(pixels))
					Funcs.glTexImage2D.Invoke(target, level, internalFormat, width, height, 0, format, type, p.Pointer);
		}

		public void TexImage2D<T>(int target, int level, int internalFormat, int width, int height, int format, int type, TypedArray pixels) where T : struct
		{
			// The null-conditional lets a null TypedArray reach the allocate-only path.
			TexImage2DAny(target, level, internalFormat, width, height, format, type, pixels?.UnderlyingObject);
		}

		public void TexImage2D(int target, int level, int internalFormat, int width, int height, int format, int type)
		{
			// Allocates storage of the given size and format without uploading any pixels.
			TexImage2DAny(target, level, internalFormat, width, height, format, type, null);
		}

		public void TexImage2D(int target, int level, int internalFormat, CanvasPixelData pixels)
		{
			// Defaults to no premultiplication.
			TexImage2D(target, level, internalFormat, pixels, false);
		}
		public void TexImage2D(int target, int level, int internalFormat, CanvasPixelData pixels, bool premultiplyAlpha)
		{
			// Uses the pixel data's own dimensions and always uploads RGBA unsigned bytes;
			// internalFormat is the only format the caller chooses.
			if (!UseES3)
			{
				var bytes = (byte[])pixels;
				if (premultiplyAlpha)
				{
					PremultiplyAlpha(bytes);
				}
				TexImage2DAny(target, level, internalFormat, pixels.Width, pixels.Height, GL.RGBA, GL.UNSIGNED_BYTE, bytes);
			}
			else
				TexImage2DAny(target, level, internalFormat, pixels.Width, pixels.Height, GL.RGBA, GL.UNSIGNED_BYTE, ConvertPixelDataOES(pixels, premultiplyAlpha));
		}

		public void TexImage2D(int target, int level, int internalFormat, Canvas canvas, bool premultiplyAlpha)
		{
			if (!UseES3)
			{
				var pixels = (byte[])canvas.GetPixelData();
				if (premultiplyAlpha)
				{
					PremultiplyAlpha(pixels);
				}
				TexImage2DAny(target, level, internalFormat, canvas.Width, canvas.Height, GL.RGBA, GL.UNSIGNED_BYTE, pixels);
			}
			else
			{
				var pixels = canvas.GetPixelData();
				TexImage2DAny(target, level, internalFormat, canvas.Width, canvas.Height, GL.RGBA, GL.UNSIGNED_BYTE, ConvertPixelDataOES(pixels, premultiplyAlpha));
			}
		}

		public void GenerateMipmap(int target)
		{
			Funcs.glGenerateMipmap.Invoke(target);
		}

		public int GetError()
		{
			return Funcs.glGetError.Invoke();
		}

		public void DeleteTexture(GLTexture texture)
		{
			uint t = (uint)texture;
			Funcs.glDeleteTextures.Invoke(1, ref t);
		}

		public void DeleteShader(GLShader shader)
		{
			Funcs.glDeleteShader.Invoke((uint)shader);
		}

		public void DeleteProgram(GLProgram program)
		{
			Funcs.glDeleteProgram.Invoke((uint)program);
		}

		public void DetachShader(GLProgram program, GLShader shader)
		{
			Funcs.glDetachShader.Invoke((uint)program, (uint)shader);
		}

		public GLBuffer CreateBuffer()
		{
			uint buf;
			Funcs.glGenBuffers.Invoke(1, out buf);
			return (GLBuffer)buf;
		}

		public void DeleteBuffer(GLBuffer buffer)
		{
			uint buf = (uint)buffer;
			// Uses the single-buffer entry point with a count of 1, passing the handle by ref.
			Funcs.glDeleteBuffer.Invoke(1, ref buf);
		}

		public void DeleteBuffers(params GLBuffer[] buffers)
		{
			// Handles are copied into a uint array so they can be passed as one block; an empty
			// call passes a count of 0.
			var buf = new uint[buffers.Length];
			for (int i = 0; i < buffers.Length; i++)
			{
				buf[i] = (uint)buffers[i];
			}

			using (var p = new WrappedPointer(buf))
				Funcs.glDeleteBuffers.Invoke(buf.Length, p);
		}

		public void BufferDataNull(int target, int size, int usage)
		{
			// A zero data pointer allocates size bytes of uninitialised storage, replacing any
			// previous store of the buffer bound to target.
			Funcs.glBufferData.Invoke(target, (IntPtr)size, IntPtr.Zero, usage);
		}

		private void BufferSubDataAny(int target, int offset, int size, TypedArray data)
		{
			// Offset and size are in bytes. The sized overloads pass the caller's byte count
			// through, so a prefix of the array can be uploaded, for example 16 bytes of a
			// 400-byte FloatArray.
			using (var d = new WrappedPointer(data.UnderlyingObject))
				Funcs.glBufferSubData.Invoke(target, (IntPtr)offset, (IntPtr)size, d);
		}

		public void BufferSubData<T>(int target, int offset, int size, TypedArray data) where T : struct
		{
			BufferSubDataAny(target, offset, size, data);
		}

		public void BufferSubData(int target, int offset, int size, DoubleArray data)
		{
			BufferSubDataAny(target, offset, size, data);
		}

		public void BufferSubData(int target, int offset, int size, FloatArray data)
		{
			BufferSubDataAny(target, offset, size, data);
		}

		public void BufferSubData(int target, int offset, int size, UIntArray data)
		{
			BufferSubDataAny(target, offset, size, data);
		}

		public void BufferSubData(int target, int offset, int size, IntArray data)
		{
			BufferSubDataAny(target, offset, size, data);
		}

		public void BufferSubData(int target, int offset, int size, UShortArray data)
		{
			BufferSubDataAny(target, offset, size, data);
		}

		public void BufferSubData(int target, int offset, int size, ShortArray data)
		{
			BufferSubDataAny(target, offset, size, data);
		}

		public void BufferSubData(int target, int offset, int size, SByteArray data)
		{
			BufferSubDataAny(target, offset, size, data);
		}

		public void BufferSubData(int target, int offset, int size, ByteArray data)
		{
			BufferSubDataAny(target, offset, size, data);
		}

		public void BufferSubData<T>(int target, int offset, TypedArray data) where T : struct
		{
			// The unsized overloads upload the whole array; a FloatArray of 100 elements gives a
			// ByteLength of 400.
			BufferSubDataAny(target, offset, data.ByteLength, data);
		}

		public void BufferSubData(int target, int offset, DoubleArray data)
		{
			BufferSubDataAny(target, offset, data.ByteLength, data);
		}

		public void BufferSubData(int target, int offset, FloatArray data)
		{
			BufferSubDataAny(target, offset, data.ByteLength, data);
		}

		public void BufferSubData(int target, int offset, UIntArray data)
		{
			BufferSubDataAny(target, offset, data.ByteLength, data);
		}

		public void BufferSubData(int target, int offset, IntArray data)
		{
			BufferSubDataAny(target, offset, data.ByteLength, data);
		}

		public void BufferSubData(int target, int offset, UShortArray data)
		{
			BufferSubDataAny(target, offset, data.ByteLength, data);
		}

		public void BufferSubData(int target, int offset, ShortArray data)
		{
			BufferSubDataAny(target, offset, data.ByteLength, data);
		}

		public void BufferSubData(int target, int offset, SByteArray data)
		{
			BufferSubDataAny(target, offset, data.ByteLength, data);
		}

		public void BufferSubData(int target, int offset, ByteArray data)
		{
			BufferSubDataAny(target, offset, data.ByteLength, data);
		}

		private void BufferDataAny(int target, int size, TypedArray data, int usage)
		{
			// Replaces the store of the buffer bound to target with size bytes read from the
			// array.
			using (var d = new WrappedPointer(data.UnderlyingObject))
				Funcs.glBufferData.Invoke(target, (IntPtr)size, d, usage);
		}

		public void BufferData<T>(int target, int size, TypedArray data, int usage) where T : struct
		{
			BufferDataAny(target, size, data, usage);
		}

		public void BufferData(int target, int size, DoubleArray data, int usage)
		{
			BufferDataAny(target, size, data, usage);
		}

		public void BufferData(int target, int size, FloatArray data, int usage)
		{
			BufferDataAny(target, size, data, usage);
		}

		public void BufferData(int target, int size, UIntArray data, int usage)
		{
			BufferDataAny(target, size, data, usage);
		}

		public void BufferData(int target, int size, IntArray data, int usage)
		{
			BufferDataAny(target, size, data, usage);
		}

		public void BufferData(int target, int size, UShortArray data, int usage)
		{
			BufferDataAny(target, size, data, usage);
		}

		public void BufferData(int target, int size, ShortArray data, int usage)
		{
			BufferDataAny(target, size, data, usage);
		}

		public void BufferData(int target, int size, SByteArray data, int usage)
		{
			BufferDataAny(target, size, data, usage);
		}

		public void BufferData(int target, int size, ByteArray data, int usage)
		{
			BufferDataAny(target, size, data, usage);
		}

		public void BufferData<T>(int target, TypedArray data, int usage) where T : struct
		{
			// Sizes the store from ByteLength, so the buffer ends up exactly as large as the
			// array.
			BufferDataAny(target, data.ByteLength, data, usage);
		}

		public void BufferData(int target, DoubleArray data, int usage)
		{
			BufferDataAny(target, data.ByteLength, data, usage);
		}

		public void BufferData(int target, FloatArray data, int usage)
		{
			BufferDataAny(target, data.ByteLength, data, usage);
		}

		public void BufferData(int target, UIntArray data, int usage)
		{
			BufferDataAny(target, data.ByteLength, data, usage);
		}

		public void BufferData(int target, IntArray data, int usage)
		{
			BufferDataAny(target, data.ByteLength, data, usage);
		}

		public void BufferData(int target, UShortArray data, int usage)
		{
			BufferDataAny(target, data.ByteLength, data, usage);
		}

		public void BufferData(int target, ShortArray data, int usage)
		{
			BufferDataAny(target, data.ByteLength, data, usage);
		}

		public void BufferData(int target, SByteArray data, int usage)
		{
			BufferDataAny(target, data.ByteLength, data, usage);
		}

		public void BufferData(int target, ByteArray data, int usage)
		{
			BufferDataAny(target, data.ByteLength, data, usage);
		}

		public void BindBuffer(int target, GLBuffer buffer)
		{
			Funcs.glBindBuffer.Invoke(target, (uint)buffer);
		}

		public void EnableVertexAttribArray(GLAttributeLocation index)
		{
			Funcs.glEnableVertexAttribArray.Invoke((int)index);
		}

		public void DisableVertexAttribArray(GLAttributeLocation index)
		{
			Funcs.glDisableVertexAttribArray.Invoke((int)index);
		}

		public void VertexAttribPointer(GLAttributeLocation index, int size, int type, bool normalized, int stride, int offset)
		{
			// The byte offset into the bound array buffer is passed as a pointer value. For
			// example, with 3 floats of position followed by 2 of texture coordinate, the
			// coordinate attribute uses offset 12 and stride 20.
			Funcs.glVertexAttribPointer.Invoke((int)index, size, type, normalized, stride, new IntPtr(offset));
		}

		public int GetParameter(GLGetParameterInt pname)
		{
			int x;
			// Reads a single int, so only parameters with one value fit.
			Funcs.glGetIntegerv.Invoke((int)pname, out x);
			return x;
		}

		public void StencilMask(uint mask)
		{
			// The mask is unsigned, so all 32 bits can be set.
			Funcs.glStencilMask.Invoke(mask);
		}

		public void StencilFunc(int func, int sref, uint mask)
		{
			Funcs.glStencilFunc.Invoke(func, sref, mask);
		}

		public void StencilOp(int fail, int zfail, int zpass)
		{
			Funcs.glStencilOp.Invoke(fail, zfail, zpass);
		}
	}
}
