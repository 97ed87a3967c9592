// Stand-in for UniPrep, the source preprocessor that Brivizo's Shader uses to in-line #include files:
// CompileArgs, the settings, file list and callbacks of one preprocessing run.
using System.Collections.Generic;
using System.Text;

namespace UniPrep
{
    /// <summary>
    /// Returns the text to in-line for an included file.
    /// </summary>
    public delegate string ResolveIncludeHandler(CompileArgs args, string includeFile);

    /// <summary>
    /// Raised before an included file's text is written; CurrentFile is already the included file.
    /// </summary>
    public delegate void BeginIncludeHandler(StringBuilder output, CompileArgs args, int currentLine, int prevFile);

    /// <summary>
    /// Raised after an included file's text is written; CurrentFile is the including file again.
    /// </summary>
    public delegate void EndIncludeHandler(StringBuilder output, CompileArgs args, int currentLine);

    /// <summary>
    /// Settings and state of one preprocessing run.
    /// </summary>
    public class CompileArgs
    {
        /// <summary>
        /// Leaves #define and #undef lines untouched.
        /// </summary>
        public bool DisableDefine { get; set; }

        /// <summary>
        /// Leaves #if, #ifdef, #ifndef, #elif, #else and #endif lines untouched.
        /// </summary>
        public bool DisableIf { get; set; }

        /// <summary>
        /// The files by index: the caller adds the main file first, each newly included file is added
        /// once, with its path resolved from the directory of the file that includes it.
        /// </summary>
        public List<string> Files { get; } = new List<string>();

        /// <summary>
        /// Index in Files of the file whose text is being written.
        /// </summary>
        public int CurrentFile { get; set; }

        /// <summary>
        /// Gives the text of an included file from its resolved path.
        /// </summary>
        public ResolveIncludeHandler OnResolveInclude { get; set; }

        /// <summary>
        /// Raised before each included text.
        /// </summary>
        public event BeginIncludeHandler OnBeginInclude;

        /// <summary>
        /// Raised after each included text.
        /// </summary>
        public event EndIncludeHandler OnEndInclude;

        internal void BeginInclude(StringBuilder output, int currentLine, int prevFile)
        {
            OnBeginInclude?.Invoke(output, this, currentLine, prevFile);
        }

        internal void EndInclude(StringBuilder output, int currentLine)
        {
            OnEndInclude?.Invoke(output, this, currentLine);
        }
    }
}
