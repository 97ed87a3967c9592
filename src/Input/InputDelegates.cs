using System;

namespace Brivizo
{
    /// <summary>
    /// Called by a bind when it fires.
    /// </summary>
    public delegate void InputCallback(InputEvent evt);

    /// <summary>
    /// Called on key down and key up, before binds; set PreventDefault to claim the key.
    /// </summary>
    public delegate void KeyInputCallback(KeyInputEvent e);

    /// <summary>
    /// Asked for the text to copy (or cut) on Ctrl+C / Ctrl+X; null copies nothing.
    /// </summary>
    public delegate string CopyCallback(bool isCut);

    /// <summary>
    /// Called when a gamepad slot gets another pad.
    /// </summary>
    public delegate void GamepadChangedCallback(Gamepad gamepad);

    /// <summary>
    /// Rewrites a gamepad's stick and trigger values each frame.
    /// </summary>
    public delegate void DeadzoneProcessing(Gamepad gamepad, ref double leftX, ref double leftY, ref double rightX, ref double rightY, ref double leftTrigger, ref double rightTrigger);

    /// <summary>
    /// A key, mouse or gamepad bind held by InputHandler.
    /// </summary>
    public interface IBind
    {
        InputDevice Device { get; }

        /// <summary>
        /// Fires the callback if the bound input matches this frame.
        /// </summary>
        void Process(Mouse mouse, TimeSpan gameTime, int mode, bool shift, bool control, bool alt, bool compositing);
    }

    /// <summary>
    /// The platform side of InputHandler.
    /// </summary>
    internal interface IInputProvider
    {
        void RegisterEvents();
        void RemoveEvents();
        /// <summary>
        /// Moves the platform's events since the last call into the real-time states.
        /// </summary>
        void UpdateState();
        int AddGamepadMappingsFromFile(string file);
        Key LocationalToActual(Key key);
        /// <summary>
        /// The platform's own name of a key, or null.
        /// </summary>
        string GetKeyNameByPlatform(Key key, bool shortened);
    }
}
