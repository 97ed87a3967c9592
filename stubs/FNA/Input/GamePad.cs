// Stand-in for FNA (Microsoft.Xna.Framework.Input): only the members the Brivizo framework calls.
using System;
using System.Numerics;
using SDL2;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Reads the SDL game controllers opened in the four player slots.
    /// </summary>
    public static class GamePad
    {
        /// <summary>
        /// The controller's vendor and product id as 8 hex digits, or "" for an empty slot.
        /// </summary>
        public static string GetGUIDEXT(PlayerIndex playerIndex)
        {
            int index = (int)playerIndex;
            if (SDL2_FNAPlatform.INTERNAL_devices[index] == IntPtr.Zero)
            {
                return string.Empty;
            }
            return SDL2_FNAPlatform.INTERNAL_guids[index];
        }

        /// <summary>
        /// The current buttons, triggers and sticks of the slot. An empty slot reads as
        /// disconnected with everything released.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            IntPtr device = SDL2_FNAPlatform.INTERNAL_devices[(int)playerIndex];
            if (device == IntPtr.Zero)
            {
                return new GamePadState();
            }

            return new GamePadState(
                new GamePadButtons
                {
                    A = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A),
                    B = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_B),
                    X = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X),
                    Y = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_Y),
                    Back = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_BACK),
                    BigButton = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_GUIDE),
                    Start = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_START),
                    LeftStick = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSTICK),
                    RightStick = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSTICK),
                    LeftShoulder = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSHOULDER),
                    RightShoulder = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSHOULDER)
                },
                new GamePadDPad
                {
                    Up = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_UP),
                    Down = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_DOWN),
                    Left = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_LEFT),
                    Right = Button(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_RIGHT)
                },
                new GamePadTriggers
                {
                    Left = Axis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_TRIGGERLEFT),
                    Right = Axis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_TRIGGERRIGHT)
                },
                // Y is flipped so that up is positive, as in XNA.
                new GamePadThumbSticks
                {
                    Left = new Vector2(
                        Axis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX),
                        -Axis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY)
                    ),
                    Right = new Vector2(
                        Axis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTX),
                        -Axis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTY)
                    )
                }
            );
        }

        private static ButtonState Button(IntPtr device, SDL.SDL_GameControllerButton button)
        {
            return SDL.SDL_GameControllerGetButton(device, button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        /// <summary>
        /// The axis scaled to -1..1 (triggers 0..1).
        /// </summary>
        private static float Axis(IntPtr device, SDL.SDL_GameControllerAxis axis)
        {
            return Math.Max(SDL.SDL_GameControllerGetAxis(device, axis) / 32767f, -1f);
        }
    }

    /// <summary>
    /// Whether a button is down.
    /// </summary>
    public enum ButtonState
    {
        Released = 0,
        Pressed = 1
    }

    /// <summary>
    /// One reading of a gamepad.
    /// </summary>
    public struct GamePadState
    {
        internal GamePadState(GamePadButtons buttons, GamePadDPad dPad, GamePadTriggers triggers, GamePadThumbSticks thumbSticks)
        {
            IsConnected = true;
            Buttons = buttons;
            DPad = dPad;
            Triggers = triggers;
            ThumbSticks = thumbSticks;
        }

        /// <summary>Whether a controller is in this slot.</summary>
        public bool IsConnected { get; }
        /// <summary>The face, shoulder, stick and menu buttons.</summary>
        public GamePadButtons Buttons { get; }
        /// <summary>The directional pad.</summary>
        public GamePadDPad DPad { get; }
        /// <summary>The analog triggers.</summary>
        public GamePadTriggers Triggers { get; }
        /// <summary>The analog sticks.</summary>
        public GamePadThumbSticks ThumbSticks { get; }
    }

    /// <summary>
    /// The gamepad's buttons.
    /// </summary>
    public struct GamePadButtons
    {
        /// <summary>Button state.</summary>
        public ButtonState A { get; internal set; }
        /// <summary>Button state.</summary>
        public ButtonState B { get; internal set; }
        /// <summary>Button state.</summary>
        public ButtonState X { get; internal set; }
        /// <summary>Button state.</summary>
        public ButtonState Y { get; internal set; }
        /// <summary>Button state.</summary>
        public ButtonState Back { get; internal set; }
        /// <summary>Button state (the guide button).</summary>
        public ButtonState BigButton { get; internal set; }
        /// <summary>Button state.</summary>
        public ButtonState Start { get; internal set; }
        /// <summary>Button state (left stick pressed).</summary>
        public ButtonState LeftStick { get; internal set; }
        /// <summary>Button state (right stick pressed).</summary>
        public ButtonState RightStick { get; internal set; }
        /// <summary>Button state.</summary>
        public ButtonState LeftShoulder { get; internal set; }
        /// <summary>Button state.</summary>
        public ButtonState RightShoulder { get; internal set; }
    }

    /// <summary>
    /// The directional pad.
    /// </summary>
    public struct GamePadDPad
    {
        /// <summary>Direction state.</summary>
        public ButtonState Up { get; internal set; }
        /// <summary>Direction state.</summary>
        public ButtonState Down { get; internal set; }
        /// <summary>Direction state.</summary>
        public ButtonState Left { get; internal set; }
        /// <summary>Direction state.</summary>
        public ButtonState Right { get; internal set; }
    }

    /// <summary>
    /// The analog triggers, 0 (released) to 1 (fully pressed).
    /// </summary>
    public struct GamePadTriggers
    {
        /// <summary>Left trigger.</summary>
        public float Left { get; internal set; }
        /// <summary>Right trigger.</summary>
        public float Right { get; internal set; }
    }

    /// <summary>
    /// The analog sticks, each axis -1 to 1 with up positive.
    /// </summary>
    public struct GamePadThumbSticks
    {
        /// <summary>Left stick.</summary>
        public Vector2 Left { get; internal set; }
        /// <summary>Right stick.</summary>
        public Vector2 Right { get; internal set; }
    }
}
