/*
 * Wraps a GL shader name as a uint with implicit int and uint conversions; null converts to 0.
 */
namespace Brivizo.OpenGL.WebGL
{
	public class GLShader
	{
		private uint shader;

		internal GLShader(uint shader)
		{
			this.shader = shader;
		}

		// int conversion
		public static implicit operator GLShader(int s)
			=> new GLShader((uint)s);

		public static implicit operator int(GLShader s)
			=> (int)(s?.shader ?? 0);
		// uint conversion
		public static implicit operator GLShader(uint s)
			=> new GLShader(s);

		public static implicit operator uint(GLShader s)
			=> s?.shader ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + shader + ")";
	}
}
