// Stand-in for WidgetGenerator, the GUI build tool that Brivizo's GuiLoader calls at run time:
// GuiCompiler.FromFiles compiles the GUI folder's C# files with Roslyn and loads the result. The
// tool's own markup formats (.ui widget markup, .flow FlowLang scripts) are defined nowhere here, so
// such files are refused by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace WidgetGenerator
{
    /// <summary>
    /// Builds a GUI assembly from source files.
    /// </summary>
    public static class GuiCompiler
    {
        /// <summary>
        /// Compiles files into a new in-memory assembly and loads it. It is compiled against the given
        /// references (file names of loaded assemblies, or paths beside the application or in the
        /// runtime folder), the platform assemblies and every assembly already loaded from a file.
        /// contextTypeName and usings are what markup would be generated with; C# files are compiled
        /// as written. Compile errors throw InvalidOperationException listing them; .ui and .flow
        /// files throw NotSupportedException naming them.
        /// </summary>
        public static Assembly FromFiles(string contextTypeName, string guiNamespace, List<string> references, List<string> usings, List<string> files)
        {
            var markup = files.Where(f => IsMarkup(f)).ToList();
            if (markup.Count > 0)
                throw new NotSupportedException("WidgetGenerator: cannot generate code from markup (.ui/.flow formats are not available): " + string.Join(", ", markup));

            var parseOptions = new CSharpParseOptions(LanguageVersion.Latest);
            var trees = files.Select(f => CSharpSyntaxTree.ParseText(SourceText.From(File.ReadAllText(f), Encoding.UTF8), parseOptions, f)).ToList();

            var compilation = CSharpCompilation.Create(
                guiNamespace + ".Gui" + Guid.NewGuid().ToString("N"),
                trees,
                GetReferences(references),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, allowUnsafe: true));

            using (var stream = new MemoryStream())
            {
                var result = compilation.Emit(stream);
                if (!result.Success)
                {
                    var errors = result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.ToString());
                    throw new InvalidOperationException("Gui compile failed:" + Environment.NewLine + string.Join(Environment.NewLine, errors));
                }
                return Assembly.Load(stream.ToArray());
            }
        }

        private static bool IsMarkup(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            return ext == ".ui" || ext == ".flow";
        }

        /// <summary>
        /// One reference per file: platform assemblies, loaded assemblies, then the named references
        /// that are not among them.
        /// </summary>
        private static List<MetadataReference> GetReferences(List<string> references)
        {
            var paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string platform = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string;
            if (platform != null)
                foreach (string path in platform.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
                    paths[Path.GetFileName(path)] = path;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (!assembly.IsDynamic && !string.IsNullOrEmpty(assembly.Location))
                    paths[Path.GetFileName(assembly.Location)] = assembly.Location;

            string runtimeDir = Path.GetDirectoryName(typeof(object).Assembly.Location);
            foreach (string reference in references)
            {
                if (paths.ContainsKey(Path.GetFileName(reference)))
                    continue;
                string found = new[] { reference, Path.Combine(AppContext.BaseDirectory, reference), Path.Combine(runtimeDir, reference) }
                    .FirstOrDefault(File.Exists);
                if (found == null)
                    throw new FileNotFoundException("Gui compile failed: referenced assembly '" + reference + "' was not found.", reference);
                paths[Path.GetFileName(found)] = Path.GetFullPath(found);
            }

            return paths.Values.Select(p => (MetadataReference)MetadataReference.CreateFromFile(p)).ToList();
        }
    }
}
