/*
 * Tests the container's input handling against real SDL events. Each test queues events through
 * the TestSupport helpers, then calls Frame, which runs one ProcessInput step that turns the queue
 * into key, mouse and pad states, fired binds and TextBuffer entries. The game comes from the
 * shared GL fixture, so whatever a test changes is still there for later tests. The constructor
 * drains leftovers before a test starts, and Dispose undoes the binds, copy handler, deadzone
 * style, pad axes and text that the tests set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SDL2;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// Keyboard, mouse and gamepad state, binds, typed text, clipboard and key names, fed with real
    /// SDL events (SDL_PushEvent) and read back through the container's InputHandler as a game does.
    /// </summary>
    [Collection("GL")]
    public class InputTests : IDisposable
    {
        /// <summary>
        /// The one game of the GL collection, so its InputHandler's binds and states outlive each
        /// test instance.
        /// </summary>
        readonly GameContainer game;
        /// <summary>
        /// Holds the copy handler added by the clipboard theory so Dispose can detach that exact
        /// delegate; it stays null in every other test.
        /// </summary>
        CopyCallback copy;

        InputHandler Input => game.Input;

        public InputTests(GLFixture gl)
        {
            game = gl.Game;
            // Whatever earlier tests left queued is drained, and the states settle.
            Frame();
            Frame();
            // Cleared after the frames, because draining old key or text events can leave entries
            // here that would break the exact TextBuffer checks.
            Input.TextBuffer.Clear();
        }

        public void Dispose()
        {
            // ToArray copies the binds first, so Unbind does not change the collection while it is
            // being walked.
            foreach (IBind bind in Input.Binds.ToArray())
                Input.Unbind(bind);
            if (copy != null)
                Input.OnCopy -= copy;
            // The deadzone tests change the style; Circular is put back as the style the other
            // tests expect.
            Input.SetDeadzoneProcessing(DeadzoneProcessingStyle.Circular);
            // The deadzone theory writes pad 0's stick values directly, so they are zeroed here.
            Input.Gamepad(0).ClearAxes();
            Input.TextBuffer.Clear();
        }

        /// <summary>
        /// One input step with zero elapsed time, with no update or render, so only the handler's
        /// own processing runs.
        /// </summary>
        void Frame()
        {
            Input.ProcessInput(TimeSpan.Zero);
        }

        [Fact]
        public void KeyEventsChangeStateFireABindOnceAndLandTypedText()
        {
            int fired = 0;
            Input.Bind(Key.A, InputType.Down, e => fired++);

            // Both events are queued before one frame. The buffer then gets the key press with no
            // character, followed by the typed 'a' with code 0 and Key.Unknown.
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Scancode.SDL_SCANCODE_A);
            PushText("a");
            Frame();

            Assert.Equal(KeyState.Down, Input.GetKey(Key.A).State);
            // LastState is the previous frame's state, so the first frame of a press reads Down
            // over Up.
            Assert.Equal(KeyState.Up, Input.GetKey(Key.A).LastState);
            Assert.Equal(1, fired);
            Assert.Equal(new[] { new KeyPress((int)Key.A, Key.A, '\0'), new KeyPress(0, Key.Unknown, 'a') }, Input.TextBuffer.ToArray());

            // Held: the Down bind does not fire again.
            Frame();
            Assert.Equal(KeyState.Down, Input.GetKey(Key.A).State);
            Assert.Equal(1, fired);

            PushKey(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Scancode.SDL_SCANCODE_A);
            Frame();
            Assert.Equal(KeyState.Up, Input.GetKey(Key.A).State);
            // After the release, LastState keeps the Down of the held frames.
            Assert.Equal(KeyState.Down, Input.GetKey(Key.A).LastState);
            Assert.Equal(1, fired);
        }

        /// <summary>
        /// The right Shift reports as the left Shift's code. F13 has no Key member, so its scancode
        /// 104 is ORed with ScanCodeBit and used as the key code.
        /// </summary>
        [Theory]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_A, (int)Key.A)]                            // defined: passes through
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_RSHIFT, (int)Key.Shift)]                   // a twin: collapses onto the left key
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_PRINTSCREEN, (int)Key.PrintScreen)]        // defined between F12 and Scroll Lock
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_F13, KeyboardButton.ScanCodeBit | 104)]    // undefined: keeps its scancode
        public void ScancodesMapToKeys(SDL.SDL_Scancode scancode, int keyCode)
        {
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, scancode);
            Frame();
            Assert.Equal(KeyState.Down, Input.GetKey(keyCode).State);
            // Key.Any reads Down while any key is down.
            Assert.Equal(KeyState.Down, Input.GetKey(Key.Any).State);

            PushKey(SDL.SDL_EventType.SDL_KEYUP, scancode);
            Frame();
            Assert.Equal(KeyState.Up, Input.GetKey(keyCode).State);
        }

        [Fact]
        public void ModifiersMustMatchABindExactly()
        {
            var fired = new List<string>();
            Input.Bind(Key.S, InputType.Down, e => fired.Add("S"));
            // Both binds are on S. The control: true one fires only with Ctrl held and the plain
            // one only without it, so each press fires exactly one.
            Input.Bind(Key.S, InputType.Down, e => fired.Add("Ctrl+S"), control: true);

            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Scancode.SDL_SCANCODE_LCTRL, SDL.SDL_Keymod.KMOD_LCTRL);
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Scancode.SDL_SCANCODE_S, SDL.SDL_Keymod.KMOD_LCTRL);
            Frame();
            Assert.Equal(new[] { "Ctrl+S" }, fired);

            PushKey(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Scancode.SDL_SCANCODE_S, SDL.SDL_Keymod.KMOD_LCTRL);
            // Ctrl is released with no modifier, so the next S press has none.
            PushKey(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Scancode.SDL_SCANCODE_LCTRL);
            Frame();
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Scancode.SDL_SCANCODE_S);
            Frame();
            Assert.Equal(new[] { "Ctrl+S", "S" }, fired);
            // S is released because key states stay in the shared game after the test.
            PushKey(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Scancode.SDL_SCANCODE_S);
            Frame();
        }

        [Theory]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_A, true, '\x01')]          // SelectAll
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_BACKSPACE, false, '\x1C')]  // not 0x08, which is Ctrl+H
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_SPACE, false, ' ')]          // keeps its key
        public void EditingKeysLandAsControlCodes(SDL.SDL_Scancode scancode, bool control, char expected)
        {
            PushKey(scancode, control ? SDL.SDL_Keymod.KMOD_LCTRL : SDL.SDL_Keymod.KMOD_NONE);
            Frame();
            // Assert.Single requires exactly one TextBuffer entry per push: Ctrl+A gives 0x01 and
            // Backspace gives 0x1C.
            Assert.Equal(expected, Assert.Single(Input.TextBuffer).Char);
        }

        [Fact]
        public void TypedSpaceComesOnlyFromTheKey()
        {
            // A space arrives both as a key and as text; the text one is dropped.
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Scancode.SDL_SCANCODE_SPACE);
            PushText(" é");
            PushKey(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Scancode.SDL_SCANCODE_SPACE);
            Frame();
            // Only entries that carry a character are kept. Without the drop, the key's space and
            // the text's space would give two spaces before "é".
            Assert.Equal(" é", new string(Input.TextBuffer.Where(k => k.IsCharacter).Select(k => k.Char).ToArray()));
        }

        [Fact]
        public void MouseButtonEventsChangeMouseState()
        {
            int fired = 0;
            Input.Bind(MouseButtons.Right, InputType.Down, e => fired++);

            PushMouse(SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN, SDL.SDL_BUTTON_RIGHT);
            // Only the right button changes; the left stays Up.
            Frame();
            Assert.Equal(ButtonState.Down, Input.Mouse.RightButton.State);
            Assert.Equal(ButtonState.Up, Input.Mouse.LeftButton.State);
            Assert.Equal(1, fired);

            PushMouse(SDL.SDL_EventType.SDL_MOUSEBUTTONUP, SDL.SDL_BUTTON_RIGHT);
            Frame();
            Assert.Equal(ButtonState.Up, Input.Mouse.RightButton.State);
            Assert.Equal(ButtonState.Down, Input.Mouse.RightButton.LastState);
            Assert.Equal(1, fired);
        }

        [Theory]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_C, "copied ✓")]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_X, "cut ✓")]
        public void CtrlCAndCtrlXCopyWhatTheHandlerGives(SDL.SDL_Scancode scancode, string expected)
        {
            // If the handler is never called, the clipboard still reads "before" and the assertion
            // fails.
            Clipboard.SetText("before", false);
            // Not plain ASCII, so the text must cross SDL's clipboard as UTF-8 both ways.
            copy = isCut => isCut ? "cut ✓" : "copied ✓";
            Input.OnCopy += copy;

            // The right Ctrl counts as Ctrl here, just as the left Ctrl does in the other
            // clipboard tests.
            PushKey(scancode, SDL.SDL_Keymod.KMOD_RCTRL);
            Frame();

            Assert.Equal(expected, Clipboard.Text);
        }

        [Theory]
        [InlineData(InputCategory.XboxOne, GamepadButtons.A, true)]
        [InlineData(InputCategory.XboxOne, GamepadButtons.Home, false)]  // no Xbox image for Home
        [InlineData(InputCategory.Switch, GamepadButtons.LStick, true)]
        [InlineData(InputCategory.PSVita, GamepadButtons.R, true)]
        public void GamepadButtonImages(InputCategory category, GamepadButtons button, bool exists)
        {
            Texture texture = InputHandler.GetTexture(game.Content, category, button);
            // GetTexture returns null, not an exception, for a button with no image in that
            // category.
            Assert.Equal(exists, texture != null);
        }

        [Fact]
        public void TheRButtonImageIsNotTheRTriggers()
        {
            Assert.NotSame(InputHandler.GetTexture(game.Content, InputCategory.PS4, GamepadButtons.RTrigger),
                InputHandler.GetTexture(game.Content, InputCategory.PS4, GamepadButtons.R));
        }

        [Fact]
        public void GetTextureGivesAnImageForAMappedKey()
        {
            Texture dark = InputHandler.GetTexture(game.Content, Key.Escape, KeyImageType.Dark);
            Texture light = InputHandler.GetTexture(game.Content, Key.Escape, KeyImageType.Light);

            Assert.NotNull(dark);
            Assert.NotNull(light);
            Assert.NotSame(dark, light);
            // Cached by the content manager.
            Assert.Same(dark, InputHandler.GetTexture(game.Content, Key.Escape, KeyImageType.Dark));
            // Only the Dark and Light image types are exercised; Blank throws.
            Assert.Throws<NotImplementedException>(() => InputHandler.GetTexture(game.Content, Key.Escape, KeyImageType.Blank));
        }

        /// <summary>
        /// Worked rows: in Circular, (0.2, 0.1) has length about 0.224, inside the deadzone, so
        /// both axes become 0. (1, 1) has length about 1.414, so normalising to 1 gives 0.707107 on
        /// each axis. Square treats each axis alone, so y 0.2 drops to 0 while x 0.5 is rescaled.
        /// Clamped limits each axis to the range -1 to 1, and Raw leaves both values as given.
        /// </summary>
        [Theory]
        [InlineData(DeadzoneProcessingStyle.Circular, 0.5, 0.0, 0.342510, 0.0)]
        [InlineData(DeadzoneProcessingStyle.Circular, 0.2, 0.1, 0.0, 0.0)]            // inside the deadzone
        [InlineData(DeadzoneProcessingStyle.Circular, 1.0, 1.0, 0.707107, 0.707107)]  // rescaled past 1, normalised
        [InlineData(DeadzoneProcessingStyle.Square, 0.5, 0.2, 0.342510, 0.0)]
        [InlineData(DeadzoneProcessingStyle.Square, -1.0, 1.0, -1.0, 1.0)]
        [InlineData(DeadzoneProcessingStyle.Clamped, 1.5, -2.0, 1.0, -1.0)]
        [InlineData(DeadzoneProcessingStyle.Raw, 1.5, 0.1, 1.5, 0.1)]
        public void DeadzoneStylesRewriteTheLeftStick(DeadzoneProcessingStyle style, double x, double y, double expectedX, double expectedY)
        {
            // Pads are only read while the window has focus; an unfocused window zeroes them.
            var focus = new SDL.SDL_Event();
            focus.type = SDL.SDL_EventType.SDL_WINDOWEVENT;
            focus.window.windowEvent = SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_GAINED;
            SDL.SDL_PushEvent(ref focus);
            // ProcessEvents handles the queued window event, so HasFocus is true before the frame
            // reads the pad.
            game.ProcessEvents();
            Assert.True(game.HasFocus);

            Input.SetDeadzoneProcessing(style);
            Gamepad pad = Input.Gamepad(0);
            // The axes are written straight onto pad 0, and the frame rewrites them in place with
            // the chosen style.
            pad.LeftX = x;
            pad.LeftY = y;
            Frame();

            Assert.Equal(style, Input.DeadzoneStyle);
            // Compared to 5 decimal places, which matches the precision of the expected values.
            Assert.Equal(expectedX, pad.LeftX, 5);
            Assert.Equal(expectedY, pad.LeftY, 5);
        }

        [Fact]
        public void CustomDeadzoneMustComeAsADelegate()
        {
            // Custom has no function to run, so choosing it by enum alone is refused.
            Assert.Throws<ArgumentException>(() => Input.SetDeadzoneProcessing(DeadzoneProcessingStyle.Custom));
            // The delegate overload takes both sticks and both triggers by ref and sets the style
            // to Custom.
            Input.SetDeadzoneProcessing((Gamepad g, ref double lx, ref double ly, ref double rx, ref double ry, ref double lt, ref double rt) => lx = 0.25);
            Assert.Equal(DeadzoneProcessingStyle.Custom, Input.DeadzoneStyle);
        }

        [Theory]
        [InlineData(Key.Escape, true, "Esc")]
        [InlineData(Key.Escape, false, "Escape")]
        [InlineData(Key.N5, true, "5")]
        [InlineData(Key.PauseBreak, true, "Pause")]
        [InlineData(Key.Q, true, "Q")]
        [InlineData(Key.Unknown, false, "Key 0")]
        [InlineData((Key)(KeyboardButton.ScanCodeBit | 104), true, "#104")]
        public void KeysHaveNames(Key key, bool shortened, string expected)
        {
            // Keys without a name give "Key" and their number, and scancode-only keys give "#" and
            // their scancode.
            Assert.Equal(expected, key.GetName(shortened, true));
        }
    }
}
