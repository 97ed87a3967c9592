using System;
using Brivizo.OpenGL.WebGL;
using Brivizo.SafeMarshal;
using SDL2;

namespace Brivizo
{
	internal class FNAGraphicsDevice : IGraphicsDeviceProvider
	{
		public FNAGLFunctions GLFunctions;

		public FNAWindow Window;

		private nint glContext;

		private bool useES3;
		private bool useANGLE;
		private bool useCoreProfile;

		private const int GL_RENDERER = 0x1F01;
		private const int GL_VERSION = 0x1F02;
		private const int GL_VENDOR = 0x1F00;
		private const int GL_EXTENSIONS = 0x1F03;

		private GraphicsFinalizers finalizers;

		private delegate IntPtr GetString(int pname);
		private GetString INTERNAL_glGetString;

		public FNAGraphicsDevice(FNAWindow window)
		{
			finalizers = new GraphicsFinalizers();

			/* Create the GL Context */
			glContext = SDL.SDL_GL_CreateContext(window.Window.Handle);

			Window = window;

			// The profile value is a bit mask, so each profile is tested by its own bit.
			SDL.SDL_GL_GetAttribute(SDL.SDL_GLattr.SDL_GL_CONTEXT_PROFILE_MASK, out int flags);

			int es3BitSet = (int) SDL.SDL_GLprofile.SDL_GL_CONTEXT_PROFILE_ES;
			useES3 = (flags & es3BitSet) == es3BitSet;
			int coreBitSet = (int) SDL.SDL_GLprofile.SDL_GL_CONTEXT_PROFILE_CORE;
			useCoreProfile = (flags & coreBitSet) == coreBitSet;

			// Check if ANGLE is being forced
			if (GL.CanForceANGLE)
			{
				// ANGLE is used only when it can be forced and both variables are exactly "1".
				if (Environment.GetEnvironmentVariable("FNA_OPENGL_FORCE_ES3") == "1")
				{
				if (Environment.GetEnvironmentVariable("SDL_OPENGL_ES_DRIVER") == "1")
						{ useANGLE = true; }
				}
			}

			/* Print GL information... */
			LoadGLGetString();
			string driver = glGetString(GL_VERSION);
			string vendor = glGetString(GL_VENDOR);
			string renderer = glGetString(GL_RENDERER);
			Console.WriteLine("IGLDevice: OpenGLDevice");
			Console.WriteLine("OpenGL Device: " + renderer);
			Console.WriteLine("OpenGL Driver: " + driver);
			Console.WriteLine("OpenGL Vendor: " + vendor);

			/* Build the GLFunctions instance, the GL entry point container. */
			GLFunctions = new FNAGLFunctions();
			GLFunctions.Init(useES3);
		}

		public bool AdaptiveVsyncSupported
		{
			get
			{
				/* Mac OS X's Cocoa framework has a bug that makes
				* window content creation extremely slow while the
				* vsync swap interval is negative.
				*
				* There are currently no plans to fix this. The PR
				* that was submitted even appears to be abandoned:
				* https://bugzilla.libsdl.org/show_bug.cgi?id=3154
				*
				* As a workaround, pretend to fail when on OSX.
				*/
				if (	SDL.SDL_GetPlatform().Equals("Mac OS X") ||
					SDL.SDL_GetPlatform().Equals("WinRT") ||
					Environment.GetEnvironmentVariable("FNA_OPENGL_DISABLE_LATESWAPTEAR") == "1")
				{
					return false;
				}

				return true;
			}
		}

		public bool UseES3 => useES3;

		public bool UseANGLE => useANGLE;

		private unsafe void LoadGLGetString()
		{
			try
			{
				INTERNAL_glGetString = (GetString) Marshal.GetDelegateForFunctionPointer(
					SDL.SDL_GL_GetProcAddress("glGetString"),
					typeof(GetString)
				);
			}
			catch
			{
				// Any failure to bind glGetString is reported as this device exception.
				throw new GraphicsDeviceException("GRAPHICS DRIVER IS EXTREMELY BROKEN!");
			}
		}

		private unsafe string glGetString(int pname)
		{
			// Reads the returned C string up to its terminating zero byte.
			return new string((sbyte*) INTERNAL_glGetString(pname).ToPointer());
		}

		public void SwapBuffers()
		{
			SDL.SDL_GL_SwapWindow(Window.Window.Handle);
		}

		public void FinalizeGLCalls()
		{
			// Objects queued by the Finalize overloads are released only when this runs.
			finalizers.GLFinalize();
		}

		public void Finalize(GLBuffer buffer)
		{
			finalizers.Add(buffer);
		}

		public void Finalize(GLBuffer[] buffers)
		{
			finalizers.Add(buffers);
		}

		public void Finalize(GLTexture texture)
		{
			finalizers.Add(texture);
		}

		public void Finalize(GLFramebuffer framebuffer)
		{
			finalizers.Add(framebuffer);
		}

		public void Finalize(GLRenderbuffer renderbuffer)
		{
			finalizers.Add(renderbuffer);
		}

		public void Finalize(GLShader shader)
		{
			finalizers.Add(shader);
		}

		public void Finalize(GLProgram program)
		{
			finalizers.Add(program);
		}
	}
}
