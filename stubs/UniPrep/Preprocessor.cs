// Stand-in for UniPrep, the source preprocessor that Brivizo's Shader uses to in-line #include files:
// Preprocessor.PreprocessString, which replaces #include lines (nested too) and passes every other
// line through as it is.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace UniPrep
{
    /// <summary>
    /// Runs the preprocessor over source text.
    /// </summary>
    public static class Preprocessor
    {
        private static readonly Regex includeLine = new Regex("^\\s*#\\s*include\\s*\"([^\"]+)\"");

        /// <summary>
        /// Returns source with each #include "name" line replaced by the text OnResolveInclude gives
        /// for it, processed the same way. Only #include is handled here, so DisableDefine and
        /// DisableIf must be set.
        /// </summary>
        public static string PreprocessString(string source, CompileArgs args)
        {
            if (!args.DisableDefine || !args.DisableIf)
                throw new NotSupportedException("UniPrep: only #include handling is available; set DisableDefine and DisableIf.");

            StringBuilder output = new StringBuilder();
            Process(source, args, output);
            return output.ToString();
        }

        private static void Process(string source, CompileArgs args, StringBuilder output)
        {
            string[] lines = source.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                Match include = includeLine.Match(lines[i]);
                if (!include.Success)
                {
                    output.Append(lines[i]);
                    if (i < lines.Length - 1)
                        output.Append('\n');
                    continue;
                }

                string file = ResolvePath(include.Groups[1].Value, args);
                string text = args.OnResolveInclude(args, file);

                int prevFile = args.CurrentFile;
                int index = args.Files.IndexOf(file);
                if (index < 0)
                {
                    args.Files.Add(file);
                    index = args.Files.Count - 1;
                }
                args.CurrentFile = index;
                // The line number given is the last line already read of the file that follows:
                // none of the included file yet, then the #include line (line i + 1) of this one.
                args.BeginInclude(output, 0, prevFile);
                Process(text ?? "", args, output);
                // The included text may end without a newline; the including file goes on on a new line.
                if (output.Length > 0 && output[output.Length - 1] != '\n')
                    output.Append('\n');
                args.CurrentFile = prevFile;
                args.EndInclude(output, i + 1);
            }
        }

        /// <summary>
        /// Resolves an include name from the directory of the current file; rooted results are made
        /// full paths so "../" parts are folded.
        /// </summary>
        private static string ResolvePath(string name, CompileArgs args)
        {
            string current = args.CurrentFile < args.Files.Count ? args.Files[args.CurrentFile] : null;
            string directory = current == null ? "" : Path.GetDirectoryName(current) ?? "";
            string path = Path.Combine(directory, name);
            return Path.IsPathRooted(path) ? Path.GetFullPath(path) : path;
        }
    }
}
