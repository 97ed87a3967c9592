/*
 * Bit helpers for GIF packed fields: they convert a color table size field to an entry count and
 * back, and test, set or clear flag bits in bytes and uints.
 */
using Brivizo.Bitwise;
using System;

namespace Brivizo.Gif
{
    internal static class GifHelper
    {
        /// <summary>
        /// 2 raised to size + 1; for example, size 7 gives 256 and size 0 gives 2.
        /// </summary>
        public static int EntriesFromColorTableSize(byte size)
        {
            return (int)Math.Pow(2, size + 1);
        }
        /// <summary>
        /// Finds the highest set bit of entries - 1 among bits 7 to 1. For example, 256 gives 255,
        /// whose bit 7 yields 7; 8 gives 7, whose bit 2 yields 2. Entries of 2 or fewer give 0.
        /// </summary>
        public static byte ColorTableSizeFromEntries(int entries)
        {
            byte bytes = Cast.ToByte(entries - 1);
            byte mask = 0x80; //binary 1000 0000
            byte count = 0;

            for (byte j = 7; j > 0; j--)
            {
                if ((bytes & mask) == mask)
                {
                    count = j;
                    break;
                }
                mask = (byte)(mask >> 1);
            }
            return count;
        }

        /// <summary>
        /// True only when every bit of flag is set, so a flag of 0 is always reported as set.
        /// </summary>
        public static bool IsSet(byte val, byte flag)
        {
            return (val & flag) == flag;
        }

        public static bool IsSet(uint value, uint flag)
        {
            return (value & flag) == flag;
        }

        public static byte Set(byte val, byte mask, bool isSet)
        {
            return isSet ? Set(val, mask) : Unset(val, mask);
        }

        public static byte Set(byte val, byte mask)
        {
            val |= mask;
            return val;
        }

        public static byte Unset(byte val, byte mask)
        {
            // Clears the mask bits by ANDing with the complement of the mask.
            val &= Cast.ToByte(~mask);
            return val;
        }

        public static uint Set(uint val, uint mask, bool isSet)
        {
            return isSet ? Set(val, mask) : Unset(val, mask);
        }

        public static uint Set(uint val, uint mask)
        {
            val |= mask;
            return val;
        }

        public static uint Unset(uint val, uint mask)
        {
            val &= Cast.ToUInt(~mask);
            return val;
        }
    }
}
