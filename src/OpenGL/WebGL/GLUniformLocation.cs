/*
 * Wraps a uniform location as an int with implicit int conversions; null converts to 0, and
 * IsValid treats negative values, as GL returns for unknown uniforms, as invalid.
 */
namespace Brivizo.OpenGL.WebGL
{
	public class GLUniformLocation
	{
		private int location;

		internal GLUniformLocation(int location)
		{
			this.location = location;
		}

		public static implicit operator GLUniformLocation(int loc)
			=> new GLUniformLocation(loc);

		public static implicit operator int(GLUniformLocation loc)
			=> loc?.location ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + location + ")";

		public bool IsValid => location >= 0;
	}
}
