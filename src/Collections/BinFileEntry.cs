using System;
using Brivizo.Compression;

namespace Brivizo.Collections
{
	/// <summary>
	/// Represents an entry in a BinFile
	/// </summary>
	public class BinFileEntry
	{
		/// <summary>
		/// Cleared once the entry is decompressed; Data then falls back to decompressedData, so
		/// Offset and Size no longer index into it.
		/// </summary>
		private BinaryData data;

		/// <summary>
		/// Name of entry
		/// </summary>
		public readonly string Name;

		/// <summary>
		/// Byte offset in file
		/// </summary>
		public readonly int Offset;

		/// <summary>
		/// Byte size in file
		/// </summary>
		public readonly int Size;

		/// <summary>
		/// Whether the content is compressed
		/// </summary>
		public readonly bool Compressed;

		private BinaryData decompressedData;
		private bool decompressed;

		/// <summary>
		/// Data in the entry
		/// </summary>
		public BinaryData Data { get { return data ?? decompressedData; } }

		/// <summary>
		/// Whether the data is decompressed
		/// </summary>
		public bool Decompressed { get { return decompressed; } }

		/// <summary>
		/// Creates a new entry
		/// </summary>
		/// <param name="data">The actual content data</param>
		/// <param name="name">Name of this entry</param>
		/// <param name="offset">Offset in file</param>
		/// <param name="size">Size in file</param>
		/// <param name="compressed">Whether the data is compressed</param>
		public BinFileEntry(BinaryData data, string name, int offset, int size, bool compressed)
		{
			this.data = data;
			this.Name = name;
			this.Offset = offset;
			this.Size = size;
			this.Compressed = compressed;
		}

		/// <summary>
		/// Creates a new uncompressed entry
		/// </summary>
		/// <param name="data">The actual content data</param>
		/// <param name="name">Name of this entry</param>
		/// <param name="offset">Offset in file</param>
		/// <param name="size">Size in file</param>
		public BinFileEntry(BinaryData data, string name, int offset, int size)
			: this(data, name, offset, size, false)
		{
		}

		/// <summary>
		/// Reads the entry's data
		/// </summary>
		/// <returns>The file data</returns>
		public BinaryData Read()
		{
			// Compressed entries are inflated on first read and cached. Uncompressed ones return a
			// slice when the entry covers only part of Data; Offset 0 with Size 100 in a 100-byte
			// buffer returns Data itself.
			if (Compressed)
			{
				if (!decompressed)
					Decompress();
				return decompressedData;
			}
			else if (Offset != 0 || Size != Data.Length)
				return Data.Slice(Offset, Size);
			else
				return Data;
		}

		/// <summary>
		/// Begins a resumable inflation
		/// </summary>
		/// <returns>Resumable operation</returns>
		public Resumable<GZip> CreateDecompressor()
		{
			// A decompressor can only start while the packed bytes are still held.
			if (decompressed)
				throw new BinFileDecompressionException("BinFileEntry was already decompressed");
			var decomp = GZip.BeginInflate(Data, Offset, Size);
			// On completion the inflated result replaces the packed data, as Decompress does
			// synchronously.
			decomp.OnFinish += FinishedDecompressing;
			return decomp;
		}

		private void FinishedDecompressing(Resumable<GZip> decompressor)
		{
			decompressedData = decompressor.Value.Result;
			decompressed = true;
			data = null;
		}

		/// <summary>
		/// Decompresses the content of the entry if it's compressed
		/// </summary>
		public void Decompress()
		{
			// Repeat calls are no-ops.
			if (decompressed || !Compressed)
				return;
			decompressedData = GZip.Inflate(Data, Offset, Size);
			decompressed = true;
			data = null;
		}

		/// <summary>
		/// Gets a string representation of this entry
		/// </summary>
		/// <returns>A string representation of this entry</returns>
		public override string ToString()
		{
			if (Compressed)
				if (Decompressed)
					return String.Format("[{0}: {1}, size: {2}, uncompressed]", base.ToString(), Name, Data.Length);
				else
					return String.Format("[{0}: {1}, offset: {2}, size: {3}, compressed]", base.ToString(), Name, Offset, Size);
			else
				return String.Format("[{0}: {1}, offset: {2}, size: {3}]", base.ToString(), Name, Offset, Size);
		}
	}
}
