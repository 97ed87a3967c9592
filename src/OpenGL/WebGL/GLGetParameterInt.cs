namespace Brivizo.OpenGL.WebGL
{
	/// <summary>
	/// Integer state queried through GL.GetParameter; the values are GL's.
	/// </summary>
	public enum GLGetParameterInt
	{
		CULL_FACE_MODE = 0x0B45,
		MAX_TEXTURE_SIZE = 0x0D33,
		BLEND_EQUATION_RGB = 0x8009,
		BLEND_DST_RGB = 0x80C8,
		BLEND_SRC_RGB = 0x80C9,
		BLEND_DST_ALPHA = 0x80CA,
		BLEND_SRC_ALPHA = 0x80CB,
		BLEND_EQUATION_ALPHA = 0x883D
	}
}
