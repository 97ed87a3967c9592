/*
 * Turns SDL keyboard, text, mouse-button and gamepad input into state on an InputHandler, and maps
 * key codes between SDL scancodes and the handler's Key values. RegisterEvents must run first: it
 * creates the FNAEvent queues that UpdateState drains on each call and that RemoveEvents disposes.
 * UpdateState passes key and text events to KeyDown, KeyUp and KeyPress, sets mouse button states,
 * reads the global mouse position and then calls PollGamepads. Key codes go one way through
 * CodeFromKey, which merges left/right and keypad variants into one flagged code, and back through
 * SdlScancodeFromKey. LocationalToActual chains SdlScancodeFromKey with SDL's layout lookup to
 * give the key a physical position produces on the current layout.
 */
using System;
using System.Collections.Generic;
using SDL2;
using System.Runtime.InteropServices;

namespace Brivizo
{
  class FNAInput : IInputProvider
  {
    InputHandler inputHandler;
    GameContainer container;
    /// <summary>
    /// Stays null until RegisterEvents runs; UpdateState and RemoveEvents dereference it, as they
    /// do keyEvent.
    /// </summary>
    FNAEvent mouseEvent;
    bool mouseWindowLock;
    FNAEvent keyEvent;
    /// <summary>
    /// Created on the first key-down and then Reset for every later one, so the same object goes to
    /// each TriggerKeyDown call and is overwritten by the next key.
    /// </summary>
    KeyInputEvent keyDownEvent;
    KeyInputEvent keyUpEvent;

    Mouse mouse => inputHandler.Mouse;

    /// <summary>
    /// The as cast gives null when the container's window is another type, and GameWindow is then
    /// null through the ?. operator.
    /// </summary>
    FNAWindow Window => container.Window as FNAWindow;
    Microsoft.Xna.Framework.GameWindow GameWindow => Window?.Window;

    /// <summary>
    /// Returns SDL's result: the number of mappings added from the file, or a negative value on
    /// error.
    /// </summary>
    public int AddGamepadMappingsFromFile(string file)
    {
      return SDL.SDL_GameControllerAddMappingsFromFile(file);
    }

    /// <summary>
    /// As HashSets, these keep each button byte or character only once, however often it arrives.
    /// </summary>
    HashSet<byte> wasButtonDown = new HashSet<byte>();
    HashSet<char> keyPresses = new HashSet<char>();
    public FNAInput(InputHandler inputHandler, GameContainer container)
    {
      this.inputHandler = inputHandler;
      this.container = container;
    }
    /// <summary>
    /// Each FNAEvent is built with the SDL event types it should collect, so key-down, key-up and
    /// text events share one queue and mouse-button events have another.
    /// </summary>
    public void RegisterEvents()
    {
      mouseEvent = new FNAEvent
      (
        SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN, SDL.SDL_EventType.SDL_MOUSEBUTTONUP
      );
      keyEvent = new FNAEvent
      (
        SDL.SDL_EventType.SDL_KEYDOWN,
        SDL.SDL_EventType.SDL_KEYUP,
        SDL.SDL_EventType.SDL_TEXTINPUT
      );
    }

    /// <summary>
    /// Throws a NullReferenceException if RegisterEvents has not run.
    /// </summary>
    public void RemoveEvents()
    {
      mouseEvent.Dispose();
      keyEvent.Dispose();
    }

    /// <summary>
    /// Drains the key and mouse events gathered since the last call into the real-time states,
    /// reads the mouse position in desktop coordinates and polls the gamepads.
    /// </summary>
    public unsafe void UpdateState()
    {
      // Key and text events are handled before the mouse buttons in each update, in the order the
      // FNAEvent enumeration yields them.
      foreach (FNAEvent.Event e in keyEvent)
      {
        var evt = e.Evt;
        if (evt.type == SDL.SDL_EventType.SDL_KEYDOWN)
          KeyDown(evt.key);
        else if (evt.type == SDL.SDL_EventType.SDL_KEYUP)
          KeyUp(evt.key);
        else
        {
          // The text is UTF-8, ending at the first zero byte.
          int length = 0;
          // The scan is capped at the buffer size, so text that fills the buffer with no zero byte
          // is still read within bounds. Bytes 'a','b',0 give length 2.
          while (length < SDL.SDL_TEXTINPUTEVENT_TEXT_SIZE && evt.text.text[length] != 0)
            length++;
          // The pointer overload of GetString is what needs the unsafe method. Multi-byte UTF-8
          // decodes to fewer chars: the two bytes of "é" become one KeyPress.
          foreach (char c in System.Text.Encoding.UTF8.GetString(evt.text.text, length))
            KeyPress(c);
        }
      }
      foreach (FNAEvent.Event e in mouseEvent)
      {
        var evt = e.Evt;
        // Only button-down and button-up events are queued, so anything that is not a down counts
        // as an up.
        var down = evt.type == SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN;
        if (down)
          MouseClick(evt.button.button);
        else
          MouseUp(evt.button.button);
        // ButtonFromIndex can return null for an SDL button index the Mouse does not model. Such
        // buttons still reach MouseClick or MouseUp above.
        var button = mouse.ButtonFromIndex(evt.button.button);
        if (button != null)
          button.RealTimeState = down ? ButtonState.Down : ButtonState.Up;
      }
      // Global coordinates are relative to the desktop, not the window.
      SDL.SDL_GetGlobalMouseState(out int x, out int y);
      mouse.RealTimeX = x;
      mouse.RealTimeY = y;
      PollGamepads();
    }

    /// <summary>
    /// Shifts a point by the window's left and top border sizes: (100, 50) with a left border of 1
    /// and a top border of 30 gives (101, 80). GameWindow must be non-null.
    /// </summary>
    Point GetMouseWindowOffset(int x, int y)
    {
      int oTop, oLeft, oBottom, oRight;
      SDL.SDL_GetWindowBordersSize(GameWindow.Handle, out oTop, out oLeft, out oBottom, out oRight);
      return new Point(x + oLeft, y + oTop);
    }
    
    /// <summary>
    /// Without focus, every pad's buttons and axes are zeroed and the state read below is skipped,
    /// so pads read as idle until focus returns. Slot GUID changes are checked whether or not the
    /// window has focus.
    /// </summary>
    void PollGamepads()
    {
      // Reset a lost focus gamepad
      if (!Window.HasFocus)
      {
        for (var i = 0; i < InputHandler.MaxGamepads; i++)
        {
          var gamepad = inputHandler.Gamepad(i);
          foreach (var b in gamepad.Buttons)
            gamepad[b.Type].RealTimeState = 0;
          gamepad.ClearAxes();
        }
      }
      for (var i = 0; i < InputHandler.MaxGamepads; i++)
      {
        // A slot whose GUID differs from the stored Gamepad's is treated as a new device, and the
        // Gamepad object in that slot is rebuilt.
        if (Microsoft.Xna.Framework.Input.GamePad.GetGUIDEXT((Microsoft.Xna.Framework.PlayerIndex)i) != inputHandler.Gamepads[i].Guid)
        {
          var gpGuid = Microsoft.Xna.Framework.Input.GamePad.GetGUIDEXT((Microsoft.Xna.Framework.PlayerIndex)i);
          // Any exception while reading or registering the name is swallowed, so the Gamepad is
          // still replaced and announced.
          try
          {
            string controlName = SDL.SDL_GameControllerNameForIndex(i);
            if (controlName == "XInput Controller")
              controlName = "XInput Gamepad";
            GamepadTypes.AddName(Platform.OS, gpGuid, controlName, false);
          }
          catch
          {

          }
          // Replacing the object resets all per-pad state except DisplayMappingWarning, which is
          // copied from the old instance. Listeners are told only after the slot holds the new
          // object.
          inputHandler.Gamepads[i] = new Gamepad(i, gpGuid)
          {
            DisplayMappingWarning = inputHandler.Gamepads[i].DisplayMappingWarning,
          };
          inputHandler.InvokeOnGamepadChanged(i);
          Console.WriteLine("Gamepad {0} connected: '{1}', detected as vendor '{2}', GUID '{3}'", i, inputHandler.Gamepads[i].Name, inputHandler.Gamepads[i].Vendor, inputHandler.Gamepads[i].Guid);
        }

        if (Window.HasFocus)
        {
          var gpState = Microsoft.Xna.Framework.Input.GamePad.GetState((Microsoft.Xna.Framework.PlayerIndex)i);
          if (gpState.IsConnected)
          {
            // Connected is written only when it changes, here and in the else branch below.
            if (!inputHandler.Gamepad(i).Connected)
              inputHandler.Gamepads[i].Connected = true;
            var gp = inputHandler.Gamepad(i);
            // Digital buttons become 1 when pressed and 0 otherwise.
            gp.A.RealTimeState = gpState.Buttons.A == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.B.RealTimeState = gpState.Buttons.B == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.X.RealTimeState = gpState.Buttons.X == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.Y.RealTimeState = gpState.Buttons.Y == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.L.RealTimeState = gpState.Buttons.LeftShoulder == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.R.RealTimeState = gpState.Buttons.RightShoulder == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.Select.RealTimeState = gpState.Buttons.Back == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.Start.RealTimeState = gpState.Buttons.Start == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.LStick.RealTimeState = gpState.Buttons.LeftStick == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.RStick.RealTimeState = gpState.Buttons.RightStick == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.Up.RealTimeState = gpState.DPad.Up == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.Down.RealTimeState = gpState.DPad.Down == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.Left.RealTimeState = gpState.DPad.Left == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.Right.RealTimeState = gpState.DPad.Right == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            gp.Home.RealTimeState = gpState.Buttons.BigButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? 1 : 0;
            // Triggers keep FNA's analog value from 0 to 1, so a half pull is stored as 0.5 rather
            // than rounded to a press. Stick axes below range from -1 to 1.
            gp.LTrigger.RealTimeState = gpState.Triggers.Left;
            gp.RTrigger.RealTimeState = gpState.Triggers.Right;
            gp.LeftX = gpState.ThumbSticks.Left.X;
            gp.LeftY = gpState.ThumbSticks.Left.Y;
            gp.RightX = gpState.ThumbSticks.Right.X;
            gp.RightY = gpState.ThumbSticks.Right.Y;
          }
          else if (inputHandler.Gamepad(i).Connected)
            inputHandler.Gamepads[i].Connected = false;
        }
      }
    }

    /// <summary>
    /// Spaces from text events are dropped here. A space still yields a KeyPress through KeyDown,
    /// which forwards a KeyPress for every key-down.
    /// </summary>
    private void KeyPress(char c)
    {
      if (c != ' ')
      {
        inputHandler.KeyPress(new KeyPress(0, Key.Unknown, c));
        keyPresses.Add(c);
      }
    }

    private void KeyDown(SDL.SDL_KeyboardEvent e)
    {
      var key = e.keysym.scancode;

      // CodeFromKey turns the physical scancode into the handler's key code, merging left/right
      // and keypad variants first.
      var k = inputHandler.GetKey(CodeFromKey(key));
      k.RealTimeState = KeyState.Down;

      keyDownEvent = keyDownEvent ?? new KeyInputEvent(k);
      // Reset comes before the trigger so the event carries this key and a fresh PreventDefault.
      keyDownEvent.Reset(k);

      inputHandler.TriggerKeyDown(keyDownEvent);

      var shouldPreventDefault = keyDownEvent.PreventDefault;

      // Control counts as held if either side's bit is set in the modifier mask.
      var leftCtrlPressed = ((int)e.keysym.mod & (int)SDL.SDL_Keymod.KMOD_LCTRL) != 0;
      var rightCtrlPressed = ((int)e.keysym.mod & (int)SDL.SDL_Keymod.KMOD_RCTRL) != 0;
      var kp = inputHandler.GetKeyPress(k, leftCtrlPressed || rightCtrlPressed);
      if (kp.IsCharacter)
      {
        // With Control held, C and X give the ASCII control codes 3 and 24. Copy runs first, and
        // the KeyPress is still forwarded afterwards.
        if (kp.Char == 3 || kp.Char == 24)
          Copy(kp);
      }
      
      inputHandler.KeyPress(kp);

      // Key.Any follows the latest key event only: a key-up clears it even while another key is
      // still held.
      k = inputHandler.GetKey(Key.Any);
      k.RealTimeState = KeyState.Down;
    }

    private void Copy(KeyPress kp)
    {
      // The flag is true only for code 24, which separates the X case from the C case.
      inputHandler.Copy(kp.Char == 24);
 
    }

    private void KeyUp(SDL.SDL_KeyboardEvent e)
    {
      var key = e.keysym.scancode;

      var k = inputHandler.GetKey(CodeFromKey(key));
      // Mirrors KeyDown without the KeyPress and copy handling.
      k.RealTimeState = KeyState.Up;

      keyUpEvent = keyUpEvent ?? new KeyInputEvent(k);
      keyUpEvent.Reset(k);

      inputHandler.TriggerKeyUp(keyUpEvent);

      var shouldPreventDefault = keyUpEvent.PreventDefault;

      k = inputHandler.GetKey(Key.Any);
      k.RealTimeState = KeyState.Up;
    }



    void MouseClick(byte button)
    {
      // Only records that the button went down; nothing in this class removes it.
      wasButtonDown.Add(button);
    }

    void MouseUp(byte button)
    {
      // Cleared on the release of any button, not only the one that was pressed.
      mouseWindowLock = false;
    }

    /// <summary>
    /// These flags sit in bits 23 and 22, above SDL's scancode range, and tag codes that
    /// CodeFromKey merged or could not match.
    /// </summary>
    const int ScancodeKeyFlag = 0x800000;
    const int UndefinedKeyFlag = 0x400000;

    /// <summary>
    /// A scancode that is already a defined Key value is returned as it is. Otherwise known
    /// variants collapse to one base scancode with ScancodeKeyFlag set, so RSHIFT returns LSHIFT |
    /// 0x800000, the same code LSHIFT would get. Any other scancode gets UndefinedKeyFlag.
    /// </summary>
    internal static int CodeFromKey(SDL.SDL_Scancode key)
    {
      var result = (int)key;
      if (InputHandler.IsKeyDefined(result))
        return result;
      switch (key)
      {
        case SDL.SDL_Scancode.SDL_SCANCODE_CLEAR
          : return SDL.SDL_GetPlatform() == "Windows" ? 93 : result;
        case SDL.SDL_Scancode.SDL_SCANCODE_BACKSPACE
            : case SDL.SDL_Scancode.SDL_SCANCODE_KP_BACKSPACE
            : return (int)SDL.SDL_Scancode.SDL_SCANCODE_BACKSPACE | ScancodeKeyFlag;
        case SDL.SDL_Scancode.SDL_SCANCODE_TAB
            : case SDL.SDL_Scancode.SDL_SCANCODE_KP_TAB
            : return (int)SDL.SDL_Scancode.SDL_SCANCODE_TAB | ScancodeKeyFlag;
        case SDL.SDL_Scancode.SDL_SCANCODE_RETURN
            : case SDL.SDL_Scancode.SDL_SCANCODE_KP_ENTER
            : case SDL.SDL_Scancode.SDL_SCANCODE_RETURN2
            : return (int)SDL.SDL_Scancode.SDL_SCANCODE_RETURN | ScancodeKeyFlag;
        case SDL.SDL_Scancode.SDL_SCANCODE_LSHIFT
            : case SDL.SDL_Scancode.SDL_SCANCODE_RSHIFT
            : return (int)SDL.SDL_Scancode.SDL_SCANCODE_LSHIFT | ScancodeKeyFlag;
        case SDL.SDL_Scancode.SDL_SCANCODE_LCTRL
            : case SDL.SDL_Scancode.SDL_SCANCODE_RCTRL
            : return (int)SDL.SDL_Scancode.SDL_SCANCODE_LCTRL | ScancodeKeyFlag;
        case SDL.SDL_Scancode.SDL_SCANCODE_LALT
            : case SDL.SDL_Scancode.SDL_SCANCODE_RALT
            : return (int)SDL.SDL_Scancode.SDL_SCANCODE_LALT | ScancodeKeyFlag;
        case SDL.SDL_Scancode.SDL_SCANCODE_SPACE
            : case SDL.SDL_Scancode.SDL_SCANCODE_KP_SPACE
            : return (int)SDL.SDL_Scancode.SDL_SCANCODE_SPACE | ScancodeKeyFlag;
        case SDL.SDL_Scancode.SDL_SCANCODE_BACKSLASH
            : case SDL.SDL_Scancode.SDL_SCANCODE_NONUSBACKSLASH
            : return (int)SDL.SDL_Scancode.SDL_SCANCODE_BACKSLASH | ScancodeKeyFlag;
        default
          : return result | UndefinedKeyFlag;
      }
    }
    /// <summary>
    /// Gives Mac names for four keys, with a short form when shortened is true. Any other key or
    /// platform returns null.
    /// </summary>
    public string GetKeyNameByPlatform(Key key, bool shortened)
    {
      if (SDL.SDL_GetPlatform() == "Mac OS X")
      {
        switch (key)
        {
          case Key.NumLock:
            return "Clear";
          case Key.LWin:
            return !shortened ? "Left Command" : "LCmd";
          case Key.RWin:
            return !shortened ? "Right Command" : "RCmd";
          case Key.Alt:
            return !shortened ? "Option" : "Alt";
        }
      }
      return null;
    }
    /// <summary>
    /// Maps layout-dependent SDL keycodes to Key values, with left/right and keypad variants
    /// sharing one Key. A keycode not listed here makes LocationalToActual return its input
    /// unchanged.
    /// </summary>
    static Dictionary<SDL.SDL_Keycode, Key> sdlKeycodeToKeyMapping = new Dictionary<SDL.SDL_Keycode, Key>()
    {
      {SDL.SDL_Keycode.SDLK_BACKSPACE, Key.Backspace},
      {SDL.SDL_Keycode.SDLK_KP_BACKSPACE, Key.Backspace},
      {SDL.SDL_Keycode.SDLK_TAB, Key.Tab},
      {SDL.SDL_Keycode.SDLK_KP_TAB, Key.Tab},
      {SDL.SDL_Keycode.SDLK_KP_ENTER, Key.Enter},
      {SDL.SDL_Keycode.SDLK_RETURN, Key.Enter},
      {SDL.SDL_Keycode.SDLK_RETURN2, Key.Enter},
      {SDL.SDL_Keycode.SDLK_LSHIFT, Key.Shift},
      {SDL.SDL_Keycode.SDLK_RSHIFT, Key.Shift},
      {SDL.SDL_Keycode.SDLK_LCTRL, Key.Control},
      {SDL.SDL_Keycode.SDLK_RCTRL, Key.Control},
      {SDL.SDL_Keycode.SDLK_LALT, Key.Alt},
      {SDL.SDL_Keycode.SDLK_RALT, Key.Alt},
      {SDL.SDL_Keycode.SDLK_PAUSE, Key.PauseBreak},
      {SDL.SDL_Keycode.SDLK_CAPSLOCK, Key.CapsLock},
      {SDL.SDL_Keycode.SDLK_ESCAPE, Key.Escape},
      {SDL.SDL_Keycode.SDLK_SPACE, Key.Space},
      {SDL.SDL_Keycode.SDLK_KP_SPACE, Key.Space},
      {SDL.SDL_Keycode.SDLK_PAGEUP, Key.PageUp},
      {SDL.SDL_Keycode.SDLK_PAGEDOWN, Key.PageDown},
      {SDL.SDL_Keycode.SDLK_END, Key.End},
      {SDL.SDL_Keycode.SDLK_HOME, Key.Home},
      {SDL.SDL_Keycode.SDLK_LEFT, Key.Left},
      {SDL.SDL_Keycode.SDLK_UP, Key.Up},
      {SDL.SDL_Keycode.SDLK_RIGHT, Key.Right},
      {SDL.SDL_Keycode.SDLK_DOWN, Key.Down},
      {SDL.SDL_Keycode.SDLK_INSERT, Key.Insert},
      {SDL.SDL_Keycode.SDLK_DELETE, Key.Delete},
      {SDL.SDL_Keycode.SDLK_0, Key.N0},
      {SDL.SDL_Keycode.SDLK_1, Key.N1},
      {SDL.SDL_Keycode.SDLK_2, Key.N2},
      {SDL.SDL_Keycode.SDLK_3, Key.N3},
      {SDL.SDL_Keycode.SDLK_4, Key.N4},
      {SDL.SDL_Keycode.SDLK_5, Key.N5},
      {SDL.SDL_Keycode.SDLK_6, Key.N6},
      {SDL.SDL_Keycode.SDLK_7, Key.N7},
      {SDL.SDL_Keycode.SDLK_8, Key.N8},
      {SDL.SDL_Keycode.SDLK_9, Key.N9},
      {SDL.SDL_Keycode.SDLK_MINUS, Key.Minus},
      {SDL.SDL_Keycode.SDLK_EQUALS, Key.Equals},
      {SDL.SDL_Keycode.SDLK_SEMICOLON, Key.Semicolon},
      {SDL.SDL_Keycode.SDLK_a, Key.A},
      {SDL.SDL_Keycode.SDLK_b, Key.B},
      {SDL.SDL_Keycode.SDLK_c, Key.C},
      {SDL.SDL_Keycode.SDLK_d, Key.D},
      {SDL.SDL_Keycode.SDLK_e, Key.E},
      {SDL.SDL_Keycode.SDLK_f, Key.F},
      {SDL.SDL_Keycode.SDLK_g, Key.G},
      {SDL.SDL_Keycode.SDLK_h, Key.H},
      {SDL.SDL_Keycode.SDLK_i, Key.I},
      {SDL.SDL_Keycode.SDLK_j, Key.J},
      {SDL.SDL_Keycode.SDLK_k, Key.K},
      {SDL.SDL_Keycode.SDLK_l, Key.L},
      {SDL.SDL_Keycode.SDLK_m, Key.M},
      {SDL.SDL_Keycode.SDLK_n, Key.N},
      {SDL.SDL_Keycode.SDLK_o, Key.O},
      {SDL.SDL_Keycode.SDLK_p, Key.P},
      {SDL.SDL_Keycode.SDLK_q, Key.Q},
      {SDL.SDL_Keycode.SDLK_r, Key.R},
      {SDL.SDL_Keycode.SDLK_s, Key.S},
      {SDL.SDL_Keycode.SDLK_t, Key.T},
      {SDL.SDL_Keycode.SDLK_u, Key.U},
      {SDL.SDL_Keycode.SDLK_v, Key.V},
      {SDL.SDL_Keycode.SDLK_w, Key.W},
      {SDL.SDL_Keycode.SDLK_x, Key.X},
      {SDL.SDL_Keycode.SDLK_y, Key.Y},
      {SDL.SDL_Keycode.SDLK_z, Key.Z},
      {SDL.SDL_Keycode.SDLK_LGUI, Key.LWin},
      {SDL.SDL_Keycode.SDLK_RGUI, Key.RWin},
      {SDL.SDL_Keycode.SDLK_APPLICATION, Key.Menu},
      {SDL.SDL_Keycode.SDLK_KP_0, Key.Numpad0},
      {SDL.SDL_Keycode.SDLK_KP_1, Key.Numpad1},
      {SDL.SDL_Keycode.SDLK_KP_2, Key.Numpad2},
      {SDL.SDL_Keycode.SDLK_KP_3, Key.Numpad3},
      {SDL.SDL_Keycode.SDLK_KP_4, Key.Numpad4},
      {SDL.SDL_Keycode.SDLK_KP_5, Key.Numpad5},
      {SDL.SDL_Keycode.SDLK_KP_6, Key.Numpad6},
      {SDL.SDL_Keycode.SDLK_KP_7, Key.Numpad7},
      {SDL.SDL_Keycode.SDLK_KP_8, Key.Numpad8},
      {SDL.SDL_Keycode.SDLK_KP_9, Key.Numpad9},
      {SDL.SDL_Keycode.SDLK_KP_MULTIPLY, Key.Multiply},
      {SDL.SDL_Keycode.SDLK_KP_PLUS, Key.Add},
      {SDL.SDL_Keycode.SDLK_KP_MINUS, Key.Subtract},
      {SDL.SDL_Keycode.SDLK_KP_PERIOD, Key.Decimal},
      {SDL.SDL_Keycode.SDLK_KP_DIVIDE, Key.Divide},
      {SDL.SDL_Keycode.SDLK_F1, Key.F1},
      {SDL.SDL_Keycode.SDLK_F2, Key.F2},
      {SDL.SDL_Keycode.SDLK_F3, Key.F3},
      {SDL.SDL_Keycode.SDLK_F4, Key.F4},
      {SDL.SDL_Keycode.SDLK_F5, Key.F5},
      {SDL.SDL_Keycode.SDLK_F6, Key.F6},
      {SDL.SDL_Keycode.SDLK_F7, Key.F7},
      {SDL.SDL_Keycode.SDLK_F8, Key.F8},
      {SDL.SDL_Keycode.SDLK_F9, Key.F9},
      {SDL.SDL_Keycode.SDLK_F10, Key.F10},
      {SDL.SDL_Keycode.SDLK_F11, Key.F11},
      {SDL.SDL_Keycode.SDLK_F12, Key.F12},
      {SDL.SDL_Keycode.SDLK_NUMLOCKCLEAR, Key.NumLock},
      {SDL.SDL_Keycode.SDLK_SCROLLLOCK, Key.ScrollLock},
      {SDL.SDL_Keycode.SDLK_COMMA, Key.Comma},
      {SDL.SDL_Keycode.SDLK_PERIOD, Key.Period},
      {SDL.SDL_Keycode.SDLK_SLASH, Key.Slash},
      {SDL.SDL_Keycode.SDLK_BACKQUOTE, Key.Tilde},
      {SDL.SDL_Keycode.SDLK_LEFTBRACKET, Key.LBracket},
      {SDL.SDL_Keycode.SDLK_RIGHTBRACKET, Key.RBracket},
      {SDL.SDL_Keycode.SDLK_BACKSLASH, Key.Backslash},
      {SDL.SDL_Keycode.SDLK_QUOTE, Key.Quote},
    };

    /// <summary>
    /// Goes from the key's physical scancode to the keycode SDL reports for the current layout. On
    /// a layout where the position of Key.Q types 'a', this returns Key.A.
    /// </summary>
    public Key LocationalToActual(Key key)
    {
      try
      {
        var sdlKeyCode = SDL.SDL_GetKeyFromScancode((SDL.SDL_Scancode)SdlScancodeFromKey(key));
        Key result;
        if (sdlKeycodeToKeyMapping.TryGetValue(sdlKeyCode, out result))
          return result;
      }
      catch(Exception e)
      {
        // Errors are logged and not rethrown, so the caller falls back to the original key.
        Console.WriteLine("Error in FNAInput.LocationalToActual: "+e.Message);
      }
      return key;
    }

    /// <summary>
    /// Works in reverse to CodeFromKey. Defined keys are cast directly, and the merged keys are
    /// remapped to their plain left-hand or main scancode. Key.Any and undefined codes skip the
    /// switch.
    /// </summary>
    internal static int SdlScancodeFromKey(Key key)
    {
      if (key != Key.Any && InputHandler.IsKeyDefined((int)key))
      {
        var scancode = (int)key;
        switch (key)
        {
          case Key.Backspace
            : scancode = (int)SDL.SDL_Scancode.SDL_SCANCODE_BACKSPACE;
            break;
          case Key.Tab
            : scancode = (int)SDL.SDL_Scancode.SDL_SCANCODE_TAB;
            break;
          case Key.Enter
            : scancode = (int)SDL.SDL_Scancode.SDL_SCANCODE_RETURN;
            break;
          case Key.Shift
            : scancode = (int)SDL.SDL_Scancode.SDL_SCANCODE_LSHIFT;
            break;
          case Key.Control
            : scancode = (int)SDL.SDL_Scancode.SDL_SCANCODE_LCTRL;
            break;
          case Key.Alt
            : scancode = (int)SDL.SDL_Scancode.SDL_SCANCODE_LALT;
            break;
          case Key.Space
            : scancode = (int)SDL.SDL_Scancode.SDL_SCANCODE_SPACE;
            break;
          case Key.Backslash
            : scancode = (int)SDL.SDL_Scancode.SDL_SCANCODE_BACKSLASH;
            break;
        }
        return scancode;
      }
      var code = (int)key;
      // Removes the tag added by CodeFromKey's default branch: a scancode s stored as s | 0x400000
      // comes back as s.
      code &= ~UndefinedKeyFlag;
      return code;
    }
  }
}
