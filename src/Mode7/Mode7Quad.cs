namespace Brivizo.Mode7
{
	/// <summary>
	/// A textured 3D quad (wall, beam...) drawn by Mode7 with its quad effect. The corners go around
	/// the quad in order; UVs are in units of the SubTexture, so 1 spans it once and more repeats
	/// it.
	/// </summary>
	public class Mode7Quad
	{
		public Vector3 P0, P1, P2, P3;
		public Vector2 UV0, UV1, UV2, UV3;
		public SubTexture Texture;
	}
}
