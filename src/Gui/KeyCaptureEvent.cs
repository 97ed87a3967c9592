using System;
using Brivizo.Gui.Documentation;

namespace Brivizo.Gui
{
    /// <summary>
    /// Type passed to event <see cref="InputZone.OnCaptureKey"/> for capturing a specific key for a GUI element.
    /// </summary>
    [GuiSupport]
    public class KeyCaptureEvent
    {
        /// <summary>
        /// The scancode of the key that was pressed
        /// </summary>
        public int KeyCode { get; set; }

        /// <summary>
        /// The state of the key that was pressed
        /// </summary>
        public KeyState State { get; set; }

        /// <summary>
        /// The underlying key button that was pressed
        /// </summary>
        public KeyboardButton Button { get; set; }

        /// <summary>
        /// Physical mapping of the button to US 101 keyboard keys
        /// </summary>
        public Key PhysicalKey { get; set; }

        /// <summary>
        /// The detected key on a localized keyboard of the button
        /// </summary>
        public Key VirtualKey { get; set; }
        
        /// <summary>
        /// The physical and virtual keys both come from button.Code, not from the code argument.
        /// The true or false flag chooses the physical or the localized mapping.
        /// </summary>
        public KeyCaptureEvent(int code, KeyState state, KeyboardButton button)
        {
            this.KeyCode = code;
            this.Button = button;
            this.State = state;
            this.PhysicalKey = KeyboardButton.KeyFromKeyCode(button.Code, true);
            this.VirtualKey = KeyboardButton.KeyFromKeyCode(button.Code, false);
        }
    }
}
