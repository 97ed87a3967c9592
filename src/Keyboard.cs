using System;
using Microsoft.Xna.Framework.Input;

namespace Brivizo;

/// <summary>
/// Holds the current and latest states of a keyboard key.
/// </summary>
[Gui.Documentation.GuiSupport ]
public class KeyboardButton
{
	// Current state of the key
	public KeyState State;

	// Last state of the key
	public KeyState LastState;

	// The current key state for use in rendering
	public KeyState RealTimeState;

	// The key code of the key
	public readonly int Code;

	// If the key is bound
	public bool Bound;

	/// <summary>
	/// Creates a new keyboard button from the given key code.
	/// </summary>
	public KeyboardButton( int code )
	{
		Code = code;
		// The return value is discarded, so this call has no effect on the button's state.
		KeyFromKeyCode( code, true );
	}

	/// <summary>
	///   Returns a readable string representation of this key.
	/// </summary>
	public string GetName(
		bool shortened,
		bool physical, 
		string scancodeFormat = null,
		string unknownFormat = null )
	{
		return KeyFromKeyCode( Code, true ).GetName( shortened, physical, scancodeFormat, unknownFormat );
	}

	/// <summary>
	///  Returns a <see langword="string" /> that represents the current <see langword="object" />.
	/// </summary>
	public override string ToString()
	{
		return GetName( false, true );
	}

	/// <summary>
	/// Bit flags carried in a key code on top of the key value; ScanCodeBit marks a raw scancode
	/// rather than a named key.
	/// </summary>
	public const int SharedKeyBit = 0x800000;
	public const int ScanCodeBit  = 0x400000;

	/// <summary>
	/// Returns Key.Unknown for any code the input handler does not define, so callers always get a
	/// usable enum value.
	/// </summary>
	public static Key KeyFromKeyCode( int keyCode, bool physical )
	{
		if( InputHandler.IsKeyDefined( keyCode ) )
		{
			// The platform provider maps a key by location to the key it produces in the active
			// layout; physical lookups skip it.
			if( !physical && KeyExtensions.PlatformInputProvider != null )
			{
				// Lookup in the provider is only done for valid keys
				return KeyExtensions.PlatformInputProvider.LocationalToActual( (Key)keyCode );
			}
			else
			{
				return (Key)keyCode;
			}
		}

        return Key.Unknown;
	}

}

/// <summary>
/// A keyboard binding that fires its callback when the key's state matches the input type, in the
/// bound mode and with exactly the bound modifiers.
/// </summary>
public readonly struct KeyBind : IBind, IEquatable<KeyBind>
{
	// Per the IBind interface, this just refers to the first key.
	public readonly int KeyCode;

	/// <summary>
	///  The first valid key that was checked during the binding's creation, or <see cref="Brivizo.Key.Unknown"/>.
	/// </summary>
	[Obsolete( "Use either PhysicalKey or VirtualKey instead." )]
	public readonly Key NamedKey;
	/// <summary>
	///  The first valid physical key that was checked during the binding's creation, or <see cref="Brivizo.Key.Unknown"/>.
	/// </summary>
	public readonly Key PhysicalKey;
	
	public readonly KeyboardButton Key;
	private readonly InputType type;
	public readonly InputCallback Callback;
	private readonly int info, mode;
	public readonly bool Shift, Control, Alt;

	public InputType Type
	{
		get { return type; }
	}

	public int Info
	{
		get { return info; }
	}

	public int Mode
	{
		get { return mode; }
	}

	public InputDevice Device
	{
		get { return InputDevice.Keyboard; }
	}

	public KeyBind( KeyboardButton key, int keyCode, InputType type, InputCallback callback, int info = -1, int mode = -1,
					bool shift = false, bool control = false, bool alt = false )
	{
		this.Key      = key;
		// Both fields are set the same way, so the obsolete field keeps matching PhysicalKey.
		NamedKey      = KeyboardButton.KeyFromKeyCode( keyCode, true );
		PhysicalKey   = KeyboardButton.KeyFromKeyCode( keyCode, true );
		KeyCode       = keyCode;
		this.type     = type;
		Callback      = callback;
		this.info     = info;
		this.mode     = mode;
		Shift         = shift;
		Control       = control;
		Alt           = alt;
	}

	public void Process( Mouse mouse, TimeSpan gameTime, int mode, bool shift, bool control, bool alt, bool compositing )
	{
		Process( Key.State, Key.LastState, mouse, gameTime, mode, shift, control, alt, compositing );
	}

	public void Process( KeyState state, KeyState lastState, Mouse mouse, TimeSpan gameTime, int mode, bool shift, bool control, bool alt, bool compositing )
	{
		// Modifiers must match exactly: a bind with no modifiers does not fire while Shift is
		// held, and a Shift bind does not fire with Shift+Control.
		if( compositing || ( this.mode > -1 && mode != this.mode )
						|| ( Shift != shift || Control != control || Alt != alt ) )
			return;

		bool execute = false;
		if( type == InputType.Down )
		{
			// Down and Up fire once on the edge between two frames; the Repeat types fire on every
			// frame the state holds.
			execute = state == KeyState.Down && lastState == KeyState.Up;
		}
		else if( type == InputType.Up )
		{
			execute = state == KeyState.Up && lastState == KeyState.Down;
		}
		else if( type == InputType.RepeatWhileDown )
		{
			execute = state == KeyState.Down;
		}
		else if( type == InputType.RepeatWhileUp )
		{
			execute = state == KeyState.Up;
		}

		if( execute )
		{
			InputEvent evt = new InputEvent( this, gameTime, InputDevice.Keyboard, info,  mode, mouse, shift, control, alt );
			Callback( evt );
		}
	}

	public override bool Equals( object obj )
	{
		if( obj == null )
		{
			return false;
		}

		var b = obj as KeyBind?;
		if( !b.HasValue )
		{
			return false;
		}

		// Equality ignores the callback and the KeyboardButton reference, so two binds to the same
		// key and settings count as duplicates.
		return b.Value.KeyCode == KeyCode
			&& b.Value.type == type
			&& b.Value.info == info
			&& b.Value.mode == mode
			&& b.Value.Control == Control
			&& b.Value.Alt == Alt
			&& b.Value.Shift == Shift;
	}

	public bool Equals( KeyBind b )
	{
		return b.KeyCode == KeyCode
			&& b.type == type
			&& b.info == info
			&& b.mode == mode
			&& b.Control == Control
			&& b.Alt == Alt
			&& b.Shift == Shift;
	}

	public override int GetHashCode()
	{
		// Only key code, type and mode are hashed; binds differing just in info or modifiers share
		// a hash but remain unequal.
		return  KeyCode.GetHashCode()
			^ type.GetHashCode()
			^ mode.GetHashCode();
	}

	public static bool operator ==( KeyBind lhs, KeyBind rhs ) => lhs.Equals( rhs );
	public static bool operator !=( KeyBind lhs, KeyBind rhs ) => !lhs.Equals( rhs );

	/// <summary>
	///  Gets the virtual key that this binding represent.
	/// </summary>
	public Key VirtualKey => KeyboardButton.KeyFromKeyCode( KeyCode, false );
}
