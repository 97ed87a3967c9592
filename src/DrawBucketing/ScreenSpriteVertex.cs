/*
 * Defines the sprite vertex layout, position (3 floats), texture coordinates (2), color (4) and
 * rotation (3), and writes one vertex straight into a vertex buffer's bytes. The writer fills the
 * fields in that order, skips each element's padding, and advances the buffer's Offset by one
 * vertex so consecutive calls append.
 */
using System;
using Brivizo.Vertices;

namespace Brivizo.DrawBucketing
{
	public class ScreenSpriteVertex : VertexSpec
	{
		public ScreenSpriteVertex()
		{
			AddElements(
				new VertexElement("inputPosition", Component.Float, 4, 3, false),
				new VertexElement("inputTexCoords", Component.Float, 4, 2, false),
				new VertexElement("inputColor", Component.Float, 4, 4, false),
				new VertexElement("inputRotation", Component.Float, 4, 3, false)
			);
		}

		public unsafe void WriteVertex(VertexBufferData data, Vector3 position, Vector2 texCoords, HdrColor color, Vector3 rot)
		{
			if (data.Offset + components > data.Length)
			{
				throw new ArgumentOutOfRangeException("Could not write vertex: Index was outside the bounds of the array.");
			}
			int element = 0;
			fixed (byte* bytes = (byte[])data)
			{
				// Offset counts 4-byte floats, hence times 4 for the byte position; the fixed
				// block pins the array while writing through the pointer.
				byte* ptr = bytes + data.Offset * 4;
				*(float*)ptr = (float)position.X;
				ptr += 4;
				*(float*)ptr = (float)position.Y;
				ptr += 4;
				*(float*)ptr = (float)position.Z;
				ptr += 4 + Elements[element].Padding;
				element++;

				*(float*)ptr = (float)texCoords.X;
				ptr += 4;
				*(float*)ptr = (float)texCoords.Y;
				ptr += 4 + Elements[element].Padding;
				element++;

				*(float*)ptr = color.R;
				ptr += 4;
				*(float*)ptr = color.G;
				ptr += 4;
				*(float*)ptr = color.B;
				ptr += 4;
				*(float*)ptr = color.A;
				ptr += 4 + Elements[element].Padding;
				element++;

				*(float*)ptr = (float)rot.X;
				ptr += 4;
				*(float*)ptr = (float)rot.Y;
				ptr += 4;
				*(float*)ptr = (float)rot.Z;
				ptr += 4;
				ptr += Elements[element].Padding;
				element++;
			}
			data.Offset += components;
		}

		public void WriteVertex(VertexBufferData data, int vertexIndex, Vector3 position, Vector2 texCoords, HdrColor color, Vector3 rot)
		{
			// A negative vertexIndex keeps the current offset; otherwise e.g. vertexIndex 3 starts
			// at 3 * size.
			if (vertexIndex >= 0)
			{
				data.Offset = vertexIndex * size;
			}
			WriteVertex(data, position, texCoords, color, rot);
		}
	}
}
