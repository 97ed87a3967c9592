/*
 * Widget that, after the base rendering, fills DrawBounds with its optional Colors and otherwise
 * draws nothing of its own; setting Color stores a Colors built from it, and reading Color gives
 * the TopLeft entry or Transparent.
 */
using System;
using Brivizo.Gui.Documentation;

namespace Brivizo.Gui {
	[Widget]
	public class RectWidget : Widget {
		protected Colors? colors;

		public RectWidget(IWidget parent)
				: base(parent) {
		}

		public override void RenderSelf(IGuiContext context) {
			base.RenderSelf(context);

			if (HasColor) {
				Manager.Batch.Begin(BatchSortMode.None);
				Manager.Batch.DrawRectangle(DrawBounds, colors.Value);
				Manager.Batch.End();
			}
		}

		[GenerateDocs]
		public Boolean HasColor => colors.HasValue;
		[GenerateDocs]
		public Colors? Colors {
			get => colors;
			set => colors = value;
		}

		[GenerateDocs]
		public override Color Color {
			get {
				if (HasColor) return colors.Value.TopLeft;
				return Color.Transparent;
			}
			set => colors = new Colors(value);
		}
	}
}
