/*
 * Wraps a GL framebuffer name as a uint with implicit int and uint conversions; null converts to
 * 0, and a negative int is cast unchecked into a large uint.
 */
namespace Brivizo.OpenGL.WebGL
{
	public class GLFramebuffer
	{
		private uint framebuffer;

		internal GLFramebuffer(int framebuffer)
		{
			this.framebuffer = (uint)framebuffer;
		}

		internal GLFramebuffer(uint framebuffer)
		{
			this.framebuffer = framebuffer;
		}

		// int conversion
		public static implicit operator GLFramebuffer(int t)
			=> new GLFramebuffer(t);

		public static implicit operator int(GLFramebuffer t)
			=> (int)(t?.framebuffer ?? 0);

		// uint conversion
		public static implicit operator GLFramebuffer(uint t)
			=> new GLFramebuffer(t);

		public static implicit operator uint(GLFramebuffer t)
			=> t?.framebuffer ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + framebuffer + ")";
	}
}
