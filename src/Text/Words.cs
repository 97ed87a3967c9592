using System.Collections.Generic;

namespace Brivizo.Text
{
    /// <summary>
    /// The kinds of <see cref="Word"/>.
    /// </summary>
    public enum WordType
    {
        /// <summary>One line break: "\r\n", "\r" or "\n".</summary>
        Newline,
        /// <summary>A run with at least one printable character.</summary>
        PrintableWord,
        /// <summary>A run of control characters and markup tags only.</summary>
        NonPrintableWord,
        /// <summary>A run of spaces and tabs.</summary>
        Whitespace
    }

    /// <summary>
    /// A piece of a text: <see cref="Text"/> is the whole text, and the word is the
    /// <see cref="Length"/> characters from <see cref="Index"/>.
    /// </summary>
    public readonly struct Word
    {
        public readonly string Text;
        public readonly int Index;
        public readonly int Length;
        public readonly WordType Type;

        public Word(string text, int index, int length, WordType type)
        {
            Text = text;
            Index = index;
            Length = length;
            Type = type;
        }
    }

    /// <summary>
    /// Splits text into words, whitespace runs and line breaks for word wrapping.
    /// </summary>
    public static class Words
    {
        /// <summary>
        /// Adds the words of <paramref name="text"/> to <paramref name="words"/> in order. With
        /// <paramref name="preserveWhitespace"/> the words cover the whole text; without it the
        /// whitespace runs are left out. Markup tags stay inside the word they touch.
        /// </summary>
        public static void SplitInto(string text, List<Word> words, bool preserveWhitespace)
        {
            int i = 0;
            while (i < text.Length)
            {
                int start = i;
                char c = text[i];
                if (c == '\r' || c == '\n')
                {
                    i += (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ? 2 : 1;
                    words.Add(new Word(text, start, i - start, WordType.Newline));
                }
                else if (IsSpace(c))
                {
                    while (i < text.Length && IsSpace(text[i]))
                        i++;
                    if (preserveWhitespace)
                        words.Add(new Word(text, start, i - start, WordType.Whitespace));
                }
                else
                {
                    bool printable = false;
                    while (i < text.Length && !IsSpace(text[i]) && text[i] != '\r' && text[i] != '\n')
                    {
                        var tag = text[i] == Markup.Start ? Markup.Read(text, i) : null;
                        if (tag != null)
                        {
                            i += tag.Length;
                            continue;
                        }
                        printable |= !((uint)text[i]).IsNonPrintableControl();
                        i++;
                    }
                    words.Add(new Word(text, start, i - start, printable ? WordType.PrintableWord : WordType.NonPrintableWord));
                }
            }
        }

        private static bool IsSpace(char c) => c == ' ' || c == '\t' || c == Characters.IdeographicSpace;
    }
}
