using System;

namespace Brivizo.Gui {
	/// <summary>
	/// Represents a single line inside an aligned StringParagraph
	/// </summary>
	public readonly struct StringLine {
		/// <summary>
		/// The entire width this line occupies, including it's trailing whitespaces
		/// </summary>
		public readonly Double Width;
		/// <summary>
		/// The actual size of this line, not including the trailing whitespaces
		/// </summary>
		public readonly Double TrimmedWidth;
		/// <summary>
		/// The y offset, relative to the text origin in it's parent
		/// </summary>
		public readonly Double Y;
		/// <summary>
		/// The vertical linesize above the baseline, or the ascent
		/// </summary>
		public readonly Double Ascent;
		/// <summary>
		/// The vertical linesize below the baseline, or the descent
		/// </summary>
		public readonly Double Descent;
		/// <summary>
		/// The extra space added to <see cref="Ascent" />
		/// </summary>
		public readonly Double Linegap;
		/// <summary>
		/// The parent that this line is taken from
		/// </summary>
		public readonly String Parent;
		/// <summary>
		/// The start index in it's parent
		/// </summary>
		public readonly Int32 Index;
		/// <summary>
		/// The length of this line in <c>Value</c>
		/// </summary>
		public readonly Int32 Length;
		/// <summary>
		/// The formatting rules this line uses to draw itself
		/// </summary>
		public readonly Formatting Formatting;
		/// <summary>
		/// The lines x offset after being aligned
		/// </summary>
		public readonly Double AlignedX;
		/// <summary>
		/// The lines y offset after being aligned
		/// </summary>
		public readonly Double AlignedY;

		/// <summary>
		/// Width, length and alignment default to zero so a line can be built first and filled in
		/// later through the Set methods.
		/// </summary>
		public StringLine(String parent, Double y, Double ascent, Double descent, Double linegap, Int32 index, Formatting formatting, Double width = 0, Double trimmedWidth = 0, Int32 length = 0, Double alignedX = 0, Double alignedY = 0) {
			Y = y;
			Ascent = ascent;
			Descent = descent;
			Linegap = linegap;
			Index = index;
			Parent = parent;
			Formatting = formatting;
			Width = width;
			Length = length;
			TrimmedWidth = trimmedWidth;
			AlignedX = alignedX;
			AlignedY = alignedY;
		}

		/// <summary>
		/// The struct is immutable, so each Set method returns a changed copy and the caller must
		/// keep the result.
		/// </summary>
		public StringLine SetLength(Int32 length) => new StringLine(Parent, Y, Ascent, Descent, Linegap, Index, Formatting, Width, TrimmedWidth, length, AlignedX, AlignedY);
		public StringLine SetWidth(Double width, Double trimmedWidth) => new StringLine(Parent, Y, Ascent, Descent, Linegap, Index, Formatting, width, trimmedWidth, Length, AlignedX, AlignedY);
		public StringLine SetMetrics(Double ascent, Double descent, Double linegap) => new StringLine(Parent, Y, ascent, descent, linegap, Index, Formatting, Width, TrimmedWidth, Length, AlignedX, AlignedY);
		public StringLine SetAlignment(Double x, Double y) => new StringLine(Parent, Y, Ascent, Descent, Linegap, Index, Formatting, Width, TrimmedWidth, Length, x, y);

		/// <summary>
		/// Y + Height
		/// </summary>
		public Double Bottom => Y + Height;
		/// <summary>
		/// The full height of this line, ascent + descent + linegap
		/// </summary>
		public Double Height => Ascent - Descent + Linegap;
		/// <summary>
		/// The plain height of the line, ascent + descent
		/// </summary>
		public Double Linesize => Ascent - Descent;
		/// <summary>
		/// Index plus Length must stay within Parent, or Substring throws.
		/// </summary>
		public String Value => Parent.Substring(Index, Length);
	}
}
