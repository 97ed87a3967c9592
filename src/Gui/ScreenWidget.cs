/*
 * Parentless root widget fixed at 0, 0 and sized to its manager, keeping its own mouse button
 * states and deciding what input binds see. Mouse hold events on it set its button copies. Keys
 * captured by a bound bind are noted for the frame. Keys reported through KeyCapturedByWidget are
 * locked, so binds read them as Up until release. UpdateInputState clears the frame's caught keys,
 * copies each button's State into LastState and unlocks released keys.
 */
using System;
using System.Collections.Generic;

namespace Brivizo.Gui {
	[Widget]
	public class ScreenWidget : Widget {
		/// <summary>
		/// One copy per button type listed by the input handler at construction; SetMouseStateDown
		/// and SetMouseStateUp index it directly, so an unlisted type throws KeyNotFoundException.
		/// </summary>
		private Dictionary<MouseButtons, MouseButton> buttons;
		private HashSet<Int32> caughtKeys;
		private HashSet<Int32> lockedKeys;

		public ScreenWidget(IWidgetManager manager)
				: base(null) {
			Manager = manager;
			CanCaptureKeys = true;
			buttons = new Dictionary<MouseButtons, MouseButton>();
			caughtKeys = new HashSet<Int32>();
			lockedKeys = new HashSet<Int32>();

			foreach (MouseButton btn in Input.Handler.Mouse.Buttons) {
				buttons[btn.Type] = new MouseButton(btn.Type);
			}
			OnMouseHoldDown = SetMouseStateDown;
			OnMouseHoldUp = SetMouseStateUp;
			OnCaptureKey = CaptureKey;
		}

		/// <summary>
		/// A key already caught by a bound bind this frame stays unlocked; otherwise it stays in
		/// lockedKeys until UpdateInputState sees it go from Down to Up.
		/// </summary>
		public virtual void KeyCapturedByWidget(KeyCaptureEvent e) {
			if (caughtKeys.Contains(e.Button.Code)) return;
			lockedKeys.Add(e.Button.Code);
		}

		public virtual Boolean CaptureKey(KeyCaptureEvent e) {
			if (e.Button.Bound) {
				caughtKeys.Add(e.Button.Code);
				return true;
			}
			return false;
		}

		public virtual void ProcessBinds(TimeSpan gameTime) {
			Mouse mouse = Input.Handler.Mouse;
			bool shift = Input.Handler.GetKey(Key.Shift).State == KeyState.Down;
			bool ctrl = Input.Handler.GetKey(Key.Control).State == KeyState.Down;
			bool alt = Input.Handler.GetKey(Key.Alt).State == KeyState.Down;

			bool compositing = Input.Handler.WasCompositing;

			// If any key bind uses a modifier key itself, that modifier is passed to binds as not
			// held: with Shift down and a bind on Shift, shift && !anyShift is false.
			bool anyShift = false;
			bool anyAlt = false;
			bool anyCtrl = false;

			foreach (IBind bind in Input.Handler.Binds) {
				if (bind is KeyBind keybind) {
					if (keybind.PhysicalKey == Key.Shift) {
						anyShift = true;
						continue;
					}
					if (keybind.PhysicalKey == Key.Control) {
						anyCtrl = true;
						continue;
					}
					if (keybind.PhysicalKey == Key.Alt) {
						anyAlt = true;
						continue;
					}
				}
			}

			foreach (IBind bind in Input.Handler.Binds) {
				if (bind is KeyBind kbind) {
					if (Input.Handler.KeyStates.TryGetValue(kbind.KeyCode, out var keyButton)) {
						KeyState state;
						KeyState first;

						// A locked key reports Up as both current and last state, so its bind sees
						// neither a press nor a release.
						if (!lockedKeys.Contains(kbind.KeyCode)) {
							first = keyButton.LastState;
							state = keyButton.State;
						} else {
							state = first = KeyState.Up;
						}

						kbind.Process(state, first, mouse, gameTime, -1, shift && !anyShift, ctrl && !anyCtrl, alt && !anyAlt, compositing);
					}
				} else if (bind is MouseBind mbind) {
					if (buttons.TryGetValue(mbind.ButtonType, out var mbutton)) {
						mbind.Process(mbutton.State, mbutton.LastState, mouse, gameTime, -1, shift && !anyShift, ctrl && !anyCtrl, alt && !anyAlt, compositing);
					}
				} else {
					bind.Process(mouse, gameTime, -1, shift && !anyShift, ctrl && !anyCtrl, alt && !anyAlt, compositing);
				}
			}
		}

		public virtual void UpdateInputState() {
			caughtKeys.Clear();
			foreach (MouseButton btn in buttons.Values) {
				btn.LastState = btn.State;
			}
			foreach (KeyboardButton key in Input.Handler.KeyStates.Values) {
				if (key.State == KeyState.Up && key.LastState == KeyState.Down) {
					lockedKeys.Remove(key.Code);
				}
			}
		}

		private void SetMouseStateDown(GuiEvent e) => SetMouseStateDown(e.Button.Type);
		public void SetMouseStateDown(MouseButtons type) => buttons[type].State = ButtonState.Down;

		private void SetMouseStateUp(GuiEvent e) => SetMouseStateUp(e.Button.Type);
		public void SetMouseStateUp(MouseButtons type) {
			buttons[type].State = ButtonState.Up;
		}

		public override Boolean HasID { get => true; set { } }
		public override IncrementalID ID { get => 0; set { } }
		public override Double X { get => 0; set { } }
		public override Double Y { get => 0; set { } }
		public override Double Width { get => Manager.Width; set { } }
		public override Double Height { get => Manager.Height; set { } }
	}
}
