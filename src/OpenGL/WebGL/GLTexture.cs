/*
 * Wraps a GL texture name as a uint with implicit int and uint conversions; null converts to 0,
 * and negative ints wrap when cast.
 */
namespace Brivizo.OpenGL.WebGL
{
	public class GLTexture
	{
		private uint tex;

		internal GLTexture(int tex)
		{
			this.tex = (uint)tex;
		}

		internal GLTexture(uint tex)
		{
			this.tex = tex;
		}

		// int conversion
		public static implicit operator GLTexture(int t)
			=> new GLTexture(t);

		public static implicit operator int(GLTexture t)
			=> (int)(t?.tex ?? 0);

		// uint conversion
		public static implicit operator GLTexture(uint t)
			=> new GLTexture(t);

		public static implicit operator uint(GLTexture t)
			=> t?.tex ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + tex + ")";
	}
}
