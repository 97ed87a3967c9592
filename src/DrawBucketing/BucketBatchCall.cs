using Brivizo.Vertices;
using Microsoft.Xna.Framework;

namespace Brivizo.DrawBucketing
{
	/// <summary>
	/// A sub-structure of a DrawBatch, containing a sub array of indexes as well as a reference
	/// to which IDrawCall it came from.
	/// 
	/// These sub arrays form batches where a single draw call may use sub elements, but you could theoretically
	/// draw MULTIPLE IDrawCalls in one batch, and this allows for that.
	/// </summary>
	public readonly struct BucketBatchCall
	{
		/// <summary>
		/// The offset in the index buffer for this batch call.
		/// 
		/// You usually want this to match the Index Count offset of the previous batch call
		/// </summary>
		public readonly int IndexOffset;

		/// <summary>
		/// The amount of indexes from the index offset to use
		/// </summary>
		public readonly int Elements;

		/// <summary>
		/// The bucket index/call index number from the bucket's call array
		/// </summary>
		public readonly int CallIndex;

		/// <summary>
		/// The index offset is in bytes, and elements is an index count. The call index refers to
		/// the bucket's call list.
		/// </summary>
		public BucketBatchCall(int indexOffset, int elements, int callIndex)
		{
			IndexOffset = indexOffset;
			Elements = elements;
			CallIndex = callIndex;
		}
	}
}
