using Brivizo.OpenGL.WebGL;

namespace Brivizo.DotNet
{
	/// <summary>
	/// The GL_-prefixed spelling of a few GL constants.
	/// </summary>
	public static class GLenum
	{
		public const int GL_TEXTURE_2D = GL.TEXTURE_2D;
		public const int GL_LUMINANCE = GL.LUMINANCE;
		public const int GL_UNSIGNED_BYTE = GL.UNSIGNED_BYTE;
	}
}
