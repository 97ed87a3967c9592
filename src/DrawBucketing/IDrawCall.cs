using System;
using Brivizo.Vertices;

namespace Brivizo.DrawBucketing
{
	/// <summary>
	/// One sortable draw in a DrawBucket: it writes its vertices and indices into the batch data and
	/// draws a range of the uploaded indices.
	/// </summary>
	public interface IDrawCall : IComparable<IDrawCall>
	{
		/// <summary>
		/// Whether the next call can be drawn together with this one in one DrawElements.
		/// </summary>
		bool CanMergeWith(IDrawCall next);

		/// <summary>
		/// Draws elements indices starting at indexOffsetBytes in the bound index buffer.
		/// </summary>
		void DrawElements(int elements, int indexOffsetBytes);

		/// <summary>
		/// Writes the vertices at vertex.Offset and the indices, based at vertexIndex, at
		/// index.Offset.
		/// </summary>
		void SetData(VertexBufferData vertex, IndexBufferData index, int vertexIndex);

		/// <summary>
		/// Vertex data slots (4 bytes each) this call writes.
		/// </summary>
		int VertexComponents { get; }

		IndexBufferType IndexType { get; }

		int VertexCount { get; }

		int IndexCount { get; }

		VertexSpec VertexSpec { get; }
	}
}
