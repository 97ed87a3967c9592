/*
 * Immutable record of one input occurrence: its game time, device, mouse and optional gamepad
 * state, modifier keys, and the bind that triggered it. Each of the three bind-specific
 * constructors sets exactly one bind and leaves the other two null, and only the gamepad
 * constructor supplies a Gamepad.
 */
using System;

namespace Brivizo
{
	public readonly struct InputEvent
	{
		public readonly KeyBind? KeyBind;
		public readonly MouseBind? MouseBind;
		public readonly GamepadBind? GamepadBind;
		public readonly TimeSpan GameTime;
		public readonly InputDevice Device;
		public readonly int Info;
		public readonly int Mode;
		public readonly Mouse Mouse;
		public readonly Gamepad? Gamepad;
		public readonly bool Shift;
		public readonly bool Control;
		public readonly bool Alt;

		public InputEvent(KeyBind bind, TimeSpan gameTime, InputDevice device, int info, int mode, Mouse mouse, bool shift, bool control, bool alt) : this(gameTime, device, info, mode, mouse, null, shift, control, alt, bind, null, null)
		{
		}

		public InputEvent(MouseBind bind, TimeSpan gameTime, InputDevice device, int info, int mode, Mouse mouse, bool shift, bool control, bool alt) : this(gameTime, device, info, mode, mouse, null, shift, control, alt, null, bind, null)
		{
		}

		public InputEvent(GamepadBind bind, TimeSpan gameTime, InputDevice device, int info, int mode, Mouse mouse, Gamepad gamepad, bool shift, bool control, bool alt) : this(gameTime, device, info, mode, mouse, gamepad, shift, control, alt, null, null, bind)
		{
		}

		/// <summary>
		/// All other constructors funnel into this one, which copies every argument unchanged.
		/// </summary>
		public InputEvent(TimeSpan gameTime, InputDevice device, int info, int mode, Mouse mouse, Gamepad? gamepad, bool shift, bool control, bool alt, KeyBind? keyBind, MouseBind? mouseBind, GamepadBind? gamepadBind)
		{
			this.GameTime = gameTime;
			this.Device = device;
			this.Info = info;
			this.Mode = mode;
			this.Mouse = mouse;
			this.Gamepad = gamepad;
			this.Shift = shift;
			this.Control = control;
			this.Alt = alt;
			this.KeyBind = keyBind;
			this.MouseBind = mouseBind;
			this.GamepadBind = gamepadBind;
		}
	}
}
