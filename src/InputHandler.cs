/*
 * Turns keyboard, mouse, gamepad and text input into per-frame button states, registered callbacks
 * and typed characters, working from the RealTime values held in shared KeyboardButton,
 * MouseButton and Gamepad objects. Each ProcessInput call does four things in order. It copies
 * those values into State and LastState, scales the mouse into client coordinates and runs the
 * chosen deadzone function over the sticks and triggers. It then runs every registered bind with
 * the current modifier flags, and finally records the IME compositing flag for the next frame.
 * Binds live in one list in registration order; an equal bind replaces the stored one instead of
 * being added twice, and key binds keep their KeyboardButton's Bound flag in step. Static tables
 * map keys and gamepad buttons to embedded image type names, which are found by reflection, cached
 * and loaded through a ContentManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brivizo
{
    public class InputHandler : IDisposable
    {
        /// <summary>
        /// Raised here only through TriggerKeyDown; HasOnKeyDownSubscribers reports whether any
        /// handler is attached.
        /// </summary>
        public event KeyInputCallback OnKeyDown;

        public event KeyInputCallback OnKeyUp;

        /// <summary>
        /// A handler returns the text to put on the clipboard, or null to leave the clipboard
        /// alone; see Copy.
        /// </summary>
        public event CopyCallback OnCopy;

        /// <summary>
        /// Handlers receive the Gamepad object for the index passed to InvokeOnGamepadChanged.
        /// </summary>
        public event GamepadChangedCallback OnGamepadChanged;

        /// <summary>
        /// The constructor creates exactly this many pads, and UpdateState indexes gamepads from 0
        /// up to this count minus one on every frame.
        /// </summary>
        public const int MaxGamepads = 4;

        private GameContainer container;

        /// <summary>
        /// Filled lazily by GetKey, keyed by the integer key code, so each code maps to one shared
        /// KeyboardButton for the handler's lifetime.
        /// </summary>
        private Dictionary<int, KeyboardButton> keyStates;

        /// <summary>
        /// Binds of all devices in registration order; ProcessBinds runs them in this order.
        /// </summary>
        private List<IBind> binds;

        private Mouse mouse;

        /// <summary>
        /// Filled by the KeyPress methods; nothing in this class dequeues it, so readers drain it
        /// through TextBuffer.
        /// </summary>
        private Queue<KeyPress> textBuffer;

        /// <summary>
        /// Holds the IME compositing flag from the end of the previous ProcessInput; ProcessBinds
        /// passes this older value to every bind.
        /// </summary>
        private bool wasCompositing;

        private Brivizo.Ime.ImeState ime;

        public bool GlobalFocus { get; set; }

        public Dictionary<int, KeyboardButton> KeyStates => keyStates;

        private IInputProvider platformInput;

        private List<Gamepad> gamepads;

        private DeadzoneProcessingStyle deadzoneStyle;

        private DeadzoneProcessing deadzoneProcessor;

        private bool disposed;

        /// <summary>
        /// UpdateState reads gamepads[0] through gamepads[MaxGamepads - 1] on every frame, so a
        /// list set here must hold at least MaxGamepads pads or indexing throws.
        /// </summary>
        internal List<Gamepad> Gamepads
        {
            get { return gamepads; }
            set { gamepads = value; }
        }

        public DeadzoneProcessing DeadzoneProcessor => deadzoneProcessor;

        public DeadzoneProcessingStyle DeadzoneStyle => deadzoneStyle;

        public Mouse Mouse => mouse;

        public Queue<KeyPress> TextBuffer => textBuffer;

        public List<IBind> Binds => binds;

        public Brivizo.Ime.ImeState Ime => ime;

        public bool WasCompositing => wasCompositing;

        public bool HasOnKeyDownSubscribers => OnKeyDown != null;

        public bool HasOnKeyUpSubscribers => OnKeyUp != null;

        /// <summary>
        /// When true, ProcessInput passes false for shift, control and alt to every bind. KeyStates
        /// and the TextBuffer are not affected.
        /// </summary>
        public bool DisableModifierKeys { get; set; }

        /// <summary>
        /// Filled once in the static constructor from every value of the Key enum; read by
        /// IsKeyDefined.
        /// </summary>
        private static HashSet<Key> validKeyValues;

        /// <summary>
        /// The provider is created first, before any collection exists, and events are registered
        /// last, once keyStates, binds, the mouse, the four pads and the deadzone function are all
        /// in place.
        /// </summary>
        public InputHandler(GameContainer container)
        {
            this.container = container;
            CreateProvider();
            ime = container.Ime;
            keyStates = new Dictionary<int, KeyboardButton>();
            binds = new List<IBind>();
            mouse = new Mouse();
            textBuffer = new Queue<KeyPress>();
            gamepads = new List<Gamepad>();
            for (int c = 0; c < MaxGamepads; ++c)
                gamepads.Add(new Gamepad(c, string.Empty));
            // Circular is the default style, so sticks get the circular deadzone and triggers get
            // clamped to 0..1 until a caller changes it.
            SetDeadzoneProcessing(DeadzoneProcessingStyle.Circular);
            GlobalFocus = true;
            RegisterEvents();
        }

        /// <summary>
        /// KeyExtensions.PlatformInputProvider is static, so each new InputHandler replaces the
        /// provider set by the one built before it.
        /// </summary>
        private void CreateProvider()
        {
            platformInput = new FNAInput(this, container);
            KeyExtensions.PlatformInputProvider = platformInput;
        }

        public int AddGamepadMappingsFromFile(string file)
        {
            return platformInput.AddGamepadMappingsFromFile(file);
        }

        internal void Copy(bool isCut)
        {
            // The event is copied to a local before the null check, so the value checked is the
            // same value that is invoked. With several subscribers, a multicast delegate returns
            // the result of the last one only, so that handler alone decides the clipboard text.
            var onCopy = OnCopy;
            if (onCopy != null)
            {
                var text = onCopy(isCut);
                // null = do nothing
                // anything else = set as clipboard text
                if (text != null)
                {
                    Clipboard.SetText(text, true);
                }
            }
        }

        /// <summary>
        /// Can be used to trigger a keyup event. Note that this is invoked before everything
        /// else, and instead of modifying fields it uses InputEvents that allow you to
        /// handle prevention once via Handled.
        /// </summary>
        /// <param name="e"></param>
        public void TriggerKeyUp(KeyInputEvent e)
        {
            OnKeyUp?.Invoke(e);
        }

        /// <summary>
        /// Can be used to trigger a keydown event. Note that this is invoked before everything
        /// else, and instead of modifying fields it uses InputEvents that allow you to
        /// handle prevention once via Handled.
        /// </summary>
        /// <param name="e"></param>
        public void TriggerKeyDown(KeyInputEvent e)
        {
            // The null-conditional skips the call when nothing is subscribed; no key state is
            // changed here.
            OnKeyDown?.Invoke(e);
        }

        protected void RegisterEvents()
        {
            platformInput.RegisterEvents();
        }

        protected void RemoveEvents()
        {
            platformInput.RemoveEvents();
        }

        /// <summary>
        /// Adds to the end of textBuffer, so characters are read back in the order they were typed.
        /// </summary>
        public void KeyPress(KeyPress chr)
        {
            textBuffer.Enqueue(chr);
        }

        /// <summary>
        /// The order matters. States are copied before binds run so binds see this frame's State
        /// and LastState. SetImeState runs after the binds, so during this frame's binds
        /// WasCompositing still describes the previous frame.
        /// </summary>
        public void ProcessInput(TimeSpan gameTime, int mode = -1)
        {
            UpdateState(mode, out bool shift, out bool control, out bool alt);

            // Clearing happens after UpdateState computed the flags from real key states, so only
            // what the binds see is changed.
            if (DisableModifierKeys)
                shift = control = alt = false;

            ProcessBinds(gameTime, mode, shift, control, alt);

            SetImeState();
        }

        /// <summary>
        /// Ignores gameTime and forwards to the overload that takes only mode.
        /// </summary>
        [Obsolete("Use the one without gameTime argument")]
        public virtual void UpdateState(TimeSpan gameTime, int mode, out bool shift, out bool control, out bool alt)
        {
            UpdateState(mode, out shift, out control, out alt);
        }

        /// <summary>
        /// The mode argument is not read in this method. The provider's UpdateState runs before any
        /// copy below, so the copies read whatever it left in the RealTime fields.
        /// </summary>
        public virtual void UpdateState(int mode, out bool shift, out bool control, out bool alt)
        {
            platformInput.UpdateState();

            // Mouse

            mouse.LastX = mouse.X;
            mouse.LastY = mouse.Y;

            var cr = container.ClientRect;
            // Converts the window-space position into client coordinates and then into game units.
            // For example, RealTimeX 150, a client rect left edge of 50 and MouseScaleX 0.5 give
            // (150 - 50) * 0.5 = 50, which Floor keeps as 50.
            mouse.X = Calc.Floor((mouse.RealTimeX - cr.Left) * container.MouseScaleX);
            mouse.Y = Calc.Floor((mouse.RealTimeY - cr.Top) * container.MouseScaleY);
            // InFrame is tested on the scaled, floored values computed just above, not on the raw
            // position.
            mouse.InFrame = Brivizo.Mouse.IsInFrame(mouse.X, mouse.Y, container);

            // Keyboard
            foreach (KeyboardButton key in keyStates.Values)
            {
                // Only keys already in keyStates are shifted here. A key first requested through
                // GetKey later in the frame keeps its initial states until the next call.
                key.LastState = key.State;
                key.State = key.RealTimeState;
            }
            // The five mouse buttons get the same LastState then State shift as the keys, written
            // out one by one because Mouse holds them as separate fields.
            mouse.LeftButton.LastState = mouse.LeftButton.State;
            mouse.LeftButton.State = mouse.LeftButton.RealTimeState;
            mouse.MiddleButton.LastState = mouse.MiddleButton.State;
            mouse.MiddleButton.State = mouse.MiddleButton.RealTimeState;
            mouse.RightButton.LastState = mouse.RightButton.State;
            mouse.RightButton.State = mouse.RightButton.RealTimeState;
            mouse.Button4.LastState = mouse.Button4.State;
            mouse.Button4.State = mouse.Button4.RealTimeState;
            mouse.Button5.LastState = mouse.Button5.State;
            mouse.Button5.State = mouse.Button5.RealTimeState;

            // If a modifier key is not yet in keyStates, GetKey creates it here, after the copy
            // loop, so that first call reads the new button's initial State.
            shift = GetKey(Key.Shift).State == KeyState.Down;
            control = GetKey(Key.Control).State == KeyState.Down;
            alt = GetKey(Key.Alt).State == KeyState.Down;

            for (int i = 0; i < MaxGamepads; ++i)
            {
                Gamepad gamepad = gamepads[i];

                // The Any button is rebuilt every frame: its real-time value is reset to 0 and set
                // to 1 below if any other button counts as pressed, then shifted like the rest.
                gamepad[GamepadButtons.Any].RealTimeState = 0;

                foreach (GamepadButton button in gamepad.Buttons)
                {
                    // Any is skipped in the loop so that its State is shifted exactly once, after
                    // all other buttons have been looked at.
                    if (button.Type == GamepadButtons.Any)
                        continue; // dont need to do this for 'any' button, we already handle that above
                    button.LastState = button.State;
                    button.State = button.RealTimeState;
                    // IsPressed is checked after State has been refreshed, so Any reflects this
                    // frame's button states.
                    if (button.IsPressed)
                        gamepad[GamepadButtons.Any].RealTimeState = 1;
                }

                gamepad[GamepadButtons.Any].LastState = gamepad[GamepadButtons.Any].State;
                gamepad[GamepadButtons.Any].State = gamepad[GamepadButtons.Any].RealTimeState;

                // Axes and trigger values go into locals because the deadzone delegate takes them
                // by ref; they are written back to the pad after it runs.
                double leftX = gamepad.LeftX;
                double leftY = gamepad.LeftY;
                double rightX = gamepad.RightX;
                double rightY = gamepad.RightY;
                double leftTrigger = gamepad.LTrigger.State;
                double rightTrigger = gamepad.RTrigger.State;

                // In Raw style the processor is null, the call is skipped, and the write-back
                // below stores the values unchanged.
                deadzoneProcessor?.Invoke(gamepad, ref leftX, ref leftY, ref rightX, ref rightY, ref leftTrigger, ref rightTrigger);

                gamepad.LeftX = leftX;
                gamepad.LeftY = leftY;
                gamepad.RightX = rightX;
                gamepad.RightY = rightY;
                gamepad.LTrigger.State = leftTrigger;
                gamepad.RTrigger.State = rightTrigger;
            }
        }

        /// <summary>
        /// Modifier flags are cleared for all binds when any KeyBind is bound to that modifier key
        /// itself. For example, if one bind exists on Key.Shift, every bind, not only that one, is
        /// processed with shift false even while Shift is held. The first loop only finds which
        /// modifier keys are bound; the second runs every bind in list order with those flags and
        /// the previous frame's compositing flag.
        /// </summary>
        public virtual void ProcessBinds(TimeSpan gameTime, int mode, bool shift, bool control, bool alt)
        {
            // Check for modifier keys (modifier key shouldn't be true when status key is true)
            bool shiftKey = false, ctrlKey = false, altKey = false;
            foreach (IBind b in binds)
            {
                // Only KeyBind entries are checked; mouse and gamepad binds never suppress a
                // modifier.
                if (b is KeyBind k)
                {
                    if (k.PhysicalKey == Key.Shift)
                        shiftKey = true;
                    else if (k.PhysicalKey == Key.Control)
                        ctrlKey = true;
                    else if (k.PhysicalKey == Key.Alt)
                        altKey = true;
                }
            }

            // Process binds
            foreach (IBind b in binds)
                b.Process(mouse, gameTime, mode, shift && !shiftKey, control && !ctrlKey, alt && !altKey, wasCompositing);
        }

        /// <summary>
        /// Compositing only counts while the IME is also enabled; either flag being false gives
        /// false.
        /// </summary>
        public virtual void SetImeState()
        {
            wasCompositing = ime.Compositing && ime.Enabled;
        }

        public void Bind(GamepadButtons button, InputType type, InputCallback callback, Enum info, int playerIndex = -1, int mode = -1)
        {
            // A null info becomes -1, the same value the int overloads use by default; otherwise
            // the enum goes through ToInt32.
            int infoId = -1;
            if (info != null)
                infoId = info.ToInt32();
            Bind(button, type, callback, playerIndex, infoId, mode);
        }

        public void Bind(GamepadButtons button, InputType type, InputCallback callback, int playerIndex = -1, int info = -1, int mode = -1)
        {
            // Passes the Gamepad(int) method itself rather than a pad, together with playerIndex,
            // so the bind is not tied to a Gamepad object taken at this point.
            Bind(new GamepadBind(Gamepad, button, type, callback, playerIndex, info, mode));
        }

        /// <summary>
        /// Contains and IndexOf use the bind type's own equality, so an equal bind already in the
        /// list is removed through Unbind and the new one goes to the end of the list.
        /// </summary>
        protected void Bind(GamepadBind bind)
        {
            // Making sure that the same callback won't be registered several times
            if (binds.Contains(bind))
                Unbind(binds[binds.IndexOf(bind)]);
            binds.Add(bind);
        }

        public void Unbind(GamepadButtons button, InputType type, InputCallback callback, Enum info, int playerIndex = -1, int mode = -1)
        {
            int infoId = -1;
            if (info != null)
                infoId = info.ToInt32();
            Unbind(button, type, callback, playerIndex, infoId, mode);
        }

        public void Unbind(GamepadButtons button, InputType type, InputCallback callback, int playerIndex = -1, int info = -1, int mode = -1)
        {
            // A new bind is built only to match against stored ones by equality; Unbind removes
            // the first equal entry, if any.
            Unbind(new GamepadBind(Gamepad, button, type, callback, playerIndex, info, mode));
        }

        public void Bind(MouseButtons button, InputType type, InputCallback callback, Enum info, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            int infoId = -1;
            if (info != null)
                infoId = info.ToInt32();
            Bind(button, type, callback, infoId, mode, shift, control, alt);
        }

        public void Bind(MouseButtons button, InputType type, InputCallback callback, int info = -1, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            // GetButton returns null for a value it does not handle, and that null is passed
            // straight into the MouseBind.
            Bind(new MouseBind(GetButton(button), button, type, callback, info, mode, shift, control, alt));
        }

        /// <summary>
        /// Same replace-then-append rule as for gamepad binds, so a re-registered bind moves to the
        /// end of the processing order.
        /// </summary>
        protected void Bind(MouseBind bind)
        {
            // Making sure that the same callback won't be registered several times
            if (binds.Contains(bind))
                Unbind(binds[binds.IndexOf(bind)]);
            binds.Add(bind);
        }

        public void Unbind(MouseButtons button, InputType type, InputCallback callback, Enum info, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            int infoId = -1;
            if (info != null)
                infoId = info.ToInt32();
            Unbind(button, type, callback, infoId, mode, shift, control, alt);
        }

        public void Unbind(MouseButtons button, InputType type, InputCallback callback, int info = -1, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            Unbind(new MouseBind(GetButton(button), button, type, callback, info, mode, shift, control, alt));
        }

        public void Bind(Key key, InputType type, InputCallback callback, Enum info, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            int infoId = -1;
            if (info != null)
                infoId = info.ToInt32();

            // The Key value is cast to its integer code so that Key and raw-code binds share one
            // path and one keyStates entry.
            int keyCode = (int)key;
            Bind(keyCode, type, callback, infoId, mode, shift, control, alt);
        }

        public void Bind(int keyCode, InputType type, InputCallback callback, Enum info, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            int infoId = -1;
            if (info != null)
                infoId = info.ToInt32();
            Bind(keyCode, type, callback, infoId, mode, shift, control, alt);
        }

        public void Bind(Key key, InputType type, InputCallback callback, int info = -1, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            int keyCode = (int)key;
            Bind(keyCode, type, callback, info, mode, shift, control, alt);
        }

        public void Bind(int keyCode, InputType type, InputCallback callback, int info = -1, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            // GetKey creates and stores the KeyboardButton if this code has none yet, so binding a
            // key also adds it to keyStates and to UpdateState's copy loop.
            Bind(new KeyBind(GetKey(keyCode), keyCode, type, callback, info, mode, shift, control, alt));
        }

        /// <summary>
        /// Bound is set after the possible Unbind, because Unbind may have just set it to false
        /// when the replaced bind was the only one for this key.
        /// </summary>
        protected void Bind(KeyBind bind)
        {
            // Making sure that the same callback won't be registered several times
            if (binds.Contains(bind))
                Unbind(binds[binds.IndexOf(bind)]);
            binds.Add(bind);
            bind.Key.Bound = true;
        }

        public void Unbind(Key key, InputType type, InputCallback callback, Enum info, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            int infoId = -1;
            if (info != null)
                infoId = info.ToInt32();

            int keyCode = (int)key;
            Unbind(keyCode, type, callback, infoId, mode, shift, control, alt);
        }

        public void Unbind(int keyCode, InputType type, InputCallback callback, Enum info, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            int infoId = -1;
            if (info != null)
                infoId = info.ToInt32();
            Unbind(keyCode, type, callback, infoId, mode, shift, control, alt);
        }

        public void Unbind(Key key, InputType type, InputCallback callback, int info = -1, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            int keyCode = (int)key;
            Unbind(keyCode, type, callback, info, mode, shift, control, alt);
        }

        public void Unbind(int keyCode, InputType type, InputCallback callback, int info = -1, int mode = -1, bool shift = false, bool control = false, bool alt = false)
        {
            // GetKey returns the cached KeyboardButton for the code, so the Key on this throwaway
            // bind is the same object as the one on the stored bind, and Unbind can update Bound
            // on it.
            Unbind(new KeyBind(GetKey(keyCode), keyCode, type, callback, info, mode, shift, control, alt));
        }

        /// <summary>
        /// Nothing happens when no equal bind is stored. Only the first equal entry is removed, and
        /// for key binds the key's Bound flag is then recomputed from the binds that remain.
        /// </summary>
        public void Unbind(IBind bind)
        {
            if (binds.Remove(bind))
            {
                if (bind is KeyBind kbind)
                {
                    // Making sure that the key is still being used
                    bool keyUsed = false;
                    foreach (IBind b in binds)
                    {
                        // The cast to KeyBind relies on every bind reporting InputDevice.Keyboard
                        // being a KeyBind.
                        if (b.Device == InputDevice.Keyboard && ((KeyBind)b).KeyCode == kbind.KeyCode)
                        {
                            keyUsed = true;
                            break;
                        }
                    }
                    // Bound stays true while another key bind uses the same code, for example a
                    // second callback or a different InputType on that key.
                    kbind.Key.Bound = keyUsed;
                }
            }
        }

        public KeyboardButton GetKey(Key key)
        {
            return GetKey((int)key);
        }

        /// <summary>
        /// Never returns null: an unknown code gets a new KeyboardButton that is stored, so later
        /// calls with the same code return the same instance.
        /// </summary>
        public KeyboardButton GetKey(int keyCode)
        {
            if (keyStates.TryGetValue(keyCode, out KeyboardButton state))
                return state;
            state = new KeyboardButton(keyCode);
            keyStates[keyCode] = state;
            return state;
        }

        /// <summary>
        /// Maps the enum to the Mouse object's own button fields, so binds and UpdateState work on
        /// the same instances.
        /// </summary>
        public MouseButton GetButton(MouseButtons type)
        {
            switch (type)
            {
                case MouseButtons.Left:
                    return mouse.LeftButton;
                case MouseButtons.Middle:
                    return mouse.MiddleButton;
                case MouseButtons.Right:
                    return mouse.RightButton;
                case MouseButtons.Button4:
                    return mouse.Button4;
                case MouseButtons.Button5:
                    return mouse.Button5;
            }
            // Reached for any MouseButtons value not listed above.
            return null;
        }

        /// <summary>
        /// The event is copied to a local before the null check. Gamepad(index) throws
        /// ArgumentOutOfRangeException for an index outside the list, but only when a handler is
        /// attached.
        /// </summary>
        internal void InvokeOnGamepadChanged(int index)
        {
            var callback = OnGamepadChanged;
            if (callback != null)
                callback(Gamepad(index));
        }

        /// <summary>
        /// Picks one of the built-in functions by style. Custom is rejected because it needs a
        /// delegate; use the delegate overload for that. Values outside the listed styles throw as
        /// well.
        /// </summary>
        public void SetDeadzoneProcessing(DeadzoneProcessingStyle style)
        {
            switch (style)
            {
                case DeadzoneProcessingStyle.Custom:
                    throw new ArgumentException("Called SetDeadzoneProcessing with DeadzoneProcessingStyle.Custom instead of supplying a DeadzoneProcessing delegate.", nameof(style));
                case DeadzoneProcessingStyle.Raw:
                    // Raw stores a null processor, so UpdateState writes back the values it read
                    // without changing them.
                    SetDeadzoneProcessing(style, del: null);
                    break;
                case DeadzoneProcessingStyle.Clamped:
                    SetDeadzoneProcessing(style, DeadzoneClamp);
                    break;
                case DeadzoneProcessingStyle.Circular:
                    SetDeadzoneProcessing(style, DeadzoneCircular);
                    break;
                case DeadzoneProcessingStyle.Square:
                    SetDeadzoneProcessing(style, DeadzoneSquare);
                    break;
                default:
                    throw new ArgumentException($"Unknown DeadzoneProcessingStyle '{style.GetName<DeadzoneProcessingStyle>()}' in InputHandler.SetDeadzoneProcessing.", nameof(style));
            }
        }

        public void SetDeadzoneProcessing(DeadzoneProcessing del)
        {
            // A custom delegate always records the Custom style; passing null here leaves Custom
            // as the style with no processing, which behaves like Raw.
            SetDeadzoneProcessing(DeadzoneProcessingStyle.Custom, del);
        }

        /// <summary>
        /// Style and delegate are stored together so DeadzoneStyle and DeadzoneProcessor stay in
        /// step.
        /// </summary>
        private void SetDeadzoneProcessing(DeadzoneProcessingStyle style, DeadzoneProcessing del)
        {
            deadzoneStyle = style;
            deadzoneProcessor = del;
        }

        /// <summary>
        /// No deadzone is removed here, only ranges are limited: sticks to -1..1 and triggers to
        /// 0..1. For example, leftX 1.2 becomes 1 and a trigger of -0.1 becomes 0. The gamepad
        /// argument is not read.
        /// </summary>
        private void DeadzoneClamp(Gamepad gamepad, ref double leftX, ref double leftY, ref double rightX, ref double rightY, ref double leftTrigger, ref double rightTrigger)
        {
            leftX = Calc.Clamp(leftX, -1, 1);
            leftY = Calc.Clamp(leftY, -1, 1);
            rightX = Calc.Clamp(rightX, -1, 1);
            rightY = Calc.Clamp(rightY, -1, 1);
            leftTrigger = Calc.Clamp(leftTrigger, 0, 1);
            rightTrigger = Calc.Clamp(rightTrigger, 0, 1);
            return;
        }

        /// <summary>
        /// Each stick is treated as a 2D vector, so the dead region is a circle and the direction
        /// of the stick is kept when its length is rescaled.
        /// </summary>
        private void DeadzoneCircular(Gamepad gamepad, ref double leftX, ref double leftY, ref double rightX, ref double rightY, ref double leftTrigger, ref double rightTrigger)
        {
            Vector2 left = new Vector2(leftX, leftY);
            Vector2 right = new Vector2(rightX, rightY);

            const double LStickDeadzone = Brivizo.Gamepad.DefaultLeftDeadZone;
            left = ExcludeCircularDeadZone(left, LStickDeadzone);
            // After rescaling, a vector longer than 1 is cut back to length 1; shorter vectors
            // keep their length.
            if (left.LengthSquared() > 1.0)
                left.Normalize();

            const double RStickDeadZone = Brivizo.Gamepad.DefaultRightDeadZone;
            right = ExcludeCircularDeadZone(right, RStickDeadZone);
            if (right.LengthSquared() > 1.0)
                right.Normalize();

            leftX = left.X;
            leftY = left.Y;
            rightX = right.X;
            rightY = right.Y;

            // Triggers get no deadzone here, only the 0..1 clamp.
            leftTrigger = Calc.Clamp(leftTrigger, 0, 1);
            rightTrigger = Calc.Clamp(rightTrigger, 0, 1);
        }

        /// <summary>
        /// Each axis loses its deadzone on its own, so the dead region is a square and diagonals
        /// are not rescaled as one vector. DeadzoneClamp then limits every value. For example, with
        /// a deadzone of 0.25, an axis value of 1.1 becomes (1.1 - 0.25) / 0.75 ≈ 1.13, which the
        /// clamp cuts to 1.
        /// </summary>
        private void DeadzoneSquare(Gamepad gamepad, ref double leftX, ref double leftY, ref double rightX, ref double rightY, ref double leftTrigger, ref double rightTrigger)
        {
            const double LStickDeadzone = Brivizo.Gamepad.DefaultLeftDeadZone;
            leftX = ExcludeAxisDeadzone(leftX, LStickDeadzone);
            leftY = ExcludeAxisDeadzone(leftY, LStickDeadzone);

            const double RStickDeadZone = Brivizo.Gamepad.DefaultRightDeadZone;
            rightX = ExcludeAxisDeadzone(rightX, RStickDeadZone);
            rightY = ExcludeAxisDeadzone(rightY, RStickDeadZone);

            // Triggers get clamped like above
            DeadzoneClamp(gamepad, ref leftX, ref leftY, ref rightX, ref rightY, ref leftTrigger, ref rightTrigger);
        }

        /// <summary>
        /// A vector of length deadZone or less becomes zero. A longer one keeps its direction and
        /// has its length remapped from deadZone..1 to 0..1. For example, with deadZone 0.25,
        /// (0.375, 0.5) has length 0.625, the scaling factor is (0.625 - 0.25) / 0.75 = 0.5, and
        /// the vector is multiplied by 0.5 / 0.625 = 0.8, giving (0.3, 0.4) with length 0.5.
        /// </summary>
        private static Vector2 ExcludeCircularDeadZone(Vector2 value, double deadZone)
        {
            double magnitude = value.Length();
            if (magnitude <= deadZone)
                return Vector2.Zero;

            // Dividing by magnitude afterwards turns the vector into a unit direction times the
            // new length. Magnitude is above deadZone at this point, so it is not zero when the
            // deadzone is zero or larger.
            double scalingFactor = (magnitude - deadZone) / (1f - deadZone);
            return value * (scalingFactor / magnitude);
        }

        /// <summary>
        /// Works on one axis alone, so a stick pushed straight along one axis ignores the other
        /// axis's small drift.
        /// </summary>
        private double ExcludeAxisDeadzone(double value, double deadzone)
        {
            if (value < -deadzone)
                // Range -1 to -deadzone becomes -1 to 0
                value += deadzone;
            else if (value > deadzone)
                // Range deadzone to 1 becomes 0 to 1
                value -= deadzone;
            else
                // Range -deadzone to deadzone becomes 0
                return 0;

            // Determined by taking: range / (1 - deadzone)
            // e.g. (-1 - -0.25) / (1 - 0.25) = -1
            // e.g. (-0.25 - -0.25) / (1 - 0.25) = 0
            // e.g. (0.25 - 0.25) / (1 - 0.25) = 0
            // e.g. (1 - 0.25) / (1 - 0.25) = 1
            return value / (1 - deadzone);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a negative index or one at or past the list's
        /// size, instead of returning null.
        /// </summary>
        public Gamepad Gamepad(int gamepadIndex)
        {
            if (gamepadIndex < 0 || gamepadIndex >= gamepads.Count)
                throw new ArgumentOutOfRangeException(nameof(gamepadIndex));
            return gamepads[gamepadIndex];
        }

        #region IDisposable Support

        /// <summary>
        /// SuppressFinalize is called because the finalizer would only repeat the Dispose(false)
        /// step.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. Provider events are removed only on the
        /// disposing path, so the finalizer path does not touch the provider.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    RemoveEvents();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called; with disposing false it just sets the flag.
        /// </summary>
        ~InputHandler()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// The int is cast to Key and looked up, so a code that matches no named Key value returns
        /// false even though the cast itself succeeds.
        /// </summary>
        public static bool IsKeyDefined(int keyCode)
        {
            return validKeyValues.Contains((Key)keyCode);
        }

        /// <summary>
        /// Fills the image-name tables and validKeyValues once, before the first use of the class.
        /// </summary>
        static InputHandler()
        {
            // Escaped braces in the interpolated strings leave a literal {0} in each name;
            // GetTexture(ContentManager, Key, KeyImageType) fills it with Black or White through
            // string.Format. Some keys share an image, such as Decimal with Delete and the numpad
            // digits with the navigation keys.
            keyImages = new Dictionary<Key, string>{
                {Key.N0, $"Base64Images.KbMouse.Keyboard_{{0}}_0"},
                {Key.N1, $"Base64Images.KbMouse.Keyboard_{{0}}_1"},
                {Key.N2, $"Base64Images.KbMouse.Keyboard_{{0}}_2"},
                {Key.N3, $"Base64Images.KbMouse.Keyboard_{{0}}_3"},
                {Key.N4, $"Base64Images.KbMouse.Keyboard_{{0}}_4"},
                {Key.N5, $"Base64Images.KbMouse.Keyboard_{{0}}_5"},
                {Key.N6, $"Base64Images.KbMouse.Keyboard_{{0}}_6"},
                {Key.N7, $"Base64Images.KbMouse.Keyboard_{{0}}_7"},
                {Key.N8, $"Base64Images.KbMouse.Keyboard_{{0}}_8"},
                {Key.N9, $"Base64Images.KbMouse.Keyboard_{{0}}_9"},
                {Key.Escape, $"Base64Images.KbMouse.Keyboard_{{0}}_Esc"},
                {Key.Equals, $"Base64Images.KbMouse.Keyboard_{{0}}_Plus"},
                {Key.LBracket, $"Base64Images.KbMouse.Keyboard_{{0}}_Bracket_Left"},
                {Key.RBracket, $"Base64Images.KbMouse.Keyboard_{{0}}_Bracket_Right"},
                {Key.Tilde, $"Base64Images.KbMouse.Keyboard_{{0}}_Tilda"},
                {Key.Comma, $"Base64Images.KbMouse.Keyboard_{{0}}_Mark_Left"},
                {Key.Period, $"Base64Images.KbMouse.Keyboard_{{0}}_Mark_Right"},
                {Key.CapsLock, $"Base64Images.KbMouse.Keyboard_{{0}}_Caps_Lock"},
                {Key.PageUp, $"Base64Images.KbMouse.Keyboard_{{0}}_Page_Up"},
                {Key.Delete, $"Base64Images.KbMouse.Keyboard_{{0}}_Del"},
                {Key.PageDown, $"Base64Images.KbMouse.Keyboard_{{0}}_Page_Down"},
                {Key.Right, $"Base64Images.KbMouse.Keyboard_{{0}}_Arrow_Right"},
                {Key.Left, $"Base64Images.KbMouse.Keyboard_{{0}}_Arrow_Left"},
                {Key.Down, $"Base64Images.KbMouse.Keyboard_{{0}}_Arrow_Down"},
                {Key.Up, $"Base64Images.KbMouse.Keyboard_{{0}}_Arrow_Up"},
                {Key.NumLock, $"Base64Images.KbMouse.Keyboard_{{0}}_Num_Lock"},
                {Key.Divide, $"Base64Images.KbMouse.Keyboard_{{0}}_Slash"},
                {Key.Multiply, $"Base64Images.KbMouse.Keyboard_{{0}}_Asterisk"},
                {Key.Subtract, $"Base64Images.KbMouse.Keyboard_{{0}}_Minus"},
                {Key.Add, $"Base64Images.KbMouse.Keyboard_{{0}}_Plus_Tall"},
                {Key.Decimal, $"Base64Images.KbMouse.Keyboard_{{0}}_Del"},
                {Key.Numpad0, $"Base64Images.KbMouse.Keyboard_{{0}}_Insert"},
                {Key.Numpad1, $"Base64Images.KbMouse.Keyboard_{{0}}_End"},
                {Key.Numpad2, $"Base64Images.KbMouse.Keyboard_{{0}}_Arrow_Down"},
                {Key.Numpad3, $"Base64Images.KbMouse.Keyboard_{{0}}_Page_Down"},
                {Key.Numpad4, $"Base64Images.KbMouse.Keyboard_{{0}}_Arrow_Left"},
                {Key.Numpad5, $"Base64Images.KbMouse.Keyboard_{{0}}_5"},
                {Key.Numpad6, $"Base64Images.KbMouse.Keyboard_{{0}}_Arrow_Right"},
                {Key.Numpad7, $"Base64Images.KbMouse.Keyboard_{{0}}_Home"},
                {Key.Numpad8, $"Base64Images.KbMouse.Keyboard_{{0}}_Arrow_Up"},
                {Key.Numpad9, $"Base64Images.KbMouse.Keyboard_{{0}}_Page_Up"},
                {Key.Control, $"Base64Images.KbMouse.Keyboard_{{0}}_Ctrl"},
                {Key.Alt, $"Base64Images.KbMouse.Keyboard_{{0}}_Alt"},
            };

            // Keys are this code's GamepadButtons values. The letter in a type name does not
            // always match the letter of the button it is stored under, so look up images through
            // this table rather than by the button name.
            switchButtons = new Dictionary<GamepadButtons, string>
            {
                { GamepadButtons.Y, $"Base64Images.NintendoSwitch.Switch_X"},
                { GamepadButtons.X, $"Base64Images.NintendoSwitch.Switch_Y"},
                { GamepadButtons.B, $"Base64Images.NintendoSwitch.Switch_A"},
                { GamepadButtons.A, $"Base64Images.NintendoSwitch.Switch_B"},
                { GamepadButtons.L, $"Base64Images.NintendoSwitch.Switch_LB"},
                { GamepadButtons.R, $"Base64Images.NintendoSwitch.Switch_RB"},
                { GamepadButtons.LTrigger, $"Base64Images.NintendoSwitch.Switch_LT"},
                { GamepadButtons.RTrigger, $"Base64Images.NintendoSwitch.Switch_RT"},
                { GamepadButtons.Up, $"Base64Images.NintendoSwitch.Switch_Up"},
                { GamepadButtons.Left, $"Base64Images.NintendoSwitch.Switch_Left"},
                { GamepadButtons.Right, $"Base64Images.NintendoSwitch.Switch_Right"},
                { GamepadButtons.Down, $"Base64Images.NintendoSwitch.Switch_Down"},
                { GamepadButtons.LStick, $"Base64Images.NintendoSwitch.Switch_Left_Stick"},
                { GamepadButtons.RStick, $"Base64Images.NintendoSwitch.Switch_Right_Stick"},
                { GamepadButtons.Select, $"Base64Images.NintendoSwitch.Switch_Minus"},
                { GamepadButtons.Start, $"Base64Images.NintendoSwitch.Switch_Plus"},
                { GamepadButtons.Home, $"Base64Images.NintendoSwitch.Switch_Home"},
            };

            // Home maps to null, so GetTexture returns null for it even though the table has an
            // entry.
            xbOneButtons = new Dictionary<GamepadButtons, string>
            {
                { GamepadButtons.Y, $"Base64Images.XboxOne.XboxOne_Y"},
                { GamepadButtons.X, $"Base64Images.XboxOne.XboxOne_X"},
                { GamepadButtons.B, $"Base64Images.XboxOne.XboxOne_B"},
                { GamepadButtons.A, $"Base64Images.XboxOne.XboxOne_A"},
                { GamepadButtons.L, $"Base64Images.XboxOne.XboxOne_LB"},
                { GamepadButtons.R, $"Base64Images.XboxOne.XboxOne_RB"},
                { GamepadButtons.LTrigger, $"Base64Images.XboxOne.XboxOne_LT"},
                { GamepadButtons.RTrigger, $"Base64Images.XboxOne.XboxOne_RT"},
                { GamepadButtons.Up, $"Base64Images.XboxOne.XboxOne_Dpad_Up"},
                { GamepadButtons.Left, $"Base64Images.XboxOne.XboxOne_Dpad_Left"},
                { GamepadButtons.Right, $"Base64Images.XboxOne.XboxOne_Dpad_Right"},
                { GamepadButtons.Down, $"Base64Images.XboxOne.XboxOne_Dpad_Down"},
                { GamepadButtons.LStick, $"Base64Images.XboxOne.XboxOne_Left_Stick"},
                { GamepadButtons.RStick, $"Base64Images.XboxOne.XboxOne_Right_Stick"},
                { GamepadButtons.Select, $"Base64Images.XboxOne.XboxOne_Windows"},
                { GamepadButtons.Start, $"Base64Images.XboxOne.XboxOne_Menu"},
                { GamepadButtons.Home, null},
            };

            ps4Buttons = new Dictionary<GamepadButtons, string>
            {
                { GamepadButtons.Y, $"Base64Images.PlayStation4.PS4_Triangle"},
                { GamepadButtons.X, $"Base64Images.PlayStation4.PS4_Square"},
                { GamepadButtons.B, $"Base64Images.PlayStation4.PS4_Circle"},
                { GamepadButtons.A, $"Base64Images.PlayStation4.PS4_Cross"},
                { GamepadButtons.L, $"Base64Images.PlayStation4.PS4_L1"},
                { GamepadButtons.R, $"Base64Images.PlayStation4.PS4_R1"},
                { GamepadButtons.LTrigger, $"Base64Images.PlayStation4.PS4_L2"},
                { GamepadButtons.RTrigger, $"Base64Images.PlayStation4.PS4_R2"},
                { GamepadButtons.Up, $"Base64Images.PlayStation4.PS4_Dpad_Up"},
                { GamepadButtons.Left, $"Base64Images.PlayStation4.PS4_Dpad_Left"},
                { GamepadButtons.Right, $"Base64Images.PlayStation4.PS4_Dpad_Right"},
                { GamepadButtons.Down, $"Base64Images.PlayStation4.PS4_Dpad_Down"},
                { GamepadButtons.LStick, $"Base64Images.PlayStation4.PS4_Left_Stick"},
                { GamepadButtons.RStick, $"Base64Images.PlayStation4.PS4_Right_Stick"},
                { GamepadButtons.Select, $"Base64Images.PlayStation4.PS4_Share"},
                { GamepadButtons.Start, $"Base64Images.PlayStation4.PS4_Options"},
                { GamepadButtons.Home, $"Base64Images.PlayStation4.PS4_Touch_Pad"},
            };

            // Both triggers map to null, which GetTexture turns into a null texture.
            psVitaButtons = new Dictionary<GamepadButtons, string>()
            {
                { GamepadButtons.Y, $"Base64Images.PlayStationVita.Vita_Triangle"},
                { GamepadButtons.X, $"Base64Images.PlayStationVita.Vita_Square"},
                { GamepadButtons.B, $"Base64Images.PlayStationVita.Vita_Circle"},
                { GamepadButtons.A, $"Base64Images.PlayStationVita.Vita_Cross"},
                { GamepadButtons.L, $"Base64Images.PlayStationVita.Vita_L1"},
                { GamepadButtons.R, $"Base64Images.PlayStationVita.Vita_R1"},
                { GamepadButtons.LTrigger, null},
                { GamepadButtons.RTrigger, null},
                { GamepadButtons.Up, $"Base64Images.PlayStationVita.Vita_Dpad_Up"},
                { GamepadButtons.Left, $"Base64Images.PlayStationVita.Vita_Dpad_Left"},
                { GamepadButtons.Right, $"Base64Images.PlayStationVita.Vita_Dpad_Right"},
                { GamepadButtons.Down, $"Base64Images.PlayStationVita.Vita_Dpad_Down"},
                { GamepadButtons.LStick, $"Base64Images.PlayStationVita.Vita_Left_Stick"},
                { GamepadButtons.RStick, $"Base64Images.PlayStationVita.Vita_Right_Stick"},
                { GamepadButtons.Select, $"Base64Images.PlayStationVita.Vita_Select"},
                { GamepadButtons.Start, $"Base64Images.PlayStationVita.Vita_Start"},
                { GamepadButtons.Home, $"Base64Images.PlayStationVita.Vita_Touch_Pad"},
            };

            // Every declared Key value is added; duplicates among enum values collapse in the
            // HashSet.
            validKeyValues = new HashSet<Key>();
            foreach (Key enumValue in (Key[])Enum.GetValues(typeof(Key)))
                validKeyValues.Add(enumValue);

        }

        /// <summary>
        /// Static field initializers run before the static constructor body whatever their place in
        /// the source, so this cache exists before any lookup. It is keyed by type name alone and
        /// holds null for names that were searched and not found.
        /// </summary>
        private static Dictionary<string, Type> base64TypeCache = new Dictionary<string, Type>();

        #endregion

        #region KeyUtils

        // This function deals with "typing"; it calls KeyPress

        public void KeyPress(KeyboardButton key, bool control)
        {
            // Builds the KeyPress from the key and the control flag and appends it to textBuffer.
            KeyPress(GetKeyPress(key, control));
        }

        /// <summary>
        /// Control combinations and a few special keys get a character and lose their key code
        /// (code 0, Key.Unknown); other keys keep their code and key with a null character, except
        /// Space, which keeps both and carries a space.
        /// </summary>
        public KeyPress GetKeyPress(KeyboardButton key, bool control)
        {
            const char Null = '\0';

            // Check and set modifier state
            Key keyCode = KeyboardButton.KeyFromKeyCode(key.Code, physical: false);
            if (control)
            {
                switch (keyCode)
                {
                    case Key.A:
                        return new KeyPress(0, Key.Unknown, '\x1');
                    case Key.B:
                        return new KeyPress(0, Key.Unknown, '\x2');
                    case Key.C:
                        return new KeyPress(0, Key.Unknown, '\x3');
                    case Key.D:
                        return new KeyPress(0, Key.Unknown, '\x4');
                    case Key.E:
                        return new KeyPress(0, Key.Unknown, '\x5');
                    case Key.F:
                        return new KeyPress(0, Key.Unknown, '\x6');
                    case Key.G:
                        return new KeyPress(0, Key.Unknown, '\x7');
                    case Key.H:
                        return new KeyPress(0, Key.Unknown, '\x8');
                    case Key.J:
                        return new KeyPress(0, Key.Unknown, '\xA');
                    case Key.K:
                        return new KeyPress(0, Key.Unknown, '\xB');
                    case Key.L:
                        return new KeyPress(0, Key.Unknown, '\xC');
                    case Key.M:
                        return new KeyPress(0, Key.Unknown, '\xD');
                    case Key.N:
                        return new KeyPress(0, Key.Unknown, '\xE');
                    case Key.O:
                        return new KeyPress(0, Key.Unknown, '\xF');
                    case Key.P:
                        return new KeyPress(0, Key.Unknown, '\x10');
                    case Key.Q:
                        return new KeyPress(0, Key.Unknown, '\x11');
                    case Key.R:
                        return new KeyPress(0, Key.Unknown, '\x12');
                    case Key.S:
                        return new KeyPress(0, Key.Unknown, '\x13');
                    case Key.T:
                        return new KeyPress(0, Key.Unknown, '\x14');
                    case Key.U:
                        return new KeyPress(0, Key.Unknown, '\x15');
                    case Key.V:
                        return new KeyPress(0, Key.Unknown, '\x16');
                    case Key.W:
                        return new KeyPress(0, Key.Unknown, '\x17');
                    case Key.X:
                        return new KeyPress(0, Key.Unknown, '\x18');
                    case Key.Y:
                        return new KeyPress(0, Key.Unknown, '\x19');
                    case Key.Z:
                        return new KeyPress(0, Key.Unknown, '\x1A');
                    // Home and End get their own characters only when control is held; without it
                    // they reach the final return.
                    case Key.Home:
                        return new KeyPress(0, Key.Unknown, '\x86');
                    case Key.End:
                        return new KeyPress(0, Key.Unknown, '\x87');
                }
            }
            else
            {
                // Without control, only Tab, Escape, Backspace and Space get a character; letters
                // and other printable keys return a null character, so their text is left to other
                // code.
                switch (keyCode)
                {
                    case Key.Tab:
                        return new KeyPress(0, Key.Unknown, '\x9');
                    case Key.Escape:
                        return new KeyPress(0, Key.Unknown, '\x1B');
                    case Key.Backspace:
                        return new KeyPress(0, Key.Unknown, '\x1C');
                    case Key.Space:
                        return new KeyPress(key.Code, keyCode, ' ');
                }
            }
            // Keeps the code and key so a consumer can still tell which key was pressed when no
            // character applies.
            return new KeyPress(key.Code, keyCode, Null);
        }

        #endregion

        #region Base64

        /// <summary>
        /// Blank throws NotImplementedException. A key missing from keyImages falls back to its
        /// enum name in the same Keyboard_{0}_ pattern, and a name with no matching type gives a
        /// null texture.
        /// </summary>
        public static Texture GetTexture(ContentManager content, Key key, KeyImageType type)
        {
            if (type == KeyImageType.Blank)
                throw new NotImplementedException();

            string fullTypeName;
            // The Windows keys choose their image by operating system: Command on Mac OS X, Win
            // elsewhere.
            if (key == Key.LWin || key == Key.RWin)
                fullTypeName = $"Base64Images.KbMouse.Keyboard_" + "{0}_" + (Platform.OS == "Mac OS X" ? "Command" : "Win");
            else if (!keyImages.TryGetValue(key, out fullTypeName))
                fullTypeName = $"Base64Images.KbMouse.Keyboard_" + "{0}_" + key.GetName<Key>();
            // Dark fills the placeholder with Black and any other type with White. For example,
            // Key.Escape with Dark gives Base64Images.KbMouse.Keyboard_Black_Esc.
            return GetTexture(content, string.Format(fullTypeName, type == KeyImageType.Dark ? "Black" : "White"), kbMouseAssembly);
        }

        /// <summary>
        /// Returns null for an unknown category or for a button missing from that category's table;
        /// a button stored with a null name also ends in null through the string overload.
        /// </summary>
        public static Texture GetTexture(ContentManager content, InputCategory category, GamepadButtons button)
        {
            string fullTypeName;
            Assembly assembly;
            switch (category)
            {
                case InputCategory.Switch:
                    if (!switchButtons.TryGetValue(button, out fullTypeName))
                        return null;
                    assembly = switchButtonsAssembly;
                    break;
                case InputCategory.XboxOne:
                    if (!xbOneButtons.TryGetValue(button, out fullTypeName))
                        return null;
                    assembly = xbOneButtonsAssembly;
                    break;
                case InputCategory.PS4:
                    if (!ps4Buttons.TryGetValue(button, out fullTypeName))
                        return null;
                    assembly = ps4ButtonsAssembly;
                    break;
                case InputCategory.PSVita:
                    if (!psVitaButtons.TryGetValue(button, out fullTypeName))
                        return null;
                    assembly = psVitaButtonsAssembly;
                    break;
                default:
                    return null;
            }
            return GetTexture(content, fullTypeName, assembly);
        }

        /// <summary>
        /// A null name returns null before the cache is touched. The texture is loaded by
        /// LoadBase64Texture on every call; only the type lookup is cached here.
        /// </summary>
        public static Texture GetTexture(ContentManager content, string fullTypeName, Assembly assembly)
        {
            if (fullTypeName == null)
                return null;

            // A cached entry may be null, meaning an earlier search found no type with that name,
            // so the else branch returns null without searching again.
            if (!base64TypeCache.TryGetValue(fullTypeName, out Type type))
            {
                type = null;
                // Linear search by full name over the assembly's defined types; the first match is
                // cached and the loop stops.
                foreach (Type v in assembly.DefinedTypes())
                {
                    if (v.FullName == fullTypeName)
                    {
                        base64TypeCache[fullTypeName] = type = v;
                        break;
                    }
                }

                if (type == null)
                {
                    // A miss is cached as null so later calls with the same name skip the search.
                    base64TypeCache[fullTypeName] = null;
                    return null;
                }

                return content.LoadBase64Texture(type);
            }
            else
            {
                if (type == null)
                    return null;
                return content.LoadBase64Texture(type);
            }
        }

        /// <summary>
        /// Each property gets the assembly from one known type in that image namespace and is
        /// evaluated on every access.
        /// </summary>
        private static Assembly kbMouseAssembly => typeof(Base64Images.KbMouse.Blank_Black_Enter).Assembly;

        private static Assembly switchButtonsAssembly => typeof(Base64Images.NintendoSwitch.Switch_A).Assembly;

        private static Assembly xbOneButtonsAssembly => typeof(Base64Images.XboxOne.XboxOne_A).Assembly;

        private static Assembly ps4ButtonsAssembly => typeof(Base64Images.PlayStation4.PS4_Circle).Assembly;

        private static Assembly psVitaButtonsAssembly => typeof(Base64Images.PlayStationVita.Vita_Bumper_Left).Assembly;

        /// <summary>
        /// Per-key format strings with a {0} placeholder for the colour; keys absent here use their
        /// enum name instead.
        /// </summary>
        private static Dictionary<Key, string> keyImages;

        private static Dictionary<GamepadButtons, string> switchButtons;

        private static Dictionary<GamepadButtons, string> xbOneButtons;

        private static Dictionary<GamepadButtons, string> ps4Buttons;

        private static Dictionary<GamepadButtons, string> psVitaButtons;

        #endregion
    }
}
