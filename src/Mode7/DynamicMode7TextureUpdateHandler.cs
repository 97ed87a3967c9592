namespace Brivizo.Mode7
{
	/// <summary>
	/// Raised by DynamicMode7Texture.Update to redraw the layer's render target.
	/// </summary>
	public delegate void DynamicMode7TextureUpdateHandler(Mode7 mode7);
}
