/*
 * Tracks the mouse position and five button state objects, and binds gamepad buttons to callbacks.
 * Mouse creates its buttons once, and ButtonFromIndex, the properties and the enumerator all
 * return those same instances; the enumerator yields them as Left, Middle, Right, Button4,
 * Button5. GamepadBind polls each gamepad slot through a delegate. It fires its callback when the
 * mode, the player and the press transition match its settings.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace Brivizo;

/// <summary>
///   Object that represents the mouse and its current state.
/// </summary>
public class Mouse
{
	/// <summary>
	/// Created once per Mouse, so references taken from the properties keep showing later state
	/// changes.
	/// </summary>
	private MouseButton
		leftButton = new MouseButton( MouseButtons.Left ),
		middleButton = new MouseButton( MouseButtons.Middle ),
		rightButton = new MouseButton( MouseButtons.Right ),
		button4 = new MouseButton( MouseButtons.Button4 ),
		button5 = new MouseButton( MouseButtons.Button5 );

	// X position of the Mouse
	public int X, LastX;

	// The position as a double for Realtime applications
	public double RealTimeX;

	// Y position of the Mouse
	public int Y, LastY;

	// The position as a double for Realtime applications
	public double RealTimeY;

	// If the Mouse is currenly in Frame.
	public bool InFrame;

	// States of the buttons
	public MouseButton LeftButton { get { return leftButton; } }
	public MouseButton MiddleButton { get { return middleButton; } }
	public MouseButton RightButton { get { return rightButton; } }
	public MouseButton Button4 { get { return button4; } }
	public MouseButton Button5 { get { return button5; } }

	/// <summary>
	/// Returns a new wrapper each time, and enumerating it reads the buttons live from this Mouse.
	/// </summary>
	public MouseButtonCollection Buttons
	{
		get { return new MouseButtonCollection( this ); }
	}

	/// <summary>
	/// Casts index to MouseButtons, and any value that matches none of the five buttons returns
	/// null.
	/// </summary>
	public MouseButton ButtonFromIndex( int index )
	{
		return ( ( MouseButtons )index ) switch
		{
			MouseButtons.Left => LeftButton,
			MouseButtons.Middle => MiddleButton,
			MouseButtons.Right => RightButton,
			MouseButtons.Button4 => Button4,
			MouseButtons.Button5 => Button5,
			_ => null
		};
	}

	public static bool IsInFrame( int x, int y, GameContainer container )
	{
		// Width and Height are exclusive: with a width of 800, x 799 is inside and x 800 is not.
		return x >= 0 && y >= 0 && x < container.Width && y < container.Height;
	}

	public Point Location
	{
		get { return new Point( X, Y ); }
	}



	public readonly struct MouseButtonCollection : System.Collections.Generic.IEnumerable<MouseButton>
	{
		private readonly Mouse mouse;

		public MouseButtonCollection( Mouse mouse )
		{
			this.mouse = mouse;
		}

		/* Returns MouseButtonEnumerator. */
		public MouseButtonEnumerator GetEnumerator()
		{
			return new MouseButtonEnumerator( mouse );
		}

		System.Collections.Generic.IEnumerator<MouseButton> System.Collections.Generic.IEnumerable<MouseButton>.GetEnumerator()
		{
			return GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public struct MouseButtonEnumerator : System.Collections.Generic.IEnumerator<MouseButton>
	{
		private Mouse mouse;
		private int index;
		private MouseButton current;

		public MouseButtonEnumerator( Mouse mouse )
		{
			this.mouse = mouse;
			index = 0;
			current = null;
		}

		/// <summary>
		/// Yields the five buttons by position 0 to 4, and a sixth call returns false and clears
		/// Current until Reset.
		/// </summary>
		public bool MoveNext()
		{
			if( (index >= 0) && (index < 5) )
			{
				switch( index )
				{
					case 0: current = mouse.LeftButton; break;
					case 1: current = mouse.MiddleButton; break;
					case 2: current = mouse.RightButton; break;
					case 3: current = mouse.Button4; break;
					case 4: current = mouse.Button5; break;
				}

				index++;
				return true;
			}
			else
			{
				current = null;
				return false;
			}
		}

		public MouseButton Current
		{
			get { return current; }
		}

		object System.Collections.IEnumerator.Current
		{
			get { return Current; }
		}

		public void Dispose() { }

		public void Reset()
		{
			index = 0;
			current = null;
		}
	}
}



// Bindings
public readonly struct GamepadBind : IBind, IEquatable<GamepadBind>
{
	/// <summary>
	/// Called with each slot index from 0, and a null result means there is no gamepad in that
	/// slot.
	/// </summary>
	public delegate Gamepad GetGamepadDel( int index );

	public readonly GamepadButtons Button;
	private readonly InputType type;
	public readonly InputCallback Callback;
	private readonly int info, mode;

	public readonly GetGamepadDel GetGamepad;
	public readonly int PlayerIndex; // -1 is any player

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
		get { return InputDevice.Gamepad; }
	}

	public GamepadBind( GetGamepadDel getGamepad, GamepadButtons button, InputType type, InputCallback callback, int playerIndex = -1,
						int info = -1, int mode = -1 )
	{
		Button = button;
		this.type = type;
		Callback = callback;
		this.info = info;
		this.mode = mode;

		GetGamepad = getGamepad;
		// Any negative index becomes -1, meaning every player, so -5 and -1 give equal binds.
		PlayerIndex = playerIndex < 0 ? -1 : playerIndex;
	}

	/// <summary>
	/// Polls every slot below InputHandler.MaxGamepads, so a bind for any player can fire once for
	/// each connected pad in one call.
	/// </summary>
	public void Process( Mouse mouse, TimeSpan gameTime, int mode, bool shift, bool control, bool alt, bool compositing )
	{
		for( int i = 0; i < InputHandler.MaxGamepads; i++ )
		{
			Gamepad gamepad = GetGamepad( i );
			if( gamepad != null )
			{
				Process( gamepad, gamepad[Button].IsPressed, gamepad[Button].WasPressed, mouse, gameTime, mode, compositing );
			}
		}
	}

	public void Process( Gamepad gamepad, bool pressed, bool wasPressed, Mouse mouse, TimeSpan gameTime, int mode, bool compositing )
	{
		// A bind mode of -1 accepts every mode; otherwise the mode must match exactly.
		if( ( this.mode > -1 && mode != this.mode ) ||
			( PlayerIndex > -1 && gamepad.Index != PlayerIndex ) )
			return;

		bool execute = false;
		// Down and Up fire only on the frame the pressed flag changes, while the repeat types fire
		// on every call as long as the state holds.
		if( type == InputType.Down )
		{
			execute = pressed && !wasPressed;
		}
		else if( type == InputType.Up )
		{
			execute = !pressed && wasPressed;
		}
		else if( type == InputType.RepeatWhileDown )
		{
			execute = pressed;
		}
		else if( type == InputType.RepeatWhileUp )
		{
			execute = !pressed;
		}

		if( execute )
		{
			// Gamepad events always report Shift, Control and Alt as false.
			InputEvent evt = new InputEvent( this, gameTime, InputDevice.Gamepad, info,  mode, mouse, gamepad, false, false, false );
			Callback( evt );
		}
	}

	/// <summary>
	/// Equality ignores the callback and the delegate, so binds that differ only there count as
	/// duplicates.
	/// </summary>
	public override bool Equals( object obj )
	{
		if( obj == null )
		{
			return false;
		}

		var b = obj as GamepadBind?;
		if( !b.HasValue )
		{
			return false;
		}

		return b.Value.PlayerIndex == PlayerIndex
			&& b.Value.Button == Button
			&& b.Value.type == type
			&& b.Value.info == info
			&& b.Value.mode == mode;
	}

	public bool Equals( GamepadBind b )
	{
		return b.PlayerIndex == PlayerIndex
			&& b.Button == Button
			&& b.type == type
			&& b.info == info
			&& b.mode == mode;
	}

	/// <summary>
	/// Hashes a subset of the compared fields, so equal binds always hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return  PlayerIndex.GetHashCode()
			^ Button.GetHashCode()
			^ type.GetHashCode()
			^ mode.GetHashCode();
	}

	public static bool operator ==( GamepadBind lhs, GamepadBind rhs ) => lhs.Equals( rhs );
	public static bool operator !=( GamepadBind lhs, GamepadBind rhs ) => !lhs.Equals( rhs );
}
