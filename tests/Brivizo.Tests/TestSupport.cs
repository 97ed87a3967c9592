using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using SDL2;
using Xunit;

namespace Brivizo.Tests
{
    /// <summary>
    /// What the test classes share: the test data folder, waiting on work the main loop would
    /// pump, colour checks and real SDL input events.
    /// </summary>
    public static class TestSupport
    {
        /// <summary>
        /// Debian's fonts-dejavu-core.
        /// </summary>
        public const string SansFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        public static readonly Color Red = new Color(255, 0, 0, 255);
        public static readonly Color Lime = new Color(0, 255, 0, 255);
        public static readonly Color Blue = new Color(0, 0, 255, 255);
        public static readonly Color White = new Color(255, 255, 255, 255);
        public static readonly Color Black = new Color(0, 0, 0, 255);

        /// <summary>
        /// The test data folder, tests/Brivizo.Tests/Data (see its README for how each file was made).
        /// </summary>
        public static string DataDir([CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "Data");
        }

        public static string DataFile(string name)
        {
            return Path.Combine(DataDir(), name);
        }

        /// <summary>
        /// Calls pump until done holds, and fails with the message once the time is up.
        /// </summary>
        public static void WaitUntil(Func<bool> done, Action pump, string message = "timed out", double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), message);
                pump();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// What MainLoop does each frame for file loads (and for the given manager's content),
        /// until done holds.
        /// </summary>
        public static void PumpFiles(Func<bool> done, ContentManager content = null)
        {
            WaitUntil(done, () =>
            {
                File.EmptyQueue();
                File.Update();
                content?.FinalizeContent();
            }, "timed out waiting for content");
        }

        public static (int, int, int, int) Rgba(Color c) => (c.R, c.G, c.B, c.A);

        public static void AssertColor(Color expected, Color actual, int tolerance = 2)
        {
            Assert.True(
                Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance &&
                Math.Abs(expected.B - actual.B) <= tolerance && Math.Abs(expected.A - actual.A) <= tolerance,
                $"expected ({expected.R},{expected.G},{expected.B},{expected.A}), got ({actual.R},{actual.G},{actual.B},{actual.A})");
        }

        public static void PushKey(SDL.SDL_EventType type, SDL.SDL_Scancode code, SDL.SDL_Keymod mod = SDL.SDL_Keymod.KMOD_NONE)
        {
            var e = new SDL.SDL_Event();
            e.type = type;
            e.key.state = type == SDL.SDL_EventType.SDL_KEYDOWN ? SDL.SDL_PRESSED : SDL.SDL_RELEASED;
            e.key.keysym.scancode = code;
            e.key.keysym.sym = SDL.SDL_GetKeyFromScancode(code);
            e.key.keysym.mod = mod;
            Assert.Equal(1, SDL.SDL_PushEvent(ref e));
        }

        /// <summary>
        /// A key pressed and released within one frame: it types, but never reads as down.
        /// </summary>
        public static void PushKey(SDL.SDL_Scancode code, SDL.SDL_Keymod mod = SDL.SDL_Keymod.KMOD_NONE)
        {
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, code, mod);
            PushKey(SDL.SDL_EventType.SDL_KEYUP, code, mod);
        }

        public static unsafe void PushText(string text)
        {
            var e = new SDL.SDL_Event();
            e.type = SDL.SDL_EventType.SDL_TEXTINPUT;
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            for (int i = 0; i < bytes.Length; i++)
                e.text.text[i] = bytes[i];
            Assert.Equal(1, SDL.SDL_PushEvent(ref e));
        }

        public static void PushMouse(SDL.SDL_EventType type, uint button = SDL.SDL_BUTTON_LEFT)
        {
            var e = new SDL.SDL_Event();
            e.type = type;
            e.button.button = (byte)button;
            e.button.state = type == SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN ? SDL.SDL_PRESSED : SDL.SDL_RELEASED;
            Assert.Equal(1, SDL.SDL_PushEvent(ref e));
        }
    }

    /// <summary>
    /// A folder of a test's own files under root, with a name of its own; Dispose deletes it with
    /// everything in it.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder(string root)
        {
            Name = "brivizo-test-" + Guid.NewGuid().ToString("N");
            FullPath = Path.Combine(root, Name);
            Directory.CreateDirectory(FullPath);
        }

        /// <summary>
        /// A folder under the manager's content root, where content names (and shader includes)
        /// resolve.
        /// </summary>
        public static TempFolder UnderContentRoot(ContentManager content)
        {
            return new TempFolder(Path.Combine(Platform.AppContentPath, content.ContentRoot));
        }

        public string Name { get; }

        public string FullPath { get; }

        /// <summary>
        /// Writes the file (making its subfolders) and returns its full path.
        /// </summary>
        public string Write(string file, byte[] bytes)
        {
            string path = Path.Combine(FullPath, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Writes a text file and returns its content name: the folder's name, a slash, the file.
        /// </summary>
        public string WriteContent(string file, string text)
        {
            System.IO.File.WriteAllText(Path.Combine(FullPath, file), text);
            return Name + "/" + file;
        }

        public void Dispose()
        {
            Directory.Delete(FullPath, true);
        }
    }
}
