/*
 * Tests drive a GameContainer subclass through Run and check the order of calls the main loop
 * makes, fixed against variable stepping, resolution changes made by the game or from the X
 * server, Alt+Enter switching, icons and the debug graph. RecordingGame logs each override into
 * lists and closes itself after CloseAfter frames, and its OnUpdate hook lets a test act on a
 * chosen frame. RunToEnd runs such a game and always clears MainLoop.GameContainer afterwards, so
 * the next test can register its own container. Window checks go through SDL and raw Xlib calls
 * (X11Window, IconSize). All tests share the "GL" collection, so xUnit runs them one at a time
 * against one fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SDL2;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// The start of a game: BrivizoFramework.Init, a GameContainer subclass run through Run and
    /// MainLoop, its window, and the debug graph. Each test runs its own container.
    /// </summary>
    [Collection("GL")]
    public class CoreTests
    {
        /// <summary>
        /// The shared fixture; tests that need no container of their own use its Game, Device and
        /// Pixel.
        /// </summary>
        readonly GLFixture gl;

        public CoreTests(GLFixture gl)
        {
            // The fixture has run BrivizoFramework.Init; these tests run containers of their own.
            this.gl = gl;
            // xUnit builds a new instance for each test, so this runs before every test and drops
            // a registration another test may have left behind.
            MainLoop.GameContainer = null;
        }

        /// <summary>
        /// Records the calls the main loop makes, and closes itself after a few frames.
        /// </summary>
        class RecordingGame : GameContainer
        {
            /// <summary>
            /// Names of the overrides in the order the loop called them; the first test compares
            /// the whole list.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Elapsed time passed to each Update; with a fixed step every entry should equal
            /// TimeStep.
            /// </summary>
            public readonly List<TimeSpan> UpdateElapsed = new List<TimeSpan>();
            public readonly List<TimeSpan> StepElapsed = new List<TimeSpan>();
            /// <summary>
            /// Frame number, counted in Update, at which Close is called; 3 gives exactly three
            /// full frames.
            /// </summary>
            public int CloseAfter = 3;
            /// <summary>
            /// Called on every Update with the 1-based frame number, after counting and before the
            /// close check.
            /// </summary>
            public Action<RecordingGame, int> OnUpdate;
            /// <summary>
            /// SDL id of the window whose GL context was current in the last Update, kept to check
            /// after Run that the window is gone.
            /// </summary>
            public uint WindowId;
            int frames;

            public RecordingGame() : base(320, 240) { }

            /// <summary>
            /// Init, StartFrame, EndFrame and Dispose keep the base behaviour and add a log entry;
            /// the other overrides only log or record.
            /// </summary>
            public override void Init() { Calls.Add("Init"); base.Init(); }
            public override void BindKeys() => Calls.Add("BindKeys");
            public override void LoadContent() => Calls.Add("LoadContent");
            public override void StartFrame(TimeSpan gameTime, TimeSpan elapsed) { base.StartFrame(gameTime, elapsed); Calls.Add("StartFrame"); }
            /// <summary>
            /// Only the elapsed time is kept, with no name in Calls, so the expected call list
            /// holds no steps however many a frame runs.
            /// </summary>
            public override void Step(TimeSpan gameTime, TimeSpan elapsed) => StepElapsed.Add(elapsed);
            public override void Render(TimeSpan gameTime, TimeSpan elapsed) => Calls.Add("Render");
            public override void EndFrame(TimeSpan gameTime, TimeSpan elapsed) { base.EndFrame(gameTime, elapsed); Calls.Add("EndFrame"); }
            public override void Exit() => Calls.Add("Exit");
            /// <summary>
            /// Logged before base disposal, so "Dispose" is recorded even though the base closes
            /// the window.
            /// </summary>
            protected override void Dispose(bool disposing) { Calls.Add("Dispose"); base.Dispose(disposing); }

            public override void Update(TimeSpan gameTime, TimeSpan elapsed)
            {
                Calls.Add("Update");
                UpdateElapsed.Add(elapsed);
                // The game's GL context is current on its own window during the frame.
                WindowId = SDL.SDL_GetWindowID(SDL.SDL_GL_GetCurrentWindow());
                // Counted before the hook runs, so the hook sees 1 on the first frame.
                frames++;
                OnUpdate?.Invoke(this, frames);
                // An equality test: a CloseAfter that is never reached leaves only the 500-frame
                // stop below.
                if (frames == CloseAfter)
                    Close();
                // A game that does not close would hang the test run.
                if (frames > 500)
                    MainLoop.Stop();
            }
        }

        /// <summary>
        /// Runs the game on this thread until it closes; the finally clears the registration even
        /// when Run throws, so a failing test cannot make a later container's registration throw
        /// GameReferenceException.
        /// </summary>
        static void RunToEnd(RecordingGame game)
        {
            try
            {
                game.Run();
            }
            finally
            {
                MainLoop.GameContainer = null;
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RunCallsTheGameInOrderUntilCloseDisposesIt(bool fixedStep)
        {
            var game = new RecordingGame();
            game.IsFixedTimeStep = fixedStep;
            // 1/120 s, about 8.3 ms per step.
            game.TimeStep = TimeSpan.FromSeconds(1.0 / 120);

            RunToEnd(game);

            var frame = new[] { "StartFrame", "Update", "Render", "EndFrame" };
            // Three setup calls, three identical frames for the default CloseAfter of 3, then Exit
            // and Dispose.
            var expected = new[] { "Init", "BindKeys", "LoadContent" }
                .Concat(frame).Concat(frame).Concat(frame)
                .Concat(new[] { "Exit", "Dispose" });
            Assert.Equal(expected, game.Calls);
            Assert.True(game.Closed);
            // Disposing the container closes its window.
            Assert.NotEqual(0u, game.WindowId);
            // SDL_GetWindowFromID returns a null pointer for an id with no live window.
            Assert.Equal(IntPtr.Zero, SDL.SDL_GetWindowFromID(game.WindowId));

            if (fixedStep)
            {
                // Every update and step is exactly one time step.
                Assert.All(game.UpdateElapsed, e => Assert.Equal(game.TimeStep, e));
                Assert.All(game.StepElapsed, e => Assert.Equal(game.TimeStep, e));
                // One step per frame over three frames.
                Assert.Equal(3, game.StepElapsed.Count);
            }
            else
            {
                // The real elapsed time, with one fixed step per whole time step in it.
                Assert.All(game.UpdateElapsed, e => Assert.True(e > TimeSpan.Zero));
                // How many steps fit in a real frame depends on timing, so only the length of each
                // step is checked.
                Assert.All(game.StepElapsed, e => Assert.Equal(game.TimeStep, e));
            }
        }

        [Fact]
        public void AFixedStepFrameSeveralStepsLongUpdatesOncePerStep()
        {
            var game = new RecordingGame { IsFixedTimeStep = true, TimeStep = TimeSpan.FromSeconds(1.0 / 120) };
            // The first update takes 100 ms, so the next frame has about twelve steps to catch up on.
            game.OnUpdate = (g, frame) => { if (frame == 1) System.Threading.Thread.Sleep(100); };

            RunToEnd(game);

            // Sum of every update's elapsed time; at least 100 ms means the sleep was caught up in
            // steps rather than dropped.
            var simulated = TimeSpan.FromTicks(game.UpdateElapsed.Sum(e => e.Ticks));
            Assert.True(simulated >= TimeSpan.FromMilliseconds(100), $"simulated {simulated}");
            // Each catch-up step comes with its own Update, so the two counts stay equal.
            Assert.Equal(game.UpdateElapsed.Count, game.StepElapsed.Count);
        }

        [Fact]
        public void SetResolutionResizesTheWindowAndRaisesOnResolutionChanged()
        {
            // Frame 1 asks for the new size, frame 2 reads it once it has taken effect.
            var game = new RecordingGame { CloseAfter = 2 };
            var changes = new List<(GameContainer, int, int)>();
            int width = 0, height = 0;
            game.OnResolutionChanged += (sender, w, h) => changes.Add((sender, w, h));
            game.OnUpdate = (g, frame) =>
            {
                if (frame == 1)
                    g.SetResolution(ScreenState.Windowed, 400, 300);
                else
                {
                    width = g.Width;
                    height = g.Height;
                }
            };

            RunToEnd(game);

            Assert.Equal((400, 300), (width, height));
            // Exactly one event, carrying the container and the new size.
            Assert.Equal(new[] { ((GameContainer)game, 400, 300) }, changes);
            Assert.Equal(ScreenState.Windowed, game.ScreenState);
        }

        [Fact]
        public void AWindowResizedFromOutsideScalesTheViewport()
        {
            // 300 is only a ceiling: the hook closes as soon as the outside resize has been
            // reported, which can take several frames.
            var game = new RecordingGame { CloseAfter = 300 };
            var changes = new List<(int, int)>();
            Rectangle viewport = default;
            game.OnResolutionChanged += (sender, w, h) => changes.Add((w, h));
            game.OnUpdate = (g, frame) =>
            {
                if (frame == 1)
                {
                    g.Resizable = true;
                    g.SetResolution(ScreenState.Windowed, 400, 300);
                }
                else if (frame == 3)
                {
                    // As a user or window manager would: through the X server, not through SDL.
                    IntPtr display = XOpenDisplay(IntPtr.Zero);
                    // X11Window maps the SDL window to its X window handle.
                    XResizeWindow(display, X11Window(SDL.SDL_GL_GetCurrentWindow()), 500, 350);
                    XCloseDisplay(display);
                }
                else if (changes.Contains((500, 350)))
                {
                    // Read on the first frame after OnResolutionChanged has reported the outside
                    // size.
                    viewport = g.GraphicsDevice.Viewport;
                    g.Close();
                }
            };

            RunToEnd(game);

            // The viewport covers the whole new window from the origin.
            Assert.Equal((0, 0, 500, 350), (viewport.Left, viewport.Top, viewport.Width, viewport.Height));
        }

        [Fact]
        public void AltEnterSwitchesToBorderlessAtTheMonitorSizeAndBack()
        {
            // Frames 1 and 2 each queue an Alt+Enter key-up, handled before the next Update:
            // windowed, then borderless, then windowed again.
            var game = new RecordingGame { CloseAfter = 3 };
            game.AltEnterFullscreenMode = FullscreenMode.Borderless;
            var seen = new List<(ScreenState, int, int)>();
            game.OnUpdate = (g, frame) =>
            {
                // State at the start of each frame's hook, before this frame's key is queued.
                seen.Add((g.ScreenState, g.Width, g.Height));
                // None after the last frame, so no key is left queued for the next test.
                if (frame < g.CloseAfter)
                    PushKey(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Scancode.SDL_SCANCODE_RETURN, SDL.SDL_Keymod.KMOD_LALT);
            };

            RunToEnd(game);

            // Bounds of display 0, the size borderless mode is expected to take.
            SDL.SDL_GetDisplayBounds(0, out SDL.SDL_Rect bounds);
            Assert.Equal(new[] { (ScreenState.Windowed, 320, 240), (ScreenState.Borderless, bounds.w, bounds.h), (ScreenState.Windowed, 320, 240) }, seen);
        }

        /// <summary>
        /// Xlib is called directly, so these tests need an X11 display; C long parameters map to C#
        /// long on 64-bit Linux.
        /// </summary>
        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")]
        static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")]
        static extern int XGetWindowProperty(IntPtr display, IntPtr window, IntPtr property, long offset, long length, bool delete, IntPtr type,
            out IntPtr actualType, out int actualFormat, out ulong items, out ulong bytesAfter, out IntPtr prop);
        [DllImport("libX11.so.6")]
        static extern int XFree(IntPtr data);
        [DllImport("libX11.so.6")]
        static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")]
        static extern int XResizeWindow(IntPtr display, IntPtr window, uint width, uint height);

        /// <summary>
        /// SDL_GetWindowWMInfo needs the version field filled by SDL_VERSION first; the assert
        /// fails the test when the window has no X11 information.
        /// </summary>
        static IntPtr X11Window(IntPtr sdlWindow)
        {
            var info = new SDL.SDL_SysWMinfo();
            SDL.SDL_VERSION(out info.version);
            Assert.Equal(SDL.SDL_bool.SDL_TRUE, SDL.SDL_GetWindowWMInfo(sdlWindow, ref info));
            return info.info.x11.window;
        }

        /// <summary>
        /// Width and height of the icon the X server holds for the window (_NET_WM_ICON), or (0, 0).
        /// </summary>
        static (long, long) IconSize(IntPtr sdlWindow)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            try
            {
                // Passing false to onlyIfExists makes the server create the atom when it does not
                // exist yet.
                IntPtr atom = XInternAtom(display, "_NET_WM_ICON", false);
                // Reads the first two items with any type; _NET_WM_ICON starts with the width and
                // the height.
                XGetWindowProperty(display, X11Window(sdlWindow), atom, 0, 2, false, IntPtr.Zero,
                    out _, out int format, out ulong items, out _, out IntPtr prop);
                if (prop == IntPtr.Zero)
                    return (0, 0);
                // Xlib returns 32-bit format data as C longs, eight bytes each here, so width and
                // height are read at offsets 0 and 8; fewer than two items gives (0, 0).
                var size = items == 2 ? (Marshal.ReadInt64(prop), Marshal.ReadInt64(prop, 8)) : (0L, 0L);
                XFree(prop);
                return size;
            }
            finally
            {
                // Closed even when X11Window's assert throws.
                XCloseDisplay(display);
            }
        }

        [Fact]
        public void SetIconAcceptsAPng()
        {
            GameContainer game = gl.Game;
            // The fixture's GL context, current again, belongs to the game's window.
            IntPtr window = SDL.SDL_GL_GetCurrentWindow();

            // Errors are swallowed: what is no image leaves the icon as it was.
            game.SetIcon(new byte[] { 1, 2, 3 });
            game.SetIcon(DataFile("missing.png"));
            // The X server still reports no icon after both calls.
            Assert.Equal((0L, 0L), IconSize(window));

            // content_image.png is a 2x2 PNG.
            game.SetIcon(DataFile("content_image.png"));
            Assert.Equal((2L, 2L), IconSize(window));
        }

        [Fact]
        public void RunBeforeBrivizoFrameworkInitThrows()
        {
            // Set through reflection, so Run sees the framework as not initialised.
            PropertyInfo initialized = typeof(BrivizoFramework).GetProperty(nameof(BrivizoFramework.IsInitialized));
            initialized.SetValue(null, false);
            try
            {
                Assert.Throws<InvalidOperationException>(() => gl.Game.Run());
                // Run throws before registering the container with MainLoop.
                Assert.Null(MainLoop.GameContainer);
            }
            finally
            {
                // Restored so later tests in the collection find the framework initialised.
                initialized.SetValue(null, true);
            }
        }

        [Fact]
        public void ASecondContainerOnMainLoopThrows()
        {
            // Never started, so its (hidden) window is all it has.
            var second = new GameContainer(64, 64);
            try
            {
                MainLoop.GameContainer = gl.Game;
                // Assigning a different container while one is registered throws and leaves the
                // first in place.
                Assert.Throws<GameReferenceException>(() => MainLoop.GameContainer = second);
                Assert.Same(gl.Game, MainLoop.GameContainer);

                // Cleared first, another container may take its place.
                MainLoop.GameContainer = null;
                MainLoop.GameContainer = second;
                Assert.Same(second, MainLoop.GameContainer);
            }
            finally
            {
                MainLoop.GameContainer = null;
            }
        }

        [Fact]
        public void ATimeStepOfZeroOrLessIsRefused()
        {
            GameContainer game = gl.Game;
            TimeSpan before = game.TimeStep;
            Assert.Throws<ArgumentOutOfRangeException>(() => game.TimeStep = TimeSpan.Zero);
            // The refused value leaves the previous time step unchanged.
            Assert.Equal(before, game.TimeStep);
        }

        [Fact]
        public void DebugGraphRendersItsBars()
        {
            GraphicsDevice device = gl.Device;
            DebugGraph.Init(device, null);
            var graph = new DebugGraph(new Color(255, 0, 0, 255), "fps");
            graph.Update(10);
            // 40 is the largest count, so its bar takes the full height; 10 is a quarter of it.
            graph.Update(40);

            device.Clear(new Color(0, 0, 0, 255));
            graph.Render(0, 0);

            // The newest count is the rightmost bar; bars are scaled to the largest count.
            Color red = new Color(255, 0, 0, 255), black = new Color(0, 0, 0, 255);
            Assert.Equal(red, gl.Pixel(DebugGraph.Width - 1, 0));
            Assert.Equal(red, gl.Pixel(DebugGraph.Width - 1, DebugGraph.Height - 1));
            // The older count, 10, is drawn one column left of the newest and reaches only a short
            // way up: unlit at Height - 14, lit at Height - 12.
            Assert.Equal(black, gl.Pixel(DebugGraph.Width - 2, DebugGraph.Height - 14));
            Assert.Equal(red, gl.Pixel(DebugGraph.Width - 2, DebugGraph.Height - 12));
            // The third column from the right has no count yet and stays black.
            Assert.Equal(black, gl.Pixel(DebugGraph.Width - 3, DebugGraph.Height - 1));
            // The reported size is three pixels taller than the bar area.
            Assert.Equal(new Size(DebugGraph.Width, DebugGraph.Height + 3), graph.Size);
        }
    }
}
