using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Brivizo
{
    /// <summary>
    /// String helpers that work in Unicode code points rather than UTF-16 chars. Plain static methods, so
    /// files can call them bare through <c>using static Brivizo.StringHelper</c>.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// The code points of text[start..end) (end -1 means the end of the text), last first if startFromEnd.
        /// </summary>
        public static CodePointEnumerator CodePoints(string text, int start = 0, int end = -1, bool startFromEnd = false)
        {
            return new CodePointEnumerator(text, start, end, startFromEnd);
        }

        /// <summary>
        /// The code point starting at index: a whole surrogate pair, or the char itself.
        /// </summary>
        public static uint GetCodePointAt(string text, int index)
        {
            if (IsSurrogatePair(text, index))
                return (uint)char.ConvertToUtf32(text[index], text[index + 1]);
            return text[index];
        }

        /// <summary>
        /// The string holding one code point.
        /// </summary>
        public static string FromCodePoint(uint codePoint)
        {
            return char.ConvertFromUtf32((int)codePoint);
        }

        /// <summary>
        /// True if a surrogate pair starts at index.
        /// </summary>
        public static bool IsSurrogatePair(string text, int index)
        {
            return index >= 0 && index + 1 < text.Length && char.IsSurrogatePair(text[index], text[index + 1]);
        }

        /// <summary>
        /// Breaks lines longer than length, at the last space within the limit or else at the limit.
        /// </summary>
        public static string WrapLength(string text, int length)
        {
            if (text == null)
                return null;
            var result = new StringBuilder(text.Length);
            var lines = text.Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                if (l > 0)
                    result.Append('\n');
                string line = lines[l];
                while (line.Length > length)
                {
                    int split = line.LastIndexOf(' ', length);
                    if (split <= 0)
                    {
                        result.Append(line, 0, length).Append('\n');
                        line = line.Substring(length);
                    }
                    else
                    {
                        result.Append(line, 0, split).Append('\n');
                        line = line.Substring(split + 1);
                    }
                }
                result.Append(line);
            }
            return result.ToString();
        }

        /// <summary>
        /// The text without a leading byte order mark.
        /// </summary>
        public static string StripByteOrderMark(string text)
        {
            if (text != null && text.Length > 0 && text[0] == '\uFEFF')
                return text.Substring(1);
            return text;
        }
    }

    /// <summary>
    /// Walks the code points of part of a string, forwards or backwards. It is its own enumerator, and also
    /// tells the code point before and after the current one.
    /// </summary>
    public struct CodePointEnumerator : IEnumerator<uint>
    {
        readonly string text;
        readonly int start;
        readonly int end;
        readonly bool backwards;
        // UTF-16 index where the next code point is read: forwards it starts there, backwards it ends there.
        int position;

        internal CodePointEnumerator(string text, int start, int end, bool backwards)
        {
            this.text = text ?? string.Empty;
            this.start = Math.Max(0, start);
            this.end = end < 0 || end > this.text.Length ? this.text.Length : end;
            this.backwards = backwards;
            position = 0;
            Current = 0;
            Prev = 0;
            Index = -1;
            Reset();
        }

        /// <summary>
        /// This enumerator, from the start.
        /// </summary>
        public CodePointEnumerator GetEnumerator()
        {
            return this;
        }

        /// <summary>
        /// The current code point.
        /// </summary>
        public uint Current { get; private set; }

        object IEnumerator.Current => Current;

        /// <summary>
        /// The UTF-16 index where the current code point starts.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The code point before the current one in walking order, or 0 at the first.
        /// </summary>
        public uint Prev { get; private set; }

        /// <summary>
        /// The code point after the current one in walking order, or 0 at the last.
        /// </summary>
        public uint Next
        {
            get
            {
                int index, length;
                return Peek(out index, out length);
            }
        }

        uint Peek(out int index, out int length)
        {
            if (backwards)
            {
                if (position <= start)
                {
                    index = length = 0;
                    return 0;
                }
                index = position - 1;
                if (index > start && char.IsSurrogatePair(text[index - 1], text[index]))
                    index--;
            }
            else
            {
                if (position >= end)
                {
                    index = length = 0;
                    return 0;
                }
                index = position;
            }
            if (index + 1 < end && char.IsSurrogatePair(text[index], text[index + 1]))
            {
                length = 2;
                return (uint)char.ConvertToUtf32(text[index], text[index + 1]);
            }
            length = 1;
            return text[index];
        }

        /// <summary>
        /// Moves to the next code point.
        /// </summary>
        public bool MoveNext()
        {
            int index, length;
            uint next = Peek(out index, out length);
            if (length == 0)
                return false;
            Prev = Index < 0 ? 0 : Current;
            Current = next;
            Index = index;
            position = backwards ? index : index + length;
            return true;
        }

        /// <summary>
        /// Moves past count more code points.
        /// </summary>
        public void Skip(int count)
        {
            for (int i = 0; i < count && MoveNext(); i++)
            {
            }
        }

        /// <summary>
        /// Goes back to before the first code point.
        /// </summary>
        public void Reset()
        {
            position = backwards ? end : start;
            Current = 0;
            Prev = 0;
            Index = -1;
        }

        /// <summary>
        /// Does nothing; nothing is held.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
