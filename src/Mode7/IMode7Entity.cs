using Brivizo.DrawBucketing;

namespace Brivizo.Mode7
{
	/// <summary>
	/// Something standing on a Mode7 ground, drawn by the game at its projected screen position.
	/// </summary>
	public interface IMode7Entity
	{
		/// <summary>
		/// World position, in unscaled world units.
		/// </summary>
		Vector3 Position { get; }

		/// <summary>
		/// Transparent entities are drawn after the opaque ones, back to front.
		/// </summary>
		bool Transparent { get; }

		/// <summary>
		/// Draws the entity with a SpriteBatch (EntityDrawMode.Transparency). screenPosition holds
		/// the screen x and y in pixels, the normalized depth and the size factor (see
		/// Mode7.TransformPosition).
		/// </summary>
		void RenderMode7(SpriteBatch batch, Vector3 cameraPosition, Vector3 cameraLookAt, Vector4 screenPosition, HdrColor fogColor);

		/// <summary>
		/// Adds the entity's draw calls to a DrawBucket (EntityDrawMode.Bucket).
		/// </summary>
		void RenderMode7(DrawBucket bucket, Vector3 cameraPosition, Vector3 cameraLookAt, Vector4 screenPosition, HdrColor fogColor);
	}
}
