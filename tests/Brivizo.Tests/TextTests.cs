/*
 * Checks the text stack against a shared GL fixture. Each drawing test loads a font: raw TrueType
 * bytes from disk, a SpriteFont through the content manager, or a PixelFont from an image plus a
 * JSON glyph table. It draws into an off-screen render target and reads back alpha to compare
 * where ink landed with what the measuring calls predict. Render turns a draw callback into a
 * lit-pixel grid, and Ink reduces that grid, optionally limited to a band of rows, to one bounding
 * box. The remaining tests check markup parsing, formatting changes, word splitting and wrapping
 * without drawing.
 */
using System;
using System.Collections.Generic;
using Brivizo.Gui;
using Brivizo.Text;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// Fonts and text: TrueType SpriteFont through the glyph atlas, MultiFont with markup, PixelFont
    /// from an image and JSON, and word wrapping.
    /// </summary>
    [Collection("GL")]
    public class TextTests
    {
        /// <summary>
        /// A separate bold face, so the MultiFont test has a second SpriteFont to switch to when a
        /// bold tag is read.
        /// </summary>
        const string SansBoldFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf";

        /// <summary>
        /// Supplied through the constructor; every device, content, pumping and pixel read-back
        /// call in this class goes through it.
        /// </summary>
        readonly GLFixture gl;

        public TextTests(GLFixture gl)
        {
            this.gl = gl;
        }

        GraphicsDevice Device => gl.Game.GraphicsDevice;

        ContentManager Content => gl.Game.Content;

        /// <summary>
        /// Hands Pump a condition on the asset's Loaded flag and returns the same instance, so a
        /// Load call can be wrapped inline and used as soon as this returns.
        /// </summary>
        T WaitLoaded<T>(T asset) where T : IAsset
        {
            gl.Pump(() => asset.Loaded);
            return asset;
        }

        SpriteFont LoadSpriteFont(string file) => WaitLoaded(Content.LoadFont(file));

        /// <summary>
        /// Reads the whole file into memory on each call, so each test gets its own Font instance.
        /// </summary>
        static Font LoadTrueType(string file) => new Font(new BinaryData(System.IO.File.ReadAllBytes(file)));

        /// <summary>
        /// Pairs the JSON glyph table with a fresh blank 20 by 9 texture instead of the
        /// content-loaded image; the tests using it only measure, never draw.
        /// </summary>
        static PixelFont NewPixelFont() =>
            new PixelFont(new Texture(20, 9, false), Json.Parse(System.IO.File.ReadAllText(DataFile("pixelfont.json"))));

        /// <summary>
        /// Draws into a cleared render target and returns which pixels got ink, row 0 at the top.
        /// </summary>
        bool[,] Render(int width, int height, Action draw)
        {
            // Indexed [x, y], the reverse of the row-major byte order read back below.
            var lit = new bool[width, height];
            using var target = new RenderTarget(width, height, false);
            // The pixels are read inside this scope, while the target is still bound; the using
            // var above disposes the target only when the method returns.
            using (Device.SetRenderTarget(target, true))
            {
                // A fully transparent clear means any alpha read back can only come from draw().
                Device.Clear(new Color(0, 0, 0, 0));
                draw();
                // RGBA bytes, four per pixel, row-major: pixel (3, 2) of a 160-wide target has its
                // alpha at (2 × 160 + 3) × 4 + 3 = 1295. Alpha above 64, about a quarter opaque,
                // counts anti-aliased edges as ink.
                var pixels = gl.ReadPixels(0, 0, width, height, height);
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        lit[x, y] = pixels[(y * width + x) * 4 + 3] > 64;
            }
            return lit;
        }

        /// <summary>
        /// Left, top, right, bottom of the lit pixels (inclusive), or null when nothing is lit.
        /// </summary>
        static (int L, int T, int R, int B)? Ink(bool[,] lit, int top = 0, int bottom = int.MaxValue)
        {
            // r stays -1 when no pixel in the band is lit, which is what selects the null result.
            int l = int.MaxValue, t = int.MaxValue, r = -1, b = -1;
            // The row band is half-open and clamped to the grid: Ink(lit, 0, 35) scans rows 0 to
            // 34, and Ink(lit, 36) scans from 36 to the last row.
            for (int y = Math.Max(0, top); y < Math.Min(lit.GetLength(1), bottom); y++)
                for (int x = 0; x < lit.GetLength(0); x++)
                    if (lit[x, y])
                    {
                        l = Math.Min(l, x); t = Math.Min(t, y); r = Math.Max(r, x); b = Math.Max(b, y);
                    }
            return r < 0 ? null : (l, t, r, b);
        }

        [Fact]
        public void TrueTypeFontGivesMetricsKerningAndRendersAGlyph()
        {
            using (Font font = LoadTrueType(SansFile))
            using (Canvas canvas = new Canvas(64, 64))
            {
                // 2048 is the design grid the metrics below are scaled from.
                Assert.Equal(2048, font.UnitsPerEm);
                Assert.Contains("DejaVu Sans", font.Names);

                // At 32 px: ascender 1901 and descender -483 of 2048 units, hinted to whole pixels.
                FontMetrics metrics = font.GetFontMetrics(32);
                // 1901 × 32 / 2048 ≈ 29.7 and -483 × 32 / 2048 ≈ -7.5, so the ranges accept
                // rounding either way.
                Assert.InRange(metrics.Ascent, 29, 31);
                Assert.InRange(metrics.Descent, -9, -7);
                Assert.InRange(font.GetGlyphMetrics('A', 32).AdvanceWidth, 21, 23);

                // "AV" is kerned closer.
                Assert.True(font.GetKerningValue('A', 'V') < 0);

                using (ICanvasContext context = canvas.CreateContext())
                {
                    context.Clear();
                    // Baseline at y 40 with an 8 px margin keeps a roughly 30 px tall glyph inside
                    // the 64 by 64 canvas.
                    font.Draw(context, "A", Color.White, 32, new PointF(8, 40));
                }
                CanvasPixelData pixels = canvas.GetPixelData(new Rectangle(0, 0, 64, 64));
                int ink = 0;
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                        if (pixels[x, y, 3] > 128)
                            ink++;
                // Counts only pixels above half alpha. The range rejects an empty or speck-sized
                // result and a large filled block alike.
                Assert.InRange(ink, 40, 400);
            }
        }

        [Fact]
        public void SpriteFontMeasuresAndDrawsInkWhereTheTextIs()
        {
            var font = LoadSpriteFont(SansFile);

            var hello = font.Measure("Hello", 24);
            var hi = font.Measure("Hi", 24);
            Assert.True(hello.X > hi.X, $"Hello {hello.X} should be wider than Hi {hi.X}");

            // The position is the left end of the baseline.
            var lit = Render(160, 64, () => font.Draw("Hello", 24, new Vector2(20, 40), Color.White));
            var ink = Ink(lit);
            Assert.NotNull(ink);
            var (l, t, r, b) = ink.Value;
            var metrics = font.Font.GetFontMetrics(24);
            // Allows a few pixels of left side bearing between the pen and the first ink.
            Assert.InRange(l, 20, 24);
            // The last glyph's ink may stop up to 6 px short of the measured advance because of
            // its right bearing.
            Assert.InRange(r, 20 + hello.X - 6, 20 + hello.X + 1);
            // The top must lie between one pixel above the ascent and 12 px above the baseline, a
            // loose bound around the cap height at 24 px.
            Assert.InRange(t, 40 - metrics.Ascent - 1, 40 - 12);
            // "Hello" has no descenders, so the ink ends near the baseline at 40.
            Assert.InRange(b, 36, 41);
        }

        [Fact]
        public void MultiFontDrawsBoldMarkupRunWiderThanThePlainRun()
        {
            var plain = LoadSpriteFont(SansFile);
            var bold = LoadSpriteFont(SansBoldFile);
            // Plain face in the first slot and bold in the second; the last two slots are left
            // null.
            var font = new MultiFont(Device.DefaultFontManager, new FontCollection(plain, bold, null, null));
            var formatting = new Formatting(true);
            formatting.SetParams(20, false, false, false, true, null);
            // The bold run is on the first line and the plain run on the second; the tag
            // characters themselves produce no ink.
            const string text = "\x6[b]Hello\x6[/b]\nHello";

            var lit = Render(160, 80, () => font.Draw(text, 0, text.Length, formatting, 1, 10, 30, HdrColor.White, HdrColor.White));

            // The first line's baseline is at y 30, so rows up to 34 hold only the bold run and
            // rows from 36 onward only the second line.
            var boldInk = Ink(lit, 0, 35);
            var plainInk = Ink(lit, 36);
            Assert.NotNull(boldInk);
            Assert.NotNull(plainInk);
            // Widths are taken from the ink edges, so the shared pen start does not affect the
            // comparison.
            int boldWidth = boldInk.Value.R - boldInk.Value.L, plainWidth = plainInk.Value.R - plainInk.Value.L;
            Assert.True(boldWidth > plainWidth, $"bold run {boldWidth} px, plain run {plainWidth} px");

            // Length 9 is the four tag characters plus the five letters. Clone hands Measure a
            // copy, so tag state applied while measuring cannot leak into later calls.
            var boldSize = font.Measure("\x6[b]Hello", 0, 9, formatting.Clone(), 1, true);
            var plainSize = font.Measure("Hello", 0, 5, formatting.Clone(), 1, true);
            Assert.True(boldSize.Width > plainSize.Width);
        }

        [Fact]
        public void MultiFontOnACompressedAtlasDrawsTheSameInk()
        {
            var font = LoadSpriteFont(SansFile);
            var formatting = new Formatting(true);
            formatting.SetParams(24, false, false, false, true, null);
            // Two separate 512 by 512 atlas managers that differ only in the last flag, both fed
            // the same SpriteFont.
            var plain = new MultiFont(new SpriteFontManager(Device, 512, 512, false), new FontCollection(font, null, null, null));
            var compressed = new MultiFont(new SpriteFontManager(Device, 512, 512, true), new FontCollection(font, null, null, null));

            var expected = Ink(Render(160, 64, () => plain.Draw("Hello", 0, 5, formatting, 1, 20, 40, HdrColor.White, HdrColor.White)));
            var actual = Ink(Render(160, 64, () => compressed.Draw("Hello", 0, 5, formatting, 1, 20, 40, HdrColor.White, HdrColor.White)));

            Assert.NotNull(expected);
            // The whole bounding box must match exactly, so compression may not move or lose any
            // pixel above the alpha threshold.
            Assert.Equal(expected, actual);
        }

        [Fact]
        public void MultiFontDrawnAtScaleTwoIsAsWideAsItsMeasure()
        {
            var font = new MultiFont(Device.DefaultFontManager, new FontCollection(LoadSpriteFont(SansFile), null, null, null));
            var formatting = new Formatting(true);
            formatting.SetParams(24, false, false, false, true, null);
            // Measured at scale 2, the same scale the two draws below use.
            double width = font.Measure("Hello", 0, 5, formatting.Clone(), 2, true).Width;

            var glyphs = Ink(Render(300, 100, () => font.Draw("Hello", 0, 5, formatting, 2, 10, 70, HdrColor.White, HdrColor.White))).Value;
            // With clear text, the selection boxes of all five characters make one box from the pen start.
            var clear = new HdrColor(0, 0, 0, 0);
            // With zero-alpha text colours only the selection boxes produce alpha, so the box
            // spans from the pen to the end of the selection.
            var selected = Ink(Render(300, 100, () => font.Draw("Hello", 0, 5, formatting, 2, 10, 70, clear, clear,
                selection: new TextSelection("Hello", 0, 5), selectionColor: White))).Value;

            // Glyph ink may be up to 14 px narrower than the measure, since side bearings double
            // at scale 2.
            Assert.InRange(glyphs.R - glyphs.L, width - 14, width);
            Assert.Equal(10, selected.L);
            Assert.InRange(selected.R, 10 + width - 2, 10 + width);

            // A second line starts one scaled line space below the first.
            double linespace = font.GetFontMetrics(formatting, 2).Linespace;
            var lines = Render(100, 200, () => font.Draw("H\nH", 0, 3, formatting, 2, 10, 70, HdrColor.White, HdrColor.White));
            // The split at row 71 separates the first H, whose ink sits above its baseline at 70,
            // from the second; the difference of their tops must equal the line space within a
            // pixel.
            Assert.InRange(Ink(lines, 71).Value.T - Ink(lines, 0, 71).Value.T, linespace - 1, linespace + 1);
        }

        [Fact]
        public void PixelFontLoadsFromImageAndJsonAndMeasuresItsGlyphs()
        {
            var font = WaitLoaded(Content.LoadPixelFont(DataFile("pixelfont"), ".png"));
            var formatting = new Formatting(true);
            formatting.SetParams(1, false, false, false, false, null);

            // Advance = width + the global advance of 1: A 6, B 5, space 4, i 2.
            Assert.Equal(17, font.Measure("AB i", formatting, 1, false).Width);
            Assert.Equal(6, font.GetGlyphMetrics('A', formatting, 1).AdvanceWidth);
            var metrics = font.GetFontMetrics(formatting, 1);
            // Ascent 7 plus descent 2 is 9 rows, the same height as the texture NewPixelFont
            // creates.
            Assert.Equal(7, metrics.Ascent);
            Assert.Equal(-2, metrics.Descent);
        }

        [Fact]
        public void PixelFontDrawIntoShowsOnlyTheVisibleRange()
        {
            var font = WaitLoaded(Content.LoadPixelFont(DataFile("pixelfont"), ".png"));

            // Characters 2 up to 3: the third A alone. In the top-left of the area the baseline
            // is at the ascent, 7.
            var drawn = Ink(Render(64, 32, () => font.Draw("AAAA", 0, 7, Color.White, 1, false, 2, 3)));
            // Left and top alignment in an area at the origin must put the baseline at the ascent,
            // matching the Draw call at y 7.
            var into = Ink(Render(64, 32, () => font.DrawInto("AAAA", new Rectangle(0, 0, 64, 32), Color.White, HAlign.Left, VAlign.Top, 1, false, 2, 3)));

            // The third A starts after two advances of 6, at x 12; its five ink columns end at 16,
            // and rows 0 to 6 sit above baseline 7.
            Assert.Equal((12, 0, 16, 6), drawn);
            Assert.Equal(drawn, into);
        }

        [Fact]
        public void PixelFontDrawWithMarkupColoursTheTaggedPart()
        {
            var font = WaitLoaded(Content.LoadPixelFont(DataFile("pixelfont"), ".png"));
            using var target = new RenderTarget(16, 16, false);
            using (Device.SetRenderTarget(target, true))
            {
                Device.Clear(new Color(0, 0, 0, 0));
                // Baseline at y 7 with the pen at x 0.
                font.Draw("A\x6[color=#00FF00]B", 0, 7, Color.White, allowMarkup: true, stroke: false);

                // A takes x 0 to 4, B x 6 to 9; rows 0 to 6 above the baseline.
                var pixels = gl.ReadPixels(0, 0, 16, 16, 16);
                // Returns the most opaque pixel in the column range over rows 0 to 6, so faint
                // anti-aliased pixels do not decide the colour.
                Color brightest(int from, int to)
                {
                    Color best = new Color(0, 0, 0, 0);
                    for (int y = 0; y < 7; y++)
                        for (int x = from; x < to; x++)
                        {
                            // Rows are 16 pixels of 4 bytes each.
                            int p = (y * 16 + x) * 4;
                            if (pixels[p + 3] > best.A)
                                best = new Color(pixels[p], pixels[p + 1], pixels[p + 2], pixels[p + 3]);
                        }
                    return best;
                }
                // The part before the tag keeps the draw colour, the part after takes the tag's.
                AssertColor(White, brightest(0, 5));
                AssertColor(Lime, brightest(6, 10));

                // A ScreenString drawn for the first time starts from the default colour too.
                Device.Clear(new Color(0, 0, 0, 0));
                new ScreenString(font, 1, "A\x6[color=#00FF00]B", false).Draw(Vector2.Zero, HdrColor.White);
                pixels = gl.ReadPixels(0, 0, 16, 16, 16);
                AssertColor(White, brightest(0, 5));
                AssertColor(Lime, brightest(6, 10));
            }

            // Before any layout, the tag's colour carries on to the next line.
            var text = new ScreenString(font, 1, "A\x6[color=#00FF00]B\nAA", false);
            // The last character is on the second line, after the newline, yet still carries the
            // colour set on the first line.
            Assert.Equal(Lime, text.FormattingAtIndex(text.Value.Length - 1).Color);
        }

        [Fact]
        public void PixelFontWidthsScaleWithTheWholeNumberSize()
        {
            var font = NewPixelFont();
            var formatting = new Formatting(true);
            // Size 2 doubles every advance, so the 17 px of size 1 becomes 34.
            formatting.SetParams(2, false, false, false, false, null);

            // Twice the 17 px of size 1.
            Assert.Equal(34, font.Measure("AB i", formatting, 1, false).Width);
        }

        [Fact]
        public void PixelFontMeasuresAMissingCharacterAsTheQuestionMark()
        {
            var font = NewPixelFont();
            var formatting = new Formatting(true);
            formatting.SetParams(1, false, false, false, false, null);

            // Z is measured with the question mark's width, so the result is never zero or
            // missing.
            Assert.Equal(font.Measure("?", formatting, 1, false).Width, font.Measure("Z", formatting, 1, false).Width);
        }

        [Fact]
        public void SpriteFontDrawsZeroWidthCharactersAsNothing()
        {
            var font = LoadSpriteFont(SansFile);
            // A fresh 256 by 256 atlas, so the zero-width characters are added to an empty atlas
            // rather than found already cached.
            var manager = new SpriteFontManager(Device, 256, 256, false);
            var fresh = new SpriteFont(font, manager);

            var with = Render(120, 48, () => fresh.Draw("\u200BHi!\u200B", 20, new Vector2(10, 30), Color.White));
            var without = Render(120, 48, () => fresh.Draw("Hi!", 20, new Vector2(10, 30), Color.White));

            // Both the ink box and the measured width must be identical, so the zero-width
            // characters add neither pixels nor advance.
            Assert.Equal(Ink(without), Ink(with));
            Assert.Equal(fresh.Measure("Hi!", 20).X, fresh.Measure("\u200BHi!\u200B", 20).X);
        }

        [Theory]
        [InlineData(HAlign.Left)]
        [InlineData(HAlign.Center)]
        [InlineData(HAlign.Right)]
        public void SpriteFontDrawAlignedPlacesTheLineInTheArea(HAlign align)
        {
            var font = LoadSpriteFont(SansFile);
            var area = new RectangleF(10, 10, 140, 40);
            var width = font.Measure("Hello", 20).X;

            var ink = Ink(Render(160, 60, () => font.DrawAligned("Hello", 20, area, new TextAlign(align, VAlign.Top), Color.White))).Value;

            // For Center with a measured width of 50: 10 + (140 - 50) / 2 = 55.
            double expectedLeft = align == HAlign.Left ? area.Left : align == HAlign.Center ? area.Left + (area.Width - width) / 2 : area.Right - width;
            // Two pixels of slack to the left and four to the right allow for side bearings and
            // rounding.
            Assert.InRange(ink.L, expectedLeft - 2, expectedLeft + 4);
            Assert.InRange(ink.T, area.Top, area.Top + 8);
        }

#pragma warning disable CS0618 // WordWrap is the obsolete wrapper this job still covers.
        [Fact]
        public void WordWrapBreaksALongLineAtSpacesWithinTheWidth()
        {
            var font = LoadTrueType(SansFile);
            const string text = "the quick brown fox jumps over the lazy dog";

            // Index 4 is where "quick" starts; the selection runs to the end of the text. No
            // kerning, to match SumAdvances.
            var wrapped = WordWrap.WrapString(text, font, 16, 100, kerning: false, selStart: 4, selEnd: text.Length);

            var lines = wrapped.Wrapped.Split('\n');
            Assert.True(lines.Length > 2);
            // A selection from "quick" to the end ends after the last line's last glyph.
            Assert.Equal(SumAdvances(font, lines[^1], 16), wrapped.SelEndPos.X, 3);
            Assert.True(wrapped.SelEndPos.Y > wrapped.SelStartPos.Y);
            // Wrapping only inserts newlines, so removing them gives back the original text.
            Assert.Equal(text, wrapped.Wrapped.Replace("\n", ""));
            foreach (var line in lines)
            {
                // Every line but the last keeps its trailing space, which is why the last line
                // gets one appended before the check.
                Assert.EndsWith(" ", line == lines[^1] ? line + " " : line);
                // Trailing spaces are trimmed before measuring, so a line may exceed 100 px only
                // by its space.
                Assert.True(SumAdvances(font, line.TrimEnd(), 16) <= 100, $"line '{line}' is wider than 100");
            }
            Assert.InRange(wrapped.Width, 50, 100);
        }

        [Theory]
        [InlineData(40, "WW")]   // a 'W' is about 16 px wide at size 16: two fit in 40
        [InlineData(10, "W")]    // one 'W' alone is wider than 10: each goes on its own line
        public void WordWrapSplitsAWordWiderThanTheWidth(double maxWidth, string piece)
        {
            var font = LoadTrueType(SansFile);

            // There are no spaces, so every break must fall inside the word.
            var wrapped = WordWrap.WrapString("WWWWWWWW", font, 16, maxWidth, kerning: false);

            var lines = wrapped.Wrapped.Split('\n');
            // Eight W's make four lines of "WW" or eight lines of "W".
            Assert.Equal(8 / piece.Length, lines.Length);
            Assert.All(lines, line => Assert.Equal(piece, line));
        }
#pragma warning restore CS0618

        /// <summary>
        /// Adds advances without kerning, the same way the wrap calls are configured.
        /// </summary>
        static double SumAdvances(Font font, string text, double size)
        {
            double w = 0;
            foreach (var c in text)
                w += font.GetGlyphMetrics(c, size).AdvanceWidth;
            return w;
        }

        [Theory]
        [InlineData("\x6[b]", "b", false)]
        [InlineData("\x6[/i]", "i", true)]
        [InlineData("\x6[size=24]", "size", false)]
        [InlineData("\x6[color=#ff8000]", "color", false)]
        [InlineData("\x6[/]", "", true)]
        public void MarkupReadsTags(string tag, string name, bool closing)
        {
            // Reads from index 1, just past the "x"; Length must cover the whole tag including its
            // \x6 marker.
            var read = Markup.Read("x" + tag + "y", 1);

            Assert.NotNull(read);
            Assert.Equal(name, read.Name);
            Assert.Equal(closing, read.Closing);
            Assert.Equal(tag.Length, read.Length);
        }

        [Theory]
        [InlineData("\x6[q]")]
        [InlineData("\x6[size]")]
        [InlineData("\x6[size=big]")]
        [InlineData("\x6[color=red]")]
        [InlineData("\x6[b")]
        [InlineData("[b]")]
        public void MarkupRejectsMalformedTags(string text)
        {
            // Covers an unknown name, size without a value, a non-numeric size, a named colour, a
            // missing closing bracket and a missing marker; Remove must leave each as plain text.
            Assert.Null(Markup.Read(text, 0));
            Assert.Equal(text, Markup.Remove(text));
        }

        [Fact]
        public void MarkupTagsChangeTheFormattingAndClosingTagsRestoreTheDefaults()
        {
            // Six tags: three openings, then /size, /b and a bare [/].
            const string text = "\x6[b]\x6[size=30]\x6[color=#ff000080]A\x6[/size]\x6[/b]B\x6[/]C";
            var f = new Formatting(true);
            f.SetParams(12, false, false, false, true, Color.White);

            var tags = new List<MarkupTag>(Markup.ReadAll(text, 0, text.Length));
            Assert.Equal(6, tags.Count);
            for (int i = 0; i < 3; i++)
                f.ApplyMarkup(tags[i]);
            Assert.True(f.Bold);
            Assert.Equal(30, f.Size);
            Assert.Equal(new Color(255, 0, 0, 128), f.Color);
            // /size and /b return to the defaults of 12 and not bold, while the colour is
            // untouched.
            f.ApplyMarkup(tags[3]);
            f.ApplyMarkup(tags[4]);
            Assert.False(f.Bold);
            Assert.Equal(12, f.Size);
            Assert.Equal(new Color(255, 0, 0, 128), f.Color);
            // The bare closing tag restores the default white colour.
            f.ApplyMarkup(tags[5]);
            Assert.Equal(Color.White, f.Color);
            Assert.Equal("ABC", Markup.Remove(text));

            // Built with false, a bold tag leaves Bold unset.
            var off = new Formatting(false);
            off.SetParams(12, false, false, false, true, null);
            off.ApplyMarkup(tags[0]);
            Assert.False(off.Bold);
        }

        [Fact]
        public void WordsCoverTheWholeTextWithTypedPieces()
        {
            // "Hi", two spaces, a bold tag joined to "there", CRLF, a closing tag, a tab, then
            // "ok".
            const string text = "Hi  \x6[b]there\r\n\x6[/b]\tok";
            var words = new List<Word>();

            Words.SplitInto(text, words, preserveWhitespace: true);

            // The opening tag is part of the "there" word, while the closing tag standing alone
            // before the tab is its own non-printable word.
            Assert.Equal(new[] { WordType.PrintableWord, WordType.Whitespace, WordType.PrintableWord, WordType.Newline, WordType.NonPrintableWord, WordType.Whitespace, WordType.PrintableWord },
                words.ConvertAll(w => w.Type).ToArray());
            // Pieces must be contiguous: each starts where the previous one ended, and together
            // they reach the text length.
            int index = 0;
            foreach (var w in words)
            {
                Assert.Equal(index, w.Index);
                index += w.Length;
            }
            Assert.Equal(text.Length, index);
            // CR and LF form one newline piece, not two.
            Assert.Equal("\r\n", text.Substring(words[3].Index, words[3].Length));

            words.Clear();
            Words.SplitInto(text, words, preserveWhitespace: false);
            // Without preserving whitespace, the spaces and the tab produce no pieces.
            Assert.DoesNotContain(words, w => w.Type == WordType.Whitespace);
        }
    }
}
