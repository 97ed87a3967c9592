namespace Brivizo.Mode7
{
	/// <summary>
	/// How Mode7 draws its entities: through a SpriteBatch, opaque ones first and transparent ones
	/// back to front, or through a sorted DrawBucket.
	/// </summary>
	public enum EntityDrawMode
	{
		Transparency,
		Bucket
	}
}
