using System;
using System.Runtime.CompilerServices;

namespace Brivizo.Collections
{
    /// <summary>
    /// A fixed-size array of numbers, as handed to OpenGL.
    /// </summary>
    public abstract class TypedArray
    {
        /// <summary>
        /// The .NET array holding the elements.
        /// </summary>
        public abstract Array UnderlyingObject { get; }

        /// <summary>
        /// The number of elements.
        /// </summary>
        public abstract int Length { get; }

        /// <summary>
        /// The size of one element in bytes.
        /// </summary>
        public abstract int BytesPerElement { get; }

        /// <summary>
        /// The size of all elements in bytes.
        /// </summary>
        public int ByteLength => Length * BytesPerElement;

        /// <summary>
        /// An empty typed array of the class for T (byte, sbyte, short, ushort, int, uint, float or double).
        /// </summary>
        public static TypedArray<T> CreateTypedArray<T>() where T : struct
        {
            Type type = typeof(T);
            TypedArray array;
            if (type == typeof(byte)) array = new ByteArray(0);
            else if (type == typeof(sbyte)) array = new SByteArray(0);
            else if (type == typeof(short)) array = new ShortArray(0);
            else if (type == typeof(ushort)) array = new UShortArray(0);
            else if (type == typeof(int)) array = new IntArray(0);
            else if (type == typeof(uint)) array = new UIntArray(0);
            else if (type == typeof(float)) array = new FloatArray(0);
            else if (type == typeof(double)) array = new DoubleArray(0);
            else throw new NotSupportedException("There is no typed array of " + type.FullName);
            return (TypedArray<T>)array;
        }
    }

    /// <summary>
    /// A fixed-size array of T.
    /// </summary>
    public abstract class TypedArray<T> : TypedArray where T : struct
    {
        T[] data;

        /// <summary>
        /// Wraps the array without copying it.
        /// </summary>
        protected TypedArray(T[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// The element at an index.
        /// </summary>
        public T this[int index]
        {
            get { return data[index]; }
            set { data[index] = value; }
        }

        /// <inheritdoc/>
        public override Array UnderlyingObject => data;

        /// <inheritdoc/>
        public override int Length => data.Length;

        /// <inheritdoc/>
        public override int BytesPerElement => Unsafe.SizeOf<T>();

        /// <summary>
        /// Replaces the elements by a new array of the given length, keeping the old ones that fit if asked.
        /// </summary>
        public void Resize(int length, bool retainContents = false)
        {
            var resized = new T[length];
            if (retainContents)
                Array.Copy(data, resized, Math.Min(length, data.Length));
            data = resized;
        }

        /// <summary>
        /// Copies the source elements in, starting at offset.
        /// </summary>
        public void Set(T[] source, int offset)
        {
            Array.Copy(source, 0, data, offset, source.Length);
        }
    }

    /// <summary>An array of bytes.</summary>
    public class ByteArray : TypedArray<byte>
    {
        /// <summary>A zero-filled array.</summary>
        public ByteArray(int length) : base(new byte[length]) { }
        /// <summary>Wraps the array without copying it.</summary>
        public ByteArray(byte[] data) : base(data) { }
    }

    /// <summary>An array of sbytes.</summary>
    public class SByteArray : TypedArray<sbyte>
    {
        /// <summary>A zero-filled array.</summary>
        public SByteArray(int length) : base(new sbyte[length]) { }
    }

    /// <summary>An array of shorts.</summary>
    public class ShortArray : TypedArray<short>
    {
        /// <summary>A zero-filled array.</summary>
        public ShortArray(int length) : base(new short[length]) { }
    }

    /// <summary>An array of ushorts.</summary>
    public class UShortArray : TypedArray<ushort>
    {
        /// <summary>A zero-filled array.</summary>
        public UShortArray(int length) : base(new ushort[length]) { }
    }

    /// <summary>An array of ints.</summary>
    public class IntArray : TypedArray<int>
    {
        /// <summary>A zero-filled array.</summary>
        public IntArray(int length) : base(new int[length]) { }
    }

    /// <summary>An array of uints.</summary>
    public class UIntArray : TypedArray<uint>
    {
        /// <summary>A zero-filled array.</summary>
        public UIntArray(int length) : base(new uint[length]) { }
    }

    /// <summary>An array of floats.</summary>
    public class FloatArray : TypedArray<float>
    {
        /// <summary>A zero-filled array.</summary>
        public FloatArray(int length) : base(new float[length]) { }
    }

    /// <summary>An array of doubles.</summary>
    public class DoubleArray : TypedArray<double>
    {
        /// <summary>A zero-filled array.</summary>
        public DoubleArray(int length) : base(new double[length]) { }
    }
}
