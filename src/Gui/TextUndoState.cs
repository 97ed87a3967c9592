/*
 * Holds a text snapshot together with the selection that belongs to it.
 */
using System;

namespace Brivizo.Gui {
	public class TextUndoState {
		public readonly String Text;
		public readonly TextSelection Selection;

		public TextUndoState(String text, TextSelection selection) {
			Text = text;
			Selection = selection;
		}
	}
}
