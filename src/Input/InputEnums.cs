namespace Brivizo
{
    /// <summary>
    /// State of a keyboard key.
    /// </summary>
    public enum KeyState
    {
        Up,
        Down,
    }

    /// <summary>
    /// State of a mouse button.
    /// </summary>
    public enum ButtonState
    {
        Up,
        Down,
    }

    /// <summary>
    /// When a bind fires: on the press or release edge, or every frame while down or up.
    /// </summary>
    public enum InputType
    {
        Down,
        Up,
        RepeatWhileDown,
        RepeatWhileUp,
    }

    /// <summary>
    /// The device an input event came from.
    /// </summary>
    public enum InputDevice
    {
        Keyboard,
        Mouse,
        Gamepad,
    }

    /// <summary>
    /// Mouse buttons, numbered as SDL numbers them (SDL_BUTTON_LEFT = 1 ...), so
    /// Mouse.ButtonFromIndex takes the button of an SDL mouse event as is.
    /// </summary>
    public enum MouseButtons
    {
        Left = 1,
        Middle = 2,
        Right = 3,
        Button4 = 4,
        Button5 = 5,
    }

    /// <summary>
    /// Gamepad buttons in the order of the standard gamepad layout, plus Any.
    /// </summary>
    public enum GamepadButtons
    {
        A,
        B,
        X,
        Y,
        L,
        R,
        LTrigger,
        RTrigger,
        Select,
        Start,
        LStick,
        RStick,
        Up,
        Down,
        Left,
        Right,
        Home,
        /// <summary>
        /// Pressed while any other button is pressed.
        /// </summary>
        Any,
    }

    /// <summary>
    /// Gamepad stick axes.
    /// </summary>
    public enum GamepadAxis
    {
        LeftX,
        LeftY,
        RightX,
        RightY,
    }

    /// <summary>
    /// How InputHandler treats the stick and trigger values each frame.
    /// </summary>
    public enum DeadzoneProcessingStyle
    {
        Raw,
        Clamped,
        Circular,
        Square,
        Custom,
    }

    /// <summary>
    /// Colour of the keyboard key images given by InputHandler.GetTexture.
    /// </summary>
    public enum KeyImageType
    {
        Blank,
        Dark,
        Light,
    }

    /// <summary>
    /// The family of gamepad whose button images InputHandler.GetTexture gives.
    /// </summary>
    public enum InputCategory
    {
        Switch,
        XboxOne,
        PS4,
        PSVita,
    }

    /// <summary>
    /// The control characters InputHandler puts in the text buffer for editing keys.
    /// </summary>
    public enum ControlChar
    {
        SelectAll = 0x01,
        Paste = 0x16,
        Redo = 0x19,
        Undo = 0x1A,
        Tab = 0x09,
        Escape = 0x1B,
        Backspace = 0x1C,
        DocumentHome = 0x86,
        DocumentEnd = 0x87,
    }
}
