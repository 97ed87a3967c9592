/*
 * Decodes the first image of a GIF stream into a GifData. It checks the signature, reads the
 * logical screen size and optional global color table, and skips extension blocks. It then
 * inflates the first image descriptor's LZW data, reorders interlaced rows and copies a frame that
 * does not match the screen into a screen-sized buffer. Later frames are never read, because
 * decoding returns after the first descriptor.
 */
using Brivizo.Text;
using System;
using System.IO;
using System.Linq;

namespace Brivizo.Gif
{
    public static class GifImage
    {
        /// <summary>
        /// Bit in a packed flags byte that says a color table follows; the low three bits then give
        /// its size.
        /// </summary>
        public const int HasColorTable = 0x80; // '\x0080'

        public const int TrailerByte = 0x3B; // ';'

        public const int Seperator = 0x2C; // ','

        public const int IsInterlaced = 0x40; // '\x0040'

        public static GifData Read(Stream stream)
        {
            using (var reader = new BinDataStreamReader(stream, Endian.Little))
            {
                return Read(reader);
            }
        }
        /// <summary>
        /// Reads the specified stream as a GIF image.
        /// </summary>
        public static GifData Read(IBinaryReader reader)
        {
            GifData gif = new GifData();
            Read(reader, gif);
            return gif;
        }
        /// <summary>
        /// Reads the specified stream as a GIF image.
        /// </summary>
        public static void Read(IBinaryReader reader, GifData gif)
        {
            string signature = UTF8.FromBinaryData(reader.ReadData(6), false);
            if (signature != "GIF87a" && signature != "GIF89a")
            {
                throw new GifFormatException("File was not recognizable as a gif file");
            }
            ushort screenWidth = reader.ReadUInt16();
            ushort screenHeight = reader.ReadUInt16();
            byte flags = reader.ReadByte();
            reader.ReadByte();
            reader.ReadByte();
            Color[] table = null;
            if ((flags & HasColorTable) == HasColorTable)
            {
                // The table holds 2^(n+1) entries, where n is the low three flag bits, so n = 0
                // gives 2 colors and n = 7 gives 256; each entry is three bytes, with alpha set to
                // 255.
                table = new Color[(int)Math.Pow(2d, (double)((flags & 7) + 1))];
                for (int i = 0; i < table.Length; i++)
                {
                    table[i] = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);
                }
            }
            // Reads block introducers until the trailer byte; any byte other than the image
            // separator is treated as the start of an extension and skipped.
            for (byte check = reader.ReadByte(); check != TrailerByte; check = reader.ReadByte())
            {
                if (check == Seperator)
                {
                    ushort imgLeft = reader.ReadUInt16();
                    ushort imgTop = reader.ReadUInt16();
                    ushort imgWidth = reader.ReadUInt16();
                    ushort imgHeight = reader.ReadUInt16();
                    byte imgFlags = reader.ReadByte();
                    Color[] localTable = null;
                    // The local table is chosen over the global one when Create is called; without
                    // a global table it also becomes the fallback.
                    if ((imgFlags & HasColorTable) == HasColorTable)
                    {
                        localTable = new Color[(int)Math.Pow(2d, (double)((imgFlags & 7) + 1))];
                        for (int i = 0; i < localTable.Length; i++)
                        {
                            localTable[i] = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);
                        }
                        if (table == null)
                        {
                            table = localTable;
                        }
                    }
                    BinaryData pixels;
                    // A GifFormatException passes through unchanged; any other failure is rethrown
                    // as a GifFormatException carrying the original message.
                    try
                    {
                        pixels = GifLZW.Inflate(reader, imgWidth, imgHeight);
                    }
                    catch (GifFormatException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new GifFormatException("An error occurred while inflating gif LZW data: " + ex.Message);
                    }
                    if ((imgFlags & IsInterlaced) == IsInterlaced)
                    {
                        pixels = Deinterlace(pixels, imgWidth, imgHeight);
                    }
                    // Offset or differently sized frames are copied row by row into a buffer at
                    // least screen-sized. For example, a 10x10 screen with a 4x5 frame at left 2,
                    // top 3 gives a 10x10 buffer, and row i lands at index (3 + i) * 10 + 2.
                    if (imgLeft > 0 || imgTop > 0 || imgWidth != screenWidth || imgHeight != screenHeight)
                    {
                        int newWidth = Math.Max(imgLeft + imgWidth, screenWidth);
                        int newHeight = Math.Max(imgTop + imgHeight, screenHeight);
                        BinaryData newpixels = new BinaryData(newWidth * newHeight);
                        for (int i = 0; i < imgHeight; i++)
                        {
                            BinaryData.BlockCopy(pixels, i * imgWidth, newpixels, (imgTop + i) * newWidth + imgLeft, imgWidth);
                        }
                        pixels = newpixels;
                    }
                    GifData.Create(gif, screenWidth, screenHeight, localTable ?? table, pixels);
                    return;
                }
                // skip extension
                reader.ReadByte();
                // After the extension label, sub-blocks are skipped, each prefixed by its length
                // byte, until a zero length ends the extension; seekable streams jump past the
                // data, others read and discard it.
                for (byte count = reader.ReadByte(); count != 0; count = reader.ReadByte())
                {
                    if (reader.Stream.CanSeek)
                        reader.Stream.Seek(count, SeekOrigin.Current);
                    else
                        reader.ReadData(count);
                }
            }
            // Reached only when the trailer comes before any image separator.
            throw new GifFormatException("No image data found in gif file");
        }

        /// <summary>
        /// Rows are stored in four passes: every 8th row from 0, every 8th from 4, every 4th from
        /// 2, then every 2nd from 1. For height 5, the stored rows land at 0, 4, 2, 1, 3.
        /// </summary>
        private static BinaryData Deinterlace(BinaryData interlaced, int width, int height)
        {
            BinaryData decomp = new BinaryData(interlaced.Length);
            int row;
            int increment;
            int srcIndex = 0;
            for (int pass = 0; pass < 4; pass++)
            {
                if (pass == 0 || pass == 1)
                {
                    row = pass == 0 ? 0 : 4;
                    increment = 8;
                }
                else if (pass == 2)
                {
                    row = 2;
                    increment = 4;
                }
                else
                {
                    row = 1;
                    increment = 2;
                }
                while (row < height)
                {
                    BinaryData.BlockCopy(interlaced, srcIndex, decomp, row * width, width);
                    row += increment;
                    srcIndex += width;
                }
            }
            return decomp;
        }
    }
}
