using System;

namespace Brivizo {
    /// <summary>
    /// Represents a gamepad button.
    /// </summary>
    public class GamepadButton {
        /// <summary>
        /// <para>The value of the button.</para>
        /// <para>Values are usually either <c>0</c> or <c>1</c>.</para>
        /// </summary>
        public double State;

        /// <summary>
        /// The state of the button in the last frame.
        /// </summary>
        public double LastState;

        /// <summary>
        /// <para>The value of the button in the latest <see cref="GameContainer.Step"/>.</para>
        /// <para>Values are usually either <c>0</c> or <c>1</c>.</para>
        /// </summary>
        public double RealTimeState;

        /// <summary>
        /// The default threshold to consider a button as pressed.
        /// Defaults to <c>0.2</c>.
        /// </summary>
        public static double DefaultPressThreshold = 0.2;

        /// <summary>
        /// Copied once when the button is made; later changes to DefaultPressThreshold do not reach
        /// existing buttons.
        /// </summary>
        double pressThreshold = DefaultPressThreshold;

        /// <summary>
        /// The name of the button.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The type of the button.
        /// </summary>
        public readonly GamepadButtons Type;

        /// <summary>
        /// Creates a new <see cref="GamepadButton"/>.
        /// </summary>
        /// <param name="button">The button's value.</param>
        /// <param name="name">The name of the button.</param>
        public GamepadButton(GamepadButtons button, string name) {
            Type = button;
            Name = name;
        }

        /// <summary>
        /// Returns the name of the button.
        /// </summary>
        public override string ToString()
            => Name;

        /// <summary>
        /// Sets <see cref="IsPressed"/>'s threshold, in gamepad states (<c>0.0</c>-<c>1.0</c>)
        /// Defaults to <see cref="DefaultPressThreshold"/>.
        /// </summary>
        /// <param name="value">The value to require buttons to pass to be considered pressed.</param>
        public void SetPressThreshold(double value)
            => pressThreshold = value;

        /// <summary>
        /// Gets whether the button is down in the current frame.
        /// </summary>
        /// <returns><c>true</c> if down, <c>false</c> otherwise.</returns>
        public bool IsPressed => (State >= pressThreshold);

        /// <summary>
        /// Gets whether the button was down in the last frame.
        /// </summary>
        /// <returns><c>true</c> if down, <c>false</c> otherwise.</returns>
        public bool WasPressed => (LastState >= pressThreshold);
    }

    public static class GamepadButtonsExtensions {
        /// <summary>
        /// The type parameter is ignored; this overload exists only so GetName&lt;T&gt; syntax
        /// resolves for this enum.
        /// </summary>
        public static string GetName<T>(this GamepadButtons button) {
            return button.GetName();
        }
        
        public static string GetName(this GamepadButtons button) {
            switch (button) {
            case GamepadButtons.A:
                return "A";

            case GamepadButtons.B:
                return "B";

            case GamepadButtons.X:
                return "X";

            case GamepadButtons.Y:
                return "Y";

            case GamepadButtons.L:
            // These four use the generic enum name instead of a custom one.
            case GamepadButtons.R:
            case GamepadButtons.LTrigger:
            case GamepadButtons.RTrigger:
                break;

            case GamepadButtons.Select:
                return "Select";
            }
            return EnumExtensions.GetName<GamepadButtons>(button);
        }
    }
}
