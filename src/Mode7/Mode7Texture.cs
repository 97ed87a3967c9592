namespace Brivizo.Mode7
{
	/// <summary>
	/// A ground layer of a Mode7 view. Layers are drawn in ascending ZOrder; Offset shifts the
	/// texture on the ground (shader uniform "offset"), and Repeats tiles it.
	/// </summary>
	public class Mode7Texture
	{
		public SubTexture Texture;
		public float ZOrder;
		public Vector2 Offset;
		public bool Repeats;

		public Mode7Texture(SubTexture texture, float zOrder, Vector2 offset, bool repeats)
		{
			this.Texture = texture;
			this.ZOrder = zOrder;
			this.Offset = offset;
			this.Repeats = repeats;
		}

		/// <summary>
		/// Called by Mode7.Draw right before this layer is drawn. Does nothing here.
		/// </summary>
		public virtual void _BeginRender(GraphicsDevice device, Mode7 mode7)
		{
		}

		/// <summary>
		/// Called by Mode7.Draw right after this layer is drawn. Does nothing here.
		/// </summary>
		public virtual void _EndRender(GraphicsDevice device, Mode7 mode7)
		{
		}
	}
}
