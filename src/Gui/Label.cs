/*
 * A text widget that keeps its text in a ScreenString, lays it out and draws it with a MultiFont,
 * and can let the user select it with the left mouse button and copy it. The AutoSize mode decides
 * which of width and height follow the measured text. LayoutSelf wraps the text and resizes the
 * widget, and PostLayout then sets the ScreenString's maximum box from the result. MultiLine,
 * WordWrapped and AutoSize together decide whether the ScreenString wraps. A TextSelection over
 * the same ScreenString is moved by mouse events, cleared on focus loss and drawn in RenderSelf.
 */
using System;
using System.Collections.Generic;
using Brivizo.Text;
using Brivizo.Gui.Documentation;

namespace Brivizo.Gui {
	[Widget]
	public class Label : Widget {
		public static Color DefaultSelectionColor { get; set; }

		Color     topColor         = Color.White;
		Color     bottomColor      = Color.White;
		Color     strokeTopColor   = Color.Black;
		Color     strokeBottomColor= Color.Black;
		MultiFont font;
		string    fontName;
		bool      stroke = false;
		/// <summary>
		/// The default is Both, so the constructor passes false as the fourth ScreenString
		/// argument, and a new label starts unwrapped.
		/// </summary>
		ImplicitEnum<AutoSizing>    autoSize     = AutoSizing.Both;
		/// <summary>
		/// The wrap setting that was asked for. It is kept apart from wrapped.Wrapped so that
		/// MultiLine and AutoSize can restore it once wrapping is allowed again.
		/// </summary>
		bool      _wrapped         = true;
		protected ScreenString      wrapped;
		bool      multiLine        = true;
		TextAlign textAlign        = TextAlign.TopLeft;
		TextSelection _selection;
		/// <summary>
		/// The setter unsubscribes before subscribing so the handler is never attached twice to the
		/// same selection. It then fires the handler once, so subclasses react to the swap itself.
		/// </summary>
		protected TextSelection selection {
			get {
				return _selection;
			}
			set {
				if(_selection != value) {
					_selection = value;
					_selection.OnChange -= _SelectionChanged;
					_selection.OnChange += _SelectionChanged;
					_SelectionChanged(value);
				}
			}
		}

		bool        canSelect;
		Color?      selectionColor;
		protected bool selecting = false;

		/// <summary>
		/// Focus and key capture are turned on because selecting and copying both depend on
		/// HasFocus.
		/// </summary>
		public Label(IWidget parent) : base(parent) {
			CanFocus = true;
			CanCaptureKeys = true;
			// Kerning is read here while wrapped is still null, which is why that getter checks
			// for null. The initial kerning argument is therefore false.
			wrapped = new ScreenString(null, 14, null, (autoSize.Value == AutoSizing.None || autoSize.Value == AutoSizing.Height) && multiLine, 1.0, Kerning, true, null, true);
			_selection = new TextSelection(wrapped);
			// The field was assigned directly, bypassing the property setter, so the change
			// handler is attached here by hand.
			selection.OnChange += _SelectionChanged;
			VisibleTextLength = -1;
		}

		/// <summary>
		/// Only changes from the current selection are forwarded. Events from a selection that has
		/// since been replaced are ignored.
		/// </summary>
		void _SelectionChanged(TextSelection selection) {
			if(this.selection == selection) {
				SelectionChanged();
			}
		}

		protected virtual void SelectionChanged() {}

		/// <summary>
		/// The C key is claimed only when a selectable, focused label has a non-empty selection.
		/// Every other key goes to the base.
		/// </summary>
		protected override bool CaptureKey(KeyCaptureEvent e, CaptureKeyHandler handler) {
			if(CanSelect && HasFocus && this.selection.Length > 0 && e.VirtualKey == Key.C) return true;
			return base.CaptureKey(e, handler);
		}

		protected override void KeyDown(GuiEvent e, KeyEventHandler handler) {
			base.KeyDown(e, handler);
			if(e.PreventDefault) return;
		}

		/// <summary>
		/// The base Copy gets the first chance while focused, and any non-null result wins. With
		/// markup on, the selection goes to the clipboard as plain text, RTF and HTML, formatted as
		/// at the selection start, and null is returned. Without markup, the raw selected text is
		/// returned instead.
		/// </summary>
		protected override string Copy(bool cut, CopyHandler handler) {
			if(HasFocus) {
				var copied = base.Copy(cut, handler);
				if(copied != null) return copied;
			}
			if(CanSelect && HasFocus && this.selection.Length > 0) {
				if(AllowMarkup) {
					var text = this.selection.Text;
					Clipboard.SetText(
						Markup.Remove(text),
						Markup.ToRtf(text, wrapped.FormattingAtIndex(this.selection.Start), this.Align),
						Markup.ToHtml(text, wrapped.FormattingAtIndex(this.selection.Start), this.Align)
					);
				}
				else {
					return selection.Text;
				}
			}
			return null;
		}

		protected override void MouseDown(GuiEvent e, MouseButtonHandler handler) {
			base.MouseDown(e, handler);
			if(e.PreventDefault) return;

			// A press puts both ends of the selection on the character under the pointer, giving
			// an empty selection that MouseHoldDown then extends. Subtracting the left and top
			// padding makes the point relative to the text area.
			if(CanSelect && e.Button.Type == MouseButtons.Left) {
				selecting = true;
				selection.InitialIndex = wrapped.IndexFromPosition(new Vector2(e.X - Padding.Left, e.Y - Padding.Top), this.Align);
				selection.FinalIndex = wrapped.IndexFromPosition(new Vector2(e.X - Padding.Left, e.Y - Padding.Top), this.Align);
			}
		}

		protected override void MouseHoldDown(GuiEvent e, MouseButtonHandler handler) {
			base.MouseHoldDown(e, handler);
			if(e.PreventDefault) return;

			if(CanSelect && e.Button.Type == MouseButtons.Left) {
				// Only the final end follows the drag, so dragging back past the press point
				// leaves FinalIndex before InitialIndex.
				this.selection.FinalIndex = wrapped.IndexFromPosition(new Vector2(e.X - Padding.Left, e.Y - Padding.Top), this.Align);
			}
		}

		protected override void MouseUp(GuiEvent e, MouseButtonHandler handler) {
			base.MouseUp(e, handler);
			if(e.PreventDefault) return;

			selecting = false;
		}

		protected override void Focus(bool value, FocusChangeHandler handler) {
			if(!value)
				this.selection.Clear();
			base.Focus(value, handler);
		}

		/// <summary>
		/// The widget is sized to the text plus padding. For example, 80x16 text with 4 pixels of
		/// padding on every side gives 88x24. While the font is not loaded, only the padding
		/// counts.
		/// </summary>
		protected virtual void Resize() {
			if(SpriteFont != null && SpriteFont.Loaded) {
				if(autoSize.Value == AutoSizing.Both) {
					Width = wrapped.Width + Padding.Horizontal;
					Height = wrapped.Height + Padding.Vertical;
				}
				else if(autoSize.Value == AutoSizing.Width)
					Width = wrapped.Width + Padding.Horizontal;
				else
					Height = wrapped.Height + Padding.Vertical;
			}
			else {
				if(autoSize.Value == AutoSizing.Both) {
					Width = Padding.Horizontal;
					Height = Padding.Vertical;
				}
				else if(autoSize.Value == AutoSizing.Width)
					Width = Padding.Horizontal;
				else
					Height = Padding.Vertical;
			}
		}

		/// <summary>
		/// The font is assigned before wrapping so that a changed Font is used. Wrapping waits
		/// until the font has loaded.
		/// </summary>
		public override void LayoutSelf(IGuiContext context) {
			base.LayoutSelf(context);
			wrapped.Font = SpriteFont;
			if(SpriteFont != null && SpriteFont.Loaded) {
				wrapped.WordWrap();
			}
			if(autoSize.Value != AutoSizing.None) Resize();
		}

		/// <summary>
		/// On an auto-sized axis the measured text is its own limit, and on a fixed axis the limit
		/// is the label size minus padding. For example, AutoSize Height on a 200-wide label with
		/// 10 horizontal padding gives MaxWidth 190.
		/// </summary>
		public override void PostLayout(IGuiContext context) {
			base.PostLayout(context);
			if(autoSize.Value != AutoSizing.None) {
				if(autoSize.Value == AutoSizing.Both) {
					wrapped.MaxWidth = wrapped.Width;
					wrapped.MaxHeight = wrapped.Height;
				}
				else if(autoSize.Value == AutoSizing.Width) {
					wrapped.MaxWidth = wrapped.Width;
					wrapped.MaxHeight = Height - Padding.Vertical;
				}
				else {
					wrapped.MaxWidth = Width - Padding.Horizontal;
					wrapped.MaxHeight = wrapped.Height;
				}
			}
			else {
				wrapped.MaxWidth = Width - Padding.Horizontal;
				wrapped.MaxHeight = Height - Padding.Vertical;
			}
		}

		/// <summary>
		/// Every colour is multiplied by the widget's Color, so the tint affects both fill and
		/// stroke. Drawing starts at the top-left of TextBounds, inside the padding.
		/// </summary>
		public override void RenderSelf(IGuiContext context) {
			base.RenderSelf(context);
			if(!Text.IsEmpty() && SpriteFont != null && SpriteFont.Loaded) {
				wrapped.Draw(
					TextBounds.Location,
					topColor * Color,
					bottomColor * Color,
					stroke,
					strokeTopColor * Color,
					strokeBottomColor * Color,
					selection,
					SelectionColor,
					textAlign,
					this.VisibleTextStart,
					this.VisibleTextLength
				);
			}
		}

		/// <summary>
		/// Falls back to Content.DefaultFont when no font has been set or GetFont returned null.
		/// </summary>
		public MultiFont SpriteFont { get { return font ?? Content.DefaultFont; } }

		[GenerateDocs]
		public string Text {
			get { return wrapped.Value; }
			// Single-line labels pass the value through RemoveNewlines before storing it.
			set { wrapped.Value = multiLine? value : value.RemoveNewlines(); }
		}

		[GenerateDocs]
		public TextSelection Selection { get { return selection; } }

		[GenerateDocs]
		public string Font {
			get { return fontName; }
			// The name is kept exactly as given and the MultiFont is looked up at once.
			set {
				fontName = value;
				font = Content.GetFont(fontName);
			}
		}

		[GenerateDocs]
		public Color FontColor { get { return topColor; } set { topColor = value; bottomColor = value; } }

		[GenerateDocs]
		public Color TopColor { get { return topColor; } set { topColor = value; } }

		[GenerateDocs]
		public Color BottomColor { get { return bottomColor; } set { bottomColor = value; } }

		/// <summary>
		/// Like FontColor, this writes both stroke gradient ends and reads back only the top one.
		/// </summary>
		[GenerateDocs]
		public Color StrokeColor { get { return strokeTopColor; } set { strokeTopColor = value; strokeBottomColor = value; } }

		[GenerateDocs]
		public Color StrokeTopColor { get { return strokeTopColor; } set { strokeTopColor = value; } }

		[GenerateDocs]
		public Color StrokeBottomColor { get { return strokeBottomColor; } set { strokeBottomColor = value; } }

		[GenerateDocs]
		public double FontSize { get { return wrapped.Size; } set { wrapped.Size = value; } }

		[GenerateDocs]
		public bool Stroke { get { return stroke; } set { stroke = value; } }

		[GenerateDocs]
		public ImplicitEnum<AutoSizing> AutoSize {
			get { return autoSize; }
			// Wrapping is allowed only for multi-line labels whose width is fixed (None or
			// Height). Otherwise it is forced off, while _wrapped keeps the requested value.
			set {
				autoSize = value;
				if(multiLine && (autoSize.Value == AutoSizing.None || autoSize.Value == AutoSizing.Height)) {
					wrapped.Wrapped = _wrapped;
				}
				else {
					wrapped.Wrapped = false;
				}
			}
		}

		[GenerateDocs]
		public virtual bool WordWrapped { 
			get { 
				// True only when the ScreenString wraps, the width is not auto-sized and the label
				// is multi-line.
				return wrapped.Wrapped && (autoSize.Value == AutoSizing.None || autoSize.Value == AutoSizing.Height)? multiLine : false;
			}
			// Turning wrapping on is recorded and applied only when the conditions allow it.
			// Turning it off takes effect immediately.
			set {
				if(value) {
					if(autoSize.Value == AutoSizing.None || autoSize.Value == AutoSizing.Height) {
						if(multiLine)
							wrapped.Wrapped = true;
					}
					_wrapped = true;
				}
				else {
					wrapped.Wrapped = false;
					_wrapped = false;
				}
			} 
		}

		[GenerateDocs]
		public virtual bool MultiLine { 
			get { return multiLine; }
			set {
				if(multiLine != value) {
					multiLine = value;
					// Switching to single-line cuts the text at the first CR or LF, so "ab\ncd"
					// becomes "ab".
					if(!multiLine) {
						var i = Text.IndexOfAny(Label.newLineChars);
						if(i > -1) {
							Text = Text.Substring(0, i);
						}
					}
					if(multiLine && (autoSize.Value == AutoSizing.None || autoSize.Value == AutoSizing.Height)) {
						wrapped.Wrapped = _wrapped;
					}
					else {
						wrapped.Wrapped = false;
					}
				}
			}
		}

		[GenerateDocs]
		public TextAlign Align { get { return textAlign; } set { textAlign = value; } }

		[GenerateDocs]
		public Padding Padding { get; set; }

		[GenerateDocs]
		public RectangleF TextBounds {
			get {
				return RectangleF.FromLTRB(
					DrawBounds.Left + Padding.Left,
					DrawBounds.Top + Padding.Top,
					DrawBounds.Right - Padding.Right,
					DrawBounds.Bottom - Padding.Bottom
				);
			}
		}

		[GenerateDocs]
		public bool Bold { get { return wrapped.Bold; } set { wrapped.Bold = value; } }

		[GenerateDocs]
		public bool Italic { get { return wrapped.Italic; } set { wrapped.Italic = value; } }

		[GenerateDocs]
		public bool Kerning { get { return wrapped != null && wrapped.Kerning; } set { wrapped.Kerning = value; } }

		[GenerateDocs]
		public bool AllowMarkup { get { return wrapped.AllowMarkup; } set { wrapped.AllowMarkup = value; } }

		[GenerateDocs]
		public Color? MultiplyColor { get { return wrapped.Color; } set { wrapped.Color = value; } }

		/// <summary>
		/// Selection needs both the canSelect flag and CanFocus.
		/// </summary>
		[GenerateDocs]
		public virtual bool CanSelect { get { return canSelect && CanFocus; } set { canSelect = value; } }

		[GenerateDocs]
		public Color? SelectionColor { get { return (selectionColor.HasValue? selectionColor.Value : DefaultSelectionColor); } set { selectionColor = value; } }

		public ScreenString ScreenString { get { return wrapped; } }

		[GenerateDocs]
		public int VisibleTextStart { get; set; }
		[GenerateDocs]
		public int VisibleTextLength { get; set; }

		protected static readonly char[] newLineChars = new [] { '\r', '\n' };

		static Label() {
			// The shared default selection colour is built once, when the class is first used.
			DefaultSelectionColor = new Color(173, 214, 255, 255) * 0.8;
		}
	}

	/// <summary>
	/// Holds the InputZone given to the constructor in a public field.
	/// </summary>
	public class MouseLock {
		public InputZone Zone;

		public MouseLock(InputZone zone) {
			this.Zone = zone;
		}
	}
}
