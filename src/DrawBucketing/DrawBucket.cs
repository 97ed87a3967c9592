/*
 * Collects draw calls and draws them in batches that share one vertex layout and one index type.
 * Enumerating GetBatches walks the call list in order and writes consecutive compatible calls into
 * shared CPU-side vertex and index arrays. Runs that CanMergeWith joins become single
 * BucketBatchCall ranges. Draw uploads each batch to one of two GL buffer pairs, issues
 * DrawElements for each range through the call that closed it, and moves to the other pair after
 * an upload. The arrays and the range list are reused, so a batch is valid only until the
 * enumerator moves on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brivizo.OpenGL.WebGL;
using Brivizo.Vertices;
using Microsoft.Xna.Framework;

namespace Brivizo.DrawBucketing
{
	/// <summary>
	/// A bucket of draw calls to draw on the GPU.
	/// This supports automatic batching of calls together on identical vertex declaration + index components,
	/// automatically combining automatically when possible and otherwise creating seperate draw batches as necessary
	/// 
	/// You can access the batches it assumes using GetBatches(), either by iterating the returned list or just never for .. in'ing the batches
	/// </summary>
	public class DrawBucket : IEnumerable<IDrawCall>, System.IDisposable
	{
		#region Fields
		/// <summary>
		/// Number of GL vertex/index buffer pairs that Draw rotates through.
		/// </summary>
		private const int bufferCount = 2;
		private const int defaultBufferSize = 1024;
		/// <summary>
		/// Initial element count of the CPU-side vertex array and the 32-bit index array; the
		/// 16-bit index array starts at twice this.
		/// </summary>
		private const int initialDataSize = 256;
		private const int arrayBuffer = GL.ARRAY_BUFFER;
		private const int elementArrayBuffer = GL.ELEMENT_ARRAY_BUFFER;

		private List<IDrawCall> calls;
		private VertexBufferData vertexData;
		private IndexBufferData indexDataUInt, indexDataUShort;

		public BufferUsage BufferUsage;
		private GLBuffer[] vertexBuffers;
		private GLBuffer[] indexBuffers;

		/// <summary>
		/// Size in bytes of every GL buffer of each kind; it only grows, by doubling in
		/// ResizeGLBuffers.
		/// </summary>
		private int maxVertexBufferSize = defaultBufferSize;
		private int maxIndexBufferSize = defaultBufferSize;

		private int curBuffer;
		private List<BucketBatchCall> drawCalls;

		private GraphicsDevice graphicsDevice;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates the GL buffers and allocates their storage, so a GL context must be current; the
		/// current GraphicsDevice is kept for the finalizer.
		/// </summary>
		protected DrawBucket(List<IDrawCall> calls)
		{
			this.calls = calls;
			vertexData = new VertexBufferData(initialDataSize);
			indexDataUInt = new IndexBufferData(IndexBufferType.UInt32, initialDataSize);
			indexDataUShort = new IndexBufferData(IndexBufferType.UInt16, initialDataSize * 2);

			BufferUsage = BufferUsage.Stream;
			vertexBuffers = new GLBuffer[bufferCount];
			indexBuffers = new GLBuffer[bufferCount];

			for (int i = 0; i < bufferCount; i++)
			{
				vertexBuffers[i] = GL.CreateBuffer();
				indexBuffers[i] = GL.CreateBuffer();
			}

			InitGLBuffers();
			drawCalls = new List<BucketBatchCall>(128);
			graphicsDevice = GraphicsDevice.Current;
		}

		public DrawBucket()
			: this(new List<IDrawCall>())
		{ }

		public DrawBucket(int capacity)
			: this(new List<IDrawCall>(capacity))
		{ }
		#endregion
		#region Methods
		public void Add(IDrawCall item)
		{
			calls.Add(item);
		}

		public void Clear()
		{
			calls.Clear();
		}

		/// <summary>
		/// Uses the default comparer, which for DrawCall64 orders by key and throws on any other
		/// call type. Batching only merges neighbours, so this order decides how many batches and
		/// ranges result.
		/// </summary>
		public void Sort()
		{
			calls.Sort();
		}

		/// <summary>
		/// Doubles each CPU array until the call's data fits past the current offset, then lets the
		/// call write itself with vertex base vertices. Example: offset 200, 100 components and
		/// length 256 give 300 &gt;= 256, so the array grows to 512.
		/// </summary>
		protected virtual void SetData(IDrawCall call, IndexBufferData indexData, int vertices)
		{
			while (vertexData.Offset + call.VertexComponents >= vertexData.Length)
			{
				vertexData.Resize(vertexData.Length * 2);
			}
			while (indexData.Offset + call.IndexCount >= indexData.Length)
			{
				indexData.Resize(indexData.Length * 2);
			}
			call.SetData(vertexData, indexData, vertices);
		}
		#endregion
		#region Drawing

		public BatchCollection GetBatches()
		{
			return new BatchCollection(this);
		}

		private void InitGLBuffers()
		{
			// Initialize Vertex Buffers
			for (int index = 0; index < bufferCount; index++)
			{
				GL.BindBuffer(arrayBuffer, vertexBuffers[index]);
				GL.BufferDataNull(arrayBuffer, maxVertexBufferSize, (int)BufferUsage);
			}

			// Initialize Index Buffers
			for (int index = 0; index < bufferCount; index++)
			{
				GL.BindBuffer(elementArrayBuffer, indexBuffers[index]);
				GL.BufferDataNull(elementArrayBuffer, maxIndexBufferSize, (int)BufferUsage);
			}
		}

		/// <summary>
		/// Doubles the byte size until it covers the request, so 3000 bytes from 1024 gives 2048
		/// and then 4096. It then reallocates every buffer of that kind without data, which
		/// discards their contents.
		/// </summary>
		private void ResizeGLBuffers(int vertexSize, int indexSize)
		{
			if (vertexSize > maxVertexBufferSize)
			{
				while (vertexSize > maxVertexBufferSize)
				{
					maxVertexBufferSize *= 2;
				}

				for (int index = 0; index < bufferCount; index++)
				{
					GL.BindBuffer(arrayBuffer, vertexBuffers[index]);
					GL.BufferDataNull(arrayBuffer, maxVertexBufferSize, (int)BufferUsage);
				}

				System.Console.WriteLine("Bucket vertex buffer size: " + maxVertexBufferSize);
			}

			if (indexSize > maxIndexBufferSize)
			{
				while (indexSize > maxIndexBufferSize)
				{
					maxIndexBufferSize *= 2;
				}

				for (int index = 0; index < bufferCount; index++)
				{
					GL.BindBuffer(elementArrayBuffer, indexBuffers[index]);
					GL.BufferDataNull(elementArrayBuffer, maxIndexBufferSize, (int)BufferUsage);
				}

				System.Console.WriteLine("Bucket index buffer size: " + maxIndexBufferSize);
			}
		}

		public void SwapBuffers()
		{
			curBuffer++;
			if (curBuffer >= bufferCount)
			{
				curBuffer = 0;
			}
		}

		public virtual void Draw()
		{
			// Blend state is read here and restored after all batches, so blend changes made by
			// the calls do not outlast Draw.
			int rgbSrc = GL.GetParameter(GLGetParameterInt.BLEND_SRC_RGB);
			int rgbDst = GL.GetParameter(GLGetParameterInt.BLEND_DST_RGB);
			int alphaSrc = GL.GetParameter(GLGetParameterInt.BLEND_SRC_ALPHA);
			int alphaDst = GL.GetParameter(GLGetParameterInt.BLEND_DST_ALPHA);
			int eqRGB = GL.GetParameter(GLGetParameterInt.BLEND_EQUATION_RGB);
			int eqAlpha = GL.GetParameter(GLGetParameterInt.BLEND_EQUATION_ALPHA);

			BatchCount = 0;
			DrawCallCount = 0;

			foreach (BucketBatch batch in GetBatches())
			{
				bool changesMade = false;
				// Uploads only when the batch wrote both vertex and index bytes. The GL buffers
				// are sized from the CPU arrays' full byte capacity, so the written bytes fit at
				// offset 0.
				if (batch.VertexData.ByteOffset > 0 && batch.IndexData.ByteOffset > 0)
				{
					ResizeGLBuffers(batch.VertexData.ByteLength, batch.IndexData.ByteLength);

					GL.BindBuffer(arrayBuffer, CurrentVertexBuffer);
					GL.BufferSubData(arrayBuffer, 0, batch.VertexData.ByteOffset, batch.VertexData);

					GL.BindBuffer(elementArrayBuffer, CurrentIndexBuffer);
					GL.BufferSubData(elementArrayBuffer, 0, batch.IndexData.ByteOffset, batch.IndexData);

					changesMade = true;
				}

				foreach (BucketBatchCall call in batch.Calls)
				{
					// IndexOffset is a byte offset into the index buffer, and the call at
					// CallIndex is the last one of its merged run.
					calls[call.CallIndex].DrawElements(call.Elements, call.IndexOffset);
					DrawCallCount += 1;
				}

				// Only a batch that uploaded moves to the other buffer pair, so the next upload
				// goes to buffers other than the ones just drawn from.
				if (changesMade)
				{
					SwapBuffers();
				}

				BatchCount += 1;
			}

			GL.BlendFuncSeparate(rgbSrc, rgbDst, alphaSrc, alphaDst);
			GL.BlendEquationSeparate(eqRGB, eqAlpha);
		}

		#endregion

		#region Properties

		public readonly struct BatchCollection : IEnumerable<BucketBatch>
		{
			readonly DrawBucket bucket;
			public BatchCollection(DrawBucket bucket)
			{
				this.bucket = bucket;
			}

			public BatchEnumerator GetEnumerator()
			{
				return new BatchEnumerator(bucket);
			}

			IEnumerator<BucketBatch> IEnumerable<BucketBatch>.GetEnumerator()
			{
				return GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// Mutable struct; i is the index of the next call to place.
		/// </summary>
		public struct BatchEnumerator : IEnumerator<BucketBatch>
		{
			private DrawBucket bucket;
			private BucketBatch current;
			private int i;

			public BatchEnumerator(DrawBucket bucket)
			{
				this.bucket = bucket;
				current = default;
				this.i = 0;
			}

			public bool MoveNext()
			{
				// This list is the one the previous batch returned, so that batch's Calls empty
				// here; the array offsets reset below reuse storage the same way.
				bucket.drawCalls.Clear();

				if (i < bucket.calls.Count)
				{
					int indexCount = 0;
					int offset = 0;
					int vertices = 0;

					bucket.vertexData.Offset = 0;
					bucket.indexDataUInt.Offset = 0;
					bucket.indexDataUShort.Offset = 0;
					// The first call's index type picks the index array for the whole batch.
					IndexBufferData indexData = bucket.calls[i].IndexType == IndexBufferType.UInt16 ? bucket.indexDataUShort : bucket.indexDataUInt;

					while (i < bucket.calls.Count)
					{
						IDrawCall call = bucket.calls[i];

						if (call.IndexType != indexData.Type)
						{
							break;
						}

						// Ends the batch when this call would exceed the vertices the index type
						// can address; a call that exceeds it alone throws, since it can never
						// fit.
						if (vertices + call.VertexCount > indexData.MaxVertices)
						{
							if (vertices == 0)
							{
								throw new System.OverflowException($"IDrawCall contained {call.VertexCount} vertices but has an index buffer which holds at most {indexData.MaxVertices}.");
							}

							break;
						}

						bucket.SetData(call, indexData, vertices);
						vertices += call.VertexCount;
						indexCount += call.IndexCount;

						// Closes the run unless this call merges with the next. Example: A merges
						// with B and B not with C gives (0, A+B indices, at B), then (bytes after
						// B, C indices, at C).
						if (!(i < bucket.calls.Count - 1 && call.CanMergeWith(bucket.calls[i + 1])))
						{
							bucket.drawCalls.Add(new BucketBatchCall(offset, indexCount, i));
							indexCount = 0;
							offset = indexData.ByteOffset;
						}

						i++;
						// A batch keeps one vertex layout, so a different VertexSpec ends it.
						if (i < bucket.calls.Count && call.VertexSpec != bucket.calls[i].VertexSpec)
						{
							break;
						}
					}
					// A batch that ended inside a merged run still draws that run.
					if (indexCount > 0) bucket.drawCalls.Add(new BucketBatchCall(offset, indexCount, i - 1));

					this.current = new BucketBatch(bucket.vertexData, indexData, bucket.drawCalls);

					return true;
				}

				current = default;
				return false;
			}


			public BucketBatch Current => current;

			object IEnumerator.Current => Current;

			public void Dispose()
			{
				/* nothing to dispose right now, maybe in the future tho */
			}

			public void Reset()
			{
				throw new System.NotSupportedException();
			}
		}

		public IDrawCall this[int index]
		{
			get { return calls[index]; }
			set { calls[index] = value; }
		}

		/// <summary>
		/// Both counters reset at the start of each Draw.
		/// </summary>
		public int BatchCount { get; protected set; }

		public int DrawCallCount { get; protected set; }

		#endregion

		/// <summary>
		/// Returns the list's struct enumerator, so foreach over the bucket does not allocate.
		/// </summary>
		public List<IDrawCall>.Enumerator GetEnumerator()
		{
			return calls.GetEnumerator();
		}

		IEnumerator<IDrawCall> IEnumerable<IDrawCall>.GetEnumerator()
		{
			return calls.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return calls.GetEnumerator();
		}

		#region Dispose

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		bool disposed;

		/// <summary>
		/// Deletes the GL buffers only on the Dispose path; repeat calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					GL.DeleteBuffers(vertexBuffers);
					GL.DeleteBuffers(indexBuffers);
				}

				disposed = true;
			}
		}

		/// <summary>
		/// Dispose(false) deletes nothing, so the buffer handles are handed to the device captured
		/// at construction.
		/// </summary>
		~DrawBucket()
		{
			Dispose(false);
			graphicsDevice.Finalize(vertexBuffers.ToArray());
			graphicsDevice.Finalize(indexBuffers.ToArray());
		}
		#endregion

		#region Accessors
		/// <summary>
		/// The buffer Draw uploads into; SwapBuffers cycles curBuffer 0, 1, 0.
		/// </summary>
		public GLBuffer CurrentVertexBuffer { get { return vertexBuffers[curBuffer]; } }

		public GLBuffer CurrentIndexBuffer { get { return indexBuffers[curBuffer]; } }

		public int Count { get { return calls.Count; } }
		#endregion
	}
}
