namespace Brivizo.OpenGL.WebGL
{
	/// <summary>
	/// Renderbuffer name, stored unsigned. A negative int keeps its bits, and a null wrapper
	/// converts to 0.
	/// </summary>
	public class GLRenderbuffer
	{
		private uint tex;

		internal GLRenderbuffer(int tex)
		{
			this.tex = (uint)tex;
		}

		internal GLRenderbuffer(uint tex)
		{
			this.tex = tex;
		}

		// int conversion
		public static implicit operator GLRenderbuffer(int t)
			=> new GLRenderbuffer(t);

		public static implicit operator int(GLRenderbuffer t)
			=> (int)(t?.tex ?? 0);

		// uint conversion
		public static implicit operator GLRenderbuffer(uint t)
			=> new GLRenderbuffer(t);

		public static implicit operator uint(GLRenderbuffer t)
			=> t?.tex ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + tex + ")";
	}
}
