using System;
using Brivizo.Collections;

namespace Brivizo.Vertices
{
	/// <summary>
	/// CPU-side index list of 16 or 32 bit indices, written from Offset onwards. Offset and Length
	/// count indices; the Byte properties count bytes.
	/// </summary>
	public class IndexBufferData
	{
		private IndexBufferType type;
		private UShortArray shorts;
		private UIntArray ints;

		/// <summary>
		/// Where the next index is written.
		/// </summary>
		public int Offset;

		/// <summary>
		/// Room for count indices of the given width.
		/// </summary>
		public IndexBufferData(IndexBufferType type, int count)
		{
			this.type = type;
			if (type == IndexBufferType.UInt16)
				shorts = new UShortArray(count);
			else
				ints = new UIntArray(count);
		}

		/// <summary>
		/// Grows the list, keeping what was written.
		/// </summary>
		public void Resize(int count)
		{
			if (count < Length)
				throw new NotImplementedException("Cannot size down IndexBufferData");

			if (type == IndexBufferType.UInt16)
				shorts.Resize(count, true);
			else
				ints.Resize(count, true);
		}

		/// <summary>
		/// Writes six indices (two triangles) at Offset.
		/// </summary>
		public void Write(int i0, int i1, int i2, int i3, int i4, int i5)
		{
			if (Offset + 6 > Length)
				throw new ArgumentOutOfRangeException("Cannot write beyond the end of IndexBufferData, use Resize to increase size.");

			if (type == IndexBufferType.UInt16)
			{
				shorts[Offset++] = (ushort)i0;
				shorts[Offset++] = (ushort)i1;
				shorts[Offset++] = (ushort)i2;
				shorts[Offset++] = (ushort)i3;
				shorts[Offset++] = (ushort)i4;
				shorts[Offset++] = (ushort)i5;
			}
			else
			{
				ints[Offset++] = (uint)i0;
				ints[Offset++] = (uint)i1;
				ints[Offset++] = (uint)i2;
				ints[Offset++] = (uint)i3;
				ints[Offset++] = (uint)i4;
				ints[Offset++] = (uint)i5;
			}
		}

		/// <summary>
		/// Index width.
		/// </summary>
		public IndexBufferType Type { get { return type; } }

		/// <summary>
		/// The indices as a UShortArray (UInt16) or UIntArray (UInt32).
		/// </summary>
		public TypedArray Data { get { return type == IndexBufferType.UInt16 ? shorts : ints; } }

		/// <summary>
		/// The 16 bit indices, or null.
		/// </summary>
		public UShortArray Shorts { get { return shorts; } }

		/// <summary>
		/// The 32 bit indices, or null.
		/// </summary>
		public UIntArray Ints { get { return ints; } }

		/// <summary>
		/// Capacity in indices.
		/// </summary>
		public int Length { get { return Data.Length; } }

		/// <summary>
		/// Capacity in bytes.
		/// </summary>
		public int ByteLength { get { return Data.ByteLength; } }

		/// <summary>
		/// Offset in bytes.
		/// </summary>
		public int ByteOffset { get { return Offset * (type == IndexBufferType.UInt16 ? 2 : 4); } }

		/// <summary>
		/// How many vertices the indices can address.
		/// </summary>
		public int MaxVertices { get { return type == IndexBufferType.UInt16 ? ushort.MaxValue + 1 : int.MaxValue; } }
	}
}
