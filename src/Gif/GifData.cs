/*
 * Holds a decoded GIF as screen width, height, a color palette and one byte buffer of pixels. The
 * BinaryData constructor wraps the data in a little-endian reader and lets GifImage.Read fill the
 * fields through Create.
 */
namespace Brivizo.Gif
{
    [LoadableFrom(FileType.Bitmap)]
    public class GifData : IFileResult
    {
        public Color[] Palette;
        public BinaryData Pixels;
        public int Width;
        public int Height;

        public GifData() { }
        public GifData(int width, int height, Color[] palette, BinaryData pixels)
        {
            Create(this, width, height, palette, pixels);
        }
        
        [System.Runtime.CompilerServices.Reflectable]
        public GifData(BinaryData data) {
            using (var stream = new BinaryStream(data, false))
            using (var reader = new BinDataStreamReader(stream, Endian.Little))
            {
                GifImage.Read(reader, this);
            }
        }

        /// <summary>
        /// Assigns the fields only; the palette array is stored as given, not copied.
        /// </summary>
        public static void Create(GifData gif, int width, int height, Color[] palette, BinaryData pixels)
        {
            gif.Width = width;
            gif.Height = height;
            gif.Palette = palette;
            gif.Pixels = pixels;
        }
    }
}
