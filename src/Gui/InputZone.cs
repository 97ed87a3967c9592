/*
 * Describes one rectangular input region as an immutable value: its owner, bounds, identifier,
 * view position, visibility, whether it can take focus, and optional handlers for mouse, key,
 * focus, copy and native click events. Equality looks only at the rectangle and ID, so zones that
 * differ in source, visibility or handlers still compare equal. Active reports visibility alone.
 */
using System;

namespace Brivizo.Gui
{
    /// <summary>
    /// As a readonly struct a zone is replaced, never edited, so its handlers are fixed once it is
    /// constructed.
    /// </summary>
    public readonly struct InputZone : IEquatable<InputZone>
    {
        public readonly object Source;
        public readonly RectangleF Rectangle;
        public readonly IncrementalID ID;
        public readonly bool CanFocus;
        public readonly Vector2 ViewPosition;
        public readonly bool Visible;
        public readonly ClickHandler OnClick;
        public readonly ClickHandler OnRightClick;
        public readonly MouseMoveHandler OnMouseMove;
        public readonly MouseButtonHandler OnMouseDown;
        public readonly MouseButtonHandler OnMouseUp;
        public readonly MouseButtonHandler OnMouseHoldDown;
        public readonly MouseButtonHandler OnMouseHoldUp;
        public readonly CaptureKeyHandler OnCaptureKey;
        public readonly KeyEventHandler OnKeyDown;
        public readonly KeyEventHandler OnKeyUp;
        public readonly KeyEventHandler OnKeyHoldDown;
        public readonly FocusChangeHandler OnFocus;
        public readonly CopyHandler OnCopy;
        public readonly NativeClickHandler OnNativeClick;
        /// <summary>
        /// All handlers default to null, and a zone cannot take focus unless canFocus is true.
        /// </summary>
        public InputZone(object source, RectangleF rectangle, IncrementalID id, Vector2 viewPosition, bool visible, 
            ClickHandler onClick = null, 
            ClickHandler onRightClick = null,
            MouseMoveHandler onMouseMove = null, 
            MouseButtonHandler onMouseDown = null, 
            MouseButtonHandler onMouseUp = null, 
            MouseButtonHandler onMouseHoldDown = null, 
            MouseButtonHandler onMouseHoldUp = null, 
            CaptureKeyHandler onCaptureKey = null, 
            KeyEventHandler onKeyDown = null, 
            KeyEventHandler onKeyUp = null, 
            KeyEventHandler onKeyHoldDown = null, 
            bool canFocus = false, 
            FocusChangeHandler onFocus = null, 
            CopyHandler onCopy = null, 
            NativeClickHandler onNativeClick = null)
        {
            this.Source = source;
            Rectangle = rectangle;
            this.ID = id;
            ViewPosition = viewPosition;
            Visible = visible;

            OnClick = onClick;
            OnRightClick = onRightClick;
            OnMouseMove = onMouseMove;
            OnMouseDown = onMouseDown;
            OnMouseUp = onMouseUp;
            OnMouseHoldDown = onMouseHoldDown;
            OnMouseHoldUp = onMouseHoldUp;
            OnCaptureKey = onCaptureKey;
            OnKeyDown = onKeyDown;
            OnKeyUp = onKeyUp;
            OnKeyHoldDown = onKeyHoldDown;
            this.CanFocus = canFocus;
            OnFocus = onFocus;
            OnCopy = onCopy;
            OnNativeClick = onNativeClick;
        }
        /// <summary>
        /// The as-cast gives null for any object that is not a boxed InputZone, so every other type
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            var b = obj as InputZone?;
            if (b == null) { return false; }
            return b.Value.Rectangle == this.Rectangle && b.Value.ID == this.ID;
        }
        public bool Equals(InputZone b)
        {
            // Source, visibility, focus and handlers are ignored: two zones with the same bounds
            // and the same ID are equal.
            return this.Rectangle == b.Rectangle && this.ID == b.ID;
        }
        public static bool operator ==(InputZone lhs, InputZone rhs)
        {
            return lhs.Equals(rhs);
        }
        public static bool operator !=(InputZone lhs, InputZone rhs)
        {
            return !lhs.Equals(rhs);
        }
        public override string ToString()
        {
            // Shows only the runtime type name of the source, or "null", not the bounds or ID.
            return string.Format("{0}:{1}", nameof(InputZone), Source != null ? Source.GetType().FullName : "null");
        }
        /// <summary>
        /// Mirrors Visible with no other condition.
        /// </summary>
        public bool Active
        {
            get
            {
                return Visible;
            }
        }
    }
}
