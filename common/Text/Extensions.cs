using System;
using System.Globalization;
using System.Text;

namespace Brivizo
{
    /// <summary>
    /// Where a line break sits in a string and how many chars it takes.
    /// </summary>
    public readonly struct NewlineInfo
    {
        /// <summary>
        /// Describes a line break.
        /// </summary>
        public NewlineInfo(int startIndex, int length)
        {
            StartIndex = startIndex;
            Length = length;
        }

        /// <summary>
        /// The index of the first char of the line break.
        /// </summary>
        public int StartIndex { get; }

        /// <summary>
        /// 2 for "\r\n", 1 for a lone '\r' or '\n'.
        /// </summary>
        public int Length { get; }
    }

    /// <summary>
    /// Extension methods on strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True if the string is null or empty, or with whitespaceIsEmpty, only whitespace.
        /// </summary>
        public static bool IsNullOrEmpty(this string value, bool whitespaceIsEmpty = false)
        {
            return whitespaceIsEmpty ? string.IsNullOrWhiteSpace(value) : string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// True if the string is null or has no chars.
        /// </summary>
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The string without its '\r' and '\n' chars.
        /// </summary>
        public static string RemoveNewlines(this string value)
        {
            return value?.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// The string with backslashes and control chars written as escapes (\\, \n, \r, \t, \uXXXX).
        /// </summary>
        public static string Escape(this string value)
        {
            if (value == null)
                return null;
            var result = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                case '\\': result.Append("\\\\"); break;
                case '\n': result.Append("\\n"); break;
                case '\r': result.Append("\\r"); break;
                case '\t': result.Append("\\t"); break;
                default:
                    if (char.IsControl(c))
                        result.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    else
                        result.Append(c);
                    break;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// True if a surrogate pair ends at index (backward) or starts at index (forward).
        /// </summary>
        public static bool IsSurrogatePair(this string value, int index, bool backward)
        {
            return StringHelper.IsSurrogatePair(value, backward ? index - 1 : index);
        }

        /// <summary>
        /// True if the char at index belongs to a line break; info tells where the break starts and its length.
        /// </summary>
        public static bool IsNewline(this string value, int index, out NewlineInfo info)
        {
            info = default(NewlineInfo);
            if (value == null || index < 0 || index >= value.Length)
                return false;
            char c = value[index];
            if (c == '\r')
                info = new NewlineInfo(index, index + 1 < value.Length && value[index + 1] == '\n' ? 2 : 1);
            else if (c == '\n')
                info = index > 0 && value[index - 1] == '\r' ? new NewlineInfo(index - 1, 2) : new NewlineInfo(index, 1);
            else
                return false;
            return true;
        }
    }

    /// <summary>
    /// Extension methods on chars and code points.
    /// </summary>
    public static class CharExtensions
    {
        /// <summary>
        /// True for control chars.
        /// </summary>
        public static bool IsControl(this char c)
        {
            return char.IsControl(c);
        }

        /// <summary>
        /// True for control chars other than the layout ones ('\t', '\n', '\r'). Code 6 starts markup.
        /// </summary>
        public static bool IsNonPrintableControl(this char c)
        {
            return char.IsControl(c) && c != '\t' && c != '\n' && c != '\r';
        }

        /// <summary>
        /// True for control code points other than the layout ones ('\t', '\n', '\r'). Code 6 starts markup.
        /// </summary>
        public static bool IsNonPrintableControl(this uint codePoint)
        {
            return codePoint <= char.MaxValue && ((char)codePoint).IsNonPrintableControl();
        }
    }

    /// <summary>
    /// Culture-independent formatting.
    /// </summary>
    public static class FormatExtensions
    {
        /// <summary>
        /// The value as text in the invariant culture.
        /// </summary>
        public static string ToStringInvariant(this object value)
        {
            if (value is IFormattable formattable)
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            return value?.ToString();
        }

        /// <summary>
        /// The number as text, with thousands separated by commas if separatePeriods.
        /// </summary>
        public static string ToString(this int value, bool separatePeriods)
        {
            return value.ToString(separatePeriods ? "N0" : "D", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The remainder of dividing one time span by another.
        /// </summary>
        public static TimeSpan Mod(this TimeSpan value, TimeSpan divisor)
        {
            return TimeSpan.FromTicks(value.Ticks % divisor.Ticks);
        }
    }
}

namespace Brivizo.Text.UnicodeExtensions
{
    /// <summary>
    /// Code point walking as an extension on strings.
    /// </summary>
    public static class CodePointExtensions
    {
        /// <summary>
        /// The code points of text[start..end) (end -1 means the end of the text), last first if wantsEnd.
        /// </summary>
        public static CodePointEnumerator CodePoints(this string text, int start, int end, bool wantsEnd)
        {
            return StringHelper.CodePoints(text, start, end, wantsEnd);
        }
    }
}
