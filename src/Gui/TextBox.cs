/*
 * Turns a Label into an editable text field. While it has focus, each layout pass first empties
 * the input handler's text buffer and turns each key press into an edit, a move, a clipboard
 * action or an undo/redo step. Edits rebuild Text with a StringBuilder around the current
 * selection. Before most edits, the prior Text and selection are pushed onto an undo list that
 * keeps the newest first and is capped at maxUndoStates. The caret is cached in caret and
 * lastCaretIndex, and ResetCaret invalidates that cache. RenderSelf draws the caret on alternating
 * half-second phases and scrolls the view to keep it inside the padding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brivizo;
using Brivizo.Gui.Documentation;
using Brivizo.Text;
using Boolean = System.Boolean;
using String = System.String;

namespace Brivizo.Gui
{
	[Widget(null)]
	public class TextBox : Label
	{
		/// <summary>
		/// Copied into maxUndoStates by each instance's field initializer, so changing it only
		/// affects text boxes constructed afterwards.
		/// </summary>
		public static int DefaultMaxUndoStates = 50;
		
		
		/// <summary>
		/// Time of the last caret reset. RenderSelf measures the blink phase from it, so the caret
		/// is visible right after any edit or move.
		/// </summary>
		TimeSpan blinkTime;
		/// <summary>
		/// Both lists keep the most recent state at First. The undo list is trimmed from Last when
		/// it grows past maxUndoStates.
		/// </summary>
		LinkedList<TextUndoState> undo, redo;
		/// <summary>
		/// Last mouse point in content coordinates (padding removed) seen while a button is held.
		/// The caret is only recomputed when the point changes.
		/// </summary>
		Vector2? lastMouseLocation;
		/// <summary>
		/// Cached cursor with line index and pixel position. It can refer to a line that no longer
		/// exists, so callers check ValidLine against wrapped.Lines before using it.
		/// </summary>
		CaretPosition caret;
		int maxUndoStates = DefaultMaxUndoStates;
		/// <summary>
		/// -1 marks the cached caret as stale. RenderSelf recomputes the caret from
		/// Selection.Cursor whenever this differs from caret.Index.
		/// </summary>
		int lastCaretIndex = -1;
		/// <summary>
		/// A negative value means no length limit.
		/// </summary>
		int maxLength = -1;
		
		
		/// <summary>
		/// Sets up a focusable, fixed-size, unwrapped, clipped, selectable plain-text field with
		/// empty undo and redo histories.
		/// </summary>
		public TextBox(IWidget parent)
			: base(parent)
		{
			this.CanFocus = true;
			this.AutoSize = AutoSizing.None;
			this.WordWrapped = false;
			this.ClipContents = true;
			this.CanPaste = true;
			this.CanSelect = true;
			this.AllowMarkup = false;
			this.ScrollToCursor = true;
			this.HasID = true;
			
			undo = new LinkedList<TextUndoState>();
			redo = new LinkedList<TextUndoState>();
		}
		
		
		protected override bool CaptureKey(KeyCaptureEvent e, CaptureKeyHandler handler)
		{
			// While focused, claims every key that Captures accepts (everything except function
			// keys and a few specials). Otherwise it defers to the base handler.
			return (this.HasFocus && TextBox.Captures(e.KeyCode)) || base.CaptureKey(e, handler);
		}
		
		protected override void MouseDown(GuiEvent e, MouseButtonHandler handler)
		{
			// Saved before the base handler runs so a shift+left click can restore the anchor
			// afterwards, which extends the existing selection instead of starting a new one.
			var initial = selection.InitialIndex;
			base.MouseDown(e, handler);
			
			if (this.CanSelect)
			{
				if (e.Button.Type == MouseButtons.Left && e.BaseEvent.Shift)
				{
					selection.InitialIndex = initial;
				}
			}
		}
		
		protected override void MouseUp(GuiEvent e, MouseButtonHandler handler)
		{
			base.MouseUp(e, handler);
		}
		
		protected override void MouseHoldDown(GuiEvent e, MouseButtonHandler handler)
		{
			base.MouseHoldDown(e, handler);
			// Skips caret tracking when the event was marked PreventDefault.
			if (e.PreventDefault) return;
			
			var loc = new Vector2(e.X - this.Padding.Left, e.Y - this.Padding.Top);
			
			if (lastMouseLocation == null || loc != lastMouseLocation)
			{
				ResetCaret();
				
				if (this.SpriteFont != null && this.SpriteFont.Loaded)
				{
					caret = wrapped.IndexToCursor(Selection.Cursor, Align, loc);
					// Storing the index keeps this mouse-derived caret, so RenderSelf will not
					// recompute it from Selection.Cursor.
					lastCaretIndex = caret.Index;
				}
				
				lastMouseLocation = loc;  
			}
		}
		
		public override void LayoutSelf(IGuiContext context)
		{
			// Drains queued key presses before the base layout, so text changed this frame is
			// already in place when the base layout runs.
			ProcessInput();
			base.LayoutSelf(context);
		}

		protected virtual void PushUndoState()
		{
			// A zero or negative cap turns off recording, but entries already in the lists can
			// still be undone.
			if (maxUndoStates <= 0) return;
			
			// Selection is cloned because later edits change it in place. Any new state also
			// clears redo, since the redo entries no longer follow from it.
			undo.AddFirst(new TextUndoState(this.Text, Selection.Clone()));
			redo.Clear();

			while (undo.Count > maxUndoStates)
			{
				undo.RemoveLast();
			}
		}

		protected virtual void SelectAll()
		{
			Selection.SelectAll();
			ResetCaret();
		}

		protected void InsertCharacter(char c)
		{
			InsertCharacter(c.ToStringInvariant());
		}
		
		protected virtual void InsertCharacter(String s)
		{
			// Rejects any insertion once the text is at the limit, even if the insertion would
			// replace a selection.
			if (maxLength >= 0 && this.Text.Length >= maxLength) return;
			
			// Replaces the selection with s. For example, "abcd" with selection 1..3 and s = "XY"
			// gives "aXYd" with the cursor at 3. Undo is not pushed here; callers push it.
			var sb = new StringBuilder(s.Length + this.Text.Length - Selection.Length);
			
			sb.Append(this.Text, 0, Selection.Start);
			sb.Append(s);
			sb.Append(this.Text, Selection.End, this.Text.Length - Selection.End);
			
			Selection.Clear(Selection.Start + s.Length);

			// Text longer than the limit is cut to exactly maxLength characters.
			if (maxLength >= 0 && sb.Length >= maxLength)
			{
				this.Text = sb.ToString(0, maxLength);
			}
			else
			{
				this.Text = sb.ToString();
			}

			ResetCaret();
		}
		
		protected override string Copy(bool cut, CopyHandler handler)
		{
			var r = base.Copy(cut, handler);
			
			// A cut only removes text when there is a non-empty selection and the box is
			// selectable and focused. The base result is returned either way.
			if (cut)
			{
				if (Selection.Length > 0 && this.CanSelect && this.HasFocus)
				{
					Delete();  
				}
				else
				{
					return r;
				}  
			}
			
			return r;
		}
		
		protected virtual void Paste()
		{
			// Reads the clipboard text and hands it to OnPaste for filtering and insertion.
			OnPaste(Brivizo.Clipboard.Text);
		}
		
		protected virtual void OnPaste(string text)
		{
			// Pushes one undo state for the whole paste, so a single Undo removes it.
			PushUndoState();
			var sb = new StringBuilder();
			
			for (int i = 0; i < text.Length; i++)
			{
				// Drops characters that IsNonPrintableControl flags.
				if (!text[i].IsNonPrintableControl())
				{
					sb.Append(text[i]);
				}
			}
			
			String textS = sb.ToString();
			
			// Newline characters that survive the filter cut a single-line paste at the first one,
			// so only the first line is inserted.
			if (!MultiLine)
			{
				var newlineIndex = textS.IndexOfAny(Label.newLineChars);
				if (newlineIndex > -1) textS = textS.Substring(0, newlineIndex);
			}
			
			InsertCharacter(textS);
		}
		
		protected virtual void Undo()
		{
			// Does nothing when there is no history. Otherwise the current text and selection move
			// to redo and the newest undo snapshot is restored directly into the selection field.
			if (undo.First == null) return;
			
			var us = undo.First.Value;
			
			undo.RemoveFirst();
			redo.AddFirst(new TextUndoState (this.Text, Selection));

			this.Text = us.Text;
			this.selection = us.Selection;
			
			ResetCaret();
		}

		protected virtual void Redo()
		{
			// Mirror of Undo: the newest redo entry is restored and the current state goes back
			// onto the undo list.
			if (redo.First == null) return;
			
			var rs = redo.First.Value;

			redo.RemoveFirst();
			undo.AddFirst(new TextUndoState(this.Text, Selection));

			this.Text = rs.Text;
			this.selection = rs.Selection;

			ResetCaret();
		}

		/// <summary>
		/// Does nothing here; subclasses can override it to react to Escape.
		/// </summary>
		protected virtual void Escape()
		{
		}

		protected virtual void Backspace()
		{
			// With no selection and the cursor at the start there is nothing to remove, and no
			// undo state is pushed.
			if (Selection.Length == 0 && Selection.Cursor <= 0) return;
			
			PushUndoState();
			
			// Capacity is the text length minus the selection length, or minus one character,
			// clamped at zero.
			var sb = new StringBuilder(Math.Max(0, this.Text.Length - (Selection.Length > 0 ? Selection.Length : 1)));
			
			if (Selection.Length > 0)
			{
				sb.Append(this.Text, 0, Selection.Start);
				sb.Append(this.Text, Selection.End, this.Text.Length - Selection.End);
				Selection.Clear(Selection.Start);
			}
			else
			{
				NewlineInfo ninfo;
				
				// A multi-character newline just before the cursor is removed whole. For example,
				// "ab\r\n" with the cursor at 4 and ninfo.Length 2 keeps "ab" and moves the cursor
				// to 2.
				if (this.Text.IsNewline(Selection.Cursor - 1, out ninfo) && ninfo.Length > 1)
				{
					sb.Append(this.Text, 0, Math.Max(0, Selection.Cursor - ninfo.Length));
					sb.Append(this.Text, Selection.Cursor, this.Text.Length - Selection.Cursor);
					Selection.Clear(Selection.Cursor - ninfo.Length);
				}
				else
				{
					// When IsSurrogatePair reports a pair here, both UTF-16 units are removed
					// together so no lone surrogate is left.
					int advance = this.Text.IsSurrogatePair(Selection.Cursor - 1, true) ? 2 : 1;
					
					sb.Append(this.Text, 0, Math.Max(0, Selection.Cursor - advance));
					sb.Append(this.Text, Selection.Cursor, this.Text.Length - Selection.Cursor);
					Selection.Clear(Selection.Cursor - advance);
				}  
			}
			
			this.Text = sb.ToString();

			ResetCaret();
		}

		protected virtual void DocumentHome(bool shift)
		{
			// With shift, only FinalIndex moves, which extends the selection to the start; without
			// shift, the selection collapses at 0.
			if (shift)
			{
				Selection.FinalIndex = 0;
			}
			else
			{
				Selection.Clear(0);
			}
			
			ResetCaret();
		}

		protected virtual void DocumentEnd(bool shift)
		{
			if (shift)
			{
				// Same as DocumentHome, but the target is the end of the text.
				Selection.FinalIndex = this.Text.Length;
			}
			else
			{
				Selection.Clear(this.Text.Length);
			}

			ResetCaret();
		}

		protected virtual void NavigateVertical(bool positive, bool shift)
		{
			// Needs a loaded font and a multi-line box, because positions come from the wrapped
			// line layout.
			if (this.SpriteFont == null || !this.SpriteFont.Loaded || !MultiLine) return;

			if (!caret.ValidLine(wrapped.Lines))
			{
				caret = wrapped.IndexToCursor(Selection.Cursor, Align);
			}
			
			if (caret.ValidLine(wrapped.Lines))
			{
				// Already on the last line (moving down) or the first line (moving up): nothing
				// moves.
				if ((positive && caret.Line == wrapped.Lines.Count-1) || (!positive && caret.Line == 0))
				{
					return;
				}
			}
			
			if (!caret.ValidLine(wrapped.Lines)) return;
			
			var line = wrapped.Lines[caret.Line];
			ResetCaret();
			
			// Keeps the caret's X so the column stays visually aligned. The probe point is the
			// caret Y offset by the line's descent (down) or ascent (up), plus one, and is then
			// mapped back to a text index.
			var loc = new Vector2(caret.Position.X, positive ? caret.Position.Y - line.Descent + 1 : caret.Position.Y - line.Ascent - 1);
			int textIndex = wrapped.IndexFromPosition(loc, Align);
			caret = wrapped.IndexToCursor(textIndex, Align, loc);
			
			if (shift) 
			{
				Selection.FinalIndex = caret.Index;
			}
			else	
			{
				Selection.Clear(caret.Index);
			}
			
			// Set after ResetCaret so RenderSelf keeps this probed caret instead of recomputing it
			// from the cursor.
			lastCaretIndex = caret.Index;
		}

		protected virtual void NavigateHorizontal(bool positive, bool shift)
		{
			if (this.SpriteFont == null || !this.SpriteFont.Loaded) return;

			if (shift)
			{
				// With shift, moves only FinalIndex to the next printable index in the given
				// direction, which extends the selection.
				Selection.FinalIndex = wrapped.NextPrintableIndex(Selection.Cursor, positive);
			}
			else if (Selection.Length == 0)
			{
				Selection.Clear(wrapped.NextPrintableIndex(Selection.Cursor, positive));
			}
			else
			{
				// With a selection and no shift, the selection is collapsed through Clear()
				// instead of moving by a character.
				Selection.Clear();
			}

			ResetCaret();
		}

		protected virtual void Delete()
		{
			// Forward counterpart of Backspace: it does nothing at the end of the text when
			// nothing is selected.
			if (Selection.Length == 0 && Selection.Cursor >= this.Text.Length) return;

			PushUndoState();
			var sb = new StringBuilder(this.Text.Length - (Selection.Length > 0 ? Selection.Length : 1));

			if (Selection.Length > 0)
			{
				sb.Append(this.Text, 0, Selection.Start);
				sb.Append(this.Text, Selection.End, this.Text.Length - Selection.End);
				Selection.Clear(Selection.Start);
			}
			else
			{
				NewlineInfo ninfo;
				
				// A multi-character newline at the cursor is removed whole and the cursor stays
				// put.
				if (this.Text.IsNewline(Selection.Cursor, out ninfo) && ninfo.Length > 1)
				{
					sb.Append(this.Text, 0, Math.Max(0, Selection.Cursor));
					sb.Append(this.Text, Selection.Cursor + ninfo.Length, this.Text.Length - (Selection.Cursor + ninfo.Length));
					Selection.Clear(Selection.Cursor);
				}
				else
				{
					int advance = this.Text.IsSurrogatePair(Selection.Cursor, false) ? 2 : 1;
					
					sb.Append(this.Text, 0, Math.Max(0, Selection.Cursor));
					sb.Append(this.Text, Selection.Cursor + advance, this.Text.Length - (Selection.Cursor + advance));
					Selection.Clear(Selection.Cursor);
				}
			}

			this.Text = sb.ToString();

			ResetCaret();
		}

		protected virtual void LineHome(bool shift)
		{
			if (this.SpriteFont == null || !this.SpriteFont.Loaded) return;

			if (!caret.ValidLine(wrapped.Lines))
			{
				caret = wrapped.IndexToCursor(Selection.Cursor, Align);
			}
			
			if (!caret.ValidLine(wrapped.Lines)) return;
			
			var line = wrapped.Lines[caret.Line];
			
			ResetCaret();
			// Places the caret at the line's first index, using a point at the line's aligned left
			// edge and vertical middle.
			caret = wrapped.IndexToCursor(line.Index, Align, new Vector2(line.AlignedX, line.AlignedY + line.Height/2));
			
			if (shift) 
			{
				Selection.FinalIndex = caret.Index;
			}
			else
			{
				Selection.Clear(caret.Index);
			}
			
			lastCaretIndex = caret.Index;
		}

		protected virtual void LineEnd(bool shift)
		{
			if (this.SpriteFont == null || !this.SpriteFont.Loaded) return;

			if (!caret.ValidLine(wrapped.Lines))
			{
				caret = wrapped.IndexToCursor(Selection.Cursor, Align);
			}

			if (!caret.ValidLine(wrapped.Lines)) return;
			
			var line = wrapped.Lines[caret.Line];
			
			ResetCaret();
			// Places the caret after the line's last character, using a point at the line's right
			// edge and vertical middle.
			caret = wrapped.IndexToCursor(line.Index + line.Length, Align, new Vector2(line.AlignedX + line.Width, line.AlignedY + line.Height/2));
			
			if (shift) 
			{
				Selection.FinalIndex = caret.Index;
			}
			else
			{
				Selection.Clear(caret.Index);
			}
			
			lastCaretIndex = caret.Index;
		}

		protected virtual void HandleKeyPress(KeyPress k)
		{
			if (k.IsCharacter)
			{
				if (!k.Char.IsControl())
				{
					// Printable characters push an undo state only before a space or when the
					// history is empty, so words are undone as a unit. Typing "hi there" into an
					// empty box and then undoing once leaves "hi".
					if (k.Char == ' ' || undo.Count == 0) PushUndoState();
					InsertCharacter(k.Char);
				}
				else
				{
					switch ((ControlChar)k.Char)
					{
						case ControlChar.SelectAll: SelectAll(); break;
						case ControlChar.Tab: PushUndoState(); InsertCharacter('\t'); break;
						case ControlChar.Backspace: Backspace(); break;
						case ControlChar.Paste: Paste(); break;
						case ControlChar.Undo: Undo(); break;
						case ControlChar.Redo: Redo(); break;
						case ControlChar.Escape: Escape(); break;
						// Document Home and End arrive as control characters; the Shift key state
						// is read from the input handler to decide whether to extend the
						// selection.
						case ControlChar.DocumentHome: DocumentHome(this.Manager.Input.Handler.GetKey(Key.Shift).State == KeyState.Down); break;
						case ControlChar.DocumentEnd: DocumentEnd(this.Manager.Input.Handler.GetKey(Key.Shift).State == KeyState.Down); break;
					}
				}
			}
			else if (k.IsKey)
			{
				switch (k.Key)
				{
					case Key.Down: NavigateVertical(true, this.Manager.Input.Handler.GetKey(Key.Shift).State == KeyState.Down); break;
					case Key.Up: NavigateVertical(false, this.Manager.Input.Handler.GetKey(Key.Shift).State == KeyState.Down); break;
					case Key.Left: NavigateHorizontal(false, this.Manager.Input.Handler.GetKey(Key.Shift).State == KeyState.Down); break;
					case Key.Right: NavigateHorizontal(true, this.Manager.Input.Handler.GetKey(Key.Shift).State == KeyState.Down); break;
					case Key.Delete: Delete(); break;
					// Enter is ignored in single-line boxes. In multi-line boxes it inserts
					// Environment.NewLine as its own undo step.
					case Key.Enter: if (MultiLine) { PushUndoState(); InsertCharacter(Environment.NewLine); } break;
					case Key.Home: LineHome(this.Manager.Input.Handler.GetKey(Key.Shift).State == KeyState.Down); break;
					case Key.End: LineEnd(this.Manager.Input.Handler.GetKey(Key.Shift).State == KeyState.Down); break;
				}
			}
		}

		protected virtual void ProcessInput()
		{
			// Unfocused boxes leave the shared text buffer untouched. A focused box handles every
			// queued press in order until the buffer is empty.
			if (this.HasFocus)
			{
				Queue<KeyPress> buffer = Input.Handler.TextBuffer;

				while (buffer.Count > 0)
				{
					KeyPress k = buffer.Dequeue();
					HandleKeyPress(k);
				}
			}
		}

		void ResetCaret()
		{
			// Restarting the blink makes the caret visible at once, and -1 forces RenderSelf to
			// recompute its position.
			this.blinkTime = Platform.Time;
			this.lastCaretIndex = -1;
		}
		
		/// <summary>
		/// Indicates whether or not a TextBox will capture a given key
		/// </summary>
		/// <param name="keyCode">The key code to check.</param>
		/// <returns>True if the key is captured; otherwise false.</returns>
		public static bool Captures(int keyCode)
		{
			// Returns false for Unknown, F1–F12, PauseBreak and Any; every other key is captured.
			var key = KeyboardButton.KeyFromKeyCode(keyCode, false);
			
			switch (key)
			{
				case Key.Unknown:
				case Key.F1:
				case Key.F2:
				case Key.F3:
				case Key.F4:
				case Key.F5:
				case Key.F6:
				case Key.F7:
				case Key.F8:
				case Key.F9:
				case Key.F10:
				case Key.F11:
				case Key.F12:
				case Key.PauseBreak:
				case Key.Any:
				
					return false;
			}
			
			return true;
		}
		
		public override void RenderSelf(IGuiContext context)
		{
			// The phase counts half-seconds since blinkTime. An odd count hides the caret; for
			// example, 0.7 s gives 1, so only the text is drawn.
			if ((int)((Platform.Time - blinkTime).TotalSeconds*2) % 2 != 0)
			{
				base.RenderSelf(context);
				return;
			}

			if (this.HasFocus && this.SpriteFont != null && this.SpriteFont.Loaded)
			{
				// Recomputes the caret when its line is invalid or when it was not set by mouse or
				// keyboard navigation.
				if (!caret.ValidLine(wrapped.Lines) || lastCaretIndex != caret.Index)
				{
					caret = wrapped.IndexToCursor(Selection.Cursor, Align);
				}
				
				StringLine line;
				
				if (!caret.ValidLine(wrapped.Lines))
				{
					// Without a valid line, a default StringLine supplies the ascent used for the
					// caret's top.
					line = default(StringLine);
				}
				else
				{
					line = wrapped.Lines[caret.Line];
				}
				
				Formatting caretFormatting = wrapped.FormattingAtIndex(Selection.Cursor);
				var fontMetrics = wrapped.Font.GetFontMetrics(caretFormatting, 1);
				
				var batch = Manager.Batch;
				
				double strokeWidth = wrapped.Font.GetStrokeSize(caretFormatting.Size);
				
				// The caret is one pixel wide and one line tall, placed at the caret X and the
				// line top (Y minus ascent), offset by draw position and padding.
				var crect = new RectangleF(this.DrawX + caret.Position.X + this.Padding.Left,
				                               this.DrawY + caret.Position.Y - line.Ascent + this.Padding.Top,
				                               1, fontMetrics.Linesize);

				bool scrolled = false;
				
				if (ScrollToCursor)
				{
					if (crect.Right > Width - this.Padding.Right)
					{
						// Horizontal scrolling moves past the overflow by an extra 30% of the
						// width unless selecting. For example, width 200 and 10 px of overflow
						// adds 70 to ViewX.
						ViewX = ViewX + (crect.Right - (Width-this.Padding.Right)) + (selecting ? 0 : Width*0.3);
						scrolled = true;
					}
					else if (crect.Left < this.Padding.Left)
					{
						ViewX = Math.Max(0, ViewX + (crect.Left - this.Padding.Left) - (selecting ? 0 : Width*0.3));
						scrolled = true;
					} 
					
					if (crect.Bottom > Height - this.Padding.Bottom)
					{
						// Vertical scrolling moves by exactly the overflow, and ViewY is clamped
						// at zero when scrolling up.
						ViewY = ViewY + (crect.Bottom - (Height-this.Padding.Bottom));
						scrolled = true;
					}
					else if (crect.Top < this.Padding.Top)
					{
						ViewY = Math.Max(0, ViewY + (crect.Top - this.Padding.Top));
						scrolled = true;
					}
				}
				
				// The caret rectangle was computed before scrolling, so on a frame that scrolls
				// neither the stroke nor the caret is drawn.
				if (this.Stroke && !scrolled)
				{	
					batch.Begin(BatchSortMode.None);
					// The stroke is drawn before the text, half the stroke size larger on each
					// side. Colors are multiplied by MultiplyColor or white.
					batch.DrawRectangle(new RectangleF(crect.Left - (strokeWidth/2), crect.Top - (strokeWidth/2), 1 + strokeWidth, fontMetrics.Linesize + strokeWidth), 
					                    new Colors(this.StrokeTopColor * (this.MultiplyColor ?? Color.White), 
									                   this.StrokeTopColor * (this.MultiplyColor ?? Color.White), 
									                   this.StrokeBottomColor * (this.MultiplyColor ?? Color.White), 
									                   this.StrokeBottomColor * (this.MultiplyColor ?? Color.White)));
					batch.End();
				}
				
				base.RenderSelf(context);
				
				if (!scrolled)
				{
					batch.Begin(BatchSortMode.None);
					batch.DrawRectangle(crect, new Colors(TopColor * (this.MultiplyColor ?? Color.White), 
					                                      TopColor * (this.MultiplyColor ?? Color.White), 
					                                      BottomColor * (this.MultiplyColor ?? Color.White), 
					                                      BottomColor * (this.MultiplyColor ?? Color.White)));
					batch.End();
				}
			}
			else
			{
				base.RenderSelf(context);
			}
		}

		
		/// <summary>
		/// Gets or sets whether or not the TextBox can be pasted in its current state.
		/// </summary>
		[GenerateDocs]
		public bool CanPaste
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the maximum amount of states that should be pushed onto the undo stack.
		/// </summary>
		[GenerateDocs]
		public int MaxUndoStates
		{
			// The cap does not trim existing history right away; trimming happens on the next
			// PushUndoState.
			get
			{
				return this.maxUndoStates;
			}
			set
			{
				this.maxUndoStates = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the maximum allowed length of the TextBox's contents.
		/// </summary>
		[GenerateDocs]
		public int MaxLength
		{
			get
			{
				return maxLength;
			}
			set
			{
				// When the limit changes to a non-negative value, longer text is truncated at
				// once. For example, "hello" with MaxLength 3 becomes "hel".
				if (maxLength != value)
				{
					maxLength = value;
					
					if (maxLength >= 0 && this.Text.Length >= maxLength)
					{
						this.Text = this.Text.Substring(0, maxLength);
					}
				}
			}
		}
		
		/// <summary>
		/// Read by RenderSelf to decide whether the view follows the caret.
		/// </summary>
		[GenerateDocs]
		public bool ScrollToCursor
		{
			get;
			set;
		}
		
		public override bool MultiLine
		{
			get
			{
				return base.MultiLine;
			}
			set
			{
				// Changing the mode clears both histories, so no snapshot recorded under the other
				// mode can be restored by Undo or Redo.
				if (base.MultiLine != value)
				{
					undo.Clear();
					redo.Clear();
				}
				
				base.MultiLine = value;
			}
		}
	}
}
