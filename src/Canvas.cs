using System;

namespace Brivizo
{
	/// <summary>
	/// A CPU-side RGBA bitmap, backed by a platform bitmap (an SDL surface).
	/// </summary>
	[LoadableFrom(FileType.Canvas)]
	public class Canvas : IFileResult, IDisposable
	{
		private IBitmapProvider bitmap;

		public Canvas(IBitmapProvider bitmap)
		{
			this.bitmap = bitmap;
		}

		/// <summary>
		/// A transparent canvas of the given size.
		/// </summary>
		public Canvas(int width, int height)
			: this(new SDLBitmap(width, height))
		{
		}

		public Canvas(CanvasPixelData data)
			: this(data.Width, data.Height)
		{
			data.SetPixelData(this);
		}

		/// <summary>
		/// Takes over the bitmap of a loaded canvas (used by File.Load&lt;Canvas&gt;).
		/// </summary>
		public Canvas(Canvas canvas)
			: this(canvas.bitmap)
		{
		}

		public static Canvas FromBinary(BinaryData data, string mimeType)
		{
			IBitmapProvider provider = new SDLBitmap();
			return provider.FromBinary(data, mimeType);
		}

		/// <summary>
		/// Decodes an image from base64, with or without a "data:mime;base64," prefix.
		/// </summary>
		public static Canvas FromBase64(string base64)
		{
			IBitmapProvider provider = new SDLBitmap();
			return provider.FromBase64(base64, base64.IndexOf(',') + 1);
		}

		public ICanvasContext CreateContext()
		{
			return bitmap.CreateContext();
		}

		public CanvasPixelData GetPixelData()
		{
			return new CanvasPixelData(this);
		}

		public CanvasPixelData GetPixelData(Rectangle rect)
		{
			return new CanvasPixelData(this, rect);
		}

		public void Dispose()
		{
			bitmap.Dispose();
		}

		public IBitmapProvider Bitmap { get { return bitmap; } }

		public int Width { get { return bitmap.Width; } }

		public int Height { get { return bitmap.Height; } }
	}
}
