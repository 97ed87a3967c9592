/*
 * Plain data holder for one horizon layer: a texture region plus a z-order, a vertical offset and
 * a parallax speed, with a constructor that wraps a whole Texture in a SubTexture.
 */
namespace Brivizo.Mode7
{
	public class HorizonTexture
	{
		#region Members

		public SubTexture Texture;
		public float ZOrder;
		public float ParallaxSpeed;
		public int VerticalOffset;

		#endregion

		#region Methods

		public HorizonTexture(Texture texture, float zOrder, int verticalOffset = 0, float parallaxSpeed = 0f)
			: this(new SubTexture(texture), zOrder, verticalOffset, parallaxSpeed) { }

		public HorizonTexture(SubTexture texture, float zOrder, int verticalOffset = 0, float parallaxSpeed = 0f)
		{
			this.Texture = texture;
			this.ZOrder = zOrder;
			this.ParallaxSpeed = parallaxSpeed;
			this.VerticalOffset = verticalOffset;
		}

		#endregion
	}
}
