/*
 * Builds a raw vertex byte buffer measured in 4-byte slots called components: the constructor and
 * Resize size the array at components * 4 bytes, and the Write methods pack 8-, 16- or 32-bit
 * integers or floats into it starting at the slot held in the public Offset field. Each write
 * first checks that the slots it needs fit below the component count and throws
 * ArgumentOutOfRangeException if not. Otherwise it stores the values through a pinned pointer in
 * the machine's native byte order and advances Offset by the slots used. When a write would
 * overflow, callers grow the buffer with Resize. They read the bytes back through GetData or the
 * byte[] conversion, while Length, ByteLength and ByteOffset report sizes in slots or bytes.
 */
using System;
using Brivizo.Collections;


namespace Brivizo.Vertices
{
	public class VertexBufferData : _VertexBufferDataPrototype
	{

		/// <summary>
		/// Backing store whose length is components * 4, as set by the constructor and by Resize.
		/// </summary>
		byte[] data;
		/// <summary>
		/// Capacity in 4-byte slots; every bounds check compares Offset plus the slots a write
		/// needs against this value.
		/// </summary>
		int components;

		/// <summary>
		/// Next slot to write, counted in 4-byte units rather than bytes. Each write advances it,
		/// callers may set it back to overwrite earlier slots, and Resize leaves it as it is.
		/// </summary>
		public int Offset;

		/// <summary>
		/// Allocates components * 4 zeroed bytes; for example, 6 components give a 24-byte array
		/// with Offset at 0.
		/// </summary>
		public VertexBufferData(int components)
		{
			this.data = new byte[components * 4];
			this.components = components;
		}

		/// <summary>
		/// Grows the buffer by allocating a new array and copying the old bytes to its start, so
		/// data already written and the current Offset stay valid. Asking for the current size
		/// still reallocates and copies.
		/// </summary>
		public void Resize(int components)
		{
			// Cannot resize downwards.
			if (components < this.components)
				throw new NotImplementedException("Cannot size down VertexBufferData");

			this.components = components;

			byte[] oldData = data;

			// A new C# array starts zeroed, so slots past the old capacity read as zero until they
			// are written.
			this.data = new byte[this.components * 4];

			// The copy length is the old array's length, which fits because the new array is at
			// least as large; growing from 4 to 6 components copies 16 bytes into a 24-byte array.
			Buffer.BlockCopy(oldData, 0, data, 0, oldData.Length);
		}

		/// <summary>
		/// Capacity in slots, not bytes; ByteLength gives the byte count.
		/// </summary>
		public int Length { get { return components; } }
        
        /// <summary>
        /// Always Length * 4, because the array is only ever allocated at that size.
        /// </summary>
        public int ByteLength { get { return this.data.Length; } }



        /// <summary>
        /// Hands the whole backing array to a new ByteArray, including any slots past Offset that
        /// have not been written yet.
        /// </summary>
        public ByteArray GetData()
        {
            return new ByteArray(data);
        }

		/// <summary>
		/// Returns the backing array itself rather than a copy, so changes made through the result
		/// alter this buffer. After a later Resize, the caller's array is no longer the one being
		/// written.
		/// </summary>
		public static explicit operator byte[](VertexBufferData data)
		{
			return data.data;
		}

        /// <summary>
        /// Fills one slot with four bytes in argument order. The bounds check runs before any
        /// store, so a failing call leaves both data and Offset untouched.
        /// </summary>
        public void WriteUInt8(byte v0, byte v1, byte v2, byte v3)
        {
            // With components 4 and Offset 4, the check reads 4 + 1 > 4 and throws.
            if (this.Offset + 1 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                // fixed pins the array so the garbage collector cannot move it while the raw
                // pointer is in use; the pointer is only valid inside this block.
                fixed (byte* p = data)
                {
                    // Offset counts slots, so the byte address is Offset * 4; Offset 2 starts
                    // writing at byte 8.
                    byte* p2 = p + this.Offset * 4;
                    *p2++ = v0;
                    *p2++ = v1;
                    *p2++ = v2;
                    *p2++ = v3;
                    // Offset moves on only after all four bytes of the slot are stored.
                    this.Offset += 1;
                }
            }
        }

        /// <summary>
        /// Writes two consecutive slots of four bytes each, so Offset ends two past where it
        /// started.
        /// </summary>
        public void WriteUInt8(byte v0, byte v1, byte v2, byte v3,
            byte v4, byte v5, byte v6, byte v7)
        {
            if (this.Offset + 2 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    byte* p2 = p + this.Offset * 4;
                    *p2++ = v0;
                    *p2++ = v1;
                    *p2++ = v2;
                    *p2++ = v3;
                    // Offset steps between slots, but the pointer keeps running on, so the second
                    // group lands directly after the first.
                    this.Offset++;
                    *p2++ = v4;
                    *p2++ = v5;
                    *p2++ = v6;
                    *p2++ = v7;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Three slots of four bytes each; the single check up front covers all twelve bytes.
        /// </summary>
        public void WriteUInt8(byte v0, byte v1, byte v2, byte v3,
            byte v4, byte v5, byte v6, byte v7,
            byte v8, byte v9, byte v10, byte v11)
        {
            if (this.Offset + 3 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    byte* p2 = p + this.Offset * 4;
                    *p2++ = v0;
                    *p2++ = v1;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset += 1;
                    *p2++ = v4;
                    *p2++ = v5;
                    *p2++ = v6;
                    *p2++ = v7;
                    this.Offset += 1;
                    *p2++ = v8;
                    *p2++ = v9;
                    *p2++ = v10;
                    *p2++ = v11;
                    this.Offset += 1;
                }
            }
        }

        /// <summary>
        /// Four slots, or sixteen bytes, written in argument order.
        /// </summary>
        public void WriteUInt8(byte v0, byte v1, byte v2, byte v3,
            byte v4, byte v5, byte v6, byte v7,
            byte v8, byte v9, byte v10, byte v11,
            byte v12, byte v13, byte v14, byte v15)
        {
            // Needs four free slots: with components 6 and Offset 3, the check reads 7 > 6 and
            // throws.
            if (this.Offset + 4 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    byte* p2 = p + this.Offset * 4;
                    *p2++ = v0;
                    *p2++ = v1;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset += 1;
                    *p2++ = v4;
                    *p2++ = v5;
                    *p2++ = v6;
                    *p2++ = v7;
                    this.Offset += 1;
                    *p2++ = v8;
                    *p2++ = v9;
                    *p2++ = v10;
                    *p2++ = v11;
                    this.Offset += 1;
                    *p2++ = v12;
                    *p2++ = v13;
                    *p2++ = v14;
                    *p2++ = v15;
                    this.Offset += 1;
                }
            }
        }

        /// <summary>
        /// Writes any number of bytes contiguously from the current slot and rounds the slot count
        /// up. For example, 6 bytes give fullSlots 1 and remainder 2, so x is 2: six bytes are
        /// stored and Offset rises by 2. The last two bytes of the second slot keep whatever they
        /// held before. An empty array writes nothing and leaves Offset as it was.
        /// </summary>
        public void WriteUInt8(params byte[] values)
        {
            int fullSlots = values.Length / 4;
            // Rounds up to whole slots: 4 bytes give 1, 5 bytes give 2.
            int x = values.Length % 4 == 0 ? fullSlots : fullSlots + 1;

            // The check uses the rounded count, so a partly filled last slot still has to fit
            // inside the capacity.
            if (this.Offset + x > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    byte* p2 = p + this.Offset * 4;
                    // The loop copies exactly values.Length bytes, never the padding of the last
                    // slot.
                    for (uint i = 0; i < values.Length; i++)
                        *p2++ = values[i];
                }
            }

            // Offset advances once after the copy, by the rounded slot count rather than by
            // values.Length.
            this.Offset += x;
        }

        /// <summary>
        /// Same layout as the four-byte WriteUInt8, but stores signed bytes, one per byte of the
        /// slot.
        /// </summary>
        public void WriteInt8(sbyte v0, sbyte v1, sbyte v2, sbyte v3)
        {
            if (this.Offset + 1 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    // The same bytes are reinterpreted as sbyte, so negative values keep their
                    // two's-complement bit pattern.
                    sbyte* p2 = (sbyte*)(p + this.Offset * 4);
                    *p2++ = v0;
                    *p2++ = v1;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Two slots of four signed bytes; Offset advances by 2.
        /// </summary>
        public void WriteInt8(sbyte v0, sbyte v1, sbyte v2, sbyte v3,
            sbyte v4, sbyte v5, sbyte v6, sbyte v7)
        {
            if (this.Offset + 2 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    sbyte* p2 = (sbyte*)(p + this.Offset * 4);
                    *p2++ = v0;
                    *p2++ = v1;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset++;
                    *p2++ = v4;
                    *p2++ = v5;
                    *p2++ = v6;
                    *p2++ = v7;
                    this.Offset++;
                }
            }
        }

        public void WriteInt8(sbyte v0, sbyte v1, sbyte v2, sbyte v3,
            sbyte v4, sbyte v5, sbyte v6, sbyte v7,
            sbyte v8, sbyte v9, sbyte v10, sbyte v11)
        {
            if (this.Offset + 3 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    sbyte* p2 = (sbyte*)(p + this.Offset * 4);
                    *p2++ = v0;
                    *p2++ = v1;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset += 1;
                    *p2++ = v4;
                    *p2++ = v5;
                    *p2++ = v6;
                    *p2++ = v7;
                    this.Offset += 1;
                    *p2++ = v8;
                    *p2++ = v9;
                    *p2++ = v10;
                    *p2++ = v11;
                    this.Offset += 1;
                }
            }
        }

        /// <summary>
        /// Four slots, or sixteen signed bytes, in argument order.
        /// </summary>
        public void WriteInt8(sbyte v0, sbyte v1, sbyte v2, sbyte v3,
            sbyte v4, sbyte v5, sbyte v6, sbyte v7,
            sbyte v8, sbyte v9, sbyte v10, sbyte v11,
            sbyte v12, sbyte v13, sbyte v14, sbyte v15)
        {
            if (this.Offset + 4 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    sbyte* p2 = (sbyte*)(p + this.Offset * 4);
                    *p2++ = v0;
                    *p2++ = v1;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset += 1;
                    *p2++ = v4;
                    *p2++ = v5;
                    *p2++ = v6;
                    *p2++ = v7;
                    this.Offset += 1;
                    *p2++ = v8;
                    *p2++ = v9;
                    *p2++ = v10;
                    *p2++ = v11;
                    this.Offset += 1;
                    *p2++ = v12;
                    *p2++ = v13;
                    *p2++ = v14;
                    *p2++ = v15;
                    this.Offset += 1;
                }
            }
        }

        /// <summary>
        /// Rounds the slot count up as the byte version does: 9 values give fullSlots 2 and
        /// remainder 1, so x is 3, and the last three bytes of the third slot are left as they
        /// were.
        /// </summary>
        public void WriteInt8(params sbyte[] values)
        {
            int fullSlots = values.Length / 4;
            int x = values.Length % 4 == 0 ? fullSlots : fullSlots + 1;

            if (this.Offset + x > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    sbyte* p2 = (sbyte*)(p + this.Offset * 4);
                    for (uint i = 0; i < values.Length; i++)
                        *p2++ = values[i];
                }
            }

            this.Offset += x;
        }

        /// <summary>
        /// Packs two 16-bit values into one slot in native byte order, with the first value at the
        /// lower address.
        /// </summary>
        public void WriteUInt16(ushort v0, ushort v1)
        {
            if (this.Offset + 1 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    // The pointer reinterprets the slot as two ushorts; since slots start on
                    // multiples of 4 bytes, each value begins at an even byte offset in the array.
                    ushort* p2 = (ushort*)(p + this.Offset * 4);

                    *p2++ = v0;
                    *p2++ = v1;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Two values fill each slot, so four values advance Offset by 2.
        /// </summary>
        public void WriteUInt16(ushort v0, ushort v1,
            ushort v2, ushort v3)
        {
            if (this.Offset + 2 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    ushort* p2 = (ushort*)(p + this.Offset * 4);

                    *p2++ = v0;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Six values fill three slots.
        /// </summary>
        public void WriteUInt16(ushort v0, ushort v1,
            ushort v2, ushort v3, ushort v4, ushort v5)
        {
            if (this.Offset + 3 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    ushort* p2 = (ushort*)(p + this.Offset * 4);

                    *p2++ = v0;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset++;
                    *p2++ = v4;
                    *p2++ = v5;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Eight values fill four slots, sixteen bytes in all.
        /// </summary>
        public void WriteUInt16(ushort v0, ushort v1,
            ushort v2, ushort v3, ushort v4, ushort v5, ushort v6, ushort v7)
        {
            if (this.Offset + 4 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    ushort* p2 = (ushort*)(p + this.Offset * 4);

                    *p2++ = v0;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset++;
                    *p2++ = v4;
                    *p2++ = v5;
                    this.Offset++;
                    *p2++ = v6;
                    *p2++ = v7;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Rounds up by pairs: 3 values give fullSlots 1 and remainder 1, so x is 2. Six bytes are
        /// written, and the last two bytes of the second slot keep their earlier contents.
        /// </summary>
        public void WriteUInt16(params ushort[] values)
        {
            int fullSlots = values.Length / 2;
            int x = values.Length % 2 == 0 ? fullSlots : fullSlots + 1;

            if (this.Offset + x > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    // The loop writes one ushort per value, so the copy covers values.Length * 2
                    // bytes.
                    ushort* p2 = (ushort*)(p + this.Offset * 4);
                    for (uint i = 0; i < values.Length; i++)
                        *p2++ = values[i];
                }
            }

            this.Offset += x;
        }

        /// <summary>
        /// Signed 16-bit counterpart of WriteUInt16; two values share one slot in native byte
        /// order.
        /// </summary>
        public void WriteInt16(short v0, short v1)
        {
            if (this.Offset + 1 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    short* p2 = (short*)(p + this.Offset * 4);

                    *p2++ = v0;
                    *p2++ = v1;
                    this.Offset++;
                }
            }
        }

        public void WriteInt16(short v0, short v1,
            short v2, short v3)
        {
            if (this.Offset + 2 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    short* p2 = (short*)(p + this.Offset * 4);

                    *p2++ = v0;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset++;
                }
            }
        }

        public void WriteInt16(short v0, short v1,
            short v2, short v3, short v4, short v5)
        {
            if (this.Offset + 3 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    short* p2 = (short*)(p + this.Offset * 4);

                    *p2++ = v0;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset++;
                    *p2++ = v4;
                    *p2++ = v5;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Eight signed 16-bit values across four slots.
        /// </summary>
        public void WriteInt16(short v0, short v1, short v2, short v3, short v4, short v5, short v6, short v7)
        {
            if (this.Offset + 4 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    short* p2 = (short*)(p + this.Offset * 4);

                    *p2++ = v0;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    *p2++ = v3;
                    this.Offset++;
                    *p2++ = v4;
                    *p2++ = v5;
                    this.Offset++;
                    *p2++ = v6;
                    *p2++ = v7;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Rounds the slot count up by pairs, as the ushort version does; an odd count leaves half
        /// of the last slot unwritten.
        /// </summary>
        public void WriteInt16(params short[] values)
        {
            int fullSlots = values.Length / 2;
            int x = values.Length % 2 == 0 ? fullSlots : fullSlots + 1;

            if (this.Offset + x > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    short* p2 = (short*)(p + this.Offset * 4);
                    for (uint i = 0; i < values.Length; i++)
                        *p2++ = values[i];
                }
            }

            this.Offset += x;
        }

        /// <summary>
        /// One 32-bit value fills exactly one slot, so no rounding is needed.
        /// </summary>
        public void WriteUInt32(uint v0)
        {
            if (this.Offset + 1 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    uint* p2 = (uint*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Each value takes a whole slot, so Offset advances once per value.
        /// </summary>
        public void WriteUInt32(uint v0, uint v1)
        {
            if (this.Offset + 2 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    uint* p2 = (uint*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                    *p2++ = v1;
                    this.Offset++;
                }
            }
        }

        public void WriteUInt32(uint v0, uint v1, uint v2)
        {
            if (this.Offset + 3 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    uint* p2 = (uint*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    this.Offset++;
                }
            }
        }

        public void WriteUInt32(uint v0, uint v1, uint v2, uint v3)
        {
            if (this.Offset + 4 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    uint* p2 = (uint*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    this.Offset++;
                    *p2++ = v3;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Each value is one whole slot, so the slots needed are simply values.Length; with Offset
        /// 2, components 4 and three values, the check reads 5 &gt; 4 and throws.
        /// </summary>
        public void WriteUInt32(params uint[] values)
        {
            if (this.Offset + values.Length > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    uint* p2 = (uint*)(p + this.Offset * 4);
                    for (uint i = 0; i < values.Length; i++)
                        *p2++ = values[i];
                }
            }

            // Advances by the value count, since each uint is one slot.
            this.Offset += values.Length;
        }

        /// <summary>
        /// Signed 32-bit value in one slot, in native byte order.
        /// </summary>
        public void WriteInt32(int v0)
        {
            if (this.Offset + 1 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    int* p2 = (int*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                }
            }
        }

        public void WriteInt32(int v0, int v1)
        {
            if (this.Offset + 2 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    int* p2 = (int*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                    *p2++ = v1;
                    this.Offset++;
                }
            }
        }

        public void WriteInt32(int v0, int v1, int v2)
        {
            if (this.Offset + 3 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    int* p2 = (int*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    this.Offset++;
                }
            }
        }

        public void WriteInt32(int v0, int v1, int v2, int v3)
        {
            if (this.Offset + 4 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    int* p2 = (int*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    this.Offset++;
                    *p2++ = v3;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// Same one-value-per-slot rule as WriteUInt32; an empty array leaves Offset unchanged.
        /// </summary>
        public void WriteInt32(params int[] values)
        {
            if (this.Offset + values.Length > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    int* p2 = (int*)(p + this.Offset * 4);
                    for (uint i = 0; i < values.Length; i++)
                        *p2++ = values[i];
                }
            }

            this.Offset += values.Length;
        }

        /// <summary>
        /// Stores the float's 4-byte IEEE 754 bit pattern in one slot through a float pointer.
        /// </summary>
        public void WriteSingle(float v0)
        {
            if (this.Offset + 1 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    float* p2 = (float*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                }
            }
        }

        public void WriteSingle(float v0, float v1)
        {
            if (this.Offset + 2 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    float* p2 = (float*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                    *p2++ = v1;
                    this.Offset++;
                }
            }
        }
        /// <summary>
        /// Three floats in three slots.
        /// </summary>
        public void WriteSingle(float v0, float v1, float v2)
        {
            if (this.Offset + 3 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    float* p2 = (float*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    this.Offset++;
                }
            }
        }

        public void WriteSingle(float v0, float v1,
            float v2, float v3)
        {
            if (this.Offset + 4 > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    float* p2 = (float*)(p + this.Offset * 4);

                    *p2++ = v0;
                    this.Offset++;
                    *p2++ = v1;
                    this.Offset++;
                    *p2++ = v2;
                    this.Offset++;
                    *p2++ = v3;
                    this.Offset++;
                }
            }
        }

        /// <summary>
        /// One float per slot, so the bounds check and the Offset step both use values.Length
        /// directly.
        /// </summary>
        public void WriteSingle(params float[] values)
        {
            if (this.Offset + values.Length > this.components)
                throw new ArgumentOutOfRangeException("Cannot write beyond the end of VertexBufferData, use Resize to increase size.");

            unsafe
            {
                fixed (byte* p = data)
                {
                    float* p2 = (float*)(p + this.Offset * 4);
                    for (uint i = 0; i < values.Length; i++)
                        *p2++ = values[i];
                }
            }

            this.Offset += values.Length;
        }

        /// <summary>
        /// Byte position of the next write, Offset * 4; Offset 3 gives 12.
        /// </summary>
        public int ByteOffset
        {
            get { return this.Offset * 4; }
        }
    }
}
