using System;
using System.Collections.Generic;
using Brivizo;

namespace Brivizo.Gui
{
    public partial class GuiInput
    {
        private List<KeyboardButton> keys = new List<KeyboardButton>();

        /// <summary>
        /// Pumps the input handler for the frame (its UpdateState, which WidgetManager.Update
        /// follows with the screen's binds and the IME state, so a game with a GUI does not call
        /// InputHandler.ProcessInput itself) and queues the frame's events against the zones
        /// confirmed in the previous frame. Mouse events go to the zone holding the mouse lock, or
        /// else to the topmost active zone under the mouse; a left press moves the focus; keys go
        /// through OnKey to the zones that capture them.
        /// </summary>
        public void DetermineEvents(TimeSpan gameTime)
        {
            input.UpdateState(-1, out shift, out control, out alt);
            var mouse = input.Mouse;

            InputZone? over = null;
            for (int i = zones.Count - 1; i >= 0; i--)
            {
                // A zone whose widget has left its manager (removed since the last frame) is not hit.
                if (zones[i].Active && !(zones[i].Source is IWidget w && w.Manager == null) && Contains(zones[i].Rectangle, mouse))
                {
                    over = zones[i];
                    break;
                }
            }
            lastMouseOver = over ?? default(InputZone);

            InputZone? target = mouseLock != null ? mouseLock.Zone : over;
            if (target.HasValue && (mouse.X != mouse.LastX || mouse.Y != mouse.LastY))
            {
                var z = target.Value;
                var e = MouseEvent(gameTime, z, null);
                if (z.OnMouseMove != null) events.Add(() => z.OnMouseMove(e));
            }

            bool anyDown = false;
            foreach (MouseButton button in mouse.Buttons)
            {
                if (button.State == ButtonState.Down && button.LastState == ButtonState.Up)
                {
                    if (mouseLock == null && over.HasValue)
                    {
                        mouseLock = new MouseLock(over.Value);
                        target = over;
                    }
                    if (button.Type == MouseButtons.Left)
                        ChangeFocus(over.HasValue && over.Value.CanFocus ? over : null);
                    if (target.HasValue)
                    {
                        var z = target.Value;
                        var e = MouseEvent(gameTime, z, button);
                        if (z.OnMouseDown != null) events.Add(() => z.OnMouseDown(e));
                    }
                }
                else if (button.State == ButtonState.Up && button.LastState == ButtonState.Down && target.HasValue)
                {
                    var z = target.Value;
                    var e = MouseEvent(gameTime, z, button);
                    if (z.OnMouseUp != null) events.Add(() => z.OnMouseUp(e));
                    // A click needs the press and the release on the same zone.
                    if (over.HasValue && over.Value == z)
                    {
                        var c = MouseEvent(gameTime, z, button);
                        if (button.Type == MouseButtons.Left)
                        {
                            if (z.OnNativeClick != null) events.Add(() => z.OnNativeClick());
                            if (z.OnClick != null) events.Add(() => z.OnClick(c));
                        }
                        else if (button.Type == MouseButtons.Right && z.OnRightClick != null)
                            events.Add(() => z.OnRightClick(c));
                    }
                }

                if (target.HasValue)
                {
                    var z = target.Value;
                    var e = MouseEvent(gameTime, z, button);
                    if (button.State == ButtonState.Down && z.OnMouseHoldDown != null) events.Add(() => z.OnMouseHoldDown(e));
                    if (button.State == ButtonState.Up && z.OnMouseHoldUp != null) events.Add(() => z.OnMouseHoldUp(e));
                }
                anyDown |= button.State == ButtonState.Down;
            }
            // The lock ends with the last button released; NewFrame drops it.
            if (mouseLock != null && !anyDown)
                clearMouseLock = true;

            // A snapshot, since a capture handler may add keys to the handler's states.
            keys.Clear();
            keys.AddRange(input.KeyStates.Values);
            foreach (var key in keys)
            {
                if (key.State == KeyState.Down || key.LastState == KeyState.Down)
                    OnKey(key);
            }
            foreach (var keyEvent in keyEvents)
            {
                events.Add(() => keyEvent(gameTime, mouse));
            }
        }

        /// <summary>
        /// True if the zone is active and the topmost one under the mouse.
        /// </summary>
        public bool IsMouseOver(InputZone zone)
        {
            return zone.Active && lastMouseOver == zone && Contains(zone.Rectangle, input.Mouse);
        }

        private static bool Contains(RectangleF r, Mouse mouse)
        {
            return mouse.X >= r.Left && mouse.X < r.Right && mouse.Y >= r.Top && mouse.Y < r.Bottom;
        }

        /// <summary>
        /// Moves the focus and tells the zone losing it and the zone gaining it.
        /// </summary>
        private void ChangeFocus(InputZone? zone)
        {
            if (focusZone == zone)
                return;
            var old = focusZone;
            SetFocus(zone);
            if (old.HasValue && old.Value.OnFocus != null) events.Add(() => old.Value.OnFocus(false));
            if (zone.HasValue && zone.Value.OnFocus != null) events.Add(() => zone.Value.OnFocus(true));
        }

        /// <summary>
        /// A mouse event with the position in the zone's widget's own scrolled coordinates.
        /// </summary>
        private GuiEvent MouseEvent(TimeSpan gameTime, InputZone zone, MouseButton button)
        {
            var mouse = input.Mouse;
            var widget = zone.Source as IWidget;
            return new GuiEvent(gameTime, InputDevice.Mouse, mouse, shift, control, alt)
            {
                Button = button,
                X = mouse.X - (widget != null ? widget.ScreenX : zone.Rectangle.X) + zone.ViewPosition.X,
                Y = mouse.Y - (widget != null ? widget.ScreenY : zone.Rectangle.Y) + zone.ViewPosition.Y,
            };
        }
    }
}
