/*
 * Holds the identity and current state of one gamepad. The constructor works out a display Name
 * and a Vendor through GamepadTypes, builds a fixed table of eighteen buttons, and sets four axes
 * to zero. Buttons or axes missing from the tables are added the first time the indexers ask for
 * them. GamepadAxes and its enumerator give struct-based, read-only enumeration over the live axis
 * dictionary. ClearAxes sets every known axis back to zero, and the static constructor builds the
 * button-name table that the button indexer falls back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivizo {
    /// <summary>
    /// Represents a gamepad.
    /// </summary>
    public class Gamepad {
        /// <summary>
        /// The index of this Gamepad.
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// The GUID of the Gamepad.
        /// </summary>
        public readonly string Guid;

        /// <summary>
        /// The name of the gamepad.
        /// It might not be the same as the product's name.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The vendor of the gamepad.
        /// Can be <c>Standard</c> for gamepads using the standard mapping.
        /// </summary>
        public readonly string Vendor;

        /// <summary>
        /// The raw ID string.
        /// </summary>
        public readonly string RawID;

        bool connected;
        Dictionary<GamepadButtons, GamepadButton> buttons;
        Dictionary<GamepadAxis, double> axes;
        /// <summary>
        /// Created on first use and reused afterwards. ClearAxes copies the keys into it so that
        /// the axis dictionary is not written to while its Keys are being enumerated.
        /// </summary>
        HashSet<GamepadAxis> axesCache;

        /// <summary>
        /// Maps every GamepadButtons value to a display name. It is used only for buttons added
        /// lazily through the indexer.
        /// </summary>
        static readonly Dictionary<GamepadButtons, string> buttonNames;

        public Gamepad(int index, string guid, string bestGuessName = null, string rawID = null) {
            Index = index;
            Guid = guid;
            // Index, Guid and RawID are assigned before GamepadTypes is queried, because both
            // lookups receive this half-built instance.
            RawID = rawID ?? Guid;

            Name = GamepadTypes.GetType(this);
            Vendor = GamepadTypes.GetVendor(this);

            // When no name was supplied and the vendor is a specific one, the vendor becomes the
            // guess. A vendor of "Foo" gives "Foo Gamepad".
            if (bestGuessName.IsNullOrEmpty(true) &&
                !Vendor.IsNullOrEmpty(true) && Vendor != "Standard" && Vendor != "XInput") {
                bestGuessName = Vendor + " Gamepad";
            }

            // A guess is attached only when the looked-up name is empty or generic. For example,
            // "Foo Gamepad" with Name "XInput Gamepad" gives "Foo Gamepad (XInput Gamepad)", and
            // with an empty Name it gives "Foo Gamepad (Standard Gamepad)".
            if (
                Name.IsNullOrEmpty(true) ||
                Name == "Standard Gamepad" || Name == "XInput Gamepad"
            ) {
                if (!bestGuessName.IsNullOrEmpty(true)) {
                    if (Name.IsNullOrEmpty(true)) {
                        Name = $"{bestGuessName} (Standard Gamepad)";
                    } else {
                        Name = $"{bestGuessName} ({Name})";
                    }
                }
            }

            // After these fallbacks, Name and Vendor are never empty once the constructor
            // finishes.
            if (Name.IsNullOrEmpty(true)) {
                Name = "Standard Gamepad";
            }

            if (Vendor.IsNullOrEmpty(true)) {
                Vendor = "Standard";
            }

            // The eighteen fixed buttons, including Any, get literal names here rather than names
            // from buttonNames. The named properties below rely on all of them being present.
            buttons = new Dictionary<GamepadButtons, GamepadButton> {
                [GamepadButtons.A] = new GamepadButton(GamepadButtons.A, "A"),
                [GamepadButtons.B] = new GamepadButton(GamepadButtons.B, "B"),
                [GamepadButtons.X] = new GamepadButton(GamepadButtons.X, "X"),
                [GamepadButtons.Y] = new GamepadButton(GamepadButtons.Y, "Y"),
                [GamepadButtons.L] = new GamepadButton(GamepadButtons.L, "L"),
                [GamepadButtons.R] = new GamepadButton(GamepadButtons.R, "R"),
                [GamepadButtons.LTrigger] = new GamepadButton(GamepadButtons.LTrigger, "LTrigger"),
                [GamepadButtons.RTrigger] = new GamepadButton(GamepadButtons.RTrigger, "RTrigger"),
                [GamepadButtons.Select] = new GamepadButton(GamepadButtons.Select, "Select"),
                [GamepadButtons.Start] = new GamepadButton(GamepadButtons.Start, "Start"),
                [GamepadButtons.LStick] = new GamepadButton(GamepadButtons.LStick, "LStick"),
                [GamepadButtons.RStick] = new GamepadButton(GamepadButtons.RStick, "RStick"),
                [GamepadButtons.Up] = new GamepadButton(GamepadButtons.Up, "Up"),
                [GamepadButtons.Down] = new GamepadButton(GamepadButtons.Down, "Down"),
                [GamepadButtons.Left] = new GamepadButton(GamepadButtons.Left, "Left"),
                [GamepadButtons.Right] = new GamepadButton(GamepadButtons.Right, "Right"),
                [GamepadButtons.Home] = new GamepadButton(GamepadButtons.Home, "Home"),
                [GamepadButtons.Any] = new GamepadButton(GamepadButtons.Any, "Any"),
            };

            // These four axes always exist, so the LeftX through RightY properties can index the
            // dictionary directly.
            axes = new Dictionary<GamepadAxis, double> {
                [GamepadAxis.LeftX] = 0.0,
                [GamepadAxis.LeftY] = 0.0,
                [GamepadAxis.RightX] = 0.0,
                [GamepadAxis.RightY] = 0.0,
            };
        }

        /// <summary>
        /// Wraps the gamepad's own dictionary without copying it, so it reflects later axis
        /// changes. Its indexer returns 0.0 for a missing axis without adding it, unlike Gamepad's
        /// axis indexer.
        /// </summary>
        public readonly struct GamepadAxes : System.Collections.Generic.IEnumerable<Gamepad.Axis> {
            readonly Dictionary<GamepadAxis, double> axes;

            public GamepadAxes(Dictionary<GamepadAxis, double> axes) {
                this.axes = axes;
            }

            /// <summary>
            /// Returning the struct enumerator lets foreach run without boxing. The interface
            /// implementations below box it.
            /// </summary>
            public GamepadAxesEnumerator GetEnumerator() {
                return new GamepadAxesEnumerator(axes);
            }

            System.Collections.Generic.IEnumerator<Gamepad.Axis> System.Collections.Generic.IEnumerable<Gamepad.Axis>.GetEnumerator() {
                return GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }

            public double this[GamepadAxis axis] {
                get {
                    if (!axes.TryGetValue(axis, out double value)) {
                        return 0.0;
                    }

                    return value;
                }
            }
        }

        /// <summary>
        /// Turns each dictionary entry into an Axis value. Once the ended flag is set, MoveNext
        /// keeps returning false without touching the dictionary enumerator again.
        /// </summary>
        public struct GamepadAxesEnumerator : System.Collections.Generic.IEnumerator<Gamepad.Axis> {
            Dictionary<GamepadAxis, double> axes;
            Dictionary<GamepadAxis, double>.Enumerator dictEnum;
            bool ended;
            Axis current;

            public GamepadAxesEnumerator(Dictionary<GamepadAxis, double> axes) {
                this.axes = axes;
                this.dictEnum = this.axes.GetEnumerator();
                ended = false;
                current = default(Axis);
            }

            public bool MoveNext() {
                if (ended)
                    return false;

                if (dictEnum.MoveNext()) {
                    current = new Axis(dictEnum.Current.Key, dictEnum.Current.Value);
                    return true;
                } else {
                    ended = true;
                    return false;
                }
            }

            public Axis Current {
                get {
                    return current;
                }
            }

            object System.Collections.IEnumerator.Current {
                get {
                    return Current;
                }
            }

            public void Dispose() { }

            public void Reset() {
                // Reset gets a fresh dictionary enumerator, because Dictionary enumerators cannot
                // be rewound in place.
                dictEnum = axes.GetEnumerator();
                current = default(Axis);
                ended = false;
            }
        }

        /// <summary>
        /// Clears all axes on this gamepad.
        /// </summary>
        public void ClearAxes() {
            axesCache = axesCache ?? new HashSet<GamepadAxis>();
            foreach (GamepadAxis axis in axes.Keys) {
                axesCache.Add(axis);
            }

            foreach (GamepadAxis axis in axesCache) {
                axes[axis] = 0.0;
            }
        }

        /// <summary>
        /// The default deadzone for the left stick.
        /// </summary>
        public const double DefaultLeftDeadZone = 0.239532470703125;

        /// <summary>
        /// The default deadzone for the right stick.
        /// </summary>
        public const double DefaultRightDeadZone = 0.265167236328125;

        public override string ToString()
            => $"Gamepad {Index.ToStringInvariant()} '{Name ?? Guid ?? RawID ?? Vendor + " Gamepad"}'";

        public readonly struct Axis {
            public readonly GamepadAxis Type;
            public readonly double Value;

            public Axis(GamepadAxis axis, double value) {
                Type = axis;
                Value = value;
            }

            public override string ToString()
                => $"{Type.GetName<GamepadAxis>()}:{Value.ToStringInvariant()}";
        }

        /// <summary>
        /// Exposes the live values, which includes Any and any buttons added later through the
        /// indexer.
        /// </summary>
        public Dictionary<GamepadButtons, GamepadButton>.ValueCollection Buttons => buttons.Values;
        /// <summary>
        /// Each read creates a new wrapper over the same dictionary.
        /// </summary>
        public GamepadAxes Axes => new GamepadAxes(axes);

        public GamepadButton A => buttons[GamepadButtons.A];
        public GamepadButton B => buttons[GamepadButtons.B];
        public GamepadButton X => buttons[GamepadButtons.X];
        public GamepadButton Y => buttons[GamepadButtons.Y];
        public GamepadButton L => buttons[GamepadButtons.L];
        public GamepadButton R => buttons[GamepadButtons.R];
        public GamepadButton LTrigger => buttons[GamepadButtons.LTrigger];
        public GamepadButton RTrigger => buttons[GamepadButtons.RTrigger];
        public GamepadButton Select => buttons[GamepadButtons.Select];
        public GamepadButton Start => buttons[GamepadButtons.Start];
        public GamepadButton LStick => buttons[GamepadButtons.LStick];
        public GamepadButton RStick => buttons[GamepadButtons.RStick];
        public GamepadButton Up => buttons[GamepadButtons.Up];
        public GamepadButton Down => buttons[GamepadButtons.Down];
        public GamepadButton Left => buttons[GamepadButtons.Left];
        public GamepadButton Right => buttons[GamepadButtons.Right];
        public GamepadButton Home => buttons[GamepadButtons.Home];

        public double LeftX { get => axes[GamepadAxis.LeftX]; set => axes[GamepadAxis.LeftX] = value; }
        public double LeftY { get => axes[GamepadAxis.LeftY]; set => axes[GamepadAxis.LeftY] = value; }
        public double RightX { get => axes[GamepadAxis.RightX]; set => axes[GamepadAxis.RightX] = value; }
        public double RightY { get => axes[GamepadAxis.RightY]; set => axes[GamepadAxis.RightY] = value; }

        /// <summary>
        /// Gets whether the gamepad is connected.
        /// </summary>
        public bool Connected { get => connected; internal set => connected = value; }

        public bool DisplayMappingWarning { get; set; }

        static Gamepad() {
            buttonNames = new Dictionary<GamepadButtons, string>();
            // Each enum value is named through GetName. A value with no name falls back to
            // "Button" followed by its number, so the value 42 would become "Button42".
            foreach (GamepadButtons button in Enum.GetValues(typeof(GamepadButtons)).Cast<GamepadButtons>()) {
                buttonNames[button] = button.GetName() ?? $"Button{(int) button}";
            }
        }

        /// <summary>
        /// Gets a button on this <see cref="Gamepad"/>.
        /// </summary>
        /// <param name="b">The button to get.</param>
        /// <returns>The button.</returns>
        public GamepadButton this[GamepadButtons b] {
            get {
                // An unknown button is created once, stored, and returned from then on. Its name
                // comes from buttonNames, or "Unknown button" if it has none there.
                if (!buttons.TryGetValue(b, out GamepadButton button)) {
                    if (!buttonNames.TryGetValue(b, out string name)) {
                        name = "Unknown button";
                    }

                    button = buttons[b] = new GamepadButton(b, name);
                }
                return button;
            }
        }

        public double this[GamepadAxis a] {
            get {
                if (axes.TryGetValue(a, out double value)) {
                    return value;
                }

                // Reading an unknown axis adds it with the value zero. From then on it appears in
                // Axes enumeration and is reset by ClearAxes.
                axes[a] = 0.0;
                return 0.0;
            }
            set => axes[a] = value;
        }
    }
}
