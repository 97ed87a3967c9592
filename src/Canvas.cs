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

        /// <summary>
        /// Wraps a platform bitmap.
        /// </summary>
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

        /// <summary>
        /// A canvas holding a copy of the pixels.
        /// </summary>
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

        /// <summary>
        /// Decodes an image file's bytes (PNG, JPG, TGA...).
        /// </summary>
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

        /// <summary>
        /// A context for drawing onto this canvas.
        /// </summary>
        public ICanvasContext CreateContext()
        {
            return bitmap.CreateContext();
        }

        /// <summary>
        /// A copy of all pixels.
        /// </summary>
        public CanvasPixelData GetPixelData()
        {
            return new CanvasPixelData(this);
        }

        /// <summary>
        /// A copy of the pixels in rect.
        /// </summary>
        public CanvasPixelData GetPixelData(Rectangle rect)
        {
            return new CanvasPixelData(this, rect);
        }

        /// <summary>
        /// Frees the bitmap.
        /// </summary>
        public void Dispose()
        {
            bitmap.Dispose();
        }

        /// <summary>
        /// The platform bitmap.
        /// </summary>
        public IBitmapProvider Bitmap { get { return bitmap; } }

        public int Width { get { return bitmap.Width; } }

        public int Height { get { return bitmap.Height; } }
    }
}
