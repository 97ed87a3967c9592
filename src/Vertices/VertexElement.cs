/*
 * Describes one vertex attribute and rounds its byte size up to a multiple of 4, recording the
 * padding added; Offset and Stride are left for a VertexSpec to fill.
 */
using System;

namespace Brivizo.Vertices
{
	public class VertexElement
	{
		public readonly string Attribute;
		public readonly Component Type;
		public readonly int Size;
		public readonly int Padding;
		public readonly int ComponentSize;
		public readonly int ComponentCount;
		public readonly bool IsNormalized;

		public int Offset;
		public int Stride;

		public VertexElement(
			string name,
			Component type,
			int componentSize,
			int componentCount,
			bool normalized)
		{
			Attribute = name;
			Type = type;
			ComponentSize = componentSize;
			ComponentCount = componentCount;
			IsNormalized = normalized;

			// For example, three 1-byte components give size 3 and mod 3, so Padding is 1 and Size
			// is 4.
			int size = ComponentCount * ComponentSize;
			int mod = size % 4;
			Padding = mod != 0 ? 4 - mod : 0;
			Size = size + Padding;
		}
	}
}
