/*
 * Reads and writes TGA images between byte data and CanvasPixelData. Loading switches the data to
 * little-endian and parses the header. It then skips the ID and color map bytes and fills pixels
 * with ReadPixelData or ReadPixelDataRLE, which place pixels by the origin resolved in
 * GetXYStartEnd; the caller's endian is restored afterward. Only uncompressed and RLE true-color
 * images at 24 or 32 bits are decoded. Saving writes an 18-byte header with a bottom-left origin,
 * then rows from the bottom up, raw or as RLE packets sized by GetRunLength, and every stream
 * overload funnels into the IBinaryWriter one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Brivizo.Utilities;

namespace Brivizo.Targa
{
	public static class TargaImage
	{
		/// <summary>
		/// Collects every declared TGADataType value so FromData can reject type bytes that match
		/// no enum member.
		/// </summary>
		static TargaImage()
		{
			TargaImage.validDataTypes = new HashSet<TGADataType>();
			foreach (TGADataType type in Enum.GetValues(typeof(TGADataType)).Cast<TGADataType>())
			{
				TargaImage.validDataTypes.Add(type);
			}
		}

		#region Private Constants
		/// <summary>
		/// The high bit of an RLE packet header marks a repeated run; its value, 128, is also the
		/// most pixels one packet can hold.
		/// </summary>
		private const int rleBit = 0b_1000_0000;
		#endregion

		#region Private Constants
		/// <summary>
		/// Selects bits 4 and 5 of the image descriptor byte, which give the screen origin;
		/// shifting right by 4 yields 0 to 3.
		/// </summary>
		private const int screenOriginMask = 0b_0011_0000;
		#endregion

		private static HashSet<TGADataType> validDataTypes;

		#region Loading a Targa Image
		public static CanvasPixelData FromStream(Stream stream)
		{
			// Buffers the whole stream into BinaryData before parsing.
			return TargaImage.FromData(stream.ToBinaryData());
		}

		public static CanvasPixelData FromData(BinaryData data)
		{
			Endian originalEndian = data.Endian;

			// TGA header fields are little-endian; the finally block restores the caller's setting
			// even when parsing throws.
			data.Endian = Endian.Little;
			try
			{
				// Header byte 0 is the length of the image ID field, which is skipped once the
				// rest of the header has been read.
				int idLength = data.ReadByte();
				TGAColorMapType colorMap = (TGAColorMapType)data.ReadByte();
				byte dataTypeByte = data.ReadByte();
				if (!TargaImage.validDataTypes.Contains((TGADataType)dataTypeByte) || dataTypeByte == 8)
				{
					throw new InvalidDataException("Invalid targa data type value, file was not a valid targa file.");
				}
				TGADataType dataType = (TGADataType)dataTypeByte;
				switch (dataType)
				{
					case TGADataType.NoImageData:
						{
							data.Endian = originalEndian;
							// A header declaring no image data yields an empty canvas without
							// reading further.
							return new CanvasPixelData(0, 0, 0);
						}
					case TGADataType.RGB:
					case TGADataType.RLERGB:
						{
							// The compression flag bit separates RLERGB from RGB and picks the
							// decoder below.
							bool rleCompressed = (dataType & TGADataType.RLECompressed) != 0;
							int colorMapBytesOffset = 0;
							if (colorMap == TGAColorMapType.ColorMapped)
							{
								// With a color map, the first-entry index is skipped, then the
								// entry count times the bytes per entry gives the map's length,
								// which is skipped later; for example 256 entries of 24 bits give
								// 768 bytes. An entry size other than 15, 16, 24 or 32 bits makes
								// BytesPerPixel throw.
								data.Seek(2);
								ushort entryCount = data.ReadUInt16();
								int bytesPerPix = TargaImage.BytesPerPixel(data.ReadByte());
								colorMapBytesOffset = entryCount * bytesPerPix;
							}
							else
							{
								// Without a color map, its five specification bytes are skipped
								// unread.
								data.Seek(5);
							}

							data.Seek(2); //xOrigin
							data.Seek(2); //yOrigin

							ushort width = data.ReadUInt16();
							ushort height = data.ReadUInt16();
							byte bitDepth = data.ReadByte();
							// Only 24 and 32 bits per pixel reach a decoder; any other depth falls
							// out of the switch to the exception.
							switch (bitDepth)
							{
								case 24:
								case 32:
									{
										// Reads the image descriptor byte; the ID field and color
										// map come next in the file and are skipped so reading
										// lands on the pixel data.
										TGAScreenOrigin screenOrigin = (TGAScreenOrigin)((data.ReadByte() & TargaImage.screenOriginMask) >> 4);
										data.Seek(idLength);
										data.Seek(colorMapBytesOffset);

										// The canvas is made at full size first, so pixels left
										// unread by a truncated file keep their constructed
										// values.
										var pixelData = new CanvasPixelData(width, height, 0);
										if (rleCompressed)
										{
											TargaImage.ReadPixelDataRLE(data, pixelData, bitDepth, screenOrigin);
										}
										else
										{
											TargaImage.ReadPixelData(data, pixelData, bitDepth, screenOrigin);
										}

										return pixelData;
									}
							}
							throw new InvalidDataException($"Invalid bit depth {bitDepth}, bit depth unsupported (only 24 and 32 bit supported) or file was not a valid targa file.");
						}
				}
				// Declared types other than NoImageData, RGB and RLERGB end here.
				throw new NotImplementedException($"Can't load targa images of type {dataType.GetName<TGADataType>()}.");
			}
			finally
			{
				data.Endian = originalEndian;
			}
		}

		private static void ReadPixelDataRLE(BinaryData data, CanvasPixelData pixelData, int bitDepth, TGAScreenOrigin origin)
		{
			int bytesPerPix = TargaImage.BytesPerPixel(bitDepth);
			// Only the start corner and step directions are used; the end values are discarded. x
			// and yStart then walk the canvas across packets, because a run may continue onto the
			// next row.
			TargaImage.GetXYStartEnd(pixelData, origin, out int x, out _, out int xStep, out int y, out _, out int yStep);
			int xStart = x;
			int yStart = y;
			while (!EndOfData(data, pixelData, yStart, origin))
			{
				// With the header's high bit set, one pixel follows and is repeated; otherwise
				// that many literal pixels follow. The low seven bits plus one give the count:
				// 0x83 repeats one pixel 4 times, and 0x02 is followed by 3 pixels.
				byte packet = data.ReadByte();
				bool compressed = (packet & TargaImage.rleBit) != 0;
				int runLength = (packet & ~TargaImage.rleBit) + 1;
				if (compressed)
				{
					// A truncated final pixel ends decoding rather than reading past the data.
					if (data.Location + bytesPerPix > data.Length)
					{
						return;
					}
					// Pixels are stored blue, green, red, then alpha at 32 bits; at 24 bits alpha
					// is set to 255.
					byte b = data.ReadByte();
					byte g = data.ReadByte();
					byte r = data.ReadByte();
					byte a = 255;
					if (bytesPerPix > 3)
					{
						a = data.ReadByte();
					}
					for (int i = 0; i < runLength; i++)
					{
						// Stepping out of the row wraps to the start column of the next row, which
						// is the row above for bottom origins and the row below for top origins.
						if (x >= pixelData.Width || x < 0)
						{
							x = xStart;
							yStart += yStep;
						}
						// A run extending past the last row is cut off here.
						if (yStart < 0 || yStart >= pixelData.Height)
						{
							return;
						}
						pixelData.SetPixel(x, yStart, r, g, b, a);
						x += xStep;
					}
				}
				else
				{
					for (int i = 0; i < runLength; i++)
					{
						if (x >= pixelData.Width || x < 0)
						{
							x = xStart;
							yStart += yStep;
						}
						// Checked for each pixel because a literal run can use up the remaining
						// data or rows partway through.
						if (EndOfData(data, pixelData, yStart, origin))
						{
							return;
						}
						if (data.Location + bytesPerPix > data.Length)
						{
							return;
						}
						byte b = data.ReadByte();
						byte g = data.ReadByte();
						byte r = data.ReadByte();
						byte a = bytesPerPix > 3 ? data.ReadByte() : (byte)255;
						pixelData.SetPixel(x, yStart, r, g, b, a);
						x += xStep;
					}
				}
			}
		}

		//impl-note: changes need to be also put in the conditions in the ReadPixelDataRLE method
		[System.Runtime.CompilerServices.InlineCode("({data}.location >= {data}.length || ({origin} === 2 || {origin} === 3 ? {y} >= {pixelData}.height : {y} < 0))")]
		private static bool EndOfData(BinaryData data, CanvasPixelData pixelData, int y, TGAScreenOrigin origin)
		{
			// Decoding ends once every byte is consumed or the current row has passed the last row
			// in reading order: top origins count rows up to Height, and the others count down
			// past 0.
			if (data.Location < data.Length)
			{
				switch (origin)
				{
					case TGAScreenOrigin.TopLeft:
					case TGAScreenOrigin.TopRight:
						{
							return y >= pixelData.Height;
						}
				}
				return y < 0;
			}
			return true;
		}

		private static void ReadPixelData(BinaryData data, CanvasPixelData pixelData, int bitDepth, TGAScreenOrigin origin)
		{
			int bytesPerPix = TargaImage.BytesPerPixel(bitDepth);
			// Rows are read whole, one at a time from the origin corner, each starting at the
			// origin's start column; a pixel that does not fit in the remaining bytes stops
			// decoding.
			TargaImage.GetXYStartEnd(pixelData, origin, out int x, out _, out int xStep, out int y, out _, out int yStep);

			int originalX = x;
			while (y >= 0 && y < pixelData.Height)
			{
				x = originalX;
				while (x >= 0 && x < pixelData.Width)
				{
					if (data.Location + bytesPerPix > data.Length)
					{
						return;
					}
					byte b = data.ReadByte();
					byte g = data.ReadByte();
					byte r = data.ReadByte();
					int a = (bytesPerPix <= 3) ? 255 : data.ReadByte();
					pixelData.SetPixel(x, y, r, g, b, a);
					x += xStep;
				}
				y += yStep;
			}
		}

		/// <summary>
		/// Maps the origin to a traversal order. For a 4x3 canvas with BottomLeft, x runs 0 to 3
		/// with step 1 and y runs 2 down to 0, so the file's first pixel lands at (0, 2). Origin
		/// values outside the four cases fall back to BottomLeft.
		/// </summary>
		private static void GetXYStartEnd(
			CanvasPixelData pixelData,
			TGAScreenOrigin origin,
			out int xStart,
			out int xEnd,
			out int xStep,
			out int yStart,
			out int yEnd,
			out int yStep)
		{
			switch (origin)
			{
				case TGAScreenOrigin.BottomLeft:
					xStart = 0;
					xEnd = pixelData.Width - 1;
					xStep = 1;
					yStart = pixelData.Height - 1;
					yEnd = 0;
					yStep = -1;
					break;
				case TGAScreenOrigin.BottomRight:
					xStart = pixelData.Width - 1;
					xEnd = 0;
					xStep = -1;
					yStart = pixelData.Height - 1;
					yEnd = 0;
					yStep = -1;
					break;
				case TGAScreenOrigin.TopLeft:
					xStart = 0;
					xEnd = pixelData.Width - 1;
					xStep = 1;
					yStart = 0;
					yEnd = pixelData.Height - 1;
					yStep = 1;
					break;
				case TGAScreenOrigin.TopRight:
					xStart = pixelData.Width - 1;
					xEnd = 0;
					xStep = -1;
					yStart = 0;
					yEnd = pixelData.Height - 1;
					yStep = 1;
					break;
				default:
					{
						xStart = 0;
						xEnd = pixelData.Width - 1;
						xStep = 1;
						yStart = pixelData.Height - 1;
						yEnd = 0;
						yStep = -1;
						break;
					}
			}
		}

		/// <summary>
		/// 15 and 16 bits both take 2 bytes; any other depth not listed throws
		/// NotImplementedException.
		/// </summary>
		private static int BytesPerPixel(int bitDepth)
		{
			switch (bitDepth)
			{
				case 16:
				case 15:
					return 2;
				case 24:
					return 3;
				case 32:
					return 4;
			}
			throw new NotImplementedException($"Unsupported targa bit depth {bitDepth}.");
		}
		#endregion

		#region Saving a Targa Image
		public static void SaveToStream(CanvasPixelData pixelData, Stream stream, TGADataType type, bool includeAlpha)
		{
			// Wraps the stream in a little-endian writer so the header's 16-bit fields follow TGA
			// byte order.
			using (var writer = new BinDataStreamWriter(stream, Endian.Little, true))
			{
				TargaImage.SaveToStream(pixelData, (IBinaryWriter)writer, type, includeAlpha);
			}
		}

		public static void SaveToStream(CanvasPixelData pixelData, BinaryStream stream, TGADataType type, bool includeAlpha)
		{
			using (var writer = new BinDataStreamWriter(stream, Endian.Little, true))
			{
				TargaImage.SaveToStream(pixelData, (IBinaryWriter)writer, type, includeAlpha);
			}
		}

		public static void SaveToStream(CanvasPixelData pixelData, IBinaryStream stream, TGADataType type, bool includeAlpha)
		{
			using (var writer = new BinDataStreamWriter((BinaryStream)stream, Endian.Little, true))
			{
				TargaImage.SaveToStream(pixelData, (IBinaryWriter)writer, type, includeAlpha);
			}
		}

		/// <summary>
		/// The header is a zero-length ID, no color map, the data type, five zeroed color map
		/// bytes, zero x and y origin, width, height, depth 24 or 32, then the descriptor. No ID or
		/// color map data follows it. Width and height are cast to ushort, so values above 65535
		/// wrap.
		/// </summary>
		public static void SaveToStream(CanvasPixelData pixelData, IBinaryWriter binWriter, TGADataType type, bool includeAlpha)
		{
			binWriter.WriteByte(0);
			binWriter.WriteByte(0);
			switch (type)
			{
				case TGADataType.RGB:
				case TGADataType.RLERGB:
					{
						//Write basic header
						binWriter.WriteByte((byte)type); //Data Type
						binWriter.Write(new byte[5], 0, 5); //ColorMap
						binWriter.WriteUInt16(0);
						binWriter.WriteUInt16(0);

						binWriter.WriteUInt16((ushort)pixelData.Width);
						binWriter.WriteUInt16((ushort)pixelData.Height);

						binWriter.WriteByte(includeAlpha ? (byte)32 : (byte)24);
						binWriter.WriteByte(includeAlpha ? (byte)8 : (byte)0); //screen origin: 0, no alpha: 0, with alpha: 1000

						//Write pixel data
						if ((type & TGADataType.RLECompressed) != 0)
						{
							TargaImage.WritePixelDataRLE(pixelData, binWriter, includeAlpha);
						}
						else
						{
							TargaImage.WritePixelData(pixelData, binWriter, includeAlpha);
						}
						binWriter.Stream.Flush();
						break;
					}
				default:
					// Other types cannot be written, and by this point the ID length and color map
					// type bytes have already been written.
					throw new NotImplementedException($"Can't save targa images of type {type.GetName<TGADataType>()}.");
			}
		}

		/// <summary>
		/// Emits rows bottom first to match the origin written in the header. For a row A A A B C C
		/// this gives a repeat packet 0x82 with one A, then a literal packet 0x01 with B and C,
		/// then a literal packet 0x00 with the last C.
		/// </summary>
		private static void WritePixelDataRLE(CanvasPixelData pixelData, IBinaryWriter writer, bool includeAlpha)
		{
			int x = 0;
			for (int y = pixelData.Height - 1; y >= 0;)
			{
				bool rle;
				// The last pixel in a row has no neighbour to compare with, so it always starts a
				// single-pixel literal packet.
				if (x == pixelData.Width - 1)
				{
					rle = false;
				}
				else
				{
					if (pixelData[x, y, 0] != pixelData[x + 1, y, 0] ||
						pixelData[x, y, 1] != pixelData[x + 1, y, 1] ||
						pixelData[x, y, 2] != pixelData[x + 1, y, 2] ||
						(includeAlpha && pixelData[x, y, 3] != pixelData[x + 1, y, 3]))
					{
						rle = false;
					}
					else
					{
						rle = true;
					}
				}
				int pixelsWritten = TargaImage.GetRunLength(pixelData, x, y, includeAlpha, rle);
				// Stores the length minus one, ORed with the high bit for a repeat run, matching
				// what ReadPixelDataRLE decodes.
				int countByte = rle ? (pixelsWritten - 1) | TargaImage.rleBit : (pixelsWritten - 1);
				writer.WriteByte((byte)countByte);
				if (rle)
				{
					var pix = pixelData.GetPixel(x, y);
					writer.WriteByte(pix.B);
					writer.WriteByte(pix.G);
					writer.WriteByte(pix.R);
					if (includeAlpha)
					{
						writer.WriteByte(pix.A);
					}
					x += pixelsWritten;
				}
				else
				{
					for (int i = 0; i < pixelsWritten; i++)
					{
						var pix = pixelData.GetPixel(x, y);
						writer.WriteByte(pix.B);
						writer.WriteByte(pix.G);
						writer.WriteByte(pix.R);
						if (includeAlpha)
						{
							writer.WriteByte(pix.A);
						}
						x++;
					}
				}
				// Packets never cross a row because GetRunLength stops at the row end, so x resets
				// and y moves one row up.
				if (x >= pixelData.Width)
				{
					x = 0;
					y--;
				}
			}
		}

		/// <summary>
		/// A repeat run counts consecutive pixels equal to the first. A literal run counts up to
		/// and including the first pixel that equals its right neighbour. Both stop at the row end
		/// or at 128, the most one packet can encode.
		/// </summary>
		private static int GetRunLength(CanvasPixelData pixelData, int x, int y, bool includeAlpha, bool rle)
		{
			int length = 1;
			if (rle)
			{
				while (x + 1 < pixelData.Width &&
					   TargaImage.MatchesNext(pixelData, x, y, includeAlpha))
				{
					length++;
					if (length == TargaImage.rleBit)
					{
						return length;
					}
					x++;
				}
			}
			else
			{
				while (x + 1 < pixelData.Width &&
					   !TargaImage.MatchesNext(pixelData, x, y, includeAlpha))
				{
					length++;
					if (length == TargaImage.rleBit)
					{
						return length;
					}
					x++;
				}
			}

			return length;
		}

		/// <summary>
		/// Channel 3 is compared only when alpha is written, so pixels differing only in alpha
		/// still merge into one run at 24 bits.
		/// </summary>
		private static bool MatchesNext(CanvasPixelData pixelData, int x, int y, bool includeAlpha)
		{
			return pixelData[x + 0, y, 0] == pixelData[x + 1, y, 0] &&
				   pixelData[x + 0, y, 1] == pixelData[x + 1, y, 1] &&
				   pixelData[x + 0, y, 2] == pixelData[x + 1, y, 2] &&
				   (!includeAlpha || pixelData[x + 0, y, 3] == pixelData[x + 1, y, 3]);
		}

		/// <summary>
		/// Bottom row first, left to right, matching the header's origin; each pixel is written
		/// blue, green, red, then alpha if included.
		/// </summary>
		private static void WritePixelData(CanvasPixelData pixelData, IBinaryWriter writer, bool includeAlpha)
		{
			for (int y = pixelData.Height - 1; y >= 0; y--)
			{
				for (int x = 0; x < pixelData.Width; x++)
				{
					var pix = pixelData.GetPixel(x, y);
					writer.WriteByte(pix.B);
					writer.WriteByte(pix.G);
					writer.WriteByte(pix.R);
					if (includeAlpha)
					{
						writer.WriteByte(pix.A);
					}
				}
			}
		}

		/// <summary>
		/// Encodes into an in-memory BinaryStream and returns its contents.
		/// </summary>
		public static BinaryData SaveToBinary(CanvasPixelData pixelData, TGADataType type, bool includeAlpha)
		{
			using (var stream = new BinaryStream())
			{
				TargaImage.SaveToStream(pixelData, stream, type, includeAlpha);
				stream.Flush();
				return stream.ToBinary();
			}
		}
		#endregion
	}
}
