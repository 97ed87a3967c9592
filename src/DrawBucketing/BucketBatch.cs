using System.Collections.Generic;
using Brivizo.Vertices;
using Microsoft.Xna.Framework;

namespace Brivizo.DrawBucketing
{
	/// <summary>
	/// A single "batch" from a DrawBucket, containing the data to use to draw the given calls
	/// </summary>
	public readonly struct BucketBatch
	{
		/// <summary>
		/// The VertexBufferData to use for this batch
		/// </summary>
		public readonly VertexBufferData VertexData;

		/// <summary>
		/// The IndexBufferData to use for this batch
		/// </summary>
		public readonly IndexBufferData IndexData;

		/// <summary>
		/// A list of Calls to make onto the given vertex and index data
		/// </summary>
		public readonly List<BucketBatchCall> Calls;

		/// <summary>
		/// The bucket reuses the buffers and the call list for every batch, so their contents are
		/// valid only until the next batch is produced.
		/// </summary>
		public BucketBatch(VertexBufferData vertexData, IndexBufferData indexData, List<BucketBatchCall> calls)
		{
			VertexData = vertexData;
			IndexData = indexData;
			Calls = calls;
		}
	}
}
