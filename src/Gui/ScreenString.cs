/*
 * Lays out a string as lines for drawing, caret placement and hit testing. WordWrappingInfo
 * carries the state of one wrap pass: the line list, the character index reached, the font and the
 * running formatting. ScreenString.WordWrap splits the value into words and measures each one. A
 * word either goes onto the current line or is broken into chunks that start new lines, and markup
 * tags are applied as they pass, so later words are measured in the updated style. Setters that
 * affect layout raise a changed flag that WordWrap checks. Drawing and lookups call AlignLines,
 * which rewraps when needed and then sets each line's aligned offsets.
 */
using System;
using System.Collections.Generic;
using static Brivizo.StringHelper;
using System.Linq;
using Brivizo.Text;

namespace Brivizo.Gui
{
    /// <summary>
    /// ScreenString keeps one instance of this and resets its fields at the start of every wrap
    /// pass.
    /// </summary>
    public class WordWrappingInfo
    {
        public string Value;
        public List<StringLine> Lines;
        public int CharIndex;
        public IFont Font;
        public double Scale;
        public bool AllowMarkup;
        public Formatting Format, FormatCopy;
        /// <summary>
        /// Starts a line at CharIndex directly below the current one, or at Y 0 when the current
        /// line has no Parent. The line is sized by the font metrics of the current format and
        /// keeps a clone of that format, so later markup does not change it.
        /// </summary>
        public void Newline()
        {
            var current = CurrentLine;
            var metrics = Font.GetFontMetrics(Format, Scale);
            var line = new StringLine(Value, current.Parent != null ? current.Bottom : 0, metrics.Ascent, metrics.Descent, metrics.Linegap, CharIndex, Format.Clone(), 0, 0, 0, 0, 0);
            Lines.Add(line);
        }
        /// <summary>
        /// Measures with a scratch copy of Format that is created once and refreshed before each
        /// call, so whatever the font does to the format while reading markup leaves Format
        /// unchanged.
        /// </summary>
        public WordSize Measure(Word word)
        {
            if (FormatCopy == null) { FormatCopy = Format.Clone(); }
            else { FormatCopy.CopyFrom(Format); }
            return Font.Measure(word.Text, word.Index, word.Length, FormatCopy, Scale, AllowMarkup);
        }
        /// <summary>
        /// Uses the same scratch-copy rule as Measure; the font fills chunks with pieces of the
        /// word fitted to maxWidth.
        /// </summary>
        public void GetChunks(List<WordChunk> chunks, Word word, double maxWidth)
        {
            if (FormatCopy == null) { FormatCopy = Format.Clone(); }
            else { FormatCopy.CopyFrom(Format); }
            Font.GetChunks(chunks, word.Text, word.Index, word.Length, maxWidth, FormatCopy, Scale, AllowMarkup);
        }
        /// <summary>
        /// With no lines the getter returns the default value and the setter does nothing.
        /// </summary>
        public StringLine CurrentLine { get { return Lines.Count > 0 ? Lines.Last() : default; } set { if (Lines.Count > 0) { Lines[Lines.Count - 1] = value; } } }
    }
    /// <summary>
    /// String that is wrapped to fit boundaries and supports alignment and markup encoded formatting.
    /// </summary>
    public class ScreenString : ITextSelectionSource
    {
        private IFont font;
        private double height;
        private string value;
        private bool wrapped;
        private double maxWidth, maxHeight;
        private double defaultSize, scale;
        private bool kerning, bold, italic;
        private double widestLine;
        private bool allowMarkup;
        private List<StringLine> lines;
        private double wrapWidth;
        private Color? color;
        private Formatting formatting;
        private bool allowFormatting;
        /// <summary>
        /// Starts true so the first layout call wraps. Each layout-affecting setter sets it again,
        /// and WordWrap clears it.
        /// </summary>
        private bool changed = true;
        private WordWrappingInfo info;
        private List<Word> words;
        private List<WordChunk> chunks;
        /// <summary>
        /// maxWidth and maxHeight start at 0, so wrapped text breaks before every word until
        /// MaxWidth is set.
        /// </summary>
        public ScreenString(IFont font, double size, string value, bool wrapped, double scale = 1.0, bool kerning = true, bool allowMarkup = true, Color? color = null, bool allowFormatting = true)
        {
            this.color = color;
            this.value = value ?? string.Empty;
            this.wrapped = wrapped;
            this.font = font;
            this.defaultSize = size;
            this.scale = scale;
            this.kerning = kerning;
            this.allowMarkup = allowMarkup;
            this.allowFormatting = allowFormatting;
            this.lines = new List<StringLine>();
        }
        /// <summary>
        /// Rebuilds every line in one pass over the words. CharIndex always marks the start of the
        /// word being placed, and widestLine and height are recomputed along the way.
        /// </summary>
        public void WordWrap()
        {
            if (!changed) { return; } else { }
            widestLine = 0;
            // Unwrapped text is compared against uint.MaxValue, so in practice no word breaks.
            wrapWidth = wrapped ? maxWidth : uint.MaxValue;
            formatting = formatting ?? new Formatting(allowFormatting);
            // The shared formatting is reset from the current size, style, kerning and color,
            // because markup applied during the previous pass changed it.
            formatting.SetParams(defaultSize, bold, italic, false, kerning, color);
            lines.Clear();
            info = info ?? new WordWrappingInfo();
            info.Value = value;
            info.Font = font;
            info.Scale = scale;
            info.Format = formatting;
            info.AllowMarkup = allowMarkup;
            info.Lines = lines;
            // Cleared so the first Measure clones the freshly reset format rather than reusing an
            // old copy.
            info.FormatCopy = null;
            info.CharIndex = 0;
            // At least one line exists from here on, which IndexToCursor, LineFromIndex and the
            // final length step rely on.
            info.Newline();
            words = words ?? new List<Word>();
            words.Clear();
            // Whitespace is kept as words of its own, and WrapWord advances CharIndex by their
            // length like any other word.
            Words.SplitInto(value, words, preserveWhitespace: true);
            foreach (var word in words)
            {
                switch (word.Type)
                {
                    case WordType.Newline: WrapNewline(info, word); break;
                    case WordType.PrintableWord: WrapWord(info, word, whitespace: false); break;
                    // Non-printable words are placed like printable ones, so the markup tags among
                    // them reach HandleCommand.
                    case WordType.NonPrintableWord: WrapWord(info, word, whitespace: false); break;
                    case WordType.Whitespace: WrapWord(info, word, whitespace: true); break;
                }
            }
            // The last line is closed at the end of the string, since no newline word ends it.
            info.CurrentLine = info.CurrentLine.SetLength(value.Length - info.CurrentLine.Index);
            // Height stops short of the last line's linegap.
            height = info.CurrentLine.Bottom - info.CurrentLine.Linegap;
            changed = false;
        }
        /// <summary>
        /// Closes the current line at CharIndex, so the newline characters belong to no line, then
        /// starts the next line after them. For "ab\ncd" the first line covers 0 to 2 and the
        /// second starts at 3.
        /// </summary>
        private void WrapNewline(WordWrappingInfo info, Word word)
        {
            widestLine = Math.Max(widestLine, info.CurrentLine.TrimmedWidth);
            info.CurrentLine = info.CurrentLine.SetLength(info.CharIndex - info.CurrentLine.Index);
            info.CharIndex += word.Length;
            info.Newline();
        }
        private void WrapWord(WordWrappingInfo info, Word word, bool whitespace)
        {
            var size = info.Measure(word);
            // A line takes the largest ascent and linegap and the smallest descent of everything
            // placed on it, whitespace included, so one tall word raises the whole line.
            info.CurrentLine = info.CurrentLine.SetMetrics(Math.Max(size.Ascent, info.CurrentLine.Ascent), Math.Min(size.Descent, info.CurrentLine.Descent), Math.Max(size.Linegap, info.CurrentLine.Linegap));
            if (!whitespace) 
            {
                if (info.CurrentLine.Width + size.Width < wrapWidth)
                {
                    info.CurrentLine = info.CurrentLine.SetWidth(info.CurrentLine.Width + size.Width, info.CurrentLine.Width + size.Width);
                    widestLine = Math.Max(widestLine, info.CurrentLine.TrimmedWidth);
                    // Tags inside the word are applied to the running format after the word is
                    // measured, so they carry into the following words.
                    HandleCommand(info, info.CharIndex, word.Length);
                    info.CharIndex += word.Length;
                }
                else
                {
                    chunks = chunks ?? new List<WordChunk>();
                    chunks.Clear();
                    // GetChunks gets the full wrapWidth, so an overlong word is split over as many
                    // lines as it needs.
                    info.GetChunks(chunks, word, wrapWidth);
                    foreach (var chunk in chunks)
                    {
                        AddChunk(info, chunk);
                    }
                }
            }
            else 
            { 
                // Whitespace widens Width but leaves TrimmedWidth alone. Trailing spaces therefore
                // count toward neither the string's Width nor alignment, and whitespace never
                // causes a break. Its markup is not read.
                info.CurrentLine = info.CurrentLine.SetWidth(info.CurrentLine.Width + size.Width, info.CurrentLine.TrimmedWidth); 
                info.CharIndex += word.Length; 
            }
        }
        /// <summary>
        /// Every chunk starts a fresh line unless nothing has been placed yet (CharIndex 0). A word
        /// that overflows therefore moves whole to a new line rather than being split at the end of
        /// the current one.
        /// </summary>
        private void AddChunk(WordWrappingInfo info, WordChunk chunk)
        {
            if (info.CharIndex > 0)
            {
                widestLine = Math.Max(widestLine, info.CurrentLine.TrimmedWidth);
                info.CurrentLine = info.CurrentLine.SetLength(info.CharIndex - info.CurrentLine.Index);
                info.Newline();
            }
            HandleCommand(info, info.CharIndex, chunk.Length);
            info.CharIndex += chunk.Length;
            // The line was just started, so its width is set to the chunk's width rather than
            // added to.
            info.CurrentLine = info.CurrentLine.SetWidth(chunk.Size.Width, chunk.Size.Width);
            widestLine = Math.Max(widestLine, info.CurrentLine.TrimmedWidth);
        }
        /// <summary>
        /// Does nothing when markup is off. Each tag in the range changes the running format used
        /// for later measuring. A tag that starts exactly at the current line's index is also
        /// copied into that line's stored formatting, so drawing or measuring from the line start
        /// sees it.
        /// </summary>
        private void HandleCommand(WordWrappingInfo info, int index, int length)
        {
            if (!allowMarkup) { return; }
            var commands = Markup.ReadAll(value, index, length);
            foreach (var command in commands)
            {
                if (command != null)
                {
                    var lineIndexEqual = command.Index == info.CurrentLine.Index;
                    info.Format.ApplyMarkup(command);
                    if (lineIndexEqual)
                    {
                        info.CurrentLine.Formatting.CopyFrom(info.Format);
                    }
                }
            }
        }
        public void AlignLines(TextAlign? align = null)
        {
            align = align ?? TextAlign.TopLeft;
            WordWrap();
            var dy = align.Value.Vertical == VAlign.Default ? 0 : align.Value.Vertical == VAlign.Center ? (maxHeight - height) / 2 : align.Value.Vertical == VAlign.Bottom ? (maxHeight - height) : 0;
            if (align.Value.Horizontal == HAlign.Default)
            {
                for (var i = 0; i < lines.Count; i++)
                {
                    lines[i] = lines[i].SetAlignment(0, lines[i].Y + dy);
                }
            }
            else if (align.Value.Horizontal == HAlign.Right)
            {
                for (var i = 0; i < lines.Count; i++)
                {
                    lines[i] = lines[i].SetAlignment(maxWidth - lines[i].TrimmedWidth, lines[i].Y + dy);
                }
            }
            else if (align.Value.Horizontal == HAlign.Center)
            {
                for (var i = 0; i < lines.Count; i++)
                {
                    lines[i] = lines[i].SetAlignment((maxWidth - lines[i].TrimmedWidth) / 2, lines[i].Y + dy);
                }
            }
        }
        public void Draw(Vector2 position, HdrColor color, bool stroke = false, HdrColor? strokeColor = null, TextSelection selection = null, Color? selectionColor = null, TextAlign? align = null, int startIndex = 0, int length = -1)
        {
            // Passes the one color as both top and bottom color, and does the same for the stroke.
            Draw(position, color, color, stroke, strokeColor, strokeColor, selection, selectionColor, align, startIndex, length);
        }
        public void Draw(Vector2 position, HdrColor topColor, HdrColor bottomColor, bool stroke = false, HdrColor? strokeTopColor = null, HdrColor? strokeBottomColor = null, TextSelection selection = null, Color? selectionColor = null, TextAlign? align = null, int startIndex = 0, int length = -1)
        {
            align = align ?? TextAlign.TopLeft;
            // startIndex is clamped to the string and a negative length means up to the end;
            // endIndex itself is not clamped.
            startIndex = startIndex.Clamp(0, value.Length);
            if (length < 0) { length = value.Length - startIndex; } else { }
            var endIndex = startIndex + length;
            formatting = formatting ?? new Formatting(allowFormatting);
            AlignLines(align);
            // Reset once, then the same formatting object goes to the font for every line in
            // order, instead of each line's stored formatting.
            formatting.Reset();
            foreach (var line in lines)
            {
                font.Draw(value, line.Index, line.Length, formatting, scale, position.X + line.AlignedX, position.Y + line.AlignedY + line.Ascent, topColor, bottomColor, stroke, strokeTopColor, strokeBottomColor, selection, selectionColor, allowMarkup, startIndex, endIndex);
            }
        }
        /// <summary>
        /// An index that no line contains, such as one on a newline, goes to the end of the line
        /// before it. An index past every line goes to the end of the last line.
        /// </summary>
        public CaretPosition IndexToCursor(int index, TextAlign? align = null, Vector2? mousePos = null)
        {
            align = align ?? TextAlign.TopLeft;
            var mp = mousePos ?? Vector2.Zero;
            AlignLines(align);
            for (var i = 0; i < lines.Count; i++)
            {
                var current = lines[i];
                if (current.Index > index)
                {
                    if (i - 1 >= 0)
                    {
                        return new CaretPosition(index, new Vector2(lines[i - 1].AlignedX + lines[i - 1].Width, lines[i - 1].AlignedY + lines[i - 1].Ascent), i - 1);
                    }
                    else
                    {
                        return new CaretPosition(index, new Vector2(current.AlignedX, current.AlignedY + current.Ascent), i);
                    }
                }
                else if (index == current.Index && mousePos != null && i - 1 >= 0)
                {
                    var prevLine = lines[i - 1];
                    if (mp.Y >= prevLine.AlignedY && mp.Y < prevLine.AlignedY + prevLine.Height)
                    {
                        return new CaretPosition(index, new Vector2(prevLine.AlignedX + prevLine.Width, prevLine.AlignedY + prevLine.Ascent), i - 1);
                    }
                    else
                    {
                        var padding = font.Measure(value, current.Index, index - current.Index, current.Formatting.Clone(), scale, allowMarkup);
                        return new CaretPosition(index, new Vector2(current.AlignedX + padding.Width, current.AlignedY + current.Ascent), i);
                    }
                }
                else if (index >= current.Index && index < current.Index + current.Length)
                {
                    // X is the width of the text from the line start up to index, measured with a
                    // clone of the line's formatting so that markup inside the line counts.
                    var padding = font.Measure(value, current.Index, index - current.Index, current.Formatting.Clone(), scale, allowMarkup);
                    return new CaretPosition(index, new Vector2(current.AlignedX + padding.Width, current.AlignedY + current.Ascent), i);
                }
            }
            var line = lines[lines.Count - 1];
            return new CaretPosition(index, new Vector2(line.AlignedX + line.Width, line.AlignedY + line.Ascent), lines.Count - 1);
        }
        /// <summary>
        /// Returns -1 above the first line and the end of the previous line for a point in the gap
        /// above a line. Below the last line it returns value.Length.
        /// </summary>
        public int IndexFromPosition(Vector2 position, TextAlign? align = null)
        {
            align = align ?? TextAlign.TopLeft;
            AlignLines(align);
            for (var i = 0; i < lines.Count; i++)
            {
                var current = lines[i];
                if (position.Y < current.AlignedY)
                {
                    if (i - 1 >= 0) { return lines[i - 1].Index + lines[i - 1].Length; } else { return -1; }
                }
                else if (position.Y >= current.AlignedY && position.Y < current.AlignedY + current.Height)
                {
                    // A point left of the line maps to its first index, and one at or beyond its
                    // Width maps to its end.
                    if (position.X < current.AlignedX) { return current.Index; } else { }
                    if (position.X >= current.AlignedX + current.Width) { return current.Index + current.Length; } else { }
                    var last = current.Index + current.Length;
                    var x = current.AlignedX;
                    var format = current.Formatting.Clone();
                    // Walks the line one code point at a time, adding each advance width, plus
                    // kerning with the next code point when kerning is on and Next is not 0.
                    var codePoints = CodePoints(value, current.Index, last).GetEnumerator();
                    try
                    {
                        while (codePoints.MoveNext())
                        {
                            var codePoint = codePoints.Current;
                            if (!codePoint.IsNonPrintableControl())
                            {
                                var metrics = font.GetGlyphMetrics(codePoint, format, scale);
                                var width = metrics.AdvanceWidth;
                                // A point at or before two thirds of a glyph selects that glyph's
                                // index, and a point beyond selects the next one. With x at 10 and
                                // a glyph 9 wide, any X up to 16.03 returns this index.
                                if (position.X <= x + width * 0.67)
                                {
                                    return codePoints.Index;
                                }
                                if (kerning && codePoints.Next != 0)
                                {
                                    var kernWidth = font.GetKerning(codePoint, codePoints.Next, format, scale);
                                    width += kernWidth;
                                }
                                x += width;
                            }
                            else
                            {
                                // Tags are applied to the local format and skipped without adding
                                // width, so later glyphs are measured in the tagged style.
                                if (allowMarkup && codePoint == Markup.Start)
                                {
                                    var command = Brivizo.Text.Markup.Read(this.value, codePoints.Index);
                                    if (command != null)
                                    {
                                        format.ApplyMarkup(command);
                                        codePoints.Skip(command.Length - 1);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        codePoints.Dispose();
                    }
                    // Reached when the point lies past every glyph but before Width.
                    return current.Index + current.Length;
                }
            }
            return value.Length;
        }
        public Formatting FormattingAtIndex(int index)
        {
            // With formatting or markup disabled, returns a copy of the base formatting without
            // wrapping.
            if (!allowFormatting) { formatting = formatting ?? new Formatting(allowFormatting); return formatting.Clone(); }
            if (!AllowMarkup) { formatting = formatting ?? new Formatting(allowFormatting); return formatting.Clone(); }
            WordWrap();
            var line = LineFromIndex(index);
            // Tags that start before index are replayed but a tag at index is not, so index 0
            // applies none. The loop also always stops before the last character.
            var length = Math.Min(value.Length - 1, index);
            var format = line.Formatting.Clone();
            // Starts from reset defaults rather than the line's stored formatting, and then
            // replays every tag from the start of the string.
            format.Reset();
            for (var i = 0; i < length; i++)
            {
                if (value[i] == Markup.Start)
                {
                    format.ApplyMarkup(Markup.Read(value, i));
                }
            }
            return format;
        }
        /// <summary>
        /// Does not wrap first: it reads the lines from the last wrap and needs at least one of
        /// them. An index on no line, such as a newline character, returns the following line,
        /// unlike IndexToCursor, which uses the previous one. An index past all lines returns the
        /// last line.
        /// </summary>
        public StringLine LineFromIndex(int index)
        {
            for (var i = 0; i < lines.Count; i++)
            {
                var current = lines[i];
                if (current.Index > index)
                {
                    return current;
                }
                else if (index >= current.Index && index < current.Index + current.Length)
                {
                    return current;
                }
            }
            return lines[lines.Count - 1];
        }
        /// <summary>
        /// Width and Height report the last wrap and do not trigger one.
        /// </summary>
        public double Width
        {
            get
            {
                return widestLine;
            }
        }
        public double Height
        {
            get
            {
                return height;
            }
        }
        public double MaxWidth
        {
            get { return maxWidth; }
            set
            {
                // Unwrapped layout ignores maxWidth, so only wrapped text is marked for rewrap;
                // negative values are stored as 0.
                if (maxWidth != value)
                {
                    maxWidth = Math.Max(0, value);
                    if (wrapped) { changed = true; }
                }
            }
        }
        public double MaxHeight
        {
            get
            {
                return maxHeight;
            }
            set
            {
                // Not marked as a layout change: only alignment uses it, and alignment is
                // recomputed on every draw or lookup.
                maxHeight = Math.Max(0, value);
            }
        }
        public string Value
        {
            get { return value; }
            set
            {
                // Null is stored as empty, and assigning the same text keeps the current layout.
                var d = value ?? string.Empty;
                if (this.value != d)
                {
                    this.value = d;
                    changed = true;
                }
            }
        }
        public bool Wrapped
        {
            get { return wrapped; }
            set
            {
                if (wrapped != value)
                {
                    wrapped = value;
                    changed = true;
                }
            }
        }
        public bool Bold
        {
            get { return bold; }
            set
            {
                if (bold != value)
                {
                    bold = value;
                    changed = true;
                }
            }
        }
        public bool Italic
        {
            get { return italic; }
            set
            {
                if (italic != value)
                {
                    italic = value;
                    changed = true;
                }
            }
        }
        public bool Kerning
        {
            get
            {
                return kerning;
            }
            set
            {
                if (kerning != value)
                {
                    kerning = value;
                    changed = true;
                }
            }
        }
        public double Size
        {
            get
            {
                return defaultSize;
            }
            set
            {
                if (defaultSize != value)
                {
                    defaultSize = value;
                    changed = true;
                }
            }
        }
        public bool AllowMarkup
        {
            get
            {
                return allowMarkup;
            }
            set
            {
                if (allowMarkup != value)
                {
                    allowMarkup = value;
                    changed = true;
                }
            }
        }
        public List<StringLine> Lines
        {
            get
            {
                return lines;
            }
        }
        public IFont Font
        {
            get
            {
                return font;
            }
            set
            {
                if (font != value)
                {
                    font = value;
                    changed = true;
                }
            }
        }
        public Color? Color
        {
            get { return color; }
            set
            {
                // Color feeds the formatting parameters, so a change forces a rewrap like the
                // style setters do.
                if (color != value)
                {
                    color = value;
                    changed = true;
                }
            }
        }
        string ITextSelectionSource.GetText()
        {
            return value;
        }
        /// <summary>
        /// Finds the next caret stop after index, or the previous one before it, skipping markup
        /// tags and non-printable controls. Going forward it first steps over the code point at
        /// index, two chars for a surrogate pair. Going backward it enumerates from 0 to index,
        /// starting from the end. When nothing is found it returns value.Length forward or 0
        /// backward.
        /// </summary>
        public int NextPrintableIndex(int index, bool positive)
        {
            CodePointEnumerator en;
            if (positive)
            {
                index += IsSurrogatePair(value, index) ? 2 : 1;
                en = CodePoints(value, index);
            }
            else
            {
                en = CodePoints(value, 0, index, startFromEnd: true);
            }
            var v = en.GetEnumerator();
            try
            {
                while (v.MoveNext())
                {
                    MarkupTag command;
                    if (allowMarkup && Markup.IsMarkup(value, v.Index, out command))
                    {
                        v.Skip(command.Length - 1);
                    }
                    else if (!v.Current.IsNonPrintableControl())
                    {
                        NewlineInfo info;
                        // A newline longer than one character is a stop only at its start or just
                        // after it, so the caret never lands inside the sequence.
                        if (StringExtensions.IsNewline(value, v.Index, out info) && info.Length > 1)
                        {
                            if (v.Index == info.StartIndex || v.Index == (info.StartIndex + info.Length))
                            {
                                return v.Index;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        return v.Index;
                    }
                }
            }
            finally
            {
                v.Dispose();
            }
            return positive ? value.Length : 0;
        }
        public override string ToString()
        {
            // Markup is stripped only when it is enabled; the text is then escaped.
            return allowMarkup ? Markup.Remove(value).Escape() : value.Escape();
        }
        public override int GetHashCode()
        {
            // Hashes the text alone, so strings with the same value but different fonts or sizes
            // share a hash.
            return value.GetHashCode();
        }
    }
}
