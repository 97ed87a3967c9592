/*
 * Runs a game GUI either by compiling its sources at runtime or by calling a statically compiled
 * entry function. The abstract base exposes update, render, dispose and assembly queries without
 * generic arguments. The generic class picks its mode once in the constructor. It then forwards
 * each call to the loader's current observer in dynamic mode, or to the entry function's result in
 * static mode. In dynamic mode Update first lets the loader reload changed sources, so the
 * observer used for that frame may be a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brivizo;

namespace Brivizo.Gui
{
    public class GuiManagerException : Exception
    {
        public GuiManagerException() : base() { }
        public GuiManagerException(string message) : base(message) { }
        public GuiManagerException(string message, Exception innerException) : base(message, innerException) { }
    }

    public abstract class GuiManager : IDisposable
    {
        public abstract void Update(TimeSpan time, TimeSpan elapsed);

        public abstract void Render(TimeSpan time, TimeSpan elapsed);

        public abstract void Dispose();

        /// <summary>
        /// GuiAssembly of the GuiManager instance. This assembly contains recompiled user code in case the
        /// GuiLoader is in dynamic mode.
        /// </summary>
        public abstract Assembly GuiAssembly { get; }

        /// <summary>
        /// All assemblies containing neccesary interface classes to run the GUI instance.
        /// </summary>
        public abstract IEnumerable<Assembly> InterfaceAssemblies { get; }

        /// <summary>
        /// All assemblies containing any code the GUI instance needs to run (GuiAssembly + InterfaceAssemblies.)
        /// </summary>
        public abstract IEnumerable<Assembly> Assemblies { get; }

        public abstract GuiCompileErrorHandler OnCompileError { get; set; }
    }

    public class GuiManager<TIGui, TIGameContext> : GuiManager
        where TIGui : class, IGameObserver
    {
        /// <summary>
        /// Fixed at construction, this flag chooses which one of guiLoader and gui is used.
        /// </summary>
        public readonly bool IsDynamic;

        private GuiLoader<TIGui> guiLoader;

        private TIGui gui;

        public GuiManager(bool dynamic, TIGameContext context, string guiDirectory, string guiNamespace, List<string> assemblyReferences, List<string> namespaces, EntryFunction entryFunc, Type guiEntryType = null)
        {
            // Static mode has nothing to call without entryFunc, so the manager falls back to
            // runtime compilation.
            if(!dynamic && entryFunc == null)
            {
                Console.WriteLine("Warning: GuiManager instance was created as non-dynamic but without a valid entryFunc. Dynamic is forced on.");
                dynamic = true;
            }
            IsDynamic = dynamic;
            if (IsDynamic)
            {
                // The default references and namespaces are appended to the caller's own lists,
                // skipping ones already present. Those same lists are then handed to the loader.
                foreach(var item in DefaultReferences)
                {
                    if(!assemblyReferences.Contains(item))
                        assemblyReferences.Add(item);
                }
                foreach(var item in DefaultNamespaces)
                {
                    if (!namespaces.Contains(item))
                        namespaces.Add(item);
                }

                guiLoader = new GuiLoader<TIGui>(context, typeof(TIGameContext), guiDirectory, guiNamespace);
                guiLoader.Assemblies = assemblyReferences;
                guiLoader.Namespaces = namespaces;
                // The loader has no compile error handler yet at this point. A compile failure
                // during construction therefore throws out of the constructor instead of being
                // reported.
                guiLoader.LoadGui();
            }
            else
            {
                SetStaticGuiAssembly(guiEntryType);
                gui = entryFunc(context);
            }
        }

        /// <summary>
        /// An explicit type decides the assembly directly. Otherwise every platform assembly is
        /// scanned for types carrying GuiEntryPointAttribute, not counting inherited attributes,
        /// and the scan must collect exactly one entry to succeed.
        /// </summary>
        private void SetStaticGuiAssembly(Type type)
        {
            if (type != null)
            {
                Widget.GuiAssembly = Assembly.GetAssembly(type);
                FlowLang.FlowState.Assembly = Widget.GuiAssembly;
            }
            else
            {
                var assemblies = new List<Assembly>();
                foreach (var assembly in Platform.GetAssemblies())
                {
                    foreach (var v in ReflectionExtensions.DefinedTypes(assembly))
                    {
                        if (v.GetCustomAttribute<GuiEntryPointAttribute>(false) != null)
                            assemblies.Add(assembly);
                    }
                }
                if (assemblies.Count == 1)
                {
                    Widget.GuiAssembly = assemblies[0];
                    FlowLang.FlowState.Assembly = Widget.GuiAssembly;
                }
                else if (assemblies.Count < 1)
                {
                    throw new TypeReflectionException("Cannot determine gui assembly in GuiManager run in statically compiled mode: no type with GuiEntryPoint attribute was found. To fix this pass the guiEntryType parameter when constructing the GuiManager.");
                }
                else
                {
                    throw new TypeReflectionException("Cannot determine gui assembly in GuiManager run in statically compiled mode: types in multiple assemblies with GuiEntryPoint attribute were found. To fix this pass the guiEntryType parameter when constructing the GuiManager.");
                }
            }
            
        }

        /// <summary>
        /// The observer can be null in dynamic mode, for instance after a reload that threw once
        /// the old observer had been disposed.
        /// </summary>
        public override void Update(TimeSpan time, TimeSpan elapsed)
        {
            if(IsDynamic)
            {
                guiLoader.Reload();
                if(guiLoader.Observer != null)
                    guiLoader.Observer.Update(time, elapsed);
            }
            else if(gui != null)
            {
                gui.Update(time, elapsed);
            }
        }

        public override void Render(TimeSpan time, TimeSpan elapsed)
        {
            if(IsDynamic)
            {
                if (guiLoader.Observer != null)
                    guiLoader.Observer.Render(time, elapsed);
            }
            else if (gui != null)
            {
                gui.Render(time, elapsed);
            }
        }

        /// <summary>
        /// Call to dispose of any native resources held by GuiManager.
        /// </summary>
        public override void Dispose()
        {
            // Only the object for the active mode is disposed; the loader disposes its observer in
            // turn.
            if(IsDynamic)
            {
                if (guiLoader != null)
                    guiLoader.Dispose();
            }
            else if(gui != null)
            {
                gui.Dispose();
            }
        }

        public TIGui Instance
        {
            get {
                if(IsDynamic)
                {
                    // Null in dynamic mode while no observer is loaded.
                    return guiLoader == null ? null : guiLoader.Observer;
                }
                else
                {
                    return gui;
                }
            }
        }

        public override Assembly GuiAssembly
        {
            get
            {
                var instance = Instance;
                // Taken from the runtime type of the current instance, so it can change when a
                // reload replaces the instance. It is null when there is no instance.
                return instance == null ? null : Assembly.GetAssembly(instance.GetType());
            }
        }

        public override IEnumerable<Assembly> InterfaceAssemblies
        {
            get {
                var contextAssembly = Assembly.GetAssembly(typeof(TIGameContext));
                var guiAssembly = Assembly.GetAssembly(typeof(TIGui));
                // When both interface types live in one assembly it is yielded once; otherwise the
                // gui interface assembly comes first.
                if (guiAssembly != contextAssembly)
                {
                    yield return guiAssembly;
                    yield return contextAssembly;
                }
                else
                    yield return guiAssembly;
            }
        }

        public override IEnumerable<Assembly> Assemblies
        {
            get
            {
                // Can yield null first, since GuiAssembly is null while no instance exists.
                yield return GuiAssembly;
                foreach (var item in InterfaceAssemblies)
                {
                    yield return item;
                }
            }
        }

        public override GuiCompileErrorHandler OnCompileError {
            get {
                // In static mode there is no loader, so the getter returns null and a set value is
                // dropped.
                return guiLoader == null ? null : guiLoader.OnCompileError;
            }
            set {
                if(guiLoader != null)
                    guiLoader.OnCompileError = value;
            }
        }

        public GuiLoader<TIGui> Loader
        {
            get
            {
                return IsDynamic ? guiLoader : null;
            }
        }

        /// <summary>
        /// These are shared static lists that every dynamic manager merges in, so changing them
        /// affects managers created afterwards.
        /// </summary>
        public static List<string> DefaultReferences = new List<string>() { "BrivizoDotNet.dll", "BrivizoCommon.dll", "System.Drawing.dll", "System.Core.dll", "System.dll" };
        public static List<string> DefaultNamespaces = new List<string>() { "Brivizo", "Brivizo.Gui" };
        public delegate TIGui EntryFunction(TIGameContext context);
    }
}
