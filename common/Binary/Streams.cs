using System;
using System.IO;

namespace Brivizo
{
    /// <summary>
    /// A stream read in blocks of <see cref="BinaryData"/>.
    /// </summary>
    public interface IBinaryStream : IDisposable
    {
        /// <summary>
        /// Reads up to count bytes into the block at offset; returns the number read.
        /// </summary>
        int ReadBinary(BinaryData buffer, int offset, int count);

        /// <summary>
        /// Moves the position.
        /// </summary>
        void SeekTo(int offset, SeekOrigin origin);

        /// <summary>
        /// The position.
        /// </summary>
        int Location { get; }
    }

    /// <summary>
    /// A memory stream over <see cref="BinaryData"/>.
    /// </summary>
    public class BinaryStream : MemoryStream, IBinaryStream
    {
        /// <summary>
        /// An empty stream that grows as it is written.
        /// </summary>
        public BinaryStream()
        { }

        /// <summary>
        /// A stream over the block's bytes (not copied), writable in place.
        /// </summary>
        public BinaryStream(BinaryData data)
            : this(data, true)
        { }

        /// <summary>
        /// A stream over the block's bytes (not copied).
        /// </summary>
        public BinaryStream(BinaryData data, bool writable)
            : base(((IBinaryDataDotNet)data).Data, writable)
        { }

        /// <inheritdoc/>
        public int ReadBinary(BinaryData buffer, int offset, int count)
        {
            return Read(((IBinaryDataDotNet)buffer).Data, offset, count);
        }

        /// <inheritdoc/>
        public void SeekTo(int offset, SeekOrigin origin)
        {
            Seek(offset, origin);
        }

        /// <inheritdoc/>
        public int Location => (int)Position;

        /// <summary>
        /// The bytes written so far, as a new block.
        /// </summary>
        public BinaryData ToBinary()
        {
            return new BinaryData(ToArray());
        }
    }

    /// <summary>
    /// Reads bytes and numbers from a stream.
    /// </summary>
    public interface IBinaryReader
    {
        /// <summary>
        /// Reads one byte.
        /// </summary>
        byte ReadByte();

        /// <summary>
        /// Reads a ushort.
        /// </summary>
        ushort ReadUInt16();

        /// <summary>
        /// Reads count bytes into the block at offset; returns the number read.
        /// </summary>
        int Read(BinaryData buffer, int offset, int count);

        /// <summary>
        /// Reads count bytes into a new block.
        /// </summary>
        BinaryData ReadData(int count);

        /// <summary>
        /// Moves past count bytes.
        /// </summary>
        void Skip(int count);

        /// <summary>
        /// The stream read from.
        /// </summary>
        Stream Stream { get; }
    }

    /// <summary>
    /// Writes bytes and numbers to a stream.
    /// </summary>
    public interface IBinaryWriter
    {
        /// <summary>
        /// Writes one byte.
        /// </summary>
        void WriteByte(byte value);

        /// <summary>
        /// Writes a ushort.
        /// </summary>
        void WriteUInt16(ushort value);

        /// <summary>
        /// Writes count bytes of the block from offset.
        /// </summary>
        void Write(BinaryData data, int offset, int count);

        /// <summary>
        /// Writes count bytes of the array from offset.
        /// </summary>
        void Write(byte[] data, int offset, int count);

        /// <summary>
        /// Writes the whole block.
        /// </summary>
        void Write(BinaryData data);

        /// <summary>
        /// The stream written to.
        /// </summary>
        Stream Stream { get; }
    }

    /// <summary>
    /// Reads from a stream in the given byte order.
    /// </summary>
    public class BinDataStreamReader : IBinaryReader, IDisposable
    {
        readonly Stream stream;
        readonly Endian endian;
        readonly byte[] scratch = new byte[2];

        /// <summary>
        /// Reads from the stream, which is closed with the reader.
        /// </summary>
        public BinDataStreamReader(Stream stream, Endian endian)
        {
            this.stream = stream;
            this.endian = endian;
        }

        /// <inheritdoc/>
        public Stream Stream => stream;

        /// <inheritdoc/>
        public byte ReadByte()
        {
            int value = stream.ReadByte();
            if (value < 0)
                throw new EndOfStreamException();
            return (byte)value;
        }

        /// <inheritdoc/>
        public ushort ReadUInt16()
        {
            stream.ReadExactly(scratch, 0, 2);
            return BinConverter.ToUInt16(scratch, 0, endian);
        }

        /// <inheritdoc/>
        public int Read(BinaryData buffer, int offset, int count)
        {
            return stream.ReadAtLeast(new Span<byte>(((IBinaryDataDotNet)buffer).Data, offset, count), count, false);
        }

        /// <inheritdoc/>
        public BinaryData ReadData(int count)
        {
            var data = new byte[count];
            stream.ReadExactly(data, 0, count);
            return new BinaryData(data) { Endian = endian };
        }

        /// <inheritdoc/>
        public void Skip(int count)
        {
            if (stream.CanSeek)
                stream.Seek(count, SeekOrigin.Current);
            else
                stream.ReadExactly(new byte[count], 0, count);
        }

        /// <summary>
        /// Closes the stream.
        /// </summary>
        public void Dispose()
        {
            stream.Dispose();
        }
    }

    /// <summary>
    /// Writes to a stream in the given byte order.
    /// </summary>
    public class BinDataStreamWriter : IBinaryWriter, IDisposable
    {
        readonly Stream stream;
        readonly Endian endian;
        readonly bool leaveOpen;

        /// <summary>
        /// Writes to the stream; unless leaveOpen, the stream is closed with the writer.
        /// </summary>
        public BinDataStreamWriter(Stream stream, Endian endian, bool leaveOpen = false)
        {
            this.stream = stream;
            this.endian = endian;
            this.leaveOpen = leaveOpen;
        }

        /// <inheritdoc/>
        public Stream Stream => stream;

        /// <inheritdoc/>
        public void WriteByte(byte value)
        {
            stream.WriteByte(value);
        }

        /// <inheritdoc/>
        public void WriteUInt16(ushort value)
        {
            stream.Write(BinConverter.GetBytes(value, endian), 0, 2);
        }

        /// <inheritdoc/>
        public void Write(BinaryData data, int offset, int count)
        {
            stream.Write(((IBinaryDataDotNet)data).Data, offset, count);
        }

        /// <inheritdoc/>
        public void Write(byte[] data, int offset, int count)
        {
            stream.Write(data, offset, count);
        }

        /// <inheritdoc/>
        public void Write(BinaryData data)
        {
            Write(data, 0, data.Length);
        }

        /// <summary>
        /// Flushes, and closes the stream unless it was to be left open.
        /// </summary>
        public void Dispose()
        {
            stream.Flush();
            if (!leaveOpen)
                stream.Dispose();
        }
    }
}
