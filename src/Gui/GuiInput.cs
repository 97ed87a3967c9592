/*
 * Tracks the input zones a GUI declares each frame and routes keyboard, copy and mouse-lock
 * queries to them. Each frame runs NewFrame, then ConfirmZone for every live zone, then
 * FinishFrame, which visits zones confirmed last frame but not this one. Keyboard and copy
 * requests search the confirmed zones from the last confirmed backward, so later zones win.
 * Captured key transitions are queued as closures in keyEvents rather than run at once. Focus and
 * mouse lock are single shared slots, checked against the zone's Active flag.
 */
using System;
using System.Collections.Generic;
using Brivizo;

namespace Brivizo.Gui
{
    public partial class GuiInput
    {
        public InputHandler Handler => input;

        private IWidgetManager manager;
        private InputHandler input;

        /// <summary>
        /// The two lists are swapped by NewFrame, and ConfirmZone removes each reconfirmed zone
        /// from lastZones. After a frame, lastZones therefore holds only the zones that
        /// disappeared.
        /// </summary>
        private List<InputZone> lastZones;
        private List<InputZone> zones;

        /// <summary>
        /// Holds the subset of this frame's zones that have OnCaptureKey, kept in confirmation
        /// order.
        /// </summary>
        private List<InputZone> keyboardConsumers;

        private InputZone? focusZone = null;

        private InputZone lastMouseOver;
        private MouseLock mouseLock;

        /// <summary>
        /// When set, the mouse lock is dropped at the start of the next NewFrame rather than
        /// immediately.
        /// </summary>
        private bool clearMouseLock;

        private List<Action> events;
        private List<Action<TimeSpan, Mouse>> keyEvents;

        private bool shift = false;
        private bool control = false;
        private bool alt = false;

        public GuiInput(IWidgetManager manager, InputHandler input)
        {
            this.manager = manager;
            this.input = input;
            zones = new List<InputZone>();
            lastZones = new List<InputZone>();
            events = new List<Action>();
            keyEvents = new List<Action<TimeSpan, Mouse>>();
            keyboardConsumers = new List<InputZone>();

            input.OnKeyDown += OnKey;
            input.OnKeyUp += OnKey;
            input.OnCopy += OnCopy;
        }

        public void SetFocus(InputZone? zone = null)
        {
            this.focusZone = zone;
        }

        /// <summary>
        /// Asks zones newest first, and the first handler returning non-null text wins. Null comes
        /// back when no zone answers or none are confirmed.
        /// </summary>
        private string OnCopy(bool cut)
        {
            for(int i = zones.Count - 1; i >= 0; i--)
            {
                var zone = zones[i];
                if (zone.OnCopy != null)
                {
                    var text = zone.OnCopy(cut);
                    if (text != null)
                        return text;
                }
            }
            return null;
        }

        private void OnKey(KeyInputEvent e)
        {
            var ev = new KeyCaptureEvent(e.Key.Code, e.Key.RealTimeState, e.Key);
            for(int i = keyboardConsumers.Count - 1; i >= 0; i--)
            {
                var zone = keyboardConsumers[i];
                // The first active consumer that accepts the key marks the raw event handled and
                // stops the search.
                if (zone.Active && zone.OnCaptureKey != null && zone.OnCaptureKey(ev))
                {
                    e.PreventDefault = true;
                    return;
                }
            }
        }

        private void OnKey(KeyboardButton key)
        {
            var ev = new KeyCaptureEvent(key.Code, key.State, key);
            for (int i = keyboardConsumers.Count - 1; i >= 0; i--)
            {
                var zone = keyboardConsumers[i];
                if (zone.Active && zone.OnCaptureKey != null && zone.OnCaptureKey(ev))
                {
                    if (key.Bound)
                        manager.Screen.KeyCapturedByWidget(ev);

                    // A press queues OnKeyDown and a release queues OnKeyUp. While the key is down
                    // OnKeyHoldDown is queued too, so a fresh press queues both. The closures read
                    // shift, control and alt when they run, not when they are queued.
                    if (key.LastState == KeyState.Up && key.State == KeyState.Down)
                    {
                        if(zone.OnKeyDown != null)
                            keyEvents.Add((t, m) => zone.OnKeyDown(new GuiEvent(t, InputDevice.Keyboard, m, shift, control, alt) { Key = key }));
                    }
                    else if (key.LastState == KeyState.Down && key.State == KeyState.Up)
                    {
                        if (zone.OnKeyUp != null)
                            keyEvents.Add((t, m) => zone.OnKeyUp(new GuiEvent(t, InputDevice.Keyboard, m, shift, control, alt) { Key = key }));
                    }

                    if (key.State == KeyState.Down && zone.OnKeyHoldDown != null)
                    {
                        keyEvents.Add((t, m) => zone.OnKeyHoldDown(new GuiEvent(t, InputDevice.Keyboard, m, shift, control, alt) { Key = key }));
                    }
                    return;
                }
            }
        }

        public void DispatchEvents()
        {
            for (int i = 0; i < events.Count; i++)
            {
                events[i].Invoke();
            }
        }

        public void NewFrame()
        {
            if(clearMouseLock)
            {
                mouseLock = null;
                clearMouseLock = false;
            }
            // Swapping keeps both lists: the current list becomes lastZones and the former
            // lastZones is cleared for reuse.
            var temp = lastZones;
            lastZones = zones;
            zones = temp;

            zones.Clear();
            events.Clear();
            keyEvents.Clear();
            keyboardConsumers.Clear();
        }

        /// <summary>
        /// True only while this zone holds the active mouse lock, the pointer is over it and the
        /// left button is down.
        /// </summary>
        public bool IsPressed(InputZone zone)
            => mouseLock != null && mouseLock.Zone == zone && IsMouseOver(zone) && input.Mouse.LeftButton.State == ButtonState.Down && mouseLock.Zone.Active;

        public bool HasMouseLock(InputZone zone)
            => mouseLock != null && mouseLock.Zone == zone && mouseLock.Zone.Active;

        public bool HasFocus(InputZone zone)
        {
            // focusZone is a nullable struct, so both no focus and an inactive focused zone give
            // false.
            return focusZone.HasValue && focusZone.Value == zone && focusZone.Value.Active;
        }

        public virtual void ConfirmZone(InputZone zone)
        {
            zones.Add(zone);
            lastZones.Remove(zone);

            if (zone.OnCaptureKey != null)
                keyboardConsumers.Add(zone);
            
        }

        /// <summary>
        /// Must run after every ConfirmZone of the frame, or zones still to be confirmed would be
        /// treated as dropped.
        /// </summary>
        public void FinishFrame()
        {
            for(int i = 0; i < lastZones.Count; i++)
            {
                var zone = lastZones[i];
                InvalidateZone(zone);
            }
        }

        private void InvalidateZone(InputZone zone)
        {
        }
    }
}
