using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Brivizo.Text;
using Brivizo.OpenGL.WebGL;

using static Brivizo.OpenGL.WebGL.GL;

namespace Brivizo
{
    /// <summary>
    /// Holds information about a shader that has been compiled for graphics hardware.
    /// Create a shader using one of the available Compile methods.
    /// </summary>
    public class Shader : ShaderInclude, IDisposable, IAsset
    {
        /// <summary>
        /// The WebGL shader object backing this Shader.
        /// </summary>
        private GLShader glShader;
        /// <summary>
        /// The uniforms used during initalization of this shader.
        /// </summary>
        private List<string> uniforms;
        /// <summary>
        /// The attributes used during initalization of this shader.
        /// </summary>
        private List<string> attributes;
        /// <summary>
        /// The type of this shader.
        /// </summary>
        private ShaderType shaderType;
        /// <summary>
        /// The file this shader was loaded from.
        /// </summary>
        private string sourceFile;
        /// <summary>
        /// The graphics device this shader was created on.
        /// </summary>
        private GraphicsDevice graphicsDevice;
        /// <summary>
        /// The defines used to generate this shader.
        /// </summary>
        private string[] defines;
        /// <summary>
        /// Whether or not this shader has been compiled.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Whether or not this shader has been disposed.
        /// </summary>
        private bool disposed;

        ShaderInclude thisInclude = new ShaderInclude();

        /// <summary>
        /// Create a new instance of Brivizo.Shader
        /// <para/> NOTE: You *will* need to call Load() after this!
        /// </summary>
        public Shader()
        {
            // The device is captured now because the finalizer uses it later, when Current may be
            // a different device or none.
            graphicsDevice = GraphicsDevice.Current;
        }

        /// <summary>
        /// Create a new instance of Brivizo.Shader
        /// </summary>
        public Shader(GLShader glShader, List<string> uniforms, List<string> attributes, ShaderType shaderType)
        {
            this.glShader = glShader;
            this.uniforms = uniforms;
            this.attributes = attributes;
            this.shaderType = shaderType;
            SetLoaded(true);
            graphicsDevice = GraphicsDevice.Current;
        }

        /// <summary>
        /// Pending requests to recompile this shader with other defines, queued while it is not yet loaded.
        /// </summary>
        private List<Action> recompilationRequests;

        /// <summary>
        /// Recompile this shader with new definition attributes.
        /// If this Shader instance is not fully loaded, the recompilation will be queued and the code to do so returned to the caller.
        /// </summary>
        /// <returns>The recompiled shader.</returns>
        public Shader Recompile(params string[] defines)
        {
            if (!Loaded)
            {
                if (recompilationRequests == null)
                    recompilationRequests = new List<Action>();

                // The placeholder is returned at once and filled in by the queued request, so
                // callers must wait for its Loaded before using it.
                Shader dummyShader = new Shader();
                dummyShader.SetLoaded(false);
                
                // The lambda reads defines from the parameter above, not the field; shaderType,
                // sourceFile and content are fields read when it runs in FinalizeContent, not when
                // it is queued.
                recompilationRequests.Add(() =>
                {
                    if (Source.IsNullOrEmpty())
                        throw new ShaderException("Could not recompile shader: source was null or empty");
                    
                    CompileInto(content, Source, shaderType, dummyShader, sourceFile, Includes, defines);
                });

                return dummyShader;
            } else
            {
                if (Source.IsNullOrEmpty())
                    throw new ShaderException("Could not recompile shader: source was null or empty");

                // Returns a new Shader; this instance keeps its own GL shader and defines.
                return Compile(content, Source, shaderType, sourceFile, Includes, defines);
            }
        }

        /// <summary>
        /// Tests whether or not two collections of defines are equivalent.
        /// </summary>
        /// <param name="defs">The collection of defines to compare.</param>
        /// <returns>Whether or not the collections are equivalent.</returns>
        public bool DefinesEqual(params string[] defs)
        {
            // Null and empty count as equal. The comparison ignores order and repeats:
            // {"A","A","B"} equals {"B","A"}.
            if (defines == null)
            {
                if (defs != null && defs.Length != 0)
                    return false;
                return true;
            } else if (defs == null)
            {
                if (defines != null && defines.Length != 0)
                    return false;
                return true;
            }

            foreach (var i in defs)
                if (!defines.Contains(i))
                    return false;

            foreach (var i in defines)
                if (!defs.Contains(i))
                    return false;

            return true;
        }

        /// <summary>
        /// The array of defines that were used to generate this shader.
        /// </summary>
        public string[] Defines
        {
            get { return defines; }
        }
        /// <summary>
        /// The preprocessed source of the shader.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Triggered when this IAsset instance is fully loaded.
        /// </summary>
        public event AssetLoadedHandler OnLoad;
        
        /// <summary>
        /// Set whether or not this Shader is loaded.
        /// Use this to set loaded status once Load() has been called and FinalizeContent() is to be called.
        /// </summary>
        protected override void SetLoaded(bool value)
        {
            base.SetLoaded(value);
            loaded = value;
        }
        /// <summary>
        /// Whether or not this Shader is loaded.
        /// </summary>
        public override bool Loaded
        {
            get
            {
                // Both the base flag and this shader's own flag must be set.
                return base.Loaded && loaded;
            }
        }
        /// <summary>
        /// Begin loading an instance of the Shader class.
        /// Call FinalizeContent() once ContentLoader6.IsBatched is false to load the Shader.
        /// <para/> NOTE: You *will* need to call Load()!
        /// </summary>
        public override void Load(ContentManager content, string file, string name, params object[] args)
        {
            sourceFile = file;
            
            // Only a string[] passed whole is taken as defines: Load(c, f, n, "A", "B") builds an
            // object[] for params, which is not a string[], and leaves defines unset.
            if (args != null && args.Length != 0 && args is string[])
                defines = (string[]) args;

            this.content = content;

            // Any extension other than vert or geom, including an unknown one, is compiled as a
            // fragment shader.
            switch (Platform.GetExtension(file).ToLowerInvariant())
            {
                case "vert":
                    shaderType = ShaderType.Vertex;
                    break;
                case "geom":
                    shaderType = ShaderType.Geometry;
                    break;
                default:
                    shaderType = ShaderType.Fragment;
                    break;
            }
            
            this.Name = name;

            fileRes = File.Load<TextFile>(file);
        }

        /// <summary>
        /// Finalize the content of this Shader and compile the shader if it is fully loaded. Don't call directly.
        /// If IsFinished is false, the Shader will not be fully loaded. Check the IsFinished property to be sure.
        /// </summary>
        public override void FinalizeContent()
        {
            // fileRes is held across the base call and put back, so the loaded text is still
            // available below whatever the base call leaves in it.
            var f = fileRes;
            base.FinalizeContent();
            fileRes = f;

            if ((fileRes == null && loaded))
                return;

            if (fileRes.Loaded && !loaded)
            {
                // Includes are not ready yet; returning with loaded still false lets a later call
                // compile.
                if (!base.Loaded)
                    return;
                
                // Includes were resolved against the file's full location, so compile under it too.
                sourceFile = fileRes.Location;
                CompileInto(content, (string)fileRes.Value, shaderType, this, sourceFile, Includes, defines);

                if (recompilationRequests != null)
                {
                    // Queued recompiles run after this shader has compiled, so Source is set, and
                    // before content is cleared below, since they read that field.
                    foreach (var request in recompilationRequests)
                        request();

                    // Cleared so that Recompile on the now loaded shader compiles directly.
                    recompilationRequests = null;
                }

                loaded = true;
                fileRes = null;
                content = null;

                // The handler is copied to a local so an unsubscribe between the null check and
                // the call cannot lead to a null call.
                var l = OnLoad;
                if (l != null)
                    l(this);
            }
        }

        /// <summary>
        /// Convert the GLShader object inside the Brivizo.Shader object to the .NET GLShader type.
        /// </summary>
        public static implicit operator GLShader(Shader shader)
        {
            return shader.glShader;
        }

        /// <summary>
        /// Dispose of any unmanaged resources relating to this shader.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of any unmanaged resources relating to this shader.
        /// </summary>
        /// <param name="disposing">Whether or not this is being called from Dispose().</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // The GL object is deleted directly only on the Dispose() path; from the finalizer it
            // is handed to the graphics device captured at construction instead.
            if (disposing)
                GL.DeleteShader(glShader);

            disposed = true;
        }

        ~Shader()
        {
            Dispose(false);
            
            // Reached only when Dispose() was not called, since Dispose suppresses finalization.
            graphicsDevice.Finalize(glShader);
        }
        
        /// <summary>
        /// The WebGL shader object used to track this Shader state and handle it.
        /// </summary>
        public GLShader GLShader { get { return glShader; } }
        /// <summary>
        /// The attributes used during initalization of this shader.
        /// </summary>
        public List<string> Attributes { get { return attributes; } }
        /// <summary>
        /// The uniforms used during initalization of this shader.
        /// </summary>
        public List<string> Uniforms { get { return uniforms; } }

        /// <summary>
        /// Return a list of the includes a shader wishes, but do nothing to replace them.
        /// </summary>
        public static List<string> GetIncludes(string source, string sourceFile)
        {
            if (sourceFile == null)
                throw new ArgumentNullException("sourceFile");
            
            List<string> includes = new List<string>();

            UniPrep.CompileArgs preArgs = new UniPrep.CompileArgs()
            {
                DisableDefine = true,
                DisableIf = true
            };
            preArgs.Files.Add(sourceFile);
            // Returning an empty string inlines nothing, so only includes named in source itself
            // are listed, not those nested in included files. Each name is listed once, in
            // first-seen order.
            preArgs.OnResolveInclude = (UniPrep.CompileArgs args, string includeFile) =>
            {
                if (!includes.Contains(includeFile))
                    includes.Add(includeFile);

                return "";
            };
            UniPrep.Preprocessor.PreprocessString(source, preArgs);

            return includes;
        }

        /// <summary>
        /// Returns a string containing the source code of a shader program with includes in-lined.
        /// </summary>
        /// <param name="source">The source code of the main shader</param>
        /// <param name="filename">The filename of the main shader.</param>
        /// <param name="filenames">An empty list which will be populated with filenames by file index during shader preprocessing.</param>
        /// <returns>A the source code of a shader program with includes in-lined.</returns>
        public static string ReplaceIncludes(ContentManager content, string source, string filename, List<ShaderInclude> includes, out List<string> filenames)
        {
            UniPrep.CompileArgs preArgs = new UniPrep.CompileArgs()
            {
                DisableDefine = true,
                DisableIf = true
            };

            GraphicsDevice gfx = GraphicsDevice.Current ?? GraphicsDevice.Default;

            // #line markers are only emitted with DebugShaderSource on, tying compiler positions
            // back to the included file.
            if (gfx != null && gfx.DebugShaderSource)
            {
                preArgs.OnBeginInclude += CompileArgs_OnBeginInclude;
                preArgs.OnEndInclude += CompileArgs_OnEndInclude;
            }

            preArgs.OnResolveInclude = (UniPrep.CompileArgs args, string includeFile) =>
            {
                // Includes are matched by exact FullPath string, so every include must be in the
                // list or in an include's own Includes beforehand; a missing one throws FileLoadException.
                var pending = new List<ShaderInclude>(includes);
                for (int i = 0; i < pending.Count; i++)
                {
                    if (pending[i].FullPath == includeFile)
                        return pending[i].Code;
                    if (pending[i].Includes != null)
                        pending.AddRange(pending[i].Includes);
                }

                throw new FileLoadException(includeFile, true, 
                    string.Format("Couldn't resolve included file '{0}' inside shader '{1}'", includeFile, filename));
            };

            // With no filename the main file is named _internal_file, under the content root's full
            // path (as ShaderInclude builds FullPath) when content is given.
            string internalFile = "_internal_file";
            if (content != null)
                internalFile = Platform.CombinePaths(Platform.CombinePaths(Platform.AppContentPath, content.ContentRoot), internalFile);
            preArgs.Files.Add(filename ?? internalFile);

            // Index 0 is the main file added above; GetGlErrorLocation maps a compiler-reported
            // file number into this list.
            filenames = preArgs.Files;

            return UniPrep.Preprocessor.PreprocessString(source, preArgs);
        }

        private static void CompileArgs_OnBeginInclude(StringBuilder str, UniPrep.CompileArgs args, int currentLine, int prevFile)
        {
            str.AppendLine(string.Format("#line {0} {1}", currentLine, args.CurrentFile));
        }
        private static void CompileArgs_OnEndInclude(StringBuilder str, UniPrep.CompileArgs args, int currentLine)
        {
            str.AppendLine(string.Format("#line {0} {1}", currentLine, args.CurrentFile));
        }

        public static string GetFullSource(ContentManager content, string source, string filename, 
            out List<string> filenames, List<ShaderInclude> includes, PlatformType platform, params string[] defines)
        {
            // We must preprocess includes before anything else.
            source = ReplaceIncludes(content, source, filename, includes, out filenames);

            // Fetched on every platform, but left off on Android below.
            string platformDefPragma = GL.GetShaderHeader();

            // Iterate through defines
            StringBuilder definesBuilder = new StringBuilder();
            // Null and empty defines are skipped and each other define becomes one line:
            // {"SHADOWS", "", "MAX 4"} gives "#define SHADOWS" and "#define MAX 4". Each such line
            // shifts compiler line numbers in the source below.
            if (defines != null)
                foreach (string define in defines)
                    if (!define.IsNullOrEmpty())
                        // #define {name}
                        definesBuilder.AppendLine(string.Format("#define {0}", define));

            if (Platform.Type == PlatformType.Android)
                // DO NOT place an ES header on top of a shader. Android does not like this.
                // See https://chromium.googlesource.com/angle/angle/+/6b920707ac93258f9f89bca22f95723cdc8ca7a1%5E%21/tests/angle_end2end_tests.cpp
                return definesBuilder.ToString() + source;
            else
                return platformDefPragma + definesBuilder.ToString() + source;
        }
        
        /// <summary>
        /// Compile a GLSL shader of a specific type from source.
        /// </summary>
        /// <param name="content">The <see cref="Brivizo.ContentManager"/> to use.</param>
        /// <param name="source">The source to compile a shader with. See <see cref="ReplaceIncludes"/> for include formatting.</param>
        /// <param name="type">The type of the shader. Use <see cref="ShaderType.Vertex"/> for a shader which interacts with vertices and <see cref="ShaderType.Fragment"/> for a shader which directly draws to the screen.</param>
        /// <param name="outShader">The GLShader value to apply this GLSL shader to a.</param>
        /// <param name="includes">A list of the included files to this shader.</param>
        /// <param name="defines">A list of pre-processor defines to give to the source. Passed as if <code>#define {String}</code></param>
        public static void CompileInto(ContentManager content, string source, ShaderType type, Shader outShader, List<ShaderInclude> includes, params string[] defines)
        {
            CompileInto(content, source, type, outShader, null, includes, defines);
        }
        /// <summary>
        /// Compile a GLSL shader of a specific type from source.
        /// </summary>
        /// <param name="content">The <see cref="Brivizo.ContentManager"/> to use.</param>
        /// <param name="source">The source to compile a shader with. See <see cref="ReplaceIncludes"/> for include formatting.</param>
        /// <param name="type">The type of the shader. Use <see cref="ShaderType.Vertex"/> for a shader which interacts with vertices and <see cref="ShaderType.Fragment"/> for a shader which directly draws to the screen.</param>
        /// <param name="outShader">The GLShader value to apply this GLSL shader to a.</param>
        /// <param name="filename">The filename of the source file. If left null, assumed to be an internal shader, so no include errors may use file-relative includes.</param>
        /// <param name="includes">A list of the included files to this shader.</param>
        /// <param name="defines">A list of pre-processor defines to give to the source. Passed as if <code>#define {String}</code></param>
        public static void CompileInto(ContentManager content, string source, ShaderType type, 
            Shader outShader, string filename, List<ShaderInclude> includes, params string[] defines)
        {
            string initialSource = source;
            // Geometry shaders are refused before a GL object exists, so the catch below has
            // nothing to delete.
            switch (type)
            {
                case ShaderType.Geometry:
                    throw new NotImplementedException("Geometry shaders are not currently supported.");
            }

            GLShader glShader = GL.CreateShader(type.ToInt32());
            try
            {
                List<string> filenames;

                source = GetFullSource(content, source, filename, out filenames, includes, Platform.Type, defines);

                GL.ShaderSource(glShader, source);

                GL.CompileShader(glShader);

                // The info log is read before the catch deletes the shader object.
                if (GL.GetShaderParameter(glShader, GL.COMPILE_STATUS) == GL.FALSE)
                {
                    string err = GL.GetShaderInfoLog(glShader);
                    string location = GetGlErrorLocation(err, filenames, filename);
                    throw new ShaderException("Failed to compile shader " + location + ": " + err);
                }

                GL.ThrowErrors(false);

                // outShader is only changed after a successful compile. Source keeps the text from
                // before includes and defines, so Recompile starts from it and new defines replace
                // the old ones rather than adding to them.
                outShader.glShader = glShader;
                outShader.shaderType = type;
                outShader.Source = initialSource;
                outShader.defines = defines;
                outShader.SetLoaded(true);
            }
            catch
            {
                // If we fail to compile the shader,
                // make sure we delete the GLShader we made.
                try
                {
                    // An error from the delete is discarded so the original compile exception is
                    // the one rethrown.
                    GL.DeleteShader(glShader);
                }
                catch
                {
                }
                throw;
            }
        }

        private static Regex atiErrorLineFile = new Regex("^\\s*(?:error\\s*:\\s*)?(\\d+)\\s*:\\s*(\\d+)", RegexFlags.IgnoreCase | RegexFlags.Multiline);
        private static Regex nvidiaErrorLineFile = new Regex("^\\s*(\\d+)\\s*\\(\\s*(\\d+)\\s*\\)", RegexFlags.IgnoreCase | RegexFlags.Multiline);

        public static string GetGlErrorLocation(string error, List<string> filenames, string file)
        {
            try
            {
                // With no filename or only one, the log is not parsed and no line number is given.
                if (filenames == null || filenames.Count < 1)
                    return "\"" + (file ?? "<unknown>") + "\"";
                else if (filenames.Count == 1)
                    return "\"" + (filenames[0] ?? file) + "\"";

                Match? m = GetGlErrorMatch(error);
                if (!m.HasValue || m.Value.Groups.Length < 2)
                    return "\"" + (filenames[0] ?? file) + "\"";
                int fileIdx;
                if (!Calc.TryParseInt(m.Value.Groups[1], out fileIdx))
                    return "\"" + (filenames[0] ?? file) + "\"";
                int line;
                if (!Calc.TryParseInt(m.Value.Groups[2], out line))
                    return "\"" + (filenames[0] ?? file) + "\"";
                // A file index outside filenames, or one pointing at an empty name, falls back to
                // the main file without a line number.
                if (fileIdx < 0 || fileIdx >= filenames.Count || filenames[fileIdx].IsNullOrEmpty())
                    return "\"" + (filenames[0] ?? file) + "\"";
                return "\"" + filenames[fileIdx] + "\", line " + line;
            }
            catch
            {
                return "\"" + (file ?? "<unknown>") + "\"";
            }
        }

        public static Match? GetGlErrorMatch(string error)
        {
            // Only the first match in the log is used, and the first pattern is tried before the
            // second.
            Match maErrorLineFile = atiErrorLineFile.Exec(error);
            if (maErrorLineFile.Success)
                return maErrorLineFile;

            maErrorLineFile = nvidiaErrorLineFile.Exec(error);
            if (maErrorLineFile.Success)
                return maErrorLineFile;

            return null;
        }

        public static Shader Compile(ContentManager content, string source, ShaderType type, string filename, List<ShaderInclude> includes, params string[] defines)
        {
            Shader shader = new Shader();
            shader.sourceFile = filename;

            CompileInto(content, source, type, shader, filename, includes, defines);

            return shader;
        }

        public static Shader Compile(ContentManager content, string source, ShaderType type, List<ShaderInclude> includes, params string[] defines)
        {
            // Create the actual shader object
            return Compile(content, source, type, null, includes, defines);
        }

        public static Shader Compile(ContentManager content, string source, ShaderType type, string filename, params string[] defines)
        {
            // Create the actual shader object
            return Compile(content, source, type, filename ?? "internal/unknown", new List<ShaderInclude>(), defines);
        }

        /// <summary>
        /// Vertices are rotated in x and y around (inputRotation.x, inputRotation.y) by
        /// inputRotation.z in radians before the transform; z is untouched. Angle pi/2 about the
        /// origin takes (1, 0) to (0, 1).
        /// </summary>
        static readonly List<string> batchVertexLines = new List<string>()
        {
            "#ifdef GL_ES",
            "precision mediump float;",
            "#endif",
            "",
            // Set from handleMatrices
            "uniform mat4 matrixTransform;",
            "",
            // From the vertex buffer / index buffer
            "attribute vec3 inputPosition;",        // pos_x, pos_y, pos_z
            "attribute lowp vec4 inputColor;",      // col_r, col_g, col_b, col_a
            "attribute vec2 inputTexCoords;",       // tex_x, tex_y
            "attribute vec3 inputRotation;",       //rot_x, rot_y, rotation
            "",
            // Pass to fragment shader
            "varying lowp vec4 vColor;",
            "varying vec2 vTexCoords;",
            "",
            "void main() {",
            "    float angle = inputRotation.z;",
            "    vec3 pos = inputPosition;",
            "    pos.x =",
            "        cos(angle) * (inputPosition.x - inputRotation.x) -",
            "        sin(angle) * (inputPosition.y - inputRotation.y) +",
            "        inputRotation.x;",
            "    pos.y =",
            "        sin(angle) * (inputPosition.x - inputRotation.x) +",
            "        cos(angle) * (inputPosition.y - inputRotation.y) +",
            "        inputRotation.y;",
            "    gl_Position = matrixTransform * vec4(pos, 1);",
            "    vColor = inputColor;",
            "    vTexCoords = inputTexCoords;",
            "}"
        };
        /// <summary>
        /// Joined once at type initialization, so editing BatchVertexLines afterwards does not
        /// change BatchVertexSource.
        /// </summary>
        static readonly string batchVertexSource = string.Join("\n", batchVertexLines);
        /// <summary>
        /// A fragment is dropped when texture alpha times vertex alpha is at most testAlpha: 0.8 ×
        /// 0.5 = 0.4 is dropped at testAlpha 0.5. testAlpha 0 still drops fully transparent
        /// fragments.
        /// </summary>
        static readonly List<string> batchFragLines = new List<string>()
        {
            "#ifdef GL_ES",
            "precision mediump float;",
            "#endif",
            "",
            "uniform sampler2D texSampler;",
            "uniform float testAlpha;",
            "",
            "varying lowp vec4 vColor;",
            "varying vec2 vTexCoords;",
            "",
            "void main() {",
            "    vec4 frag = texture2D(texSampler, vTexCoords);",
            "    frag *= vColor;",
            "    if (frag.a <= testAlpha)",
            "        discard;",
            "    gl_FragColor = frag;",
            "}"
        };
        static readonly string batchFragSource = string.Join("\n", batchFragLines);
        /// <summary>
        /// Same alpha test as the textured shader, on the vertex color alone.
        /// </summary>
        static readonly List<string> batchRectLines = new List<string>()
        {
            "#ifdef GL_ES",
            "precision mediump float;",
            "#endif",
            "",
            "uniform float testAlpha;",
            "",
            "varying lowp vec4 vColor;",
            "",
            "void main() {",
            "    if (vColor.a <= testAlpha)",
            "        discard;",
            "    gl_FragColor = vColor;",
            "}"
        };
        static readonly string batchRectSource = string.Join("\n", batchRectLines);
        /// <summary>
        /// Returns the shared list itself; a caller changing it affects every later reader of
        /// BatchVertexLines.
        /// </summary>
        public static List<string> BatchVertexLines
        {
            get
            {
                return batchVertexLines;
            }
        }
        public static string BatchVertexSource
        {
            get
            {
                return batchVertexSource;
            }
        }

        public static List<string> BatchFragLines
        {
            get
            {
                return batchFragLines;
            }
        }
        public static string BatchFragSource
        {
            get
            {
                return batchFragSource;
            }
        }

        public static List<string> BatchRectLines
        {
            get
            {
                return batchRectLines;
            }
        }
        public static string BatchRectSource
        {
            get
            {
                return batchRectSource;
            }
        }
    }

    /// <summary>
    /// An exception cast when an error occurs working with a Brivizo.Shader.
    /// </summary>
    public class ShaderException : Exception
    {
        /// <summary>
        /// Create a new Brivizo.ShaderException
        /// </summary>
        public ShaderException()
            : this("An unidentified shader exception has occurred.")
        { }
        /// <summary>
        /// Create a new Brivizo.ShaderException
        /// </summary>
        /// <param name="message">The message to pass to the exception.</param>
        public ShaderException(string message)
            : this(message, null)
        { }
        /// <summary>
        /// Create a new Brivizo.ShaderException
        /// </summary>
        /// <param name="message">The message to pass to the exception.</param>
        /// <param name="innerException">The inner exception to pass to the exception.</param>
        public ShaderException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
