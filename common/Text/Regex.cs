using System;
using System.Collections.Generic;
using NetRegex = System.Text.RegularExpressions.Regex;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;

namespace Brivizo.Text
{
    /// <summary>
    /// Options of a <see cref="Regex"/>, as JavaScript's flags.
    /// </summary>
    [Flags]
    public enum RegexFlags
    {
        /// <summary>No flags.</summary>
        None = 0,
        /// <summary>Letters match either case (JavaScript's i).</summary>
        IgnoreCase = 1,
        /// <summary>^ and $ match at every line (JavaScript's m).</summary>
        Multiline = 2,
    }

    /// <summary>
    /// A regular expression used the JavaScript way: <see cref="Exec"/> for the first match,
    /// <see cref="Match(string)"/> for all of them. Runs on System.Text.RegularExpressions.
    /// </summary>
    public class Regex
    {
        readonly NetRegex regex;

        /// <summary>
        /// Compiles the pattern.
        /// </summary>
        public Regex(string pattern, RegexFlags flags)
        {
            var options = RegexOptions.None;
            if ((flags & RegexFlags.IgnoreCase) != 0)
                options |= RegexOptions.IgnoreCase;
            if ((flags & RegexFlags.Multiline) != 0)
                options |= RegexOptions.Multiline;
            regex = new NetRegex(pattern, options);
        }

        /// <summary>
        /// The first match in the text; check <see cref="Brivizo.Text.Match.Success"/>.
        /// </summary>
        public Match Exec(string text)
        {
            return new Match(regex.Match(text));
        }

        /// <summary>
        /// Every match in the text, in order.
        /// </summary>
        public IEnumerable<Match> Match(string text)
        {
            foreach (System.Text.RegularExpressions.Match match in regex.Matches(text))
                yield return new Match(match);
        }
    }

    /// <summary>
    /// One match of a <see cref="Regex"/>.
    /// </summary>
    public readonly struct Match
    {
        internal Match(System.Text.RegularExpressions.Match match)
        {
            Success = match.Success;
            Value = match.Success ? match.Value : null;
            if (match.Success)
            {
                Groups = new string[match.Groups.Count];
                for (int i = 0; i < Groups.Length; i++)
                    Groups[i] = match.Groups[i].Success ? match.Groups[i].Value : null;
            }
            else
            {
                Groups = Array.Empty<string>();
            }
        }

        /// <summary>
        /// True if the pattern matched.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// The matched text.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// The whole match, then each group's text (null for a group that took no part).
        /// </summary>
        public string[] Groups { get; }

        /// <summary>
        /// The matched text.
        /// </summary>
        public static explicit operator string(Match match)
        {
            return match.Value;
        }
    }
}
