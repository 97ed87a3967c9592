/*
 * Loads OpenGL entry points at run time and exposes them as public delegate fields that the rest
 * of the renderer calls directly. Init uses reflection to walk the public fields whose names start
 * with "gl". For each one it finds the nested delegate type of the same name with a leading
 * underscore, asks SDL for the matching function pointer and stores it as a delegate. Attributes
 * on the delegate types steer the binding: BindingAttribute with Skip leaves a field for Init to
 * bind by hand, and GLExtensionAttribute allows a suffixed fallback name. Init must run before any
 * field is called, since every field is null until then.
 */
using Brivizo.SafeMarshal;
using SDL2;
using System;
using System.Linq;
using System.Reflection;

using GLenum = System.Int32;
using GLint = System.Int32;
using GLsizei = System.Int32;
using GLint64 = System.Int64;
using GLsizeiptr = System.IntPtr;
using GLintptr = System.IntPtr;
using GLchar = System.Byte;
using GLbyte = System.SByte;
using GLuint = System.UInt32;
using GLuint64 = System.UInt64;
using GLshort = System.Int16;
using GLfloat = System.Single;
using GLdouble = System.Double;
using GLboolean = System.Boolean;
using SizeType = System.Int32;

namespace Brivizo.OpenGL.WebGL
{
	/// <summary>
	/// One instance holds one set of bound pointers; Init fills it once and later calls return
	/// early.
	/// </summary>
	internal class FNAGLFunctions
	{
		/// <summary>
		/// Set only after every binding step succeeds, so an Init that throws leaves it false and a
		/// later Init redoes the whole binding.
		/// </summary>
		private bool initialized = false;
		/// <summary>
		/// Tail of the OpenGLException message, e.g. "OpenGL 2.1 support is required" when useES3
		/// is false.
		/// </summary>
		private string baseErrorStr;

		#region Function Pointers

		/// <summary>
		/// Each field stays null until Init binds it, and its name must match a nested delegate
		/// type with an underscore prefix (glStencilMask and _glStencilMask) or SetFunc cannot find
		/// its type.
		/// </summary>
		public _glStencilMask glStencilMask;
		public _glStencilFunc glStencilFunc;
		public _glStencilOp glStencilOp;
		public _glDepthMask glDepthMask;
		public _glDrawBuffer glDrawBuffer;
		public _glDrawBuffers glDrawBuffers;
		public _glDrawArrays glDrawArrays;
		public _glGenFramebuffers glGenFramebuffers;
		public _glBindFramebuffer glBindFramebuffer;
		public _glGenRenderbuffers glGenRenderbuffers;
		public _glBindRenderbuffer glBindRenderbuffer;
		public _glRenderbufferStorage glRenderbufferStorage;
		public _glFramebufferTexture2D glFramebufferTexture2D;
		public _glFramebufferRenderbuffer glFramebufferRenderbuffer;
		public _glCheckFramebufferStatus glCheckFramebufferStatus;
		public _glDeleteFramebuffers glDeleteFramebuffers;
		public _glDeleteRenderbuffers glDeleteRenderbuffers;
		public _glGenerateMipmap glGenerateMipmap;
		public _glCullFace glCullFace;
		public _glBlendEquation glBlendEquation;
		public _glBlendEquationSeparate glBlendEquationSeparate;
		public _glBlendFunc glBlendFunc;
		public _glBlendFuncSeparate glBlendFuncSeparate;
		public _glDepthFunc glDepthFunc;
		public _glEnable glEnable;
		public _glDisable glDisable;
		public _glUniformMatrix4fv glUniformMatrix4fv;
		public _glUniform1i glUniform1i;
		public _glUniform2i glUniform2i;
		public _glUniform3i glUniform3i;
		public _glUniform4i glUniform4i;
		public _glUniform1f glUniform1f;
		public _glUniform2f glUniform2f;
		public _glUniform3f glUniform3f;
		public _glUniform4f glUniform4f;
		public _glDrawElements glDrawElements;
		public _glTexParameteri glTexParameteri;
		public _glTexParameterf glTexParameterf;
		public _glActiveTexture glActiveTexture;
		public _glUseProgram glUseProgram;
		public _glViewport glViewport;
		public _glClearColor glClearColor;
		public _glClearDepth glClearDepth;
		public _glClearDepthf glClearDepthf;
		public _glClearStencil glClearStencil;
		public _glClear glClear;
		public _glCreateShader glCreateShader;
		public _glShaderSource glShaderSource;
		public _glCompileShader glCompileShader;
		public _glGetShaderiv glGetShaderiv;
		public _glGetShaderInfoLog glGetShaderInfoLog;
		public _glCreateProgram glCreateProgram;
		public _glAttachShader glAttachShader;
		public _glLinkProgram glLinkProgram;
		public _glGetProgramiv glGetProgramiv;
		public _glGetProgramInfoLog glGetProgramInfoLog;
		public _glGetUniformLocation glGetUniformLocation;
		public _glGetAttribLocation glGetAttribLocation;
		public _glGenTextures glGenTextures;
		public _glBindTexture glBindTexture;
		public _glPixelStorei glPixelStorei;
		public _glTexSubImage2D glTexSubImage2D;
		public _glTexImage2D glTexImage2D;
		public _glGetError glGetError;
		public _glDeleteTextures glDeleteTextures;
		public _glDeleteShader glDeleteShader;
		public _glDeleteProgram glDeleteProgram;
		public _glDetachShader glDetachShader;
		public _glGenBuffers glGenBuffers;
		public _glDeleteBuffer glDeleteBuffer;
		public _glDeleteBuffers glDeleteBuffers;
		public _glBufferData glBufferData;
		public _glBufferSubData glBufferSubData;
		public _glBindBuffer glBindBuffer;
		public _glEnableVertexAttribArray glEnableVertexAttribArray;
		public _glDisableVertexAttribArray glDisableVertexAttribArray;
		public _glVertexAttribPointer glVertexAttribPointer;
		public _glGetIntegerv glGetIntegerv;

		#endregion

		/// <summary>
		/// Binds nothing; the fields are only usable after Init.
		/// </summary>
		public FNAGLFunctions() {
		}

		/// <summary>
		/// Binds every unskipped field through SetFunc, then hand-binds the skipped ones: two
		/// aliases of plural entry points and one of the two clear-depth variants.
		/// </summary>
		public void Init(bool useES3)
		{
			// Repeat calls are no-ops, even with a different useES3 value.
			if (initialized)
			{
				return;
			}

			if (useES3)
			{
				baseErrorStr = "OpenGL ES 3.0";
			}
			else
			{
				baseErrorStr = "OpenGL 2.1";
			}
			baseErrorStr += " support is required";

			// Bind all functions that are not marked to be skipped
			Type ourType = typeof(FNAGLFunctions);
			// GetFields without flags returns only public fields, so the private initialized and
			// baseErrorStr are never visited, and the "gl" prefix keeps the loop to function
			// pointers.
			FieldInfo[] fields = ourType.GetFields();
			foreach (FieldInfo field in fields)
			{
				if (field.Name.StartsWith("gl"))
				{
					SetFunc(field.Name);
				}
			}
			// _glDeleteBuffer and _glDrawBuffer are marked Skip, so the loop left them unbound;
			// they reuse the plural entry points with a ref uint signature for one element. These
			// calls are outside SetFunc's try, so a missing entry point raises the plain Exception
			// carrying the name.
			glDeleteBuffer = (_glDeleteBuffer)GetProcAddress("glDeleteBuffers", typeof(_glDeleteBuffer));
			glDrawBuffer = (_glDrawBuffer)GetProcAddress("glDrawBuffers", typeof(_glDrawBuffer));

			// Bind ClearDepth[f] differently; allow if it doesn't exist.
			IntPtr cdptr = SDL.SDL_GL_GetProcAddress("glClearDepth");
			// When the double-taking glClearDepth exists it is used; otherwise the float
			// glClearDepthf becomes required. Either way, one of the two fields is bound and the
			// other stays null.
			if (cdptr != IntPtr.Zero)
			{
				glClearDepth = (_glClearDepth)Marshal.GetDelegateForFunctionPointer(
					cdptr,
					typeof(_glClearDepth)
				);
			}
			else
			{
				// force bypasses the Skip mark on _glClearDepthf; if that entry point is missing
				// too, SetFunc throws OpenGLException.
				SetFunc("glClearDepthf", true);
			}

			initialized = true;
		}

		/// <summary>
		/// Binds one field by name. The delegate type is the nested type named with an underscore
		/// prefix, its attributes decide whether to skip it and which lookup to use, and the result
		/// is stored on this instance through reflection.
		/// </summary>
		void SetFunc(string name, bool force = false)
		{
			string delName = '_' + name;
			FieldInfo bindingField = typeof(FNAGLFunctions).GetField(name);
			// GetNestedTypes without flags lists only public nested types; the delegates are
			// public, while the private attribute classes are not.
			Type delType = typeof(FNAGLFunctions).GetNestedTypes().Where((t)=>t.Name == delName).FirstOrDefault();
			// With force set, Skip is ignored so Init can bind a skipped delegate on demand.
			if (!force)
			{
				BindingAttribute binding = delType.GetAttribute<BindingAttribute>();
				if (binding != null && binding.Skip)
				{
					return;
				}
			}

			try
			{
				// A bare [GLExtension] leaves Extension null, so the suffix falls back to "EXT"
				// and glGenFramebuffers is also tried as glGenFramebuffersEXT.
				GLExtensionAttribute ext = delType.GetAttribute<GLExtensionAttribute>();
				if (ext != null)
				{
					bindingField.SetValue(this, GetProcAddressEXT(
						name,
						delType,
						ext.Extension ?? "EXT"
					));
				}
				else
				{
					bindingField.SetValue(this, GetProcAddress(name, delType));
				}
			}
			catch
			{
				// Any failure inside the try, including the Exception from a missing entry point,
				// is reported as a missing device plus the version requirement, e.g. "No suitable
				// graphics device found: OpenGL ES 3.0 support is required".
				throw new OpenGLException("No suitable graphics device found: " + baseErrorStr);
			}
		}

		/// <summary>
		/// Looks up the exact name only; a zero pointer from SDL throws an Exception whose message
		/// is the name, which SetFunc converts into OpenGLException.
		/// </summary>
		Delegate GetProcAddress(string name, Type type)
		{
			IntPtr d = SDL.SDL_GL_GetProcAddress(name);
			if (d == IntPtr.Zero)
			{
				throw new Exception(name);
			}
			return Marshal.GetDelegateForFunctionPointer(d, type);
		}

		Delegate GetProcAddressEXT(string name, Type type, string ext = "EXT")
		{
			IntPtr d = SDL.SDL_GL_GetProcAddress(name);
			// The suffixed name is tried only when the plain name is missing, so a core entry
			// point wins over its extension form.
			if (d == IntPtr.Zero)
			{
				// Typically, functions have either no suffix or EXT.
				d = SDL.SDL_GL_GetProcAddress(name + ext);
			}
			if (d == IntPtr.Zero)
			{
				throw new Exception(name);
			}
			return Marshal.GetDelegateForFunctionPointer(d, type);
		}

		[AttributeUsage(AttributeTargets.Delegate)]
		private class GLExtensionAttribute : Attribute
		{
			/// <summary>
			/// Suffix appended to the function name on fallback; null means SetFunc uses "EXT".
			/// </summary>
			public string Extension { get; protected set; }

			public GLExtensionAttribute(string extension = null)
			{
				Extension = extension;
			}
		}

		[AttributeUsage(AttributeTargets.Delegate)]
		private class BindingAttribute : Attribute
		{
			/// <summary>
			/// When true, Init's reflection loop leaves the field unbound and Init must bind it
			/// explicitly, as it does for the four marked delegates.
			/// </summary>
			public bool Skip { get; protected set; }

			public BindingAttribute(bool skip = false)
			{
				Skip = skip;
			}
		}

		#region SDL2# Method Delegates

		public delegate void _glTexParameteri(
			GLenum target,
			GLenum pname,
			GLint param
		);
		public delegate void _glTexParameterf(
			GLenum target,
			GLenum pname,
			GLfloat param
		);

		public delegate void _glActiveTexture(
			GLenum texture
		);
		public delegate void _glUseProgram(
			GLuint program
		);

		public delegate void _glViewport(
			GLint x,
			GLint y,
			GLsizei width,
			GLsizei height
		);
		public delegate void _glClearColor(
			GLfloat r,
			GLfloat g,
			GLfloat b,
			GLfloat a
		);
		/// <summary>
		/// Optional: Init binds it only if SDL reports the entry point, and falls back to the float
		/// variant below otherwise.
		/// </summary>
		[Binding(true)]
		public delegate void _glClearDepth(
			GLdouble depth
		);
		[Binding(true)]
		public delegate void _glClearDepthf(
			GLfloat depth
		);
		public delegate void _glClearStencil(
			GLint stencil
		);
		public delegate void _glClear(
			GLint mask
		);

		public delegate GLuint _glCreateShader(
			GLenum type
		);
		/// <summary>
		/// The ref parameters pass the addresses of the caller's string pointer and length, which
		/// GL reads as arrays of count entries; with single variables, count must be 1.
		/// </summary>
		public delegate void _glShaderSource(
			GLuint shader,
			GLsizei count,
			ref IntPtr str,
			ref GLint length
		);
		public delegate void _glCompileShader(
			GLuint shader
		);
		public delegate void _glGetShaderiv(
			GLuint shader,
			GLenum pname,
			out GLint param
		);
		/// <summary>
		/// infoLog points to a caller-owned buffer of at least maxLength bytes, and length receives
		/// how many characters were written into it.
		/// </summary>
		public delegate void _glGetShaderInfoLog(
			GLuint shader,
			GLuint maxLength,
			out GLuint length,
			IntPtr infoLog
		);

		public delegate GLuint _glCreateProgram();
		public delegate void _glAttachShader(
			GLuint program,
			GLuint shader
		);
		public delegate void _glLinkProgram(
			GLuint program
		);
		public delegate void _glGetProgramiv(
			GLuint program,
			GLenum pname,
			out GLint param
		);
		public delegate void _glGetProgramInfoLog(
			GLuint program,
			GLuint maxLength,
			out GLuint length,
			IntPtr infoLog
		);
		/// <summary>
		/// name points to a null-terminated byte string kept alive by the caller during the call;
		/// GL returns -1 when no active uniform has that name.
		/// </summary>
		public delegate GLint _glGetUniformLocation(
			GLuint program,
			IntPtr name
		);
		public delegate GLint _glGetAttribLocation(
			GLuint program,
			IntPtr name
		);

		public delegate void _glUniform1i(
			GLint location,
			GLint v0
		);
		public delegate void _glUniform2i(
			GLint location,
			GLint v0,
			GLint v1
		);
		public delegate void _glUniform3i(
			GLint location,
			GLint v0,
			GLint v1,
			GLint v2
		);
		public delegate void _glUniform4i(
			GLint location,
			GLint v0,
			GLint v1,
			GLint v2,
			GLint v3
		);

		public delegate void _glUniform1f(
			GLint location,
			GLfloat v0
		);
		public delegate void _glUniform2f(
			GLint location,
			GLfloat v0,
			GLfloat v1
		);
		public delegate void _glUniform3f(
			GLint location,
			GLfloat v0,
			GLfloat v1,
			GLfloat v2
		);
		public delegate void _glUniform4f(
			GLint location,
			GLfloat v0,
			GLfloat v1,
			GLfloat v2,
			GLfloat v3
		);

		/// <summary>
		/// values points to count consecutive 4x4 float matrices of 16 floats each.
		/// </summary>
		public delegate void _glUniformMatrix4fv(
			GLint location,
			GLsizei count,
			GLboolean transpose,
			IntPtr values
		);

		/// <summary>
		/// A single out uint receives the generated name, so callers pass n = 1; the same holds for
		/// the other Gen and Delete delegates that take one out or ref uint.
		/// </summary>
		public delegate void _glGenTextures(
			GLsizei n,
			out uint textures
		);
		public delegate void _glDeleteTextures(
			GLsizei n,
			ref uint textures
		);
		public delegate void _glBindTexture(
			GLenum target,
			GLuint texture
		);
		public delegate void _glPixelStorei(
			GLenum pname,
			GLint param
		);
		public delegate void _glTexImage2D(
			GLenum target,
			GLint level,
			GLint internalFormat,
			GLsizei width,
			GLsizei height,
			GLint border,
			GLenum format,
			GLenum type,
			IntPtr pixels
		);
		public delegate void _glTexSubImage2D(
			GLenum target,
			GLint level,
			GLint xoffset,
			GLint yoffset,
			GLsizei width,
			GLsizei height,
			GLenum format,
			GLenum type,
			IntPtr pixels
		);

		/// <summary>
		/// Returns and clears one recorded error flag; 0 means no error is pending.
		/// </summary>
		public delegate int _glGetError();

		public delegate void _glEnable(
			GLenum target
		);
		public delegate void _glDisable(
			GLenum target
		);

		public delegate void _glGenBuffers(
			GLsizei n,
			out uint buffers
		);
		/// <summary>
		/// Takes a raw pointer to n buffer names, while _glDeleteBuffer binds the same entry point
		/// with a ref uint for a single buffer.
		/// </summary>
		public delegate void _glDeleteBuffers(
			GLsizei n,
			IntPtr buffers
		);
		[Binding(true)]
		public delegate void _glDeleteBuffer(
			GLsizei n,
			ref uint buffer
		);
		public delegate void _glBufferData(
			GLenum target,
			GLsizeiptr size,
			IntPtr data,
			GLenum usage
		);
		public delegate void _glBufferSubData(
			GLenum target,
			GLintptr offset,
			GLsizeiptr size,
			IntPtr data
		);
		public delegate void _glBindBuffer(
			GLenum target,
			GLuint buffer
		);

		public delegate void _glEnableVertexAttribArray(
			GLint index
		);
		public delegate void _glDisableVertexAttribArray(
			GLint index
		);
		/// <summary>
		/// With a buffer bound to the array target, pointer is a byte offset into it; a stride of 0
		/// means tightly packed attributes.
		/// </summary>
		public delegate void _glVertexAttribPointer(
			GLint index,
			GLint size,
			GLenum type,
			GLboolean normalized,
			GLint stride,
			IntPtr pointer
		);

		public delegate void _glDrawArrays(
			GLenum mode,
			GLint first,
			GLsizei count
		);
		/// <summary>
		/// With an element buffer bound, indices is a byte offset into it rather than a client
		/// memory address.
		/// </summary>
		public delegate void _glDrawElements(
			GLenum mode,
			GLsizei count,
			GLenum type,
			IntPtr indices
		);
		public delegate void _glDrawBuffers(
			GLsizei n,
			IntPtr bufs
		);
		/// <summary>
		/// Bound by Init to the glDrawBuffers entry point; the ref uint lets a caller pass one draw
		/// buffer without building an array.
		/// </summary>
		[Binding(true)]
		public delegate void _glDrawBuffer(
			GLsizei n,
			ref uint buffer
		);

		/// <summary>
		/// Marked as an extension so the lookup falls back to the EXT-suffixed name when the core
		/// name is absent.
		/// </summary>
		[GLExtension]
		public delegate void _glFramebufferTexture2D(
			GLenum target,
			GLenum attachment,
			GLenum textarget,
			uint texture,
			GLint level
		);
		[GLExtension]
		public delegate void _glFramebufferRenderbuffer(
			GLenum target,
			GLenum attachment,
			GLenum renderbuffertarget,
			uint renderbuffer
		);

		public delegate void _glCullFace(
			GLenum mode
		);

		public delegate void _glBlendEquation(
			GLenum mode
		);
		public delegate void _glBlendEquationSeparate(
			GLenum modeRgb,
			GLenum modeAlpha
		);

		public delegate void _glBlendFunc(
			GLenum src,
			GLenum dest
		);
		public delegate void _glBlendFuncSeparate(
			GLenum srcRgb,
			GLenum dstRgb,
			GLenum srcAlpha,
			GLenum dstAlpha
		);

		public delegate void _glDepthFunc(
			GLenum func
		);
		public delegate void _glDepthMask(
			GLboolean value
		);

		public delegate void _glStencilFunc(
			GLenum func,
			GLint sref,
			GLuint mask
		);
		public delegate void _glStencilOp(
			GLenum fail,
			GLenum zfail,
			GLenum zpass
		);
		public delegate void _glStencilMask(
			GLuint value
		);

		/// <summary>
		/// Returns the completeness status of the framebuffer bound to target, as a GLenum code.
		/// </summary>
		[GLExtension]
		public delegate GLenum _glCheckFramebufferStatus(
			GLenum target
		);
		[GLExtension]
		public delegate void _glGenFramebuffers(
			GLsizei n,
			out uint framebuffers
		);
		[GLExtension]
		public delegate void _glDeleteFramebuffers(
			GLsizei n,
			ref uint framebuffers
		);
		[GLExtension]
		public delegate void _glBindFramebuffer(
			GLenum target,
			uint framebuffer
		);

		[GLExtension]
		public delegate void _glGenRenderbuffers(
			GLsizei n,
			out uint renderbuffers
		);
		[GLExtension]
		public delegate void _glDeleteRenderbuffers(
			GLsizei n,
			ref uint renderbuffers
		);
		[GLExtension]
		public delegate void _glBindRenderbuffer(
			GLenum target,
			uint renderbuffer
		);
		[GLExtension]
		public delegate void _glRenderbufferStorage(
			GLenum target,
			GLenum internalFormat,
			GLsizei width,
			GLsizei height
		);

		[GLExtension]
		public delegate void _glGenerateMipmap(
			GLenum target
		);

		/// <summary>
		/// Writes into one int, so it only suits queries that return a single value.
		/// </summary>
		public delegate void _glGetIntegerv(
			GLenum pname,
			out int _params
		);

		public delegate void _glDeleteShader(
			GLuint shader
		);
		public delegate void _glDeleteProgram(
			GLuint program
		);
		public delegate void _glDetachShader(
			GLuint program,
			GLuint shader
		);

		#endregion
	}
}
