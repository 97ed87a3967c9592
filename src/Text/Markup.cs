/*
 * Parses inline style tags, each a code point 6 followed by a bracketed name, and turns tagged
 * text into plain, HTML or RTF output. Read is the single parser: ReadAll, Remove, the converters
 * and the word splitter all call it at a Start character and, when it returns a tag, skip the
 * tag's Length characters. A Start character that does not begin a valid tag is treated as an
 * ordinary character. The converters clone the given Formatting and feed each tag to ApplyMarkup.
 * The caller's formatting is left unchanged, and the output style follows Formatting's rules,
 * including its handling of style tags when formatting is not allowed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Brivizo.Gui;

namespace Brivizo.Text
{
    /// <summary>
    /// One markup tag read from a text: code point 6 followed by [name], [name=value] or [/name].
    /// Names: b, i, u, size (=pixels), color (=#RRGGBB or #RRGGBBAA); [/] resets everything.
    /// </summary>
    public class MarkupTag
    {
        /// <summary>Index of the tag's code point 6 in the text.</summary>
        public readonly int Index;
        /// <summary>Number of characters the tag covers.</summary>
        public readonly int Length;
        /// <summary>The tag name ("" for [/]).</summary>
        public readonly string Name;
        /// <summary>True for a closing tag, [/name].</summary>
        public readonly bool Closing;
        /// <summary>The size of a [size=...] tag.</summary>
        public readonly double Size;
        /// <summary>The colour of a [color=...] tag.</summary>
        public readonly Color? Color;

        /// <summary>
        /// Stores the values as given with no checks, since Read is where names, values and sizes
        /// are validated; Length must span from the Start character through ']' for the callers'
        /// skip arithmetic to land just after the tag.
        /// </summary>
        public MarkupTag(int index, int length, string name, bool closing, double size, Color? color)
        {
            Index = index;
            Length = length;
            Name = name;
            Closing = closing;
            Size = size;
            Color = color;
        }

        public bool IsSize => Name == "size";
        public bool IsColor => Name == "color";
        /// <summary>
        /// Read accepts an empty name only in the closing form [/], so ResetAll marks exactly that
        /// tag.
        /// </summary>
        public bool ResetAll => Name.Length == 0;
    }

    /// <summary>
    /// Reads, removes and converts the markup tags in a text (see <see cref="MarkupTag"/>).
    /// </summary>
    public static class Markup
    {
        /// <summary>The code point that starts a tag.</summary>
        public const char Start = '\x6';

        /// <summary>
        /// The tag starting at <paramref name="index"/>, or null if there is no valid tag there.
        /// </summary>
        public static MarkupTag Read(string text, int index)
        {
            // Needs at least the Start character and '[' inside the text; an index at the last
            // character fails the index + 1 check instead of reading past the end.
            if (text == null || index < 0 || index + 1 >= text.Length || text[index] != Start || text[index + 1] != '[')
                return null;
            // The first ']' after '[' ends the tag, so a value cannot contain ']'; with no ']' at
            // all the Start character is not a tag.
            int close = text.IndexOf(']', index + 2);
            if (close < 0)
                return null;
            // For a tag [size=12] whose Start character is at index 0, close is 9 and body is
            // "size=12"; the returned Length is then 10.
            string body = text.Substring(index + 2, close - index - 2);
            // [/] leaves an empty body, which becomes the reset tag with name "".
            bool closing = body.StartsWith("/");
            if (closing)
                body = body.Substring(1);
            string name = body, value = null;
            // Only the first '=' splits, so in [color=#a=b] the value is "#a=b", which ParseColor
            // then rejects.
            int eq = body.IndexOf('=');
            if (eq >= 0)
            {
                name = body.Substring(0, eq);
                value = body.Substring(eq + 1);
            }
            double size = 0;
            Color? color = null;
            switch (name)
            {
                case "":
                    // An empty name is valid only as [/]; a bare [] or [=x] is rejected.
                    if (!closing || value != null) return null;
                    break;
                case "b":
                case "i":
                case "u":
                    // Style flags take no value: [b] and [/b] pass, [b=1] does not.
                    if (value != null) return null;
                    break;
                case "size":
                    // Opening size and colour tags need a value and closing ones must have none,
                    // so [size] and [/size=3] are both rejected.
                    if (closing != (value == null)) return null;
                    // Parsed with the invariant culture so "1.5" reads the same in every locale;
                    // zero, negative or unparsable sizes reject the tag, so size stays 0 only on a
                    // closing tag.
                    if (!closing && (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out size) || size <= 0)) return null;
                    break;
                case "color":
                    if (closing != (value == null)) return null;
                    // The assignment keeps the parsed colour for the returned tag while the null
                    // test rejects a bad value.
                    if (!closing && (color = ParseColor(value)) == null) return null;
                    break;
                default:
                    // Unknown names, and known names in another case such as [B], are not tags.
                    return null;
            }
            // Length runs from the Start character through ']', close - index + 1.
            return new MarkupTag(index, close - index + 1, name, closing, size, color);
        }

        /// <summary>
        /// True when a valid tag starts at <paramref name="index"/>.
        /// </summary>
        public static bool IsMarkup(string text, int index, out MarkupTag tag)
        {
            tag = Read(text, index);
            return tag != null;
        }

        /// <summary>
        /// The tags that start within the range, in order.
        /// </summary>
        public static IEnumerable<MarkupTag> ReadAll(string text, int index, int length)
        {
            // The end is clamped to the text, but Read sees the whole string, so a tag that starts
            // inside the range and ends past it is still returned.
            int end = Math.Min(text.Length, index + length);
            for (int i = index; i < end; i++)
            {
                if (text[i] != Start)
                    continue;
                var tag = Read(text, i);
                if (tag != null)
                {
                    yield return tag;
                    // Together with the loop's increment this moves i to the character after ']',
                    // so the inside of a tag is not scanned again.
                    i += tag.Length - 1;
                }
            }
        }

        /// <summary>
        /// The text without its tags.
        /// </summary>
        public static string Remove(string text)
        {
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                // A Start character that does not begin a valid tag is kept as an ordinary
                // character.
                var tag = text[i] == Start ? Read(text, i) : null;
                if (tag != null)
                    i += tag.Length - 1;
                else
                    sb.Append(text[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The text as HTML, styled from <paramref name="formatting"/> and its tags.
        /// </summary>
        public static string ToHtml(string text, Formatting formatting, TextAlign align)
        {
            // Works on a clone so that applying tags leaves the caller's Formatting unchanged.
            var f = formatting.Clone();
            var sb = new StringBuilder();
            sb.Append("<div style=\"text-align:").Append(AlignName(align.Horizontal)).Append("\">");
            // Exactly one span is open at a time: each tag closes it and opens another with the
            // updated style, and the end closes the last one.
            OpenSpan(sb, f);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                var tag = c == Start ? Read(text, i) : null;
                if (tag != null)
                {
                    f.ApplyMarkup(tag);
                    sb.Append("</span>");
                    OpenSpan(sb, f);
                    i += tag.Length - 1;
                }
                else if (c == '\r' || c == '\n')
                {
                    // A \r\n pair yields a single <br>, as does a lone \r or \n.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    sb.Append("<br>");
                }
                else if (c == '&') sb.Append("&amp;");
                else if (c == '<') sb.Append("&lt;");
                else if (c == '>') sb.Append("&gt;");
                else if (c == '"') sb.Append("&quot;");
                else if (!char.IsControl(c) || c == '\t') sb.Append(c);
            }
            // Control characters other than tab, including a Start character that is not a valid
            // tag, were dropped above; here the open span and the alignment div are closed.
            sb.Append("</span></div>");
            return sb.ToString();
        }

        /// <summary>
        /// The text as RTF, styled from <paramref name="formatting"/> and its tags.
        /// </summary>
        public static string ToRtf(string text, Formatting formatting, TextAlign align)
        {
            var f = formatting.Clone();
            var colors = new List<Color>();
            var body = new StringBuilder();
            // Any alignment other than Center or Right, including Default, is written as left.
            body.Append(align.Horizontal == HAlign.Center ? "\\qc" : align.Horizontal == HAlign.Right ? "\\qr" : "\\ql");
            // Writes the starting style before the first character, so text before any tag still
            // gets the clone's size, weight and colour.
            RtfStyle(body, f, colors);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                var tag = c == Start ? Read(text, i) : null;
                if (tag != null)
                {
                    f.ApplyMarkup(tag);
                    // Each tag rewrites the whole style group rather than only the changed part,
                    // so a reset tag needs no special handling.
                    RtfStyle(body, f, colors);
                    i += tag.Length - 1;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    // \par ends the paragraph; a \r\n pair gives one.
                    body.Append("\\par ");
                }
                else if (c == '\\' || c == '{' || c == '}') body.Append('\\').Append(c);
                else if (c == '\t') body.Append("\\tab ");
                else if (c > 127) body.Append("\\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                else if (!char.IsControl(c)) body.Append(c);
            }
            var sb = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}{\\colortbl;");
            foreach (var col in colors)
                sb.Append("\\red").Append(col.R).Append("\\green").Append(col.G).Append("\\blue").Append(col.B).Append(';');
            sb.Append("}\\pard").Append(body).Append('}');
            return sb.ToString();
        }

        private static void RtfStyle(StringBuilder sb, Formatting f, List<Color> colors)
        {
            int cf = 0;
            if (f.Color.HasValue)
            {
                // Indices start at 1 because entry 0 is the default; IndexOf gives -1 for an
                // unseen colour, making cf 0, so the colour is appended and takes the new count. A
                // repeated colour reuses its index.
                cf = colors.IndexOf(f.Color.Value) + 1;
                if (cf == 0)
                {
                    colors.Add(f.Color.Value);
                    cf = colors.Count;
                }
            }
            // \fs counts half-points, so size 12 becomes \fs24; Math.Round rounds halves to even,
            // so size 10.25 gives \fs20. The trailing space ends the last control word so the next
            // character is not read as part of it.
            sb.Append("\\fs").Append((int)Math.Round(f.Size * 2)).Append(f.Bold ? "\\b" : "\\b0").Append(f.Italic ? "\\i" : "\\i0")
                .Append(f.Underline ? "\\ul" : "\\ulnone").Append("\\cf").Append(cf).Append(' ');
        }

        private static void OpenSpan(StringBuilder sb, Formatting f)
        {
            // The size goes out with the invariant culture so a fractional size keeps '.' as its
            // decimal point.
            sb.Append("<span style=\"font-size:").Append(f.Size.ToString(CultureInfo.InvariantCulture)).Append("px");
            if (f.Bold) sb.Append(";font-weight:bold");
            if (f.Italic) sb.Append(";font-style:italic");
            if (f.Underline) sb.Append(";text-decoration:underline");
            if (f.Color.HasValue)
            {
                var c = f.Color.Value;
                // Alpha becomes a 0..1 fraction with up to three decimals: 128 gives 0.502, 255
                // gives 1.
                sb.Append(";color:rgba(").Append(c.R).Append(',').Append(c.G).Append(',').Append(c.B).Append(',')
                    .Append((c.A / 255.0).ToString("0.###", CultureInfo.InvariantCulture)).Append(')');
            }
            sb.Append("\">");
        }

        private static string AlignName(HAlign h) => h == HAlign.Center ? "center" : h == HAlign.Right ? "right" : "left";

        private static Color? ParseColor(string value)
        {
            // Accepts only #RRGGBB or #RRGGBBAA in hex; since && binds tighter than ||, the length
            // test comes first and value[0] is never read on an empty string.
            if (value.Length != 7 && value.Length != 9 || value[0] != '#'
                || !uint.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return null;
            if (value.Length == 7)
                v = (v << 8) | 0xFF;
            return new Color((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }
}
