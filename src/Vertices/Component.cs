using Brivizo.OpenGL.WebGL;

namespace Brivizo.Vertices
{
	/// <summary>
	/// Component type of a vertex element; the values are GL's data types.
	/// </summary>
	public enum Component
	{
		Float = GL.FLOAT
	}
}
