using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Brivizo
{
    /// <summary>
    /// The kinds of system the framework runs on.
    /// </summary>
    public enum PlatformType
    {
        /// <summary>Microsoft Windows.</summary>
        Windows,
        /// <summary>Apple macOS.</summary>
        MacOS,
        /// <summary>Linux.</summary>
        Linux,
        /// <summary>Android.</summary>
        Android,
        /// <summary>Apple iOS.</summary>
        iOS,
    }

    /// <summary>
    /// Facts about the system the game runs on: clock, paths and loaded assemblies.
    /// </summary>
    public static class Platform
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Time since the framework started, from a monotonic clock.
        /// </summary>
        public static TimeSpan Time => clock.Elapsed;

        /// <summary>
        /// The kind of system.
        /// </summary>
        public static PlatformType Type
        {
            get
            {
                if (OperatingSystem.IsWindows()) return PlatformType.Windows;
                if (OperatingSystem.IsAndroid()) return PlatformType.Android;
                if (OperatingSystem.IsIOS()) return PlatformType.iOS;
                if (OperatingSystem.IsMacOS()) return PlatformType.MacOS;
                return PlatformType.Linux;
            }
        }

        /// <summary>
        /// The system's name as SDL gives it: "Windows", "Mac OS X", "Linux", "Android" or "iOS".
        /// </summary>
        public static string OS
        {
            get
            {
                switch (Type)
                {
                case PlatformType.Windows: return "Windows";
                case PlatformType.MacOS: return "Mac OS X";
                case PlatformType.Android: return "Android";
                case PlatformType.iOS: return "iOS";
                default: return "Linux";
                }
            }
        }

        /// <summary>
        /// The directory separator, as a string.
        /// </summary>
        public static string PathSeparator { get; } = Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// The folder the game's files are in: the application's base directory.
        /// </summary>
        public static string AppContentPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        /// <summary>
        /// Joins two path parts.
        /// </summary>
        public static string CombinePaths(string first, string second)
        {
            return Path.Combine(first, second);
        }

        /// <summary>
        /// The file's extension without the dot; empty if it has none.
        /// </summary>
        public static string GetExtension(string path)
        {
            return Path.GetExtension(path).TrimStart('.');
        }

        /// <summary>
        /// The file name and extension of a path.
        /// </summary>
        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// The absolute form of a path.
        /// </summary>
        public static string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// True if the path is absolute.
        /// </summary>
        public static bool IsPathRooted(string path)
        {
            return Path.IsPathRooted(path);
        }

        /// <summary>
        /// The path with either slash turned into this system's separator.
        /// </summary>
        public static string NormalizePath(string path)
        {
            return path.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The per-user folder the game stores its files in: the entry assembly's name under the user's local
        /// application data.
        /// </summary>
        public static string GetStoragePath()
        {
            string name = Assembly.GetEntryAssembly()?.GetName().Name ?? "Brivizo";
            return GetStoragePath(name, string.Empty);
        }

        /// <summary>
        /// A path inside the storage folder named baseFolder (another game's, or this one's).
        /// </summary>
        public static string GetStoragePath(string baseFolder, string rest)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            return Path.Combine(root, baseFolder, NormalizePath(rest));
        }

        /// <summary>
        /// The assemblies loaded in the application.
        /// </summary>
        public static IEnumerable<Assembly> GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }
    }
}
