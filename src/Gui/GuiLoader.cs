using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using WidgetGenerator;

namespace Brivizo.Gui
{
    public class GuiLoader<TObserver> : IDisposable where TObserver : class, IGameObserver
    {
        private string guiPath;
        private string guiNamespace;
        private List<string> assemblies;
        private List<string> namespaces;
        private object context;
        private Type contextType;

        private DateTime compilerModified;
        private FileSystemWatcher[] fileWatchers;
        private bool autoReload;
        /// <summary>
        /// Set on a file-watcher thread and read by Reload on the game thread, so it is volatile.
        /// The other shared state is guarded by compileLock.
        /// </summary>
        private volatile bool changed;
        /// <summary>
        /// Maps an external file path to the generated .cs files whose manifest lists it. It is
        /// rebuilt after every compile.
        /// </summary>
        private Dictionary<string, HashSet<string>> watchedFiles;
        private HashSet<string> changedExtFiles;

        /// <summary>
        /// OnReload is raised before loading and OnReloaded after it. Each event has the other's
        /// handler type, so keep that in mind when subscribing.
        /// </summary>
        public event GuiReloadedHandler<TObserver> OnReload;
        public event GuiReloadingHandler<TObserver> OnReloaded;

        private Assembly assembly;
        private TObserver observer;

        public GuiCompileErrorHandler OnCompileError;

        public GuiLoader(object context, string guiPath, string guiNamespace)
            : this(context, context.GetType(), guiPath, guiNamespace)
        { }

        private object compileLock = new object();

        public GuiLoader(object context, Type contextType, string guiPath, string guiNamespace)
        {
            // The message string is passed as the parameter name argument of
            // ArgumentNullException.
            if (context == null || contextType == null)
                throw new ArgumentNullException("Error creating GuiLoader: context and context type must not be null.");
            if (!contextType.IsAssignableFrom(context.GetType()))
                throw new InvalidCastException("Error creating GuiLoader: context type '" + contextType.FullName + "' was not assignable from context instance of type '" + context.GetType().FullName + "'.");
            
            this.context = context;
            this.contextType = contextType;
            this.guiPath = guiPath;
            this.guiNamespace = guiNamespace;
            watchedFiles = new Dictionary<string, HashSet<string>>();
            changedExtFiles = new HashSet<string>();
            assemblies = new List<string>();
            namespaces = new List<string>();
            // A relative path, so it resolves against the current directory. If the generator is
            // newer than a generated .cs file, that file is regenerated.
            compilerModified = File.GetLastWriteTimeUtc("WidgetGenerator.exe");
            // Every change under guiPath, including subdirectories, is filtered by extension in
            // Changed.
            fileWatchers = new FileSystemWatcher[] {
                new FileSystemWatcher(guiPath, "*.*")
                {
                    IncludeSubdirectories = true
                }
            };
            foreach (var watcher in fileWatchers)
            {
                watcher.Changed += Changed;
                watcher.Created += Changed;
                watcher.Deleted += Changed;
                watcher.Renamed += Changed;
            }
            autoReload = true;
            // Watching starts at once, so edits made before the first LoadGui are recorded in
            // changedExtFiles.
            WatchFiles(true);
        }

        private void WatchFiles(bool v)
        {
            foreach (var item in fileWatchers)
            {
                item.EnableRaisingEvents = v;
            }
        }

        /// <summary>
        /// Runs on a watcher thread. A .cs, .ui or .flow extension, or a path listed in a manifest,
        /// marks the gui for reload.
        /// </summary>
        private void Changed(object sender, FileSystemEventArgs e)
        {
            lock (compileLock)
            {
                var ext = Path.GetExtension(e.FullPath).ToLowerInvariant();
                if (ext == ".cs" || ext == ".ui" || ext == ".flow" || (watchedFiles != null && watchedFiles.ContainsKey(e.FullPath)))
                {
                    changed = true;
                    changedExtFiles.Add(e.FullPath);
                }
            }
        }

        /// <summary>
        /// Meant to be called every frame. It does nothing until a watched file has changed.
        /// </summary>
        public void Reload()
        {
            if(changed && autoReload)
            {
                Console.WriteLine("Reloading gui");
                LoadGui(false);
            }
        }

        // The actual reload loading logic: check modification times of .ui and .cs files against last
        // write date of .cs, compile with WidgetGenerator over any .ui and watch file modification dates
        // for runtime hotswapping
        public void LoadGui(bool generateAll = false)
        {
            OnReload?.Invoke(this);

            // Watching is turned off during the compile so the generator's own writes do not mark
            // the gui as changed again. It is turned back on however the load ends.
            WatchFiles(false);
            try
            {
                lock (compileLock)
                {
                    // The old observer is disposed before compiling. After a failed compile, Observer
                    // is null until a later load succeeds.
                    if (observer != null)
                    {
                        observer.Dispose();
                        observer = null;
                    }

                    if (assemblies.Count == 0)
                    {
                        throw new InvalidOperationException("Error reloading gui: no referenced assemblies");
                    }

                    if (guiNamespace.IsNullOrEmpty())
                    {
                        throw new InvalidOperationException("Gui namespace was null or empty");
                    }

                    // Create a list of code files to refresh by checking against the last modified date of .cs files against .ui files, and don't forget any loose .cs files
                    List<string> files = new List<string>();
                    List<string> dependentFiles = new List<string>();

                    // A changed external file forces the .ui or .flow of every .cs file that depends
                    // on it to be regenerated once, even when the timestamps look current.
                    foreach (var file in changedExtFiles)
                    {
                        if (watchedFiles.TryGetValue(file, out var dependents))
                        {
                            foreach (var d in dependents)
                            {
                                string path = RemoveExtension(d) + ".ui";
                                if (!File.Exists(path))
                                    path = RemoveExtension(d) + ".flow";
                                if (File.Exists(path) && !files.Contains(path))
                                {
                                    files.Add(path);
                                    dependentFiles.Add(path);
                                }
                            }
                        }
                    }
                    // Changed files are cleared before the compile. A failed compile will not retry
                    // them unless they change again.
                    changedExtFiles.Clear();

                    foreach(string file in Directory.EnumerateFiles(guiPath, "*.ui", SearchOption.AllDirectories))
                    {
                        string csFile = RemoveExtension(file) + ".cs";
                        // A .ui file is regenerated when its .cs is missing, older than the .ui, or
                        // older than the generator. For example, a .cs written at 10:00 with the .ui
                        // saved at 10:05 is rebuilt.
                        if (generateAll || !File.Exists(csFile) || File.GetLastWriteTimeUtc(csFile) < File.GetLastWriteTimeUtc(file) || File.GetLastWriteTimeUtc(csFile) < compilerModified)
                        {
                            if (!files.Contains(file))
                            {
                                files.Add(file);
                                dependentFiles.Add(csFile);
                            }
                        }
                    }
                    foreach (string file in Directory.EnumerateFiles(guiPath, "*.flow", SearchOption.AllDirectories))
                    {
                        string csFile = RemoveExtension(file) + ".cs";
                        if (generateAll || !File.Exists(csFile) || File.GetLastWriteTimeUtc(csFile) < File.GetLastWriteTimeUtc(file) || File.GetLastWriteTimeUtc(csFile) < compilerModified)
                        {
                            if (!files.Contains(file))
                            {
                                files.Add(file);
                                dependentFiles.Add(csFile);
                            }
                        }
                    }
                    foreach (var file in Directory.EnumerateFiles(guiPath, "*.cs", SearchOption.AllDirectories))
                    {
                        string uiFile = RemoveExtension(file) + ".ui";
                        string flowFile = RemoveExtension(file) + ".flow";
                        if (!files.Contains(uiFile) && !files.Contains(flowFile))
                        {
                            files.Add(file);
                            dependentFiles.Add(file);
                        }
                    }

                    try
                    {
                        // Compile the files in the list and any .cs files with a matching .ui file and get the Assembly containing user compiled code,
                        this.assembly = GuiCompiler.FromFiles(contextType.FullName, guiNamespace, assemblies, namespaces, files);
                    }
                    catch(Exception e)
                    {
                        // When a handler is set, the error is swallowed and the previous assembly
                        // stays in use for the steps below. With no previous assembly there is
                        // nothing to load.
                        if (OnCompileError != null)
                            OnCompileError.Invoke(e);
                        else
                            throw;
                        if (assembly == null)
                            return;
                    }

                    // Get any .cs files and gather their manifest files, watch these for changes and track what code files depends on them just like .ui files themselves
                
                    Widget.GuiAssembly = assembly;
                    // Both the widget and flow runtimes are pointed at the newly compiled assembly.
                    FlowLang.FlowState.Assembly = assembly;

                    var newWatchedFiles = new Dictionary<string, HashSet<string>>();
                    foreach (var file in dependentFiles)
                    {
                        AddManifestFiles(file, newWatchedFiles);
                    }
                    // The contents are replaced in place instead of assigning a new dictionary.
                    watchedFiles.Clear();
                    foreach (var kvp in newWatchedFiles)
                    {
                        watchedFiles.Add(kvp.Key, kvp.Value);
                    }
                    bool observerStart = false;
                    // Every type with the entry-point attribute has its Main called. If there are
                    // several, the last one's observer is kept and the earlier ones are never
                    // disposed.
                    foreach (Type type in assembly.ExportedTypes)
                    {
                        if (type.GetAttribute<GuiEntryPointAttribute>() != null)
                        {
                            MethodInfo method = type.GetMethod("Main");

                            object observerObj;
                            try
                            {
                                observerObj = method.Invoke(null, new object[] { context });
                            }
                            catch (TargetInvocationException e)
                            {
                                throw e.InnerException; // unpack TargetInvocationException so that the real reason the constructor fails elsewhere gets printed
                            }
                            observer = observerObj as TObserver;
                            if (observer == null)
                                throw new InvalidCastException("Gui entry point was called but did not return object of type " + typeof(TObserver).FullName);
                            observerStart = true;
                        }
                    }
                    if (!observerStart)
                    {
                        throw new TypeReflectionException("Could not find gui entry point");
                    }
                    else
                    {
                        // changed is cleared only after an entry point is found, so a failed load is
                        // retried on the next Reload.
                        changed = false;
                    }
                }
            }
            finally
            {
                WatchFiles(true);
            }
            OnReloaded?.Invoke(this);
        }

        /// <summary>
        /// Reads a header at the top of the generated .cs file: a first line "// external file
        /// manifest:" followed by "//   file:" lines. Paths are relative to the source file's
        /// directory.
        /// </summary>
        private void AddManifestFiles(string file, Dictionary<string, HashSet<string>> extFiles)
        {
            string csFile = RemoveExtension(file) + ".cs";
            if (File.Exists(csFile))
            {
                using (var reader = new StreamReader(File.OpenRead(csFile)))
                {
                    if (reader.ReadLine()?.ToLowerInvariant().Trim() == "// external file manifest:")
                    {
                        string line;
                        while((line = reader.ReadLine()) != null && line.ToLowerInvariant().StartsWith("//   file:"))
                        {
                            // 10 is the length of the "//   file:" prefix.
                            string fname = line.Substring(10).Trim().Replace("/", Platform.PathSeparator).Replace("\\", Platform.PathSeparator);
                            fname = Path.Combine(Path.GetDirectoryName(file), fname);
                            if(!extFiles.TryGetValue(fname, out var files))
                            {
                                files = new HashSet<string>();
                                extFiles[fname] = files;
                            }
                            files.Add(csFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the last extension, so "a.b.ui" becomes "a.b".
        /// </summary>
        private string RemoveExtension(string file)
        {
            string ext = Path.GetExtension(file);
            if (!ext.IsNullOrEmpty())
                return file.Substring(0, file.Length - ext.Length);
            return file;
        }

        /// <summary>
        /// Source directory to do runtime compiles from. Change will take effect at next compile.
        /// </summary>
        public string GuiPath
        {
            get { return guiPath; }
            set { guiPath = value; }
        }

        /// <summary>
        /// Namespace that is generated in runtime compiled files (but not in statically compiled ones.)
        /// Change will take effect after next compile.
        /// </summary>
        public string GuiNamespace
        {
            get { return guiNamespace; }
            set { guiNamespace = value; }
        }

        /// <summary>
        /// List of references to use when compiling user generated or written code.
        /// Change will take effect at next compile.
        /// </summary>
        public List<string> Assemblies
        {
            get { return assemblies; }
            set { assemblies = value; }
        }

        public List<string> Namespaces
        {
            get { return namespaces; }
            set { namespaces = value; }
        }

        public Assembly Assembly
        {
            get { return assembly; }
        }

        public TObserver Observer
        {
            get { return observer; }
        }

        // Track whether Dispose has been called.
        private bool disposed = false;

        /// <summary>
        /// Call Dispose() to promptly release resources of the IGuiObserver used by GuiLoader.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. This only handles .NET side
        // dispose, not native texture, menu handles or component resources!
        protected virtual void Dispose(bool disposing)
        {
            // Disposing twice does nothing. From the finalizer (disposing false) the observer is
            // not touched, and the file watchers are never disposed.
            if (disposed)
                return;

            if(disposing)
            {
                if (observer != null)
                {
                    observer.Dispose();
                }
            }

            disposed = true;
        }

        ~GuiLoader()
        {
            Dispose(false);
        }
    }
}
