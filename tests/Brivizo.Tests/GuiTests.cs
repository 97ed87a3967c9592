using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivizo.Gui;
using Brivizo.Gui.FlowLang;
using SDL2;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// The GUI as a game uses it: a GuiManager in static and dynamic mode over a WidgetManager with
    /// a Label and a TextBox, fed with real SDL events, and FlowLang screen flows.
    /// </summary>
    [Collection("GL")]
    public class GuiTests : IDisposable
    {
        readonly GLFixture gl;
        readonly GameContainer game;
        readonly List<IDisposable> disposables = new List<IDisposable>();
        TimeSpan time = TimeSpan.FromSeconds(1);

        public GuiTests(GLFixture gl)
        {
            this.gl = gl;
            game = gl.Game;
            // A GUI pumps the input itself; whatever earlier tests left queued is drained.
            game.Input.ProcessInput(TimeSpan.Zero);
            game.Input.TextBuffer.Clear();
            // Every GUI here has text, so a font is there whatever test ran first.
            LoadFont();
        }

        public void Dispose()
        {
            // Last made, first disposed.
            for (int i = disposables.Count - 1; i >= 0; i--)
                disposables[i].Dispose();
        }

        /// <summary>
        /// The GUI of the static tests: a title label and a text box on the screen.
        /// </summary>
        [GuiEntryPoint]
        public class StaticGui : WidgetManager<GameContainer>
        {
            public Label Title;
            public TextBox Box;

            public StaticGui(GameContainer game) : base(game) { }

            public static StaticGui Main(GameContainer game)
            {
                var gui = new StaticGui(game);
                gui.Title = new Label(gui.Screen) { Font = "GuiTestSans", FontSize = 20, Text = "Title", X = 10, Y = 10 };
                gui.Screen.AddChild("title", gui.Title);
                gui.Box = new TextBox(gui.Screen) { Font = "GuiTestSans", FontSize = 16, X = 10, Y = 100, Width = 200, Height = 30 };
                gui.Screen.AddChild("box", gui.Box);
                return gui;
            }
        }

        /// <summary>
        /// Registers DejaVu Sans under the family the GUIs here name.
        /// </summary>
        void LoadFont()
        {
            var font = game.Content.LoadFont(SansFile);
            gl.Pump(() => font.Loaded);
            game.Content.RegisterFont(new MultiFont(game.GraphicsDevice.DefaultFontManager, new FontCollection(font, null, null, null)), "GuiTestSans");
        }

        GuiManager<StaticGui, GameContainer> StartStatic()
        {
            var manager = new GuiManager<StaticGui, GameContainer>(false, game, null, null, null, null, StaticGui.Main, typeof(StaticGui));
            disposables.Add(manager);
            return manager;
        }

        /// <summary>
        /// One frame as the main loop runs it: update, clear and render, end of frame.
        /// </summary>
        void Frame(GuiManager manager)
        {
            gl.Activate();
            time += TimeSpan.FromMilliseconds(16);
            manager.Update(time, TimeSpan.FromMilliseconds(16));
            game.GraphicsDevice.Clear(Color.Black);
            manager.Render(time, TimeSpan.FromMilliseconds(16));
            game.EndFrame(time, TimeSpan.FromMilliseconds(16));
        }

        /// <summary>
        /// A key held down for one frame.
        /// </summary>
        void HoldKey(GuiManager manager, SDL.SDL_Scancode code)
        {
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, code);
            Frame(manager);
            PushKey(SDL.SDL_EventType.SDL_KEYUP, code);
            Frame(manager);
        }

        /// <summary>
        /// Moves the pointer to (x, y) of the window and clicks the left button there, one frame
        /// down and one frame up.
        /// </summary>
        void Click(GuiManager manager, int x, int y)
        {
            SDL.SDL_WarpMouseInWindow(SDL.SDL_GL_GetCurrentWindow(), x, y);
            Frame(manager);
            PushMouse(SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN);
            Frame(manager);
            PushMouse(SDL.SDL_EventType.SDL_MOUSEBUTTONUP);
            Frame(manager);
        }

        [Fact]
        public void StaticGuiRendersItsLabelText()
        {
            var manager = StartStatic();
            Frame(manager);
            Frame(manager);

            var gui = manager.Instance;
            Assert.Same(gui.Title, gui.Screen.Children["title"]);
            // Auto-sized around the text.
            Assert.InRange(gui.Title.Width, 30, 90);
            Assert.InRange(gui.Title.Height, 15, 30);

            var pixels = gl.ReadPixels(0, 0, GLFixture.Width, 60, GLFixture.Height);
            int lit = 0, outside = 0;
            for (int y = 0; y < 60; y++)
                for (int x = 0; x < GLFixture.Width; x++)
                {
                    if (pixels[(y * GLFixture.Width + x) * 4] < 128)
                        continue;
                    if (x >= 10 && x <= 10 + gui.Title.Width && y >= 10 && y <= 10 + gui.Title.Height)
                        lit++;
                    else
                        outside++;
                }
            Assert.True(lit > 30, $"{lit} lit pixels in the label");
            Assert.Equal(0, outside);
        }

        [Fact]
        public void AKerningLabelSetsItsTextTighter()
        {
            var manager = StartStatic();
            var screen = manager.Instance.Screen;
            var kerned = new Label(screen) { Font = "GuiTestSans", FontSize = 30, Text = "AVAVAV", Kerning = true };
            var plain = new Label(screen) { Font = "GuiTestSans", FontSize = 30, Text = "AVAVAV", Y = 40 };
            screen.AddChild("kerned", kerned);
            screen.AddChild("plain", plain);
            Frame(manager);

            // Auto-sized around the text: "AV" pairs kern closer.
            Assert.True(kerned.Width < plain.Width, $"kerned {kerned.Width}, plain {plain.Width}");
        }

        [Fact]
        public void ClickFocusesTheTextBoxWhichTakesTypedAndPastedTextAndUndoes()
        {
            var manager = StartStatic();
            var box = manager.Instance.Box;
            Frame(manager);
            Assert.False(box.HasFocus);

            Click(manager, 50, 115);
            Assert.True(box.HasFocus);

            PushText("hello");
            Frame(manager);
            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_SPACE);
            PushText("world");
            Frame(manager);
            Assert.Equal("hello world", box.Text);

            // Control characters of the pasted text are dropped.
            Clipboard.SetText("!\u0007!", false);
            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_V, SDL.SDL_Keymod.KMOD_LCTRL);
            Frame(manager);
            Assert.Equal("hello world!!", box.Text);

            // The paste, then the word after the space, are undone.
            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_Z, SDL.SDL_Keymod.KMOD_LCTRL);
            Frame(manager);
            Assert.Equal("hello world", box.Text);
            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_Z, SDL.SDL_Keymod.KMOD_LCTRL);
            Frame(manager);
            Assert.Equal("hello", box.Text);

            // A click on the bare screen takes the focus away, and typing goes nowhere.
            Click(manager, 200, 220);
            Assert.False(box.HasFocus);
            PushText("x");
            Frame(manager);
            Assert.Equal("hello", box.Text);
        }

        [Fact]
        public void DeleteBeforeASurrogatePairRemovesBothHalves()
        {
            var manager = StartStatic();
            var box = manager.Instance.Box;
            box.Text = "ab\U0001F600";
            Frame(manager);
            Click(manager, 50, 115);

            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_HOME);
            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_RIGHT);
            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_RIGHT);
            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_DELETE);
            Frame(manager);
            Assert.Equal("ab", box.Text);
        }

        [Fact]
        public void ATopLevelWidgetRemovedUnderThePointerIsNoLongerHit()
        {
            var manager = StartStatic();
            var gui = manager.Instance;
            var menu = new TextBox(null) { Manager = gui, Font = "GuiTestSans", FontSize = 16, X = 300, Y = 100, Width = 200, Height = 30 };
            gui.AddChild(menu);
            SDL.SDL_WarpMouseInWindow(SDL.SDL_GL_GetCurrentWindow(), 350, 115);
            Frame(manager);
            Frame(manager);

            // The frames after the removal run, and the GUI goes on taking clicks.
            gui.RemoveChild(menu);
            Frame(manager);
            Click(manager, 50, 115);
            Assert.True(gui.Box.HasFocus);
        }

        [Fact]
        public void CtrlCCopiesTheSelectionOfTheFocusedTextBox()
        {
            var manager = StartStatic();
            var box = manager.Instance.Box;
            box.Text = "copy me";
            Frame(manager);
            Click(manager, 50, 115);

            Clipboard.SetText("before", false);
            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_A, SDL.SDL_Keymod.KMOD_LCTRL);
            Frame(manager);
            PushKey(SDL.SDL_Scancode.SDL_SCANCODE_C, SDL.SDL_Keymod.KMOD_LCTRL);
            Frame(manager);
            Assert.Equal("copy me", Clipboard.Text);
        }

        [Fact]
        public void AKeyTypedIntoTheTextBoxDoesNotFireItsBindButDoesWithoutFocus()
        {
            int fired = 0;
            InputCallback callback = e => fired++;
            game.Input.Bind(Key.Q, InputType.Down, callback);
            try
            {
                var manager = StartStatic();
                Frame(manager);
                Click(manager, 50, 115);
                HoldKey(manager, SDL.SDL_Scancode.SDL_SCANCODE_Q);
                Frame(manager);
                Assert.Equal(0, fired);

                Click(manager, 200, 220);
                HoldKey(manager, SDL.SDL_Scancode.SDL_SCANCODE_Q);
                Frame(manager);
                // Once: the GUI alone pumps the input and runs the binds.
                Assert.Equal(1, fired);
            }
            finally
            {
                game.Input.Unbind(Key.Q, InputType.Down, callback);
            }
        }

        const string DynamicGuiSource = @"
using System;
using Brivizo;
using Brivizo.Gui;

namespace DynGui
{
    public class Gui : WidgetManager<GameContainer>
    {
        public Gui(GameContainer game) : base(game) { }
    }

    [GuiEntryPoint]
    public class Entry
    {
        public static IGameObserver Main(GameContainer game)
        {
            var gui = new Gui(game);
            gui.Screen.AddChild(""title"", new Label(gui.Screen) { Text = ""VERSION"" });
            return gui;
        }
    }
}
";

        static string TitleOf(IGameObserver gui)
            => ((Label)((WidgetManager<GameContainer>)gui).Screen.Children["title"]).Text;

        /// <summary>
        /// Writes Gui.cs (titled "one") into a folder of its own and starts a dynamic GuiManager
        /// on it, which compiles it and watches the folder.
        /// </summary>
        GuiManager<IGameObserver, GameContainer> StartDynamic(out string file)
        {
            var folder = new TempFolder(Path.GetTempPath());
            // Deleted after the manager, once nothing watches it.
            disposables.Add(folder);
            file = Path.Combine(folder.FullPath, "Gui.cs");
            System.IO.File.WriteAllText(file, DynamicGuiSource.Replace("VERSION", "one"));
            var manager = new GuiManager<IGameObserver, GameContainer>(true, game, folder.FullPath, "DynGui", new List<string>(), new List<string>(), null);
            disposables.Add(manager);
            return manager;
        }

        /// <summary>
        /// Runs frames until the change made to the GUI's source has been picked up.
        /// </summary>
        void FrameUntilReloaded(GuiManager manager, Func<bool> done)
        {
            WaitUntil(done, () => Frame(manager), "no reload after the change", 20);
        }

        [Fact]
        public void DynamicGuiCompilesRunsAndReloadsAfterAChange()
        {
            var manager = StartDynamic(out string file);
            var first = manager.Instance;
            Assert.Equal("one", TitleOf(first));
            Assert.Same(manager.Loader.Assembly, manager.GuiAssembly);
            Frame(manager);

            System.IO.File.WriteAllText(file, DynamicGuiSource.Replace("VERSION", "two"));
            FrameUntilReloaded(manager, () => manager.Instance != first);
            Assert.Equal("two", TitleOf(manager.Instance));
            Assert.NotSame(first.GetType().Assembly, manager.Instance.GetType().Assembly);
        }

        [Fact]
        public void DynamicGuiReportsACompileErrorOnReloadAndKeepsRunning()
        {
            var manager = StartDynamic(out string file);
            var errors = new List<Exception>();
            manager.OnCompileError = errors.Add;
            var first = manager.Instance;

            System.IO.File.WriteAllText(file, DynamicGuiSource.Replace("VERSION", "one").Replace("new Gui(game);", "new Gui(game)"));
            FrameUntilReloaded(manager, () => errors.Count > 0);
            // The last good assembly runs again.
            Assert.Contains("Gui.cs", errors[0].Message);
            Assert.NotSame(first, manager.Instance);
            Assert.Same(first.GetType().Assembly, manager.Instance.GetType().Assembly);
            Assert.Equal("one", TitleOf(manager.Instance));
        }

        [Fact]
        public void DynamicGuiWhoseFirstCompileFailsReportsItAndLoadsOnceMended()
        {
            var folder = new TempFolder(Path.GetTempPath());
            disposables.Add(folder);
            string file = Path.Combine(folder.FullPath, "Gui.cs");
            System.IO.File.WriteAllText(file, DynamicGuiSource.Replace("new Gui(game);", "new Gui(game)"));
            var loader = new GuiLoader<IGameObserver>(game, typeof(GameContainer), folder.FullPath, "DynGui");
            disposables.Add(loader);
            loader.Assemblies = new List<string>(GuiManager<IGameObserver, GameContainer>.DefaultReferences);
            loader.Namespaces = new List<string>(GuiManager<IGameObserver, GameContainer>.DefaultNamespaces);
            var errors = new List<Exception>();
            loader.OnCompileError = errors.Add;

            loader.LoadGui();
            Assert.Single(errors);
            Assert.Null(loader.Observer);

            // The watchers are on again, so the mended file is picked up.
            System.IO.File.WriteAllText(file, DynamicGuiSource.Replace("VERSION", "two"));
            WaitUntil(() => loader.Observer != null, loader.Reload, "no reload after the mend", 20);
            Assert.Equal("two", TitleOf(loader.Observer));
        }

        /// <summary>
        /// What the FlowLang generator emits for a flow: a view class per state, and a static
        /// Initialize that pushes the first view.
        /// </summary>
        public class MenuView : FlowItem
        {
            public MenuView() : base("menu", new Widget(null))
            {
                Actions["options"] = new FlowAction(typeof(OptionsView), false, (item, state, context) => item.Attributes["from"] = "menu");
                Actions["quit"] = new FlowAction(typeof(QuitDialog), true);
            }
        }

        public class OptionsView : FlowItem
        {
            public OptionsView() : base("options", new Widget(null)) { }
        }

        public class QuitDialog : FlowItem
        {
            public QuitDialog() : base("quit", new Widget(null)) { }
        }

        [Fact]
        public void FlowChangesViewOpensADialogGoesBackAndAViewCanVeto()
        {
            var gui = StaticGui.Main(game);
            disposables.Add(gui);
            FlowState.Assembly = typeof(GuiTests).Assembly;
            var flow = FlowState.Create(gui, game, "MenuFlow");
            var menu = flow.Current;
            Assert.Equal("menu", menu.Name);
            Assert.Contains(menu.Widget, gui.Children.SafeEnumerate());

            // A change of view replaces the view in the manager.
            flow.Action("options");
            Assert.Equal("options", flow.Current.Name);
            Assert.Same(menu, flow.Previous);
            Assert.Equal("menu", flow.Attr<string>("from"));
            Assert.Same(flow, flow.Current.Widget.State);
            Assert.DoesNotContain(menu.Widget, gui.Children.SafeEnumerate());
            Assert.Contains(flow.Current.Widget, gui.Children.SafeEnumerate());

            flow.Action("back");
            Assert.Same(menu, flow.Current);
            Assert.Equal(1, flow.Count);
            Assert.Contains(menu.Widget, gui.Children.SafeEnumerate());

            // A dialog opens over the view, which stays.
            flow.Action("quit");
            Assert.True(flow.Current.IsDialog);
            Assert.Same(menu, flow[-2]);
            Assert.Contains(menu.Widget, gui.Children.SafeEnumerate());
            Assert.Contains(flow.Current.Widget, gui.Children.SafeEnumerate());
            flow.Action("return");
            Assert.Same(menu, flow.Current);

            // The view vetoes leaving it.
            ((Widget)menu.Widget).OnViewChange = e => e.PreventDefault = true;
            flow.Action("options");
            Assert.Same(menu, flow.Current);
            Assert.Equal(1, flow.Count);
        }
    }
}

namespace FlowLang.Generated
{
    using Brivizo.Gui.FlowLang;

    /// <summary>
    /// A hand-written flow in the form GuiLoader's generator gives FlowLang flows.
    /// </summary>
    public static class MenuFlow
    {
        public static void Initialize(FlowState state, object context)
        {
            state.Push(new Brivizo.Tests.GuiTests.MenuView());
        }
    }
}
