namespace Brivizo.OpenGL.WebGL
{
	/// <summary>
	/// Framebuffer name, stored unsigned. Null converts to 0, which GL reads as the default
	/// framebuffer.
	/// </summary>
	public class GLFramebuffer
	{
		private uint tex;

		internal GLFramebuffer(int tex)
		{
			this.tex = (uint)tex;
		}

		internal GLFramebuffer(uint tex)
		{
			this.tex = tex;
		}

		// int conversion
		public static implicit operator GLFramebuffer(int t)
			=> new GLFramebuffer(t);

		public static implicit operator int(GLFramebuffer t)
			=> (int)(t?.tex ?? 0);

		// uint conversion
		public static implicit operator GLFramebuffer(uint t)
			=> new GLFramebuffer(t);

		public static implicit operator uint(GLFramebuffer t)
			=> t?.tex ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + tex + ")";
	}
}
