/*
 * Tracks a selection over a source object's text as an anchor, selStart, and a caret, selEnd,
 * which may lie in either order. Text is read live from ITextSelectionSource.GetText when the
 * source implements it, otherwise from the source's invariant string form. OnChange fires when an
 * index setter or SelectAll actually changes a value, while Clear always fires it.
 */
using System;
using Brivizo.Gui.Documentation;

namespace Brivizo.Gui {
	[GuiSupport]
	public class TextSelection : ICloneable {
		public event TextSelectionChangedHandler OnChange;

		public readonly object Source;
		private ITextSelectionSource textSource;
		private int selStart;
		private int selEnd;

		public TextSelection(object str) {
			Source = str;
			textSource = Source as ITextSelectionSource;
		}

		public TextSelection(object str, int start, int end)
				: this(str) {
			selStart = start;
			selEnd = end;
		}

		public void SelectAll() {
			int l = SourceString.Length;
			if (selStart != 0 || selEnd != l) {
				selStart = 0;
				selEnd = l;
				OnChange?.Invoke(this);
			}
		}

		public void Clear(int? index = null) {
			if (index.HasValue) selEnd = index.Value;
			selStart = selEnd;
			OnChange?.Invoke(this);
		}

		public TextSelection Clone() => new TextSelection(Source, selStart, selEnd) {
			OnChange = OnChange
		};
		Object ICloneable.Clone() => Clone();

		public override String ToString() => Text;

		public int InitialIndex {
			get => selStart;
			set {
				if (selStart != value) {
					selStart = value;
					OnChange?.Invoke(this);
				}
			}
		}

		public int FinalIndex {
			get => selEnd;
			set {
				if (selEnd != value) {
					selEnd = value;
					OnChange?.Invoke(this);
				}
			}
		}

		/// <summary>
		/// Orders the two indices and clamps them to the current text length: anchor 8 and caret 3
		/// on a 5-character text give Start 3, End 5, Length 2.
		/// </summary>
		public int Start => Calc.Clamp(Math.Min(selStart, selEnd), 0, Source != null ? SourceString.Length : 0);
		public int End => Calc.Clamp(Math.Max(selStart, selEnd), 0, Source != null ? SourceString.Length : 0);
		public int Length => End - Start;

		public String Text => SourceString.Substring(Start, Length);

		public int Cursor => Calc.Clamp(selEnd, 0, Source != null ? SourceString.Length : 0);


		public String SourceString {
			get {
				if (textSource != null) return textSource.GetText();
				return Source.ToStringInvariant();
			}
		}
	}
}
