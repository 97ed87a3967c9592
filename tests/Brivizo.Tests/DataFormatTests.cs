/*
 * Decodes the shared GIF test file both as a composited animation and as raw palette data, and
 * drives GIF playback with a clock the test sets. It also round-trips generated pixel patterns
 * through the Targa writer and reader and deserialises JSON text into a class. LoadGif and Pattern
 * build the inputs, and each test stands alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivizo.Gif;
using Brivizo.Serialization;
using Brivizo.Targa;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// GIF decoding and playback, TGA round trips and JSON files.
    /// </summary>
    public class DataFormatTests
    {
        /// <summary>
        /// Reads the file again on every call. AnimatedGif is disposable, so callers hold it in a
        /// using declaration.
        /// </summary>
        static AnimatedGif LoadGif()
        {
            return new AnimatedGif(new BinaryData(System.IO.File.ReadAllBytes(DataFile("content_anim.gif"))));
        }

        [Fact]
        public void AnimatedGifGivesFramesDelaysAndCompositedPixels()
        {
            // Three frames over one shared colour table (see Data/README.md).
            using var gif = LoadGif();

            Assert.Equal((4, 4), (gif.Width, gif.Height));
            Assert.True(gif.Loops);
            // GIF delays are in hundredths of a second, so 10 + 20 + 30 = 60 gives the 0.6 s
            // Duration.
            Assert.Equal(new[] { 10, 20, 30 }, gif.Frames.Select(f => f.Delay));
            Assert.Equal(TimeSpan.FromSeconds(0.6), gif.Duration);

            var first = gif.Frames[0].Image.GetPixelData();
            var second = gif.Frames[1].Image.GetPixelData();
            var third = gif.Frames[2].Image.GetPixelData();
            AssertColor(Red, first.GetPixel(1, 1), 0);
            // Later frames draw over the earlier ones (disposal None) in the same colours.
            AssertColor(Red, second.GetPixel(0, 0), 0);
            AssertColor(Lime, second.GetPixel(1, 1), 0);
            AssertColor(Lime, second.GetPixel(2, 2), 0);
            AssertColor(Red, second.GetPixel(3, 3), 0);
            AssertColor(Blue, third.GetPixel(2, 0), 0);
            AssertColor(Blue, third.GetPixel(3, 1), 0);
            AssertColor(Lime, third.GetPixel(1, 1), 0);
            AssertColor(Red, third.GetPixel(0, 0), 0);
        }

        [Fact]
        public void GifDataGivesTheFirstFramesPaletteIndices()
        {
            // GifData decodes only the first frame, as palette indices and a palette.
            var gif = new GifData(new BinaryData(System.IO.File.ReadAllBytes(DataFile("content_anim.gif"))));

            Assert.Equal((4, 4), (gif.Width, gif.Height));
            // 4 x 4 gives 16 indices, one per pixel, and each must look up red in the palette.
            Assert.Equal(16, gif.Pixels.Length);
            Assert.All(Enumerable.Range(0, 16), i => AssertColor(Red, gif.Palette[gif.Pixels[i]], 0));
        }

        [Fact]
        public void GifInstanceAdvancesWithItsClockAndLoops()
        {
            using var gif = LoadGif();
            var now = TimeSpan.Zero;
            // The clock delegate returns the captured now, so the test moves time by assigning now
            // before each Update.
            var instance = gif.CreateInstance(() => now);
            instance.Play();

            var seen = new List<int>();
            // 0.05 s falls in frame 0 (0 to 0.1 s), 0.15 s falls in frame 1 (0.1 to 0.3 s), and
            // 0.35 s falls in frame 2 (0.3 to 0.6 s).
            foreach (double t in new[] { 0.05, 0.15, 0.35, 0.70 })
            {
                now = TimeSpan.FromSeconds(t);
                instance.Update();
                seen.Add(instance.FrameIndex);
            }

            // Frames last 0.1, 0.2 and 0.3 s; at 0.7 s the loop is 0.1 s into its second frame.
            Assert.Equal(new[] { 0, 1, 2, 1 }, seen);
            Assert.Equal(GifState.Playing, instance.State);
        }

        [Fact]
        public void GifInstanceOfALoopingGifWithNoDelaysStaysOnItsFrame()
        {
            // Two looping 1x1 frames with delay 0 (ImageMagick: convert -size 1x1 xc:red xc:lime -delay 0 -loop 0).
            using var gif = new AnimatedGif(new BinaryData(Convert.FromBase64String(
                "R0lGODlhAQABAPAAAP8AAAAAACH5BAAAAAAAIf8LTkVUU0NBUEUyLjADAQAAACwAAAAAAQABAAACAkQBACH5BAAAAAAALAAAAAABAAEAgAD/AAAAAAICRAEAOw==")));
            var now = TimeSpan.Zero;
            var instance = gif.CreateInstance(() => now);
            instance.Play();
            now = TimeSpan.FromSeconds(1);
            // One second later the zero total duration has neither moved the frame on nor stopped
            // playback.
            instance.Update();

            Assert.Equal(0, instance.FrameIndex);
            Assert.Equal(GifState.Playing, instance.State);
        }

        static CanvasPixelData Pattern(int width, bool alpha)
        {
            // Row 0 (written last): a full 128-pixel run, then a run of three that ends the file; row 1: no two
            // neighbours alike (raw packets over 128); row 2: pairs.
            var pixels = new CanvasPixelData(width, 3);
            for (int x = 0; x < width; x++)
            {
                // With width 131, pixels 0 to 127 get red 10 and pixels 128 to 130 get red 20.
                pixels.SetPixel(x, 0, x < width - 3 ? 10 : 20, 30, 40, alpha ? 128 : 255);
                pixels.SetPixel(x, 1, x % 256, (x * 7) % 256, 255 - x % 256, alpha ? x % 256 : 255);
                // x / 2 % 2 gives 0, 0, 1, 1, 0, 0 and so on, so green-channel pairs of 0 and 200
                // alternate.
                pixels.SetPixel(x, 2, x / 2 % 2 * 200, 50, 60, 255);
            }
            return pixels;
        }

        [Theory]
        [InlineData(TGADataType.RLERGB, true)]
        [InlineData(TGADataType.RLERGB, false)]
        [InlineData(TGADataType.RGB, true)]
        public void TargaWrittenReadsBackTheSamePixels(TGADataType type, bool alpha)
        {
            // A width of 131 is more than the 128 pixels one TGA RLE packet can hold, so every row
            // needs more than one packet.
            var pixels = Pattern(131, alpha);

            var data = TargaImage.SaveToBinary(pixels, type, alpha);
            // Byte 2 of a TGA header is the image type field, so the written type can be checked
            // directly.
            Assert.Equal((byte)type, data[2]);
            var back = TargaImage.FromData(data);

            Assert.Equal((pixels.Width, pixels.Height), (back.Width, back.Height));
            for (int y = 0; y < pixels.Height; y++)
            {
                for (int x = 0; x < pixels.Width; x++)
                {
                    // Every pixel is compared as an RGBA tuple, so alpha must survive both with
                    // and without the alpha channel.
                    Assert.Equal(Rgba(pixels.GetPixel(x, y)), Rgba(back.GetPixel(x, y)));
                }
            }
        }

        public class Player
        {
            public string Name;
            public List<int> Scores;
        }

        [Fact]
        public void JsonFileConvertsToAClass()
        {
            // The camelCase keys "name" and "scores" must fill the PascalCase fields Name and
            // Scores.
            var file = new JsonFile("{ \"name\": \"Ann\", \"scores\": [3, 5] }");

            var player = file.Deserialize<Player>();

            Assert.Equal("Ann", player.Name);
            Assert.Equal(new[] { 3, 5 }, player.Scores);
        }
    }
}
