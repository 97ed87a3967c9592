/*
 * Binds a mouse button to a callback. Process reads the button's current and last state. It fires
 * when the mode and modifier flags match and the state transition fits the bind's InputType.
 * Equality and hashing go by button type rather than by the MouseButton instance. MouseButton
 * itself holds one button's states and a name fixed at construction.
 */
using System;

namespace Brivizo;

// Bindings
public readonly struct MouseBind : IBind, IEquatable<MouseBind>
{
	public readonly MouseButtons ButtonType;
	/// <summary>
	/// The state object read on each Process call, so it must be non-null for the overload that
	/// reads state itself.
	/// </summary>
	public readonly MouseButton Button;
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
		get { return InputDevice.Mouse; }
	}

	public MouseBind( MouseButton button, MouseButtons buttonType, InputType type, InputCallback callback, int info = -1, int mode = -1,
					bool shift = false, bool control = false, bool alt = false )
	{
		Button = button;
		ButtonType = buttonType;
		this.type = type;
		Callback = callback;
		this.info = info;
		this.mode = mode;
		Shift = shift;
		Control = control;
		Alt = alt;
	}

	public void Process( Mouse mouse, TimeSpan gameTime, int mode, bool shift, bool control, bool alt, bool compositing )
	{
		Process( Button.State, Button.LastState, mouse, gameTime, mode, shift, control, alt, compositing );
	}

	public void Process( ButtonState state, ButtonState lastState, Mouse mouse, TimeSpan gameTime, int mode, bool shift, bool control, bool alt, bool compositing )
	{
		// Modifiers must match exactly, so a bind made without Shift does not fire while Shift is
		// held.
		if( ( this.mode > -1 && mode != this.mode )
			||   ( Shift != shift || Control != control || Alt != alt ) )
			return;

		bool execute = false;
		// With Down, a state of Down after a last state of Up fires once; a held button then has
		// both states Down and stops firing.
		if( type == InputType.Down )
		{
			execute = state == ButtonState.Down && lastState == ButtonState.Up;
		}
		else if( type == InputType.Up )
		{
			execute = state == ButtonState.Up && lastState == ButtonState.Down;
		}
		else if( type == InputType.RepeatWhileDown )
		{
			execute = state == ButtonState.Down;
		}
		else if( type == InputType.RepeatWhileUp )
		{
			execute = state == ButtonState.Up;
		}

		if( execute )
		{
			// The event carries the caller's mode and modifier flags, not the bind's own values.
			InputEvent evt = new InputEvent( this, gameTime, InputDevice.Mouse, info,  mode, mouse, shift, control, alt );
			Callback( evt );
		}
	}

	public override bool Equals( object obj )
	{
		if( obj == null )
		{
			return false;
		}

		var b = obj as MouseBind?;
		if( !b.HasValue )
		{
			return false;
		}

		// Compares ButtonType and the settings, ignoring the Button instance and the Callback.
		return b.Value.ButtonType == ButtonType
			&& b.Value.type == type
			&& b.Value.info == info
			&& b.Value.mode == mode
			&& b.Value.Control == Control
			&& b.Value.Alt == Alt
			&& b.Value.Shift == Shift;
	}

	public bool Equals( MouseBind b )
	{
		return b.ButtonType == ButtonType
			&& b.type == type
			&& b.info == info
			&& b.mode == mode
			&& b.Control == Control
			&& b.Alt == Alt
			&& b.Shift == Shift;
	}

	public override int GetHashCode()
	{
		// Hashes only a subset of the compared fields, which keeps equal binds hashing alike.
		return  ButtonType.GetHashCode()
			^ type.GetHashCode()
			^ mode.GetHashCode()
			;
	}

	public static bool operator ==( MouseBind lhs, MouseBind rhs ) => lhs.Equals( rhs );
	public static bool operator !=( MouseBind lhs, MouseBind rhs ) => !lhs.Equals( rhs );
}

/// <summary>
/// Holds the current and latest states of a mouse button.
/// </summary>
[Gui.Documentation.GuiSupport ]
public class MouseButton
{
	// Name of the button
	public readonly string Name;

	// Current state of the button
	public ButtonState State;

	// Last state of the button
	public ButtonState LastState;

	// The current button state for use in rendering
	public ButtonState RealTimeState;

	// The type of the button
	public readonly MouseButtons Type;

	/// <summary>
	/// Creates new mouse button object to store a button state and last state.
	/// </summary>
	/// <param name="button">Index of the button.</param>
	public MouseButton( MouseButtons button )
	{
		Type = button;
		// Name comes from the enum value and is what ToString returns.
		Name = button.GetName<MouseButtons>();
	}

	public override string ToString()
	{
		return Name;
	}
}
