/*
 * Groups several draw calls so they fill one stretch of vertex and index data and go out as a
 * single draw. Merge and sort decisions and the draw itself are delegated to the first call added,
 * while Add sums the vertex, index and component counts of all calls. SetData lays the calls out
 * back to back, and Clear resets the batch for reuse.
 */
using Brivizo.Vertices;
using System;
using System.Collections.Generic;

namespace Brivizo.DrawBucketing
{
	public class CallBatch : IDrawCall
	{
		private List<IDrawCall> calls;
		int vertexComponents;
		int vertexCount;
		int indexCount;
		IndexBufferType indexType;
		VertexSpec vertexSpec;
		private int maxVertices = 1024;


		public CallBatch()
		{
			this.calls = new List<IDrawCall>();
		}


		/*
		 * CanMergeWith
		 * -> Check whether a call coming next can be merged into (queued for drawing in this batch).
		 */
		public bool CanMergeWith(IDrawCall next)
		{
			// An empty batch has no first call to stand for it, so it never merges.
			if (this.calls.Count == 0)
			{
				return false;
			}
			else if (next is CallBatch b)
			{
				if (b.calls.Count == 0)
				{
					return false;
				}
				// Another batch is judged by its own first call.
				return this.calls[0].CanMergeWith(b.calls[0]);
			}
			return this.calls[0].CanMergeWith(next);
		}


		public int CompareTo(IDrawCall other)
		{
			if (this.calls.Count == 0)
			{
				return 0;
			}
			else if (other is CallBatch b)
			{
				if (b.calls.Count == 0)
				{
					return 0;
				}
				return this.calls[0].CompareTo(b.calls[0]);
			}
			return this.calls[0].CompareTo(other);
		}


		public void DrawElements(int elements, int indexOffsetBytes)
		{
			if (this.calls.Count == 0)
			{
				return;
			}
			// One draw covers every merged call but uses only the first call's state.
			this.calls[0].DrawElements(elements, indexOffsetBytes);
		}


		public void SetData(VertexBufferData vertex, IndexBufferData index, int vertexIndex)
		{
			for (int i = 0; i < this.calls.Count; i++)
			{
				this.calls[i].SetData(vertex, index, vertexIndex);
				// Each call's vertices follow the previous call's; e.g. three sprites of 4
				// vertices starting at 0 get 0, 4 and 8.
				vertexIndex += this.calls[i].VertexCount;
			}
		}


		public void Add(IDrawCall call)
		{
			if (this.calls.Count == 0)
			{
				// Allow addition of base call candidate to determine batching threshhold
				this.maxVertices = this.indexType == IndexBufferType.UInt16 ? ushort.MaxValue : int.MaxValue;
				this.indexType = call.IndexType;
				this.vertexSpec = call.VertexSpec;
			}
			this.calls.Add(call);
			this.vertexComponents += call.VertexComponents;
			this.vertexCount += call.VertexCount;
			this.indexCount += call.IndexCount;
		}

		public void Clear()
		{
			this.calls.Clear();
			this.vertexComponents = 0;
			this.vertexCount = 0;
			this.indexCount = 0;
			this.maxVertices = 1024;
			this.indexType = IndexBufferType.UInt16;
			this.vertexSpec = null;
		}


		public int VertexComponents { get => this.vertexComponents; }
		public int VertexCount { get => this.vertexCount; }
		public int IndexCount { get => this.indexCount; }
		public IndexBufferType IndexType { get => this.indexType; }
		public VertexSpec VertexSpec { get => this.vertexSpec; }
	}
}
