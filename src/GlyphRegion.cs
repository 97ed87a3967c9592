/*
 * Holds one square block of atlas cells together with its glyph size, fullness, last-use time and
 * stored glyphs.
 */
using System;
using System.Collections.Generic;

namespace Brivizo {
    public class GlyphRegion {
        public int X, Y, Width, Height;

        public int Size;
        public bool Full;

        public TimeSpan LastUsed = new TimeSpan(-1);
        public List<SpriteFontGlyph> Glyphs = new List<SpriteFontGlyph>();
    }
}
