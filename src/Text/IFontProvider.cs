using System;
using System.Collections.Generic;

namespace Brivizo
{
    /// <summary>
    /// The font engine behind a <see cref="Font"/>: it reads the font file and answers metric,
    /// character and kerning questions at a given size. FNAFontProvider (FreeType) implements it.
    /// </summary>
    public interface IFontProvider : IDisposable
    {
        /// <summary>
        /// Reads the font file and hands the unscaled metrics to <paramref name="parent"/> through Font.Init.
        /// </summary>
        void Initialize(Font parent, BinaryData data);

        /// <summary>
        /// Font-wide metrics in pixels at the given size.
        /// </summary>
        FontMetrics GetFontMetrics(FontMetrics baseMetrics, double unitsPerEm, double fontSize);

        /// <summary>
        /// Metrics of one character in pixels at the given size.
        /// </summary>
        GlyphMetrics GetGlyphMetrics(char c, double fontSize);

        /// <summary>
        /// Metrics of one code point in pixels at the given size.
        /// </summary>
        GlyphMetrics GetGlyphMetrics(uint c, double fontSize);

        /// <summary>
        /// True when the font has a glyph for the character.
        /// </summary>
        bool HasChar(char c);

        /// <summary>
        /// True when the font has a glyph for the code point.
        /// </summary>
        bool HasChar(uint c);

        /// <summary>
        /// Kerning between two characters in font units.
        /// </summary>
        int GetKerningValue(char left, char right);

        /// <summary>
        /// Kerning between two code points in font units.
        /// </summary>
        int GetKerningValue(uint left, uint right);

        /// <summary>
        /// Kerning between two characters, multiplied by <paramref name="scale"/>.
        /// </summary>
        double GetKerningValue(char left, char right, double scale);

        /// <summary>
        /// Kerning between two code points, multiplied by <paramref name="scale"/>.
        /// </summary>
        double GetKerningValue(uint left, uint right, double scale);

        /// <summary>
        /// The names of the font (family name, then PostScript name).
        /// </summary>
        IEnumerable<string> Names { get; }
    }
}
