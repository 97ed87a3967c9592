namespace Brivizo.DrawBucketing
{
	/// <summary>
	/// How a draw call blends: Opaque and AlphaBlend use premultiplied alpha, Add adds, Multiply
	/// multiplies with the destination.
	/// </summary>
	public enum OpacityType
	{
		Opaque,
		AlphaBlend,
		Add,
		Multiply
	}
}
