namespace Brivizo
{
    /// <summary>
    /// A keyboard key. The values are SDL scancodes, as FNAInput hands them over; keys SDL reports
    /// twice (both Shifts, both Enters, ...) are one base scancode with KeyboardButton.SharedKeyBit.
    /// </summary>
    public enum Key
    {
        Unknown = 0,
        A = 4, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        N1 = 30, N2, N3, N4, N5, N6, N7, N8, N9, N0,
        Enter = 40 | KeyboardButton.SharedKeyBit,
        Escape = 41,
        Backspace = 42 | KeyboardButton.SharedKeyBit,
        Tab = 43 | KeyboardButton.SharedKeyBit,
        Space = 44 | KeyboardButton.SharedKeyBit,
        Minus = 45,
        Equals = 46,
        LBracket = 47,
        RBracket = 48,
        Backslash = 49 | KeyboardButton.SharedKeyBit,
        Semicolon = 51,
        Quote = 52,
        Tilde = 53,
        Comma = 54,
        Period = 55,
        Slash = 56,
        CapsLock = 57,
        F1 = 58, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        PrintScreen = 70,
        ScrollLock = 71,
        PauseBreak = 72,
        Insert = 73,
        Home = 74,
        PageUp = 75,
        Delete = 76,
        End = 77,
        PageDown = 78,
        Right = 79,
        Left = 80,
        Down = 81,
        Up = 82,
        NumLock = 83,
        Divide = 84,
        Multiply = 85,
        Subtract = 86,
        Add = 87,
        Numpad1 = 89, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9, Numpad0,
        Decimal = 99,
        Menu = 101,
        Control = 224 | KeyboardButton.SharedKeyBit,
        Shift = 225 | KeyboardButton.SharedKeyBit,
        Alt = 226 | KeyboardButton.SharedKeyBit,
        LWin = 227,
        RWin = 231,
        /// <summary>
        /// Down while any key is down (FNAInput sets it on every key event).
        /// </summary>
        Any = 0x200000,
    }
}
