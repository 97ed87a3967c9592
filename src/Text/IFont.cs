using System.Collections.Generic;

namespace Brivizo.Gui
{
    /// <summary>
    /// A font that lays out and draws formatted text (with markup) for the GUI: MultiFont and PixelFont.
    /// </summary>
    public interface IFont
    {
        /// <summary>
        /// Line metrics for the formatting, multiplied by <paramref name="scale"/>.
        /// </summary>
        FontMetrics GetFontMetrics(Formatting formatting, double scale);

        /// <summary>
        /// Metrics of one code point for the formatting.
        /// </summary>
        GlyphMetrics GetGlyphMetrics(uint c, Formatting formatting, double scale);

        /// <summary>
        /// Kerning between two code points for the formatting.
        /// </summary>
        double GetKerning(uint left, uint right, Formatting formatting, double scale);

        /// <summary>
        /// The stroke (outline) width used at the given font size.
        /// </summary>
        double GetStrokeSize(double fontSize);

        /// <summary>
        /// Measures <paramref name="length"/> characters of <paramref name="text"/> from <paramref name="index"/> as one piece.
        /// </summary>
        WordSize Measure(string text, int index, int length, Formatting formatting, double scale, bool allowMarkup);

        /// <summary>
        /// Splits the range into chunks narrower than <paramref name="maxWidth"/>.
        /// </summary>
        void GetChunks(List<WordChunk> chunks, string text, int index, int length, double maxWidth, Formatting formatting, double scale, bool allowMarkup);

        /// <summary>
        /// Draws the range with its baseline at <paramref name="y"/>; the visible range limits which glyphs are drawn.
        /// </summary>
        void Draw(string text, int index, int length, Formatting formatting, double scale, double x, double y, HdrColor topColor, HdrColor bottomColor, bool stroke = false, HdrColor? strokeTopColor = null, HdrColor? strokeBottomColor = null, TextSelection selection = null, Color? selectionColor = null, bool allowMarkup = true, int visibleStartIndex = 0, int visibleEndIndex = -1);
    }
}
