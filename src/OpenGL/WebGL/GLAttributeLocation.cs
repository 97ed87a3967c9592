/*
 * Wraps a shader attribute location as an int with implicit int conversions; null converts to 0,
 * and IsValid treats negative values, as GL returns for missing attributes, as invalid.
 */
namespace Brivizo.OpenGL.WebGL
{
	public class GLAttributeLocation
	{
		private int location;

		internal GLAttributeLocation(int location)
		{
			this.location = location;
		}

		public static implicit operator GLAttributeLocation(int loc)
			=> new GLAttributeLocation(loc);

		public static implicit operator int(GLAttributeLocation loc)
			=> loc?.location ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + location + ")";

		public bool IsValid => location >= 0;
	}
}
