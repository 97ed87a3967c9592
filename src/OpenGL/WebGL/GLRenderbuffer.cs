/*
 * Wraps a GL renderbuffer name as a uint with implicit int and uint conversions; null converts to
 * 0, and a negative int is cast unchecked, so -1 becomes 4294967295.
 */
namespace Brivizo.OpenGL.WebGL
{
	public class GLRenderbuffer
	{
		private uint renderbuffer;

		internal GLRenderbuffer(int renderbuffer)
		{
			this.renderbuffer = (uint)renderbuffer;
		}

		internal GLRenderbuffer(uint renderbuffer)
		{
			this.renderbuffer = renderbuffer;
		}

		// int conversion
		public static implicit operator GLRenderbuffer(int t)
			=> new GLRenderbuffer(t);

		public static implicit operator int(GLRenderbuffer t)
			=> (int)(t?.renderbuffer ?? 0);

		// uint conversion
		public static implicit operator GLRenderbuffer(uint t)
			=> new GLRenderbuffer(t);

		public static implicit operator uint(GLRenderbuffer t)
			=> t?.renderbuffer ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + renderbuffer + ")";
	}
}
