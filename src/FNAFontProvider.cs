/*
 * Wraps a FreeType face, loaded from bytes in Initialize, to answer glyph presence, font and glyph
 * metrics, kerning and names; all instances share one static FreeType library. Initialize must run
 * first, because every other member reads the face it creates. The metrics methods resize the face
 * to the requested size at 72 dpi, so points equal pixels.
 */
namespace Brivizo;

using System;
using System.Collections.Generic;
using SharpFont;

class FNAFontProvider : IFontProvider, IDisposable
{
    internal static Library FTLibrary;
    Face font;
    /// <summary>
    /// NaN compares unequal to every size, so the first SafeGetSize call always resizes.
    /// </summary>
    double lastSize = Double.NaN;
    FTSize size;

    static FNAFontProvider()
    {
        FTLibrary = new Library();
    }

    public bool HasChar(char c)
    {
        return HasChar((uint)c);
    }

    public bool HasChar(uint c)
    {
        // FreeType maps characters that have no glyph to index 0.
        return font.GetCharIndex(c) != 0;
    }

    /// <summary>
    /// Resizes only on change. The FTSize belongs to the face, which updates it in place.
    /// </summary>
    FTSize SafeGetSize(double fontSize)
    {
        if (fontSize != this.lastSize)
        {
            font.SetCharSize((Fixed26Dot6)0, (Fixed26Dot6)fontSize, 72, 72);
            this.lastSize = fontSize;
            this.size = font.Size;
        }
        return this.size;
    }

    public void Initialize(Font parent, BinaryData data)
    {
        font = new Face(FTLibrary, (byte[])data, 0);
        // The line gap is taken as height minus ascender plus descender, all in font units here.
        FontMetrics baseMetrics = new FontMetrics(font.Ascender, font.Descender, font.Height - font.Ascender + font.Descender, font.BBox.Left, font.BBox.Bottom, font.BBox.Right, font.BBox.Top);
        parent.Init(font.UnitsPerEM, baseMetrics);
    }

    public FontMetrics GetFontMetrics(FontMetrics baseMetrics, double unitsPerEm, double fontSize)
    {
        // The face is resized here as well, so the cached size read next reflects fontSize even
        // when SafeGetSize skips its own resize.
        font.SetCharSize((Fixed26Dot6)0, (Fixed26Dot6)fontSize, 72, 72);
        var m = SafeGetSize(fontSize).Metrics;
        // Bounding box values are in font units and scaled to the size: 2048 units per em at size
        // 16 gives a scale of 0.0078125, so a top of 2048 becomes 16.
        double scale = (1 / unitsPerEm) * fontSize;
        return new FontMetrics(
            (double)m.Ascender,
            (double)m.Descender,
            (double)(m.Height - m.Ascender + m.Descender),
            font.BBox.Left * scale,
            font.BBox.Bottom * scale,
            font.BBox.Right * scale,
            font.BBox.Top * scale
        );
    }

    public GlyphMetrics GetGlyphMetrics(char c, double fontSize)
    {
        return GetGlyphMetrics((uint)c, fontSize);
    }

    public GlyphMetrics GetGlyphMetrics(uint c, double fontSize)
    {
        font.SetCharSize((Fixed26Dot6)0, (Fixed26Dot6)fontSize, 72, 72);
        uint charIndex = font.GetCharIndex(c);
        font.LoadGlyph(charIndex, LoadFlags.Default, LoadTarget.Normal);
        var m = font.Glyph.Metrics;
        // The box comes from the bearings: left is bearingX, bottom is bearingY minus height,
        // right is bearingX plus width, and top is bearingY.
        return new GlyphMetrics(
            (double)m.HorizontalBearingX,
            (double)m.HorizontalBearingY,
            (double)m.HorizontalAdvance,
            (double)m.HorizontalBearingX,
            (double)(m.HorizontalBearingY - m.Height),
            (double)(m.HorizontalBearingX + m.Width),
            (double)m.HorizontalBearingY
        );
    }

    public int GetKerningValue(char left, char right)
    {
        return GetKerningValue((uint)left, (uint)right);
    }

    public int GetKerningValue(uint left, uint right)
    {
        if (font.HasKerning)
        {
            uint leftIndex = font.GetCharIndex(left);
            uint rightIndex = font.GetCharIndex(right);
            var kerning = font.GetKerning(leftIndex, rightIndex, KerningMode.Unscaled);

            // Kerning is requested unscaled, so this is the raw font-unit value.
            return kerning.X.Value;
        }
        else return 0;
    }

    public double GetKerningValue(char left, char right, double scale)
    {
        return GetKerningValue((uint)left, (uint)right, scale);
    }

    public double GetKerningValue(uint left, uint right, double scale)
    {
        if (font.HasKerning)
        {
            uint leftIndex = font.GetCharIndex(left);
            uint rightIndex = font.GetCharIndex(right);
            var kerning = font.GetKerning(leftIndex, rightIndex, KerningMode.Unscaled);

            // The scaled value is truncated to a whole number: -150 units at scale 0.0078125 is
            // -1.17, returned as -1.
            return (int)(kerning.X.Value * scale);
        }
        else return 0;
    }

    public IEnumerable<string> Names
    {
        get
        {
            // The family name comes first, then the PostScript name, each skipped when null.
            if (font.FamilyName != null) yield return font.FamilyName;
            string pname = font.GetPostscriptName();
            if (pname != null) yield return pname;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    bool disposed;
    protected virtual void Dispose(bool disposing)
    {
        if (disposed) return;
        // Only an explicit Dispose releases the face; the finalizer path frees nothing.
        if (disposing)
            font.Dispose();
        disposed = true;
    }

    ~FNAFontProvider()
    {
        Dispose(false);
    }

    public Face FTFont { get { return font; } }
}
