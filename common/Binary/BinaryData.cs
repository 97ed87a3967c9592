using System;
using System.Buffers.Binary;

namespace Brivizo
{
    /// <summary>
    /// Gives .NET code the byte array behind a <see cref="BinaryData"/>.
    /// </summary>
    public interface IBinaryDataDotNet
    {
        /// <summary>
        /// The wrapped array itself, not a copy.
        /// </summary>
        byte[] Data { get; }
    }

    /// <summary>
    /// A block of bytes with a read cursor. Multi-byte reads follow <see cref="Endian"/>, which is big-endian
    /// unless set.
    /// </summary>
    [LoadableFrom(FileType.Binary)]
    public class BinaryData : IBinaryDataDotNet, IFileResult
    {
        readonly byte[] data;

        /// <summary>
        /// Wraps the array without copying it.
        /// </summary>
        public BinaryData(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// A zero-filled block of the given size.
        /// </summary>
        public BinaryData(int size)
            : this(new byte[size])
        { }

        /// <summary>
        /// A copy of the bytes of another block.
        /// </summary>
        public BinaryData(BinaryData data)
            : this((byte[])data)
        {
            Endian = data.Endian;
        }

        byte[] IBinaryDataDotNet.Data => data;

        /// <summary>
        /// The number of bytes.
        /// </summary>
        public int Length => data.Length;

        /// <summary>
        /// The byte at an absolute index; the cursor does not move.
        /// </summary>
        public byte this[int index]
        {
            get { return data[index]; }
            set { data[index] = value; }
        }

        /// <summary>
        /// Byte order of multi-byte reads.
        /// </summary>
        public Endian Endian { get; set; } = Endian.Big;

        /// <summary>
        /// The cursor: the index the next read starts at.
        /// </summary>
        public int Location { get; private set; }

        /// <summary>
        /// Moves the cursor by the given number of bytes, relative to where it is.
        /// </summary>
        public void Seek(int offset)
        {
            int location = Location + offset;
            if (location < 0 || location > data.Length)
                throw new ArgumentOutOfRangeException(nameof(offset), "Cannot seek to " + location + " in BinaryData of length " + data.Length);
            Location = location;
        }

        ReadOnlySpan<byte> Take(int count)
        {
            if (Location + count > data.Length)
                throw new IndexOutOfRangeException("Cannot read " + count + " bytes at " + Location + " in BinaryData of length " + data.Length);
            var span = new ReadOnlySpan<byte>(data, Location, count);
            Location += count;
            return span;
        }

        /// <summary>
        /// Reads a byte and moves past it.
        /// </summary>
        public byte ReadByte()
        {
            return Take(1)[0];
        }

        /// <summary>
        /// Reads a ushort and moves past it.
        /// </summary>
        public ushort ReadUInt16()
        {
            var span = Take(2);
            return Endian == Endian.Big ? BinaryPrimitives.ReadUInt16BigEndian(span) : BinaryPrimitives.ReadUInt16LittleEndian(span);
        }

        /// <summary>
        /// Reads an int and moves past it.
        /// </summary>
        public int ReadInt32()
        {
            var span = Take(4);
            return Endian == Endian.Big ? BinaryPrimitives.ReadInt32BigEndian(span) : BinaryPrimitives.ReadInt32LittleEndian(span);
        }

        /// <summary>
        /// A copy of part of the bytes, from an absolute offset.
        /// </summary>
        public BinaryData Slice(int offset, int size)
        {
            var slice = new byte[size];
            System.Buffer.BlockCopy(data, offset, slice, 0, size);
            return new BinaryData(slice) { Endian = Endian };
        }

        /// <summary>
        /// Copies bytes between two blocks, at absolute offsets.
        /// </summary>
        public static void BlockCopy(BinaryData source, int sourceOffset, BinaryData destination, int destinationOffset, int count)
        {
            System.Buffer.BlockCopy(source.data, sourceOffset, destination.data, destinationOffset, count);
        }

        /// <summary>
        /// A copy of the bytes.
        /// </summary>
        public static explicit operator byte[](BinaryData data)
        {
            return (byte[])data.data.Clone();
        }

        /// <summary>
        /// Describes the block.
        /// </summary>
        public override string ToString()
        {
            return "[BinaryData: " + data.Length + " bytes, at " + Location + "]";
        }
    }
}
