using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SDL2;
using Xunit;

namespace Brivizo.Tests
{
    /// <summary>
    /// Keyboard, mouse and gamepad state, binds, typed text, clipboard and key names, fed with real
    /// SDL events (SDL_PushEvent) and read back through the container's InputHandler as a game does.
    /// </summary>
    [Collection("GL")]
    public class InputTests : IDisposable
    {
        readonly GameContainer game;
        CopyCallback copy;

        InputHandler Input => game.Input;

        public InputTests(GLFixture gl)
        {
            game = gl.Game;
            // Whatever earlier tests left queued is drained, and the states settle.
            Frame();
            Frame();
            Input.TextBuffer.Clear();
        }

        public void Dispose()
        {
            foreach (IBind bind in Input.Binds.ToArray())
                Input.Unbind(bind);
            if (copy != null)
                Input.OnCopy -= copy;
            Input.SetDeadzoneProcessing(DeadzoneProcessingStyle.Circular);
            Input.Gamepad(0).ClearAxes();
            Input.TextBuffer.Clear();
        }

        static void PushKey(SDL.SDL_EventType type, SDL.SDL_Scancode code, SDL.SDL_Keymod mod = SDL.SDL_Keymod.KMOD_NONE)
        {
            var e = new SDL.SDL_Event();
            e.type = type;
            e.key.state = type == SDL.SDL_EventType.SDL_KEYDOWN ? SDL.SDL_PRESSED : SDL.SDL_RELEASED;
            e.key.keysym.scancode = code;
            e.key.keysym.sym = SDL.SDL_GetKeyFromScancode(code);
            e.key.keysym.mod = mod;
            Assert.Equal(1, SDL.SDL_PushEvent(ref e));
        }

        static unsafe void PushText(string text)
        {
            var e = new SDL.SDL_Event();
            e.type = SDL.SDL_EventType.SDL_TEXTINPUT;
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            for (int i = 0; i < bytes.Length; i++)
                e.text.text[i] = bytes[i];
            Assert.Equal(1, SDL.SDL_PushEvent(ref e));
        }

        static void PushMouse(SDL.SDL_EventType type, uint button)
        {
            var e = new SDL.SDL_Event();
            e.type = type;
            e.button.button = (byte)button;
            e.button.state = type == SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN ? SDL.SDL_PRESSED : SDL.SDL_RELEASED;
            Assert.Equal(1, SDL.SDL_PushEvent(ref e));
        }

        void Frame()
        {
            Input.ProcessInput(TimeSpan.Zero);
        }

        [Fact]
        public void KeyEventsChangeStateFireABindOnceAndLandTypedText()
        {
            int fired = 0;
            Input.Bind(Key.A, InputType.Down, e => fired++);

            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Scancode.SDL_SCANCODE_A);
            PushText("a");
            Frame();

            Assert.Equal(KeyState.Down, Input.GetKey(Key.A).State);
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
            Assert.Equal(KeyState.Down, Input.GetKey(Key.A).LastState);
            Assert.Equal(1, fired);
        }

        [Theory]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_A, (int)Key.A)]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_RSHIFT, (int)Key.Shift)]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_LSHIFT, (int)Key.Shift)]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_RCTRL, (int)Key.Control)]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_KP_ENTER, (int)Key.Enter)]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_NONUSBACKSLASH, (int)Key.Backslash)]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_KP_8, (int)Key.Numpad8)]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_F13, KeyboardButton.ScanCodeBit | 104)]
        public void ScancodesMapToKeys(SDL.SDL_Scancode scancode, int keyCode)
        {
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, scancode);
            Frame();
            Assert.Equal(KeyState.Down, Input.GetKey(keyCode).State);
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
            Input.Bind(Key.S, InputType.Down, e => fired.Add("Ctrl+S"), control: true);

            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Scancode.SDL_SCANCODE_LCTRL, SDL.SDL_Keymod.KMOD_LCTRL);
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Scancode.SDL_SCANCODE_S, SDL.SDL_Keymod.KMOD_LCTRL);
            Frame();
            Assert.Equal(new[] { "Ctrl+S" }, fired);

            PushKey(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Scancode.SDL_SCANCODE_S, SDL.SDL_Keymod.KMOD_LCTRL);
            PushKey(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Scancode.SDL_SCANCODE_LCTRL);
            Frame();
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Scancode.SDL_SCANCODE_S);
            Frame();
            Assert.Equal(new[] { "Ctrl+S", "S" }, fired);
            PushKey(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Scancode.SDL_SCANCODE_S);
            Frame();
        }

        [Theory]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_A, true, '\x01')]      // SelectAll
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_V, true, '\x16')]      // Paste
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_HOME, true, '\x86')]   // DocumentHome
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_BACKSPACE, false, '\x1C')]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_TAB, false, '\x09')]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_SPACE, false, ' ')]
        public void EditingKeysLandAsControlCodes(SDL.SDL_Scancode scancode, bool control, char expected)
        {
            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, scancode, control ? SDL.SDL_Keymod.KMOD_LCTRL : SDL.SDL_Keymod.KMOD_NONE);
            PushKey(SDL.SDL_EventType.SDL_KEYUP, scancode);
            Frame();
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
            Assert.Equal(" é", new string(Input.TextBuffer.Where(k => k.IsCharacter).Select(k => k.Char).ToArray()));
        }

        [Fact]
        public void MouseButtonEventsChangeMouseState()
        {
            int fired = 0;
            Input.Bind(MouseButtons.Right, InputType.Down, e => fired++);

            PushMouse(SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN, SDL.SDL_BUTTON_RIGHT);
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

        [Fact]
        public void ClipboardTextRoundTripsThroughSDL()
        {
            Clipboard.SetText("Brivizo clipboard ✓", false);
            Assert.Equal("Brivizo clipboard ✓", Clipboard.Text);
        }

        [Theory]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_C, "copied")]
        [InlineData(SDL.SDL_Scancode.SDL_SCANCODE_X, "cut")]
        public void CtrlCAndCtrlXCopyWhatTheHandlerGives(SDL.SDL_Scancode scancode, string expected)
        {
            Clipboard.SetText("before", false);
            copy = isCut => isCut ? "cut" : "copied";
            Input.OnCopy += copy;

            PushKey(SDL.SDL_EventType.SDL_KEYDOWN, scancode, SDL.SDL_Keymod.KMOD_RCTRL);
            PushKey(SDL.SDL_EventType.SDL_KEYUP, scancode);
            Frame();

            Assert.Equal(expected, Clipboard.Text);
        }

        [Theory]
        [InlineData(InputCategory.XboxOne, GamepadButtons.A, true)]
        [InlineData(InputCategory.Switch, GamepadButtons.LStick, true)]
        [InlineData(InputCategory.PS4, GamepadButtons.R, true)]
        [InlineData(InputCategory.XboxOne, GamepadButtons.Home, false)]  // no Xbox image for Home
        [InlineData(InputCategory.PSVita, GamepadButtons.LTrigger, false)]
        public void GamepadButtonImages(InputCategory category, GamepadButtons button, bool exists)
        {
            Texture texture = InputHandler.GetTexture(game.Content, category, button);
            Assert.Equal(exists, texture != null);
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
            Assert.Throws<NotImplementedException>(() => InputHandler.GetTexture(game.Content, Key.Escape, KeyImageType.Blank));
        }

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
            game.ProcessEvents();
            Assert.True(game.HasFocus);

            Input.SetDeadzoneProcessing(style);
            Gamepad pad = Input.Gamepad(0);
            pad.LeftX = x;
            pad.LeftY = y;
            Frame();

            Assert.Equal(style, Input.DeadzoneStyle);
            Assert.Equal(expectedX, pad.LeftX, 5);
            Assert.Equal(expectedY, pad.LeftY, 5);
        }

        [Fact]
        public void CustomDeadzoneMustComeAsADelegate()
        {
            Assert.Throws<ArgumentException>(() => Input.SetDeadzoneProcessing(DeadzoneProcessingStyle.Custom));
            Input.SetDeadzoneProcessing((Gamepad g, ref double lx, ref double ly, ref double rx, ref double ry, ref double lt, ref double rt) => lx = 0.25);
            Assert.Equal(DeadzoneProcessingStyle.Custom, Input.DeadzoneStyle);
        }

        [Theory]
        [InlineData(Key.Escape, true, "Esc")]
        [InlineData(Key.Escape, false, "Escape")]
        [InlineData(Key.Control, false, "Control")]
        [InlineData(Key.N5, true, "5")]
        [InlineData(Key.Numpad5, false, "Numpad 5")]
        [InlineData(Key.PauseBreak, true, "Pause")]
        [InlineData(Key.Q, true, "Q")]
        [InlineData(Key.Unknown, false, "Key 0")]
        [InlineData((Key)(KeyboardButton.ScanCodeBit | 104), true, "#104")]
        public void KeysHaveNames(Key key, bool shortened, string expected)
        {
            Assert.Equal(expected, key.GetName(shortened, true));
        }
    }
}
