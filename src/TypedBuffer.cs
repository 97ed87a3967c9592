/*
 * Keeps a CPU-side TypedArray of T alongside the GL buffers owned by the BufferObject base, and
 * copies its contents to the GPU when asked. The sized constructors record the target and usage,
 * size the array, and reserve every GL buffer at maxCapacity elements up front. Later range
 * uploads through Bind(offset, itemCount) therefore land inside storage that already exists. When
 * the buffer is dynamic, writes through SetData or the indexer grow the array to the next power of
 * two, capped at maxSize. Nothing reaches the GPU until BufferData or Bind(offset, itemCount) is
 * called, and EnableVertexAttribute binds the current GL buffer before it describes the attribute
 * layout.
 */
using System;
using System.Linq;
using Brivizo.Collections;
using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
    /// <summary>
    /// A typed buffer object that maintains a buffer containing all the needed data
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TypedBuffer<T> : BufferObject where T : struct
    {
        /// <summary>
        /// Number of GL buffers passed to the base when a sized constructor is called without
        /// glBufferCount.
        /// </summary>
        const int defaultBufferCount = 5;
        /// <summary>
        /// CPU-side copy of the contents; its Length is the current capacity, which SizeToFit grows
        /// and Count reports.
        /// </summary>
        TypedArray<T> data;
        /// <summary>
        /// Raw GL enum values, kept as int so the int constructors and TargetInt/UsageInt can hold
        /// values that BufferTarget or BufferUsage do not define.
        /// </summary>
        int target;
        int usage;
        /// <summary>
        /// Passed unchanged to VertexAttribPointer; false unless set through IsNormalized.
        /// </summary>
        bool isNormalized;
        /// <summary>
        /// GL component type derived from T once, in the base constructor, and used for every
        /// attribute pointer.
        /// </summary>
        int glDataType;
        /// <summary>
        /// Set only by the sized constructors; when false, writes go straight to data with no
        /// growth and no maxSize check.
        /// </summary>
        bool dynamicSize;
        /// <summary>
        /// Element cap for growth, and the element count each GL buffer is allocated with; zero
        /// when only the two-argument constructor runs.
        /// </summary>
        int maxSize;

        /// <summary>
        /// Creates an empty array and resolves the GL type of T, but sets no target, usage or size
        /// and allocates no GL storage; dynamicSize stays false.
        /// </summary>
        public TypedBuffer(int glBufferCount, int glBufferSize) : base(glBufferCount, glBufferSize)
        {
            data = TypedArray.CreateTypedArray<T>();
            glDataType = GL.GetVertexAttribPointerType<T>();
        }

        /// <summary>
        /// Chains to the base with defaultBufferCount buffers and maxCapacity as the GL buffer
        /// size, then sizes the array to initialCapacity and allocates GL storage.
        /// </summary>
        public TypedBuffer(int initialCapacity, int maxCapacity, BufferTarget target, BufferUsage usage) : this(defaultBufferCount, maxCapacity)
        {
            this.target = (int)target;
            this.usage = (int)usage;

            // Target and usage are set and the array exists before InitializeBuffers runs, because
            // it allocates every GL buffer with them and reads data.BytesPerElement.
            data.Resize(initialCapacity);
            dynamicSize = true;
            maxSize = maxCapacity;
            InitializeBuffers();
        }

        /// <summary>
        /// Same as the enum overload but takes raw GL values, which the Target and Usage getters
        /// report as Unknown if they match no enum member.
        /// </summary>
        public TypedBuffer(int initialCapacity, int maxCapacity, int target, int usage) : this(defaultBufferCount, maxCapacity)
        {
            this.target = target;
            this.usage = usage;

            data.Resize(initialCapacity);
            dynamicSize = true;
            maxSize = maxCapacity;
            InitializeBuffers();
        }

        /// <summary>
        /// Like the four-argument enum overload, except that the caller chooses how many GL buffers
        /// the base creates.
        /// </summary>
        public TypedBuffer(int initialCapacity, int maxCapacity, BufferTarget target, BufferUsage usage, int glBufferCount) : this(glBufferCount, maxCapacity)
        {
            this.target = (int)target;
            this.usage = (int)usage;

            data.Resize(initialCapacity);
            dynamicSize = true;
            maxSize = maxCapacity;
            InitializeBuffers();
        }

        /// <summary>
        /// Raw-int version of the overload above, with a caller-chosen GL buffer count.
        /// </summary>
        public TypedBuffer(int initialCapacity, int maxCapacity, int target, int usage, int glBufferCount) : this(glBufferCount, maxCapacity)
        {
            this.target = target;
            this.usage = usage;

            data.Resize(initialCapacity);
            dynamicSize = true;
            maxSize = maxCapacity;
            InitializeBuffers();
        }

        /// <summary>
        /// Binds each GL buffer and reserves maxSize * BytesPerElement bytes with no initial data;
        /// for example, 1024 elements of a 4-byte T give 4096 bytes per buffer. GL errors are
        /// checked after every buffer.
        /// </summary>
        void InitializeBuffers()
        {
            // initialize all buffers to the maximum length
            foreach (GLBuffer buffer in buffers)
            {
                GL.BindBuffer(target, buffer);
                GL.BufferDataNull(target, maxSize * data.BytesPerElement, usage);
                GL.ThrowErrors(false);
            }
        }

        /// <summary>
        /// Lets the base change which buffer GLBuffer refers to, then binds that buffer to target
        /// so that the uploads and attribute setup that follow use it.
        /// </summary>
        public override void SwapBuffers()
        {
            base.SwapBuffers();
            GL.BindBuffer(target, GLBuffer);
        }

        public void Bind()
        {
            GL.BindBuffer(target, GLBuffer);
        }

        /// <summary>
        /// Passes the whole array at its current capacity, not just the values set, with the stored
        /// usage; GL applies it to whatever buffer is bound to target, so Bind should come first.
        /// </summary>
        public void BufferData()
        {
            GL.BufferData<T>(target, data, usage);
        }

        /// <summary>
        /// Binds and then uploads a range; offset and itemCount are in elements and become bytes,
        /// so offset 3 and itemCount 4 with a 4-byte T give byte offset 12 and length 16.
        /// </summary>
        public void Bind(int offset, int itemCount)
        {
            GL.BindBuffer(target, GLBuffer);
            GL.BufferSubData<T>(target, offset * data.BytesPerElement, itemCount * data.BytesPerElement, data);
        }

        /// <summary>
        /// Binds first because VertexAttribPointer records the buffer bound at call time; stride
        /// and offset are in bytes, and a stride of zero means tightly packed.
        /// </summary>
        public void EnableVertexAttribute(GLAttributeLocation location, int componentCount, int strideBytes = 0, int offsetBytes = 0)
        {
            GL.BindBuffer(target, GLBuffer);
            GL.EnableVertexAttribArray(location);
            GL.VertexAttribPointer(location, componentCount, glDataType, isNormalized, strideBytes, offsetBytes);
        }


        /// <summary>
        /// Copies the array into data starting at offset, growing it first when needed; offset 10
        /// with 3 items gives lastIndex 12, and with data.Length 8, SizeToFit(12) grows the array
        /// to 16 if maxSize allows.
        /// </summary>
        public void SetData(int offset, params T[] data)
        {
            int lastIndex = offset + data.Length - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= this.data.Length)
            {
                // Rejects only when lastIndex exceeds maxSize; lastIndex equal to maxSize passes
                // here but is then rejected inside SizeToFit, whose result never exceeds maxSize.
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            // When dynamicSize is false nothing is checked here, so any range past data.Length is
            // left to TypedArray.Set.
            this.data.Set(data, offset);
        }


        /// <summary>
        /// The fixed-arity overloads, from one to sixteen values, follow the params version but
        /// take no array argument, writing each value by index after the same growth check.
        /// </summary>
        public void SetData(int offset, T d0)
        {
            // lastIndex equals offset here, since only one value is written.
            int lastIndex = offset + 1 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
        }

        /// <summary>
        /// Two values: lastIndex is offset + 1, so offset 7 on an array of length 8 grows it to 16.
        /// </summary>
        public void SetData(int offset, T d0, T d1)
        {
            int lastIndex = offset + 2 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
        }

        public void SetData(int offset, T d0, T d1, T d2)
        {
            int lastIndex = offset + 3 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
        }


        public void SetData(int offset, T d0, T d1, T d2, T d3)
        {
            int lastIndex = offset + 4 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
        }


        /// <summary>
        /// Five values: offset 0 gives lastIndex 4, and an array of length 4 grows to 8.
        /// </summary>
        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4)
        {
            int lastIndex = offset + 5 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
        }


        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5)
        {
            int lastIndex = offset + 6 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
        }


        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6)
        {
            int lastIndex = offset + 7 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
        }

        /// <summary>
        /// Eight values: offset 4 gives lastIndex 11, which needs growth to 16 from any smaller
        /// capacity.
        /// </summary>
        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6, T d7)
        {
            int lastIndex = offset + 8 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
            data[offset + 7] = d7;
        }

        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6, T d7, T d8)
        {
            int lastIndex = offset + 9 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
            data[offset + 7] = d7;
            data[offset + 8] = d8;
        }


        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6, T d7, T d8, T d9)
        {
            int lastIndex = offset + 10 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
            data[offset + 7] = d7;
            data[offset + 8] = d8;
            data[offset + 9] = d9;
        }

        /// <summary>
        /// Eleven values: offset 0 gives lastIndex 10, and SizeToFit doubles to 16.
        /// </summary>
        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6, T d7, T d8, T d9, T d10)
        {
            int lastIndex = offset + 11 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
            data[offset + 7] = d7;
            data[offset + 8] = d8;
            data[offset + 9] = d9;
            data[offset + 10] = d10;
        }

        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6, T d7, T d8, T d9, T d10, T d11)
        {
            int lastIndex = offset + 12 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
            data[offset + 7] = d7;
            data[offset + 8] = d8;
            data[offset + 9] = d9;
            data[offset + 10] = d10;
            data[offset + 11] = d11;
        }

        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6, T d7, T d8, T d9, T d10, T d11, T d12)
        {
            int lastIndex = offset + 13 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
            data[offset + 7] = d7;
            data[offset + 8] = d8;
            data[offset + 9] = d9;
            data[offset + 10] = d10;
            data[offset + 11] = d11;
            data[offset + 12] = d12;
        }

        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6, T d7, T d8, T d9, T d10, T d11, T d12, T d13)
        {
            int lastIndex = offset + 14 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
            data[offset + 7] = d7;
            data[offset + 8] = d8;
            data[offset + 9] = d9;
            data[offset + 10] = d10;
            data[offset + 11] = d11;
            data[offset + 12] = d12;
            data[offset + 13] = d13;
        }

        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6, T d7, T d8, T d9, T d10, T d11, T d12, T d13, T d14)
        {
            int lastIndex = offset + 15 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
            data[offset + 7] = d7;
            data[offset + 8] = d8;
            data[offset + 9] = d9;
            data[offset + 10] = d10;
            data[offset + 11] = d11;
            data[offset + 12] = d12;
            data[offset + 13] = d13;
            data[offset + 14] = d14;
        }

        /// <summary>
        /// Largest fixed overload; sixteen values fill a 4x4 matrix, and offset 0 gives lastIndex
        /// 15, which SizeToFit grows to exactly 16.
        /// </summary>
        public void SetData(int offset, T d0, T d1, T d2, T d3, T d4, T d5, T d6, T d7, T d8, T d9, T d10, T d11, T d12, T d13, T d14, T d15)
        {
            int lastIndex = offset + 16 - 1;

            // resize the buffer if needed
            if (dynamicSize && lastIndex >= data.Length)
            {
                if (lastIndex > maxSize)
                    throw new ArgumentOutOfRangeException("Cannot fit " + (lastIndex + 1) + " items in TypedBuffer with maximum size " + maxSize);

                SizeToFit(lastIndex);
            }

            data[offset + 0] = d0;
            data[offset + 1] = d1;
            data[offset + 2] = d2;
            data[offset + 3] = d3;
            data[offset + 4] = d4;
            data[offset + 5] = d5;
            data[offset + 6] = d6;
            data[offset + 7] = d7;
            data[offset + 8] = d8;
            data[offset + 9] = d9;
            data[offset + 10] = d10;
            data[offset + 11] = d11;
            data[offset + 12] = d12;
            data[offset + 13] = d13;
            data[offset + 14] = d14;
            data[offset + 15] = d15;
        }


        /// <summary>
        /// Grows data to the smallest power of two above index, capped at maxSize, keeping existing
        /// contents. For index 12, x doubles through 1, 2, 4 and 8 to 16; with maxSize 10 the cap
        /// gives 10, which cannot hold index 12, so it throws.
        /// </summary>
        protected void SizeToFit(int index)
        {
            // An array that is already large enough is left alone, so this never shrinks it.
            if (index < data.Length)
                return;

            int x = 1;
            while (x <= index)
                x *= 2;

            // The cap can leave x at or below index, which the next check catches.
            x = Calc.Min(maxSize, x);

            if (index >= x)
                throw new ArgumentOutOfRangeException("Cannot fit " + (index + 1) + " items in TypedBuffer with maximum size " + maxSize);

            // retainContents is true so values already written survive; Resize called directly
            // defaults to discarding them.
            Resize(x, true);
        }

        /// <summary>
        /// Public and not checked against maxSize; it changes only the CPU array, while the GL
        /// buffers keep the size InitializeBuffers gave them.
        /// </summary>
        public void Resize(int length, bool retainContents = false)
        {
            data.Resize(length, retainContents);
        }

        /// <summary>
        /// Reads never grow the array. Writes grow it only when dynamicSize is true and index is
        /// past the end, and an index at or beyond maxSize throws before any growth.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return data[index];
            }
            set
            {
                if (dynamicSize)
                {
                    if (index < data.Length)
                    {
                        data[index] = value;
                    }
                    else
                    {
                        if (index >= maxSize)
                            throw new ArgumentOutOfRangeException(nameof(index));

                        SizeToFit(index);
                        data[index] = value;
                    }
                }
                else
                {
                    data[index] = value;
                }
            }
        }

        /// <summary>
        /// Returns Unknown when the stored int is not a defined BufferUsage, as can happen through
        /// the int constructors or UsageInt; setting it later does not reallocate the GL buffers.
        /// </summary>
        public BufferUsage Usage
        {
            get
            {
                if (EnumHelper.IsDefined<BufferUsage>(usage))
                {
                    return (BufferUsage)usage;
                }

                return BufferUsage.Unknown;
            }
            set { usage = (int)value; }
        }

        /// <summary>
        /// Same Unknown fallback for the target; a new target applies to later binds, but the GL
        /// buffers were allocated under the one set at construction.
        /// </summary>
        public BufferTarget Target
        {
            get
            {
                if (EnumHelper.IsDefined<BufferTarget>(target))
                {
                    return (BufferTarget)target;
                }

                return BufferTarget.Unknown;
            }
            set { target = (int)value; }
        }

        public int UsageInt
        {
            get { return usage; }
            set { usage = value; }
        }


        public int TargetInt
        {
            get { return target; }
            set { target = value; }
        }

        /// <summary>
        /// The array's capacity, not the number of values written; after growth it is a power of
        /// two or maxSize.
        /// </summary>
        public int Count
        {
            get { return data.Length; }
        }

        public bool IsNormalized
        {
            get { return isNormalized; }
            set { isNormalized = value; }
        }

        /// <summary>
        /// Returns the live array itself, so edits made through it skip the growth checks.
        /// </summary>
        public TypedArray<T> Data
        {
            get { return data; }
        }

        /// <summary>
        /// Zero unless a sized constructor ran.
        /// </summary>
        public int MaxSize
        {
            get { return maxSize; }
        }
    }
}
