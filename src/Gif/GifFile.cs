using System;
using System.Collections.Generic;

namespace Brivizo.Gif
{
	/// <summary>
	/// <para>An image descriptor block containing positional and size information about an image
	/// on the GIF canvas. This block precedes the local color table (if used) and image data.
	/// </para>
	/// Reference: https://www.w3.org/Graphics/GIF/spec-gif89a.txt
	/// </summary>
	internal class GifImageDescriptor
	{
		/// <summary>
		///  Specifies where the image will be stored using
		///  left,top as offsets,width to specify the width of the image
		///  and height to specify the height of the image.
		/// </summary>
		private ushort left, top, width, height;

		// packed field bits 0-7
		//  M -> 0 - Local color table flag.
		//  I -> 1 - Interlaced image flag.
		//  S -> 2 - Sort flag.
		//  R -> 3, 4 - Reserved
		//  SIZE -> 5, 6, 7 - Size of local color table
		private byte flags;

		/// <summary>
		/// Only the low three bits of the packed byte are treated as the table size. The setter
		/// masks an incoming value to this range, so 9 is stored as 1.
		/// </summary>
		private const byte colorTableSizeMask = 0x7;

		/// <summary>
		/// This byte is written before the descriptor fields. The reading constructor does not read
		/// it, so the caller must have consumed it already.
		/// </summary>
		public const byte Seperator = 0x2C;

		/// <summary>
		/// Constructs an empty image descriptor,
		/// setting things such as flags to their default states.
		/// </summary>
		public GifImageDescriptor()
		{
		}

		/// <summary>
		/// Function that reads the GIF Image Descriptor
		/// block that precedes the local color table (if used)
		/// and image data.
		/// </summary>
		/// <param name="reader">A binary reader to read binary data.</param>
		public GifImageDescriptor(IBinaryReader reader)
		{
			/* Position within canvas. """ */
			left = reader.ReadUInt16();
			top = reader.ReadUInt16();
			/* frame size. """ */
			width = reader.ReadUInt16();
			height = reader.ReadUInt16();
			/* flags. """ */
			flags = reader.ReadByte();
		}

		/// <summary>
		/// Function that writes the image descriptor to a binary stream.
		/// </summary>
		/// <param name="writer">The stream to write to.</param>
		public void Write(IBinaryWriter writer)
		{
			// The separator is emitted here even though the reader does not expect it. A
			// descriptor that is written and read back must have its separator consumed by the
			// caller.
			writer.WriteByte(Seperator);
			writer.WriteUInt16(left);
			writer.WriteUInt16(top);
			writer.WriteUInt16(width);
			writer.WriteUInt16(height);
			writer.WriteByte(flags);
		}

		#region Properties
		public bool HasLocalColorTable
		{
			get { return GifHelper.IsSet(flags, 0x80); }
			set { flags = GifHelper.Set(flags, 0x80, value); }
		}

		public byte LocalColorTableSize
		{
			// Reads the raw three-bit field. It is not the number of table entries.
			get { return (byte)(flags & colorTableSizeMask); }
			// Clears the old size bits before OR-ing in the new ones, so a smaller size never
			// keeps leftover bits from a larger one.
			set 
			{
				// set size
				byte size = (byte)(value & colorTableSizeMask);

				// clear bits
				flags = GifHelper.Unset(flags, colorTableSizeMask);

				// mask size onto flags
				flags = GifHelper.Set(flags, size);

			}
		}

		public bool Sorted
		{
			get { return GifHelper.IsSet(flags, 0x20); }
			set { flags = GifHelper.Set(flags, 0x20, value); }
		}

		public bool Interlaced
		{
			get { return GifHelper.IsSet(flags, 0x40); }
			set { flags = GifHelper.Set(flags, 0x40, value); }
		}

		public ushort Left
		{
			get { return left; }
			set { left = value; }
		}

		public ushort Top
		{
			get { return top; }
			set { top = value; }
		}

		public ushort Width
		{
			get { return width; }
			set { width = value; }
		}

		public ushort Height
		{
			get { return height; }
			set { height = value; }
		}
		#endregion

	} // GifImageDescriptor

	/// <summary>
	/// <para>A class to contain information about a GIF extension block.
	/// </para>
	/// A GIF extension block can contain, but are not limited to:
	/// textual information, toolkit-specific data, 
	/// streams, and animations.
	/// </summary>
	internal abstract class GifExtension
	{
		/// <summary>
		/// <para>The introducer that specifies the start of
		/// an extension block.
		/// </para>
		/// Is part of the protocol defined in:
		/// Extensions. Appendix B. Graphics Interchange Format, Version 89a. 
		/// CompuServe, Inc. July 31, 1990.
		/// </summary>
		public const byte Introducer = 0x21; // !

		/// <summary>
		/// The identifier used to locate the start of an extension
		/// </summary>
		protected byte extensionType;

		/// <summary>
		/// The size of the extension.
		/// </summary>
		protected byte size;

		/// <summary>
		/// The terminator for an extension.
		/// </summary>
		protected byte terminator;

		/// <summary>
		/// Constructs a GIF extension. Sets the introducer and
		/// the type of extension.
		/// </summary>
		/// <param name="type">The type of GIF extension.</param>
		public GifExtension(GifExtensionType type)
		{
			// The type is cast to a single byte for the extension label. Any bits above the low
			// eight are dropped.
			extensionType = (byte)type;
		}

		/// <summary>
		/// Writes a GIF extension to a stream.
		/// </summary>
		/// <param name="writer">The writer to write to.</param>
		public virtual void Write(IBinaryWriter writer)
		{
			// write introducer,
			// write extension type
			// size, length of blocks (optional)
			// terminator (optional)
			writer.WriteByte(Introducer);
			writer.WriteByte(extensionType);
			// Subclasses write their body right after this size byte, so the header order must
			// stay introducer, label, size.
			writer.WriteByte(size);
		}

		/// <summary>
		/// The type of extension we have encountered.
		/// </summary>
		public GifExtensionType ExtensionType
		{
			get { return (GifExtensionType)(extensionType); }
		}

		public byte Size
		{
			get { return size; }
		}
	} // GifExtension

	/// <summary>
	/// <para>A class to represent a graphic control extension.
	/// Contains information about rendering style of a nested
	/// block.
	/// </para>
	/// The block precedes a table based image, and forms a scope
	/// with it. Are considered "atomic", and may not be split up.
	/// </summary>
	internal class GifGraphicsControlExtension : GifExtension
	{
		/// <summary>
		/// <para>Fields describing the block in the scope.
		/// </para>
		/// Is part of the protocol defined in:
		/// Extensions. Appendix C. Graphics Interchange Format, Version 89a. 
		/// CompuServe, Inc. July 31, 1990.
		/// </summary>
		private byte flags;

		/// <summary>
		/// How long to wait before displaying
		/// the next block in the scope.
		/// </summary>
		private ushort delay;

		/// <summary>
		/// Color index of transparent color.
		/// </summary>
		private byte transparentColor;

		/// <summary>
		/// Mask used to set/unset the disposal method bits.
		/// </summary>
		private const byte disposalMethodMask = 0x1C;

		/// <summary>
		/// Creates an empty graphics control extension.
		/// </summary>
		public GifGraphicsControlExtension() 
			: base(GifExtensionType.Graphics)
		{
			// specify the data block size for this extension
			size = (byte)(4);
		}

		/// <summary>
		/// Reads a graphics control extension block from
		/// a binary reader's location.
		/// </summary>
		/// <param name="reader"></param>
		/// <exception cref="FormatException">
		/// Thrown when the size of the extension is unexpected.
		/// </exception>
		public GifGraphicsControlExtension(IBinaryReader reader)
			: this()
		{
			// read size of extension, should always be 4! Only extension
			// that does not have a variable size, ATM.
			// ignore introducer, extension type sois already known. """.

			byte sizeInData = reader.ReadByte();

			// verify size.
			if (size != sizeInData)
			{
				// The fixed size of 4 is set by the parameterless constructor. Any other value
				// means the stream is out of step, so parsing stops here rather than misreading
				// the fields.
				throw new System.FormatException(
					String.Format("Graphics control extension size didn't match, was {0}, expected {1}.",
						sizeInData,
						this.size)
				);
			}

			// read packed fields. """
			flags = reader.ReadByte();

			// read delay. """
			delay = reader.ReadUInt16();

			// read transparent color. """
			transparentColor = reader.ReadByte();

			// read terminator, not necessary.
			reader.ReadByte();
		} // constructor

		/// <summary>
		/// Writes a graphics control extension to a binary stream.
		/// </summary>
		/// <param name="writer">The stream to write to.</param>
		public override void Write(IBinaryWriter writer)
		{
			// write header - introducer, extension label, data block size. """
			base.Write(writer);

			// write packed fields. """
			writer.WriteByte(flags);

			// write delay. """
			writer.WriteUInt16(delay);

			// write transparent color. """
			writer.WriteByte(transparentColor);

			// write terminator. """
			writer.WriteByte(terminator);
		}

		#region Properties

		/// <summary>
		/// The color that should be made transparent
		/// for the given image.
		/// </summary>
		public byte TransparentColor
		{
			get { return transparentColor; }
			set { transparentColor = value; }
		}

		/// <summary>
		/// Delay for the next image to be displayed.
		/// </summary>
		public ushort Delay
		{
			get { return delay; }
			set { delay = value; }
		}

		/// <summary>
		/// Check if the transparent color bit is set.
		/// </summary>
		public bool Transparency
		{
			get { return GifHelper.IsSet(flags, 0x1); }
			set { flags = GifHelper.Set(flags, 0x1, value); }
		}

		/// <summary>
		/// Check if the wait for input bit is set.
		/// Depreciated paramater, backward compatibility.
		/// </summary>
		[Obsolete("Recommend default value of zero.")]
		public bool WaitForUserInput
		{
			get { return GifHelper.IsSet(flags, 0x2); }
			set { flags = GifHelper.Set(flags, 0x2, value); }
		}

		/// <summary>
		/// How to "clean up" at the end of the image.
		/// </summary>
		public GifDisposalMethod DisposalMethod
		{
			// The disposal method sits in bits 2 to 4. For example, flags 0x09 gives (0x09 & 0x1C)
			// >> 2 = 2.
			get { return (GifDisposalMethod)((flags & disposalMethodMask) >> 2); }
			set 
			{
				// do not allow the -1 value.
				if (value == GifDisposalMethod.DontCare)
				{
					throw new ArgumentException(
						string.Format("{0}.{1} is not part of the GIF specification.",
							value.GetType().ToString(),
							value.GetName<GifDisposalMethod>())
						);
				}

				// set disposal method as new value, keep with constraints ATM.
				byte disMethod = (byte)((Cast.ToByte((int)value << 2)) & disposalMethodMask);

				// unset mask area for disposal method, so it can be set by our value.
				flags = GifHelper.Unset(flags, disposalMethodMask);

				// set the new disposal method bits
				flags = GifHelper.Set(flags, disMethod);
			} // set
		}
		#endregion
	} // GifGraphicsControlExtension

	/// <summary>
	/// A class representing the application extension block.
	/// </summary>
	internal class GifApplicationExtension : GifExtension
	{
		/// <summary>
		/// <para>The introducer that specifies the application.
		/// </para>
		/// Is part of the protocol defined in:
		/// Application Extension. Extensions. Graphics Interchange Format, Version 89a. 
		/// CompuServe, Inc. July 31, 1990.
		/// </summary>
		BinaryData introducer = Brivizo.Text.UTF8.ToBinaryData("NETSCAPE");

		/// <summary>
		/// <para>The application authentication. Three bytes long.
		/// </para>
		/// Is part of the protocol defined in:
		/// Application Extension. Extensions. Graphics Interchange Format, Version 89a. 
		/// CompuServe, Inc. July 31, 1990.
		/// </summary>
		BinaryData authentication = Brivizo.Text.UTF8.ToBinaryData("2.0");

		/// <summary>
		/// <para>Application specific block that contains the actual data.
		/// </para>
		/// Is part of the protocol defined in:
		/// Application Extension. Extensions. Graphics Interchange Format, Version 89a. 
		/// CompuServe, Inc. July 31, 1990.
		/// </summary>
		GifApplicationBlock appBlock = new GifApplicationBlock();

		/// <summary>
		/// Construct a empty application extension.
		/// </summary>
		public GifApplicationExtension()
			: base(GifExtensionType.Application)
		{
			// Eleven bytes is the length of the application identifier plus the authentication
			// code that follow the size byte.
			size = 11;
		}

		/// <summary>
		/// Parses an application extension, and the netscape specific
		/// application block, from a binary stream.
		/// </summary>
		/// <param name="reader">The stream to read the extension from.</param>
		/// <exception cref="FormatException">
		/// Thrown if the size of the application block or extension doesn't match
		/// the expected size.
		/// </exception>
		public GifApplicationExtension(IBinaryReader reader)
			: this()
		{   // read size of extension, should always be 11. """.

			// ignore introducer. """
			byte sizeInData = reader.ReadByte();

			// verify size
			// zero sized app extension is allowed, thus directly 0 base
			// size length that does not equal 11 is not valid
			if (size != sizeInData && sizeInData != 0)
			{
				throw new System.FormatException(
					String.Format("Application extension size didn't match, was {0}, expected {1} or 0.",
						sizeInData,
						this.size)
				);
			}

			// Zero size is allowed, thus we return early if
			// no proceeding data is available.
			if (sizeInData == 0)
			{
				// With a zero size nothing else is read, and the default application block stays
				// in place with repeat count 0.
				return;
			}

			// get our introducer string, which will say the name of the application.
			reader.Read(introducer, 0, introducer.Length);

			// get our authentication code, which may identify versions or other meta-infomation
			// about the application.
			reader.Read(authentication, 0, authentication.Length);

			// check for the special netscape "signature", or rather most all standard GIF's.
			// if it's not, we can ignore this extension by skipping the rest of the proceeding data.
			if ((Brivizo.Text.UTF8.FromBinaryData(introducer, true) == "NETSCAPE" &&
				Brivizo.Text.UTF8.FromBinaryData(authentication, true) == "2.0") == false)
			{
				// skip existing blocks. """
				int dataSize;
				// An unrecognised application's data is skipped as length-prefixed sub-blocks
				// until a zero-length block, which leaves the stream at the next block.
				do
				{
					dataSize = reader.ReadByte();
					if (dataSize > 0)
					{
						reader.Skip(dataSize);
					}
				} while (dataSize > 0);

				// return early.
				return;
			}

			// create a new extension block, reading from the stream we we're passed
			// as a parameter.
			appBlock = new GifApplicationBlock(reader);
		}

		/// <summary>
		/// Writes an application extension block to a stream.
		/// </summary>
		/// <param name="writer">The stream to write to.</param>
		public override void Write(IBinaryWriter writer)
		{
			// write introducer, application identifier and size (11)
			base.Write(writer);

			// write netscape specific header signifier """"
			writer.Write(introducer, 0, introducer.Length);

			// write netscape specific authentication code
			writer.Write(authentication, 0, authentication.Length);

			// write the app block. """
			appBlock.Write(writer);
		}

		#region Properties
		/// <summary>
		/// How many times we should repeat the animation.
		/// </summary>
		public ushort RepeatCount
		{
			// A value of 0 is stored as-is, and by the block's own convention it means loop
			// forever.
			get { return appBlock.RepeatCount; }
			set { appBlock.RepeatCount = value; }
		}
		#endregion

		/// <summary>
		/// A class representing a Netscape specific application block.
		/// 
		/// The app block contains data for how many times the animation
		/// should loop. 0 means infinite.
		/// </summary>
		internal class GifApplicationBlock
		{
			/// <summary>
			/// How many times we should repeat the animation. 0 means infinite.
			/// </summary>
			ushort repeatCount = 0;

			/// <summary>
			/// The size of the application block in the data,
			/// read using binary readers.
			/// </summary>
			byte size = 3;

			/// <summary>
			/// Unknown byte, that should always be 1.
			/// </summary>
			byte unknown = 1;

			/// <summary>
			/// Construct a empty application block.
			/// </summary>
			public GifApplicationBlock()
			{
			}

			/// <summary>
			/// Construct a application block from a binary reader.
			/// </summary>
			/// <param name="reader">
			/// The reader to read the extension from.
			/// </param>
			/// <exception cref="FormatException">
			/// Thrown if the application block size
			/// does not match the expected size.
			/// </exception>
			public GifApplicationBlock(IBinaryReader reader)
			{
				// read block size --should always be 3!
				byte sizeInData = reader.ReadByte();
				// check size. """
				if (size != sizeInData)
				{
					throw new System.FormatException(
						String.Format("Application extension block size didn't match, was {0}, expected {1}.",
							sizeInData,
							this.size)
						);
				}

				// read unknown byte. """
				unknown = reader.ReadByte();

				// read repeat count. """
				repeatCount = reader.ReadUInt16();

				// read terminator. """
				reader.ReadByte();
			}

			/// <summary>
			/// Write the object to a binary reader.
			/// </summary>
			/// <param name="writer">The stream to write data into.</param>
			public void Write(IBinaryWriter writer)
			{
				// write size, normally 3 bytes. """
				writer.WriteByte(size);
				// write unknown value, likely always 1. """
				writer.WriteByte(unknown);
				// write repeat count. """
				writer.WriteUInt16(repeatCount);
				// write terminator. """
				writer.WriteByte((byte)0);
			}

			/// <summary>
			/// Property to control how many times the animation
			/// should be looped. 0 means infinite.
			/// </summary>
			public ushort RepeatCount
			{
				get { return repeatCount; }
				set { repeatCount = value; }
			}
		} // GifApplicationBlock

	} // GifApplicationExtension

	/// <summary>
	/// A class that represents a GIF plain text extension.
	/// These blocks are not widely supported, have a variable
	/// ascii encoded length to specify how to display plain
	/// text data.
	/// </summary>
	internal class GifPlainTextExtension : GifExtension
	{
		/// <summary>
		/// Constructs an empty plain text extension.
		/// </summary>
		public GifPlainTextExtension()
			: base(GifExtensionType.PlainText)
		{
		}

		/// <summary>
		/// Constructs a plain text extension from a binary reader stream.
		/// </summary>
		/// <param name="reader">The stream to read a plain text extension from.</param>
		public GifPlainTextExtension(IBinaryReader reader)
			: this()
		{
			// The fixed-size header block is skipped by its own length byte before the text
			// sub-blocks.
			int blockSize = reader.ReadByte();

			// skip a fixed amount of bytes ATM. """
			reader.Skip(blockSize);

			// skip the sub blocks, until we reach a 0 block which
			// signifies the terminator of the stream.
			byte size = reader.ReadByte();
			// Each sub-block starts with a length byte, and a zero length ends the chain. An empty
			// chain reads a single byte.
			while (size != 0)
			{
				reader.Skip(size);
				size = reader.ReadByte();
			}
		} // constructor

		/// <summary>
		/// <para>We should not write plain text extensions,
		/// as they are not supported widely and do not
		/// perform useful functions.
		/// </para>
		/// Whereas Graphics Control Extension controls timing between
		/// images, this extension provides them with textual
		/// descriptions that assist anyone with a text-only terminal.
		/// </summary>
		/// <param name="writer">The stream to write to.</param>
		public override void Write(IBinaryWriter writer)
		{
			// Writing always throws, so a file holding one of these extensions cannot be written
			// back through this class.
			throw new NotImplementedException(
				"Plain text extensions are not supported.");
		}
	} // GifPlainTextExtension
		

	/// <summary>
	/// A class that represents a GIF comment extension.
	/// Comment extensions are unlike other extensions,
	/// because they are ignored by most GIF renderers.
	/// </summary>
	internal class GifCommentExtension : GifExtension
	{
		/// <summary>
		/// Constructs an empty comment block.
		/// </summary>
		public GifCommentExtension()
			: base(GifExtensionType.Comment)
		{
		}

		/// <summary>
		/// Read a comment from a binary reader.
		/// </summary>
		/// <param name="reader">The stream to read a comment from.</param>
		public GifCommentExtension(IBinaryReader reader)
			: this()
		{
			// skip the sub blocks, until we reach a 0 block which
			// signifies the terminator of the stream.
			byte size = reader.ReadByte();
			// Comment text is discarded. Only the sub-block framing is walked so the stream ends
			// past the terminator.
			while (size != 0)
			{
				reader.Skip(size);
				size = reader.ReadByte();
			}
		}

		/// <summary>
		/// We should not write comments to streams
		/// at all. 
		/// </summary>
		/// <param name="writer">The stream to write to.</param>
		public override void Write(IBinaryWriter writer)
		{
			// Like plain text, a comment extension always throws when written.
			throw new NotImplementedException(
				"Comment extensions are not supported.");
		}
	} // GifCommentExtension

	/// <summary>
	/// <para>Contains data about the actual image, possibly compressed. 
	/// </para>
	/// Is part of the protocol defined in:
	/// Image Data. Graphics Interchange Format, Version 89a. 
	/// CompuServe, Inc. July 31, 1990.
	/// </summary>
	internal class GifImageData
	{
		byte codeSize;
		List<BinaryData> blocks;

		/// <summary>
		/// Reads image data from a binary stream.
		/// </summary>
		/// <param name="reader">The binary reader stream to read from.</param>
		public GifImageData(IBinaryReader reader)
		{
			blocks = new List<BinaryData>();

			// The code size is kept as-is so the compressed data can be written back byte for
			// byte. Nothing is decompressed here.
			codeSize = reader.ReadByte();
			byte size = reader.ReadByte();
			while (size != 0)
			{
				// The block length comes from a single byte, so each stored block is at most 255
				// bytes. That keeps the byte cast on write lossless.
				BinaryData data = new BinaryData(size);
				data.Endian = Endian.Little;

				reader.Read(data, 0, data.Length);
				blocks.Add(data);

				size = reader.ReadByte();
			}
		} // constructor

		/// <summary>
		/// Writes image data to a stream.
		/// </summary>
		/// <param name="writer">The stream to write to.</param>
		public void Write(IBinaryWriter writer)
		{
			writer.WriteByte(codeSize);
			foreach (BinaryData block in blocks)
			{
				writer.WriteByte((byte)block.Length);
				writer.Write(block, 0, block.Length);
			}
			// A zero-length block ends the image data. It is never stored in the list, so it must
			// be written explicitly.
			writer.WriteByte(0);
		}
	} // GifImageData

} // Brivizo.Gif
