using System;
using System.Buffers.Binary;

namespace Brivizo
{
    /// <summary>
    /// Byte order of multi-byte values.
    /// </summary>
    public enum Endian
    {
        /// <summary>Least significant byte first.</summary>
        Little,
        /// <summary>Most significant byte first (network order).</summary>
        Big,
    }

    /// <summary>
    /// Converts numbers to and from bytes in a given byte order.
    /// </summary>
    public static class BinConverter
    {
        /// <summary>
        /// The two bytes of a ushort.
        /// </summary>
        public static byte[] GetBytes(ushort value, Endian endian)
        {
            var bytes = new byte[2];
            WriteBytes(bytes, 0, value, endian);
            return bytes;
        }

        /// <summary>
        /// The four bytes of an int.
        /// </summary>
        public static byte[] GetBytes(int value, Endian endian)
        {
            var bytes = new byte[4];
            if (endian == Endian.Big)
                BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            else
                BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
            return bytes;
        }

        /// <summary>
        /// The eight bytes of a long.
        /// </summary>
        public static byte[] GetBytes(long value, Endian endian)
        {
            var bytes = new byte[8];
            if (endian == Endian.Big)
                BinaryPrimitives.WriteInt64BigEndian(bytes, value);
            else
                BinaryPrimitives.WriteInt64LittleEndian(bytes, value);
            return bytes;
        }

        /// <summary>
        /// Writes the two bytes of a ushort into an array at the given offset.
        /// </summary>
        public static void WriteBytes(byte[] destination, int offset, ushort value, Endian endian)
        {
            var span = destination.AsSpan(offset, 2);
            if (endian == Endian.Big)
                BinaryPrimitives.WriteUInt16BigEndian(span, value);
            else
                BinaryPrimitives.WriteUInt16LittleEndian(span, value);
        }

        /// <summary>
        /// Reads a ushort from two bytes at the given offset.
        /// </summary>
        public static ushort ToUInt16(byte[] data, int offset, Endian endian)
        {
            var span = new ReadOnlySpan<byte>(data, offset, 2);
            return endian == Endian.Big ? BinaryPrimitives.ReadUInt16BigEndian(span) : BinaryPrimitives.ReadUInt16LittleEndian(span);
        }

        /// <summary>
        /// Reads a ulong from eight bytes at the given offset.
        /// </summary>
        public static ulong ToUInt64(byte[] data, int offset, Endian endian)
        {
            var span = new ReadOnlySpan<byte>(data, offset, 8);
            return endian == Endian.Big ? BinaryPrimitives.ReadUInt64BigEndian(span) : BinaryPrimitives.ReadUInt64LittleEndian(span);
        }
    }

    /// <summary>
    /// Narrowing conversions that keep the low bits, whatever the checked context.
    /// </summary>
    public static class Cast
    {
        /// <summary>
        /// The low 8 bits of the value.
        /// </summary>
        public static byte ToByte(int value)
        {
            return unchecked((byte)value);
        }

        /// <summary>
        /// The low 32 bits of the value.
        /// </summary>
        public static uint ToUInt(long value)
        {
            return unchecked((uint)value);
        }
    }
}
