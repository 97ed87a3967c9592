/*
 * Decodes one GIF image-data section into width times height color indexes. Inflate reads the
 * minimum code size, then joins every data sub-block up to the zero-length terminator. It runs a
 * variable-width LZW decoder over the joined bytes, reading codes least-significant bit first
 * through ReadBits and ReadBit. The dictionary is kept as prefix and suffix arrays. Each code's
 * string is pushed onto pixelStack in reverse and popped one pixel per loop pass. Decoding stops
 * early on end-of-information, an undefined code or exhausted data, and any remainder is
 * zero-filled.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Brivizo.Gif
{
    public static class GifLZW
    {
        /// <summary>
        /// Bounds the dictionary to 4096 codes, the largest count 12-bit codes can address.
        /// </summary>
        private const int stackSize = 4096;

        public unsafe static BinaryData Inflate(IBinaryReader reader, int width, int height)
        {
            int initialCodeSize = reader.ReadByte();
            if (initialCodeSize < 2 || initialCodeSize > 8) throw new InvalidOperationException("Gif data LZW code size was less than 2 or greater than 8");
            BinaryData blocks;
            using (var stream = new BinDataStreamWriter(new BinaryStream(), Endian.Little))
            {
                int blockSize;
                do
                {
                    blockSize = reader.ReadByte();
                    // Each sub-block is a length byte followed by that many bytes; a zero length
                    // ends the section.
                    if (blockSize > 0) stream.Write(reader.ReadData(blockSize));
                } while (blockSize > 0);
                stream.Stream.Flush();
                blocks = ((BinaryStream)stream.Stream).ToBinary();
            }

            // For example, initialCodeSize 8 gives clear code 256, end code 257 and first free
            // code 258, with codes starting at 9 bits.
            int clearCode = 1 << initialCodeSize;
            int eoiCode = clearCode + 1;
            int curFreeCode = clearCode + 2;
            int lastCode = -1;
            int curBits = initialCodeSize + 1;
            int curBitsMask = (1 << curBits) - 1;

            short[] prefix = new short[stackSize];
            byte[] suffix = new byte[stackSize];
            byte[] pixelStack = new byte[stackSize + 1];

            int code, incode;
            int nextToken = 0, arrOffset = 0;

            // Root codes each stand for the single byte equal to the code.
            for (code = 0; code < clearCode; code++)
            {
                prefix[code] = 0;
                suffix[code] = (byte)code;
            }

            byte[] blockArray = ((IBinaryDataDotNet)blocks).Data;
            fixed(byte* block_data_ptr = blockArray)
            {
                byte* block_data = block_data_ptr;
                byte* block_end = block_data_ptr + blockArray.Length;
                // temp_byte holds the byte currently being read bit by bit, and block_data already
                // points to the next byte.
                byte temp_byte = blockArray.Length > 0 ? *block_data++ : (byte)0;

                int index = 0, bufferLength = width * height, bitReadOffset = 0;

                BinaryData buffer = new BinaryData(bufferLength);

                while (index < bufferLength)
                {
                    if (arrOffset == 0)
                    {
                        // Stops when too few bytes remain for the next code.
                        if (block_end - block_data < (bitReadOffset + curBits) / 8) break;
                        code = ReadBits(ref block_data, curBits, ref bitReadOffset, ref temp_byte);
                        // A code above the next free slot cannot be in the dictionary yet.
                        if (code > curFreeCode || code == eoiCode) break;
                        if (code == clearCode)
                        {
                            curBits = initialCodeSize + 1;
                            curBitsMask = (1 << curBits) - 1;
                            curFreeCode = clearCode + 2;
                            lastCode = -1;
                            continue;
                        }
                        // The first code after a clear is a root; it is output directly and no
                        // entry is added.
                        if (lastCode == -1)
                        {
                            pixelStack[arrOffset++] = suffix[code];
                            lastCode = code;
                            nextToken = code;
                            continue;
                        }
                        incode = code;
                        // The code being defined right now stands for the previous string plus
                        // that string's first byte. That byte is pushed first because the stack
                        // pops in reverse.
                        if (code == curFreeCode)
                        {
                            pixelStack[arrOffset++] = (byte)nextToken;
                            code = lastCode;
                        }
                        // Walks the prefix chain, pushing suffixes until a root is reached; the
                        // root's suffix is the string's first byte.
                        while (code > clearCode)
                        {
                            pixelStack[arrOffset++] = suffix[code];
                            code = prefix[code];
                        }
                        nextToken = suffix[code] & 0xff;

                        if (curFreeCode >= stackSize) break;

                        pixelStack[arrOffset++] = (byte)nextToken;
                        prefix[curFreeCode] = (short)lastCode;
                        suffix[curFreeCode] = (byte)nextToken;
                        curFreeCode++;
                        // The code width grows when curFreeCode reaches a power of two. At 9 bits
                        // the mask is 511, and at 512 it becomes 10 bits with mask 1023; the
                        // stackSize check caps the width at 12 bits.
                        if (((curFreeCode & curBitsMask) == 0) && (curFreeCode < stackSize))
                        {
                            curBits++;
                            curBitsMask += curFreeCode;
                        }
                        lastCode = incode;
                    }
                    // Pops one pixel per pass; a new code is read only when the stack is empty.
                    arrOffset--;
                    buffer[index++] = pixelStack[arrOffset];
                }
                // Pixels not reached before an early stop are set to index 0.
                for (int i = index; i < bufferLength; i++)
                {
                    buffer[i] = 0x00;
                }
                return buffer;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private unsafe static int ReadBits(ref byte* reader, int bits, ref int curBit, ref byte b)
        {
            int value = 0;
            for (int i = 0; i < bits; i++)
            {
                value |= ReadBit(ref reader, ref curBit, i, ref b);
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private unsafe static int ReadBit(ref byte* reader, ref int curBit, int n, ref byte b)
        {
            // Takes bit curBit of the current byte and places it at position n, so codes are
            // assembled least-significant bit first. After 8 bits the next byte is loaded.
            int retVal = ((b & (1 << curBit)) >> curBit) << n;
            curBit = (curBit + 1) % 8;
            if (curBit == 0)
            {
                b = *reader++;
            }
            return retVal;
        }
    }
}
