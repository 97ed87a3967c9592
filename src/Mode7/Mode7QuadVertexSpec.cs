using Brivizo.Vertices;

namespace Brivizo.Mode7
{
	/// <summary>
	/// Vertex layout of a Mode7 quad: inputPosition (3 floats), inputTexCoords (2), inputTexSource
	/// (4: the SubTexture's source rectangle x, y, width, height in 0..1 of its base texture, so a
	/// shader can repeat inside an atlas region) and inputColor (4).
	/// </summary>
	public class Mode7QuadVertexSpec : VertexSpec
	{
		public Mode7QuadVertexSpec()
		{
			AddElements(
				new VertexElement("inputPosition", Component.Float, 4, 3, false),
				new VertexElement("inputTexCoords", Component.Float, 4, 2, false),
				new VertexElement("inputTexSource", Component.Float, 4, 4, false),
				new VertexElement("inputColor", Component.Float, 4, 4, false)
			);
		}

		public void WriteVertex(VertexBufferData data, Vector3 position, Vector2 texCoords, SubTexture texture, HdrColor color)
		{
			Texture baseTexture = texture.BaseTexture;
			data.WriteSingle(
				(float)position.X, (float)position.Y, (float)position.Z,
				(float)texCoords.X, (float)texCoords.Y,
				(float)(texture.Source.Left / (double)baseTexture.Width), (float)(texture.Source.Top / (double)baseTexture.Height),
				(float)(texture.Source.Width / (double)baseTexture.Width), (float)(texture.Source.Height / (double)baseTexture.Height),
				color.R, color.G, color.B, color.A);
		}
	}
}
