using System;
using System.Collections.Generic;
using System.Text;

namespace Brivizo.Text
{
	/// <summary>
	/// Lays out text line by line for a font, size and width, and maps selection and cursor
	/// positions between raw and wrapped text.
	/// </summary>
	public static class WordWrap
	{
		/// <summary>
		/// Takes a string and converts it to be wrapped according to the specified font, size, and max width.
		/// </summary>
		/// <param name="str">The string to convert to have wrapped text.</param>
		/// <param name="font">The font used to retrieve glyph information.</param>
		/// <param name="size">The size to retrieve glyph information at.</param>
		/// <param name="maxWidth">A positive width value defining how wide the wrapped string should be in wholes.</param>
		/// <param name="kerning">When true, kerning is applied to the text; otherwise, kerning is ignored.</param>
		/// <returns>A WrappedString containing both the wrapped string and its calculated settings.</returns>
		[Obsolete("Use Brivizo.Text.Words and Brivizo.Gui.ScreenString instead")]
		public static WrappedString WrapString(
			string str,
			Font font,
			double size,
			double maxWidth,
			double scale = 1,
			bool kerning = true,
			int selStart = -1,
			int selEnd = -1,
			Vector2? cursorPos = null)
		{
			Regex regex = WordWrap.wordRegex;

			// The wrapped text is usually about as long as the input, so the builder starts at
			// that capacity.
			StringBuilder builder = new StringBuilder(str.Length);
			FontMetrics metrics = font.GetFontMetrics(size);
			double newlineHeight = metrics.Linespace * scale;
			// Negative selection indices are clamped to 0, and selEnd never falls below selStart.
			selStart = Math.Max(0, selStart);
			selEnd = Math.Max(selStart, selEnd);
			double curMaxWidth = maxWidth;
			// Index 0 is the width of one space and index 1 is the width of four spaces, which is
			// the width used for a tab.
			List<double> spaceWidths = new List<double>() {
				WordWrap.Measure(font, " ", size) * scale,
				WordWrap.Measure(font, new string(' ', 4), size) * scale,
			};
			//determines the width of a space and tab character in the specified font.
			//this is used to calculate how much size a character takes up before it's added.
			double maxWidthUsed = 0;
			// Y positions mark the bottom of each line, so the first line starts at one line size
			// and each newline adds the line spacing.
			double curHeight = metrics.Linesize * scale;
			int i = 0;
			int newCursorIndex = -1;
			Vector2 newSelStart = Vector2.Zero;
			Vector2 newSelEnd = Vector2.Zero;
			int newlinesAdded = 0;
			// This converts font units to the requested size. For example, 2048 units per em at
			// size 16 gives 16 / 2048, or 0.0078125.
			double fontScale = 1 / font.UnitsPerEm * size;
			// A cursor above the first line's hit band snaps to index 0 before any token is looked
			// at.
			if (newCursorIndex == -1 &&
				cursorPos != null &&
				cursorPos.Value.Y < curHeight - metrics.Linesize - metrics.Linegap / 2)
			{
				newCursorIndex = 0;
			}
			// Tokens arrive in order and cover the whole string, so i always counts characters of
			// raw input plus any inserted line breaks.
			foreach (Match m in regex.Match(str))
			{
				if (IsNewline((string)m))
				{
					// A "\r\n" token is two characters long, so a selection between the \r and the
					// \n still maps to the start of the break.
					if (i == selStart || (m.Value.Length == 2 && i + 1 == selStart))
					{
						newSelStart = new Vector2(maxWidth - curMaxWidth + 0, curHeight);
					}
					if (i == selEnd || (m.Value.Length == 2 && i + 1 == selEnd))
					{
						newSelEnd = new Vector2(maxWidth - curMaxWidth + 0, curHeight);
					}

					// A line's hit band runs from half a gap above its top to half a gap below its
					// bottom. A click past the end of the text on that line lands on the newline.
					if (cursorPos != null &&
						newCursorIndex == -1 &&
						cursorPos.Value.Y >= curHeight - metrics.Linesize - metrics.Linegap / 2 &&
						cursorPos.Value.Y < curHeight + metrics.Linegap / 2)
					{
						newCursorIndex = i;
					}
					builder.Append((string)m);
					curMaxWidth = maxWidth;
					curHeight += newlineHeight;
					i += m.Value.Length;
				}
				else if (IsWhiteSpace((string)m))
				{
					if (i == selStart)
					{
						newSelStart = new Vector2(maxWidth - curMaxWidth + 0, curHeight);
					}
					if (i == selEnd)
					{
						newSelEnd = new Vector2(maxWidth - curMaxWidth + 0, curHeight);
					}

					if (cursorPos != null &&
						newCursorIndex == -1 &&
						cursorPos.Value.Y >= curHeight - metrics.Linesize - metrics.Linegap / 2 &&
						cursorPos.Value.Y < curHeight + metrics.Linegap / 2)
					{
						// A click on the left half of a space or tab puts the cursor before it,
						// and a click on the right half lets a later token claim the cursor.
						double middleMaxWidth = maxWidth - curMaxWidth + (m.Value == " " ? spaceWidths[0] : spaceWidths[1]) / 2;
						if (middleMaxWidth >= cursorPos.Value.X)
						{
							newCursorIndex = i;
						}
					}

					// Whitespace never causes a wrap, so trailing spaces can make curMaxWidth go
					// negative.
					switch ((string)m)
					{
						case " ":
							curMaxWidth -= spaceWidths[0];
							break;
						case "\t":
							curMaxWidth -= spaceWidths[1];
							break;

					}
					builder.Append((string)m);
					i++;
				}
				else
				{
					double measuredWidth = WordWrap.Measure(font, (string)m, size, scale: scale, kerning: kerning);
					// The word fits in the space left on the current line.
					if (measuredWidth <= curMaxWidth)
					{
						if (selStart == i)
						{
							newSelStart = new Vector2(maxWidth - curMaxWidth, curHeight);
						}
						else if (selStart > i && selStart < i + m.Value.Length) //0 is false because its covered in the if branch above
						{
							//selStart is in the middle of the current string. Calculate the remaining width to get the cursor position.
							string valBeforeIndex = m.Value.Substring(0, selStart - i);
							double beforeWidth = WordWrap.Measure(font, valBeforeIndex, size, scale: scale, kerning: kerning);
							newSelStart = new Vector2(maxWidth - curMaxWidth + beforeWidth, curHeight);
						}
						if (selEnd == i)
						{
							newSelEnd = new Vector2(maxWidth - curMaxWidth, curHeight);
						}
						else if (selEnd > i && selEnd < i + m.Value.Length)
						{
							double beforeWidth = WordWrap.Measure(font, m.Value.Substring(0, selEnd - i), size, scale: scale, kerning: kerning);
							newSelEnd = new Vector2(maxWidth - curMaxWidth + beforeWidth, curHeight);
						}

						if (cursorPos != null &&
							newCursorIndex == -1 &&
							cursorPos.Value.Y >= curHeight - metrics.Linesize - metrics.Linegap / 2 &&
							cursorPos.Value.Y < curHeight + metrics.Linegap / 2)
						{
							double glyphX = maxWidth - curMaxWidth;
							if (cursorPos.Value.X >= glyphX &&
								cursorPos.Value.X < glyphX + measuredWidth)
							{
								newCursorIndex = i;

								// Walks the glyphs and stops at the first one whose midpoint is at
								// or right of the click, which keeps the cursor on the nearer
								// side.
								for (int j = 0; j < m.Value.Length; j++)
								{
									char c = m.Value[j];
									double glyphW = font.GetGlyphMetrics(c, size).AdvanceWidth * scale;
									if (glyphX + glyphW / 2 >= cursorPos.Value.X)
									{
										break;
									}
									if (kerning && j + 1 < m.Value.Length)
									{
										glyphW += font.GetKerningValue(c, m.Value[j + 1], fontScale) * scale;
									}

									glyphX += glyphW;
									newCursorIndex++;
								}
							}
							else if (cursorPos.Value.X < glyphX)
							{
								newCursorIndex = i;
							}
						}

						curMaxWidth -= measuredWidth;
						builder.Append((string)m);
						maxWidthUsed = Math.Max(maxWidthUsed, maxWidth - curMaxWidth);
						i += m.Value.Length;
					}
					else if (measuredWidth <= maxWidth) //at this point, there is an edge case:
																																//in one where it's the first word in the current buffer, and isn't more
																															//than the max width available.
																															//in that case, behave as if it's using BreakWord
																															//(which it basically is). Doing this because
																															//it minimizes the code duplication between this and BreakWord.
					{
						if (cursorPos != null &&
							newCursorIndex == -1 &&
							cursorPos.Value.Y >= curHeight - metrics.Linesize - metrics.Linegap / 2 &&
							cursorPos.Value.Y < curHeight + metrics.Linegap / 2)
						{
							// The inserted '\n' moves later indices up by one, so the cursor on
							// the line being left is set one before i.
							newCursorIndex = i - 1; //since a newline is being added into the builder, the cursor index must reset
						}

						curHeight += newlineHeight;
						builder.Append('\n');
						// selStart, selEnd and i move forward by one so they stay in wrapped-text
						// coordinates after the inserted '\n'.
						selStart++;
						selEnd++;
						i++;
						// Only breaks inserted before the cursor is found are counted. They are
						// subtracted at the end to get back a raw index.
						if (cursorPos != null && newCursorIndex == -1)
						{
							newlinesAdded++;
						}

						if (selStart == i)
						{
							newSelStart = new Vector2(0, curHeight);
						}
						else if (selStart > i && selStart < i + m.Value.Length) //0 is false because its covered in the if branch above
						{
							//selStart is in the middle of the current string. Calculate the remaining width to get the cursor position.
							string valBeforeIndex = m.Value.Substring(0, selStart - i);
							double beforeWidth = WordWrap.Measure(font, valBeforeIndex, size, scale: scale, kerning: kerning);
							newSelStart = new Vector2(beforeWidth, curHeight);
						}
						if (selEnd == i)
						{
							newSelEnd = new Vector2(0, curHeight);
						}
						else if (selEnd > i && selEnd < i + m.Value.Length)
						{
							double beforeWidth = WordWrap.Measure(font, m.Value.Substring(0, selEnd - i), size, scale: scale, kerning: kerning);
							newSelEnd = new Vector2(beforeWidth, curHeight);
						}

						if (cursorPos != null &&
							newCursorIndex == -1 &&
							cursorPos.Value.Y >= curHeight - metrics.Linesize - metrics.Linegap / 2 &&
							cursorPos.Value.Y < curHeight + metrics.Linegap / 2)
						{
							double glyphX = 0;
							if (cursorPos.Value.X >= glyphX &&
								cursorPos.Value.X < glyphX + measuredWidth)
							{
								newCursorIndex = i;

								for (int j = 0; j < m.Value.Length; j++)
								{
									char c = m.Value[j];
									double glyphW = font.GetGlyphMetrics(c, size).AdvanceWidth * scale;
									if (glyphX + glyphW / 2 >= cursorPos.Value.X)
									{
										break;
									}
									if (kerning && j + 1 < m.Value.Length)
									{
										glyphW += font.GetKerningValue(c, m.Value[j + 1], fontScale) * scale;
									}

									glyphX += glyphW;
									newCursorIndex++;
								}
							}
							else if (cursorPos.Value.X < glyphX)
							{
								newCursorIndex = i;
							}
						}

						curMaxWidth = maxWidth - measuredWidth;
						builder.Append((string)m);
						maxWidthUsed = Math.Max(maxWidthUsed, maxWidth - curMaxWidth);
						i += m.Value.Length;
					}
					else //should never exceed the max width since by this point this is the largest it could be
					{
						// The word is wider than a full line, so it is split into chunks that each
						// fit within maxWidth.
						foreach (WordChunk chunk in WordWrap.BreakWord(font, (string)m, size, maxWidth, scale: scale, kerning: kerning))
						{
							// The first chunk continues the current line only if that line is
							// still empty. Each later chunk starts a new line.
							if (curMaxWidth < maxWidth)
							{
								if (cursorPos != null &&
									newCursorIndex == -1 &&
									cursorPos.Value.Y >= curHeight - metrics.Linesize - metrics.Linegap / 2 &&
									cursorPos.Value.Y < curHeight + metrics.Linegap / 2)
								{
									newCursorIndex = i - 1; //since a newline is being added into the builder, the cursor index must reset
								}

								builder.Append('\n');
								curHeight += newlineHeight;
								selStart++;
								selEnd++;
								i++;
								if (cursorPos != null && newCursorIndex == -1)
								{
									newlinesAdded++;
								}
							}

							if (selStart == i)
							{
								newSelStart = new Vector2(0, curHeight);
							}
							else if (selStart > i && selStart < i + chunk.Chunk.Length) //0 is false because its covered in the if branch above
							{
								//selStart is in the middle of the current string. Calculate the remaining width to get the cursor position.
								string valBeforeIndex = chunk.Chunk.Substring(0, selStart - i);
								double beforeWidth = WordWrap.Measure(font, valBeforeIndex, size, scale: scale, kerning: kerning);
								newSelStart = new Vector2(beforeWidth, curHeight);
							}
							if (selEnd == i)
							{
								newSelEnd = new Vector2(0, curHeight);
							}
							else if (selEnd > i && selEnd < i + chunk.Chunk.Length)
							{
								double beforeWidth = WordWrap.Measure(font, chunk.Chunk.Substring(0, selEnd - i), size, scale: scale, kerning: kerning);
								newSelEnd = new Vector2(beforeWidth, curHeight);
							}

							if (cursorPos != null &&
								newCursorIndex == -1 &&
								cursorPos.Value.Y >= curHeight - metrics.Linesize - metrics.Linegap / 2 &&
								cursorPos.Value.Y < curHeight + metrics.Linegap / 2)
							{
								double glyphX = 0;
								if (cursorPos.Value.X >= glyphX &&
									cursorPos.Value.X < glyphX + chunk.Width)
								{
									newCursorIndex = i;

									for (int j = 0; j < chunk.Chunk.Length; j++)
									{
										char c = chunk.Chunk[j];
										double glyphW = font.GetGlyphMetrics(c, size).AdvanceWidth * scale;
										if (glyphX + glyphW / 2 >= cursorPos.Value.X)
										{
											break;
										}
										if (kerning && j + 1 < chunk.Chunk.Length)
										{
											glyphW += font.GetKerningValue(c, chunk.Chunk[j + 1], fontScale) * scale;
										}

										glyphX += glyphW;
										newCursorIndex++;
									}
								}
								else if (cursorPos.Value.X < glyphX)
								{
									newCursorIndex = i;
								}
							}

							curMaxWidth = maxWidth - chunk.Width;
							builder.Append(chunk.Chunk);
							maxWidthUsed = Math.Max(maxWidthUsed, maxWidth - curMaxWidth);
							i += chunk.Chunk.Length;
						}
					}
				}
			}

			// A selection at the very end gets the position after the last token.
			if (selStart == builder.Length)
			{
				newSelStart = new Vector2(maxWidth - curMaxWidth, curHeight);
			}
			if (selEnd == builder.Length)
			{
				newSelEnd = new Vector2(maxWidth - curMaxWidth, curHeight);
			}

			// A cursor below every line goes to the end of the raw string.
			if (newCursorIndex == -1 && cursorPos != null) //so the cursor will advance to the end of a string
			{
				newCursorIndex = str.Length;
			}
			else
			{
				newCursorIndex -= newlinesAdded;
			}

			return new WrappedString(
				str,
				builder.ToString(),
				maxWidthUsed,
				curHeight,
				selStart,
				newSelStart - new Vector2(0, -metrics.Descent * scale), //-descent is used here because a negative descent value is given, and floor calculations need to be positive.
				selEnd,
				newSelEnd - new Vector2(0, -metrics.Descent * scale),
				newCursorIndex == -1 ?
				(int?)null :
				newCursorIndex);
		}

		/// <summary>
		/// Tokens from the regex are never empty, so reading the first character is enough to
		/// classify them.
		/// </summary>
		private static bool IsNewline(string val)
		{
			return val[0] == '\n' || val[0] == '\r';
		}

		private static bool IsWhiteSpace(string val)
		{
			return val[0] == ' ' || val[0] == '\t';
		}

		/// <summary>
		/// Splits a word into pieces no wider than maxWidth, measured with the same rules as
		/// Measure.
		/// </summary>
		private static IEnumerable<WordChunk> BreakWord(Font font, string text, double baseSize, double maxWidth, double scale = 1, bool kerning = true)
		{
			double fontScale = 1 / font.UnitsPerEm * baseSize;
			int prevIndex = 0;
			double localWidth = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char chr = text[i];
				GlyphMetrics glyph = font.GetGlyphMetrics(chr, baseSize);
				double metricSize = glyph.AdvanceWidth;
				if (kerning && i < text.Length - 1)
				{
					double kern = font.GetKerningValue(chr, text[i + 1], fontScale);
					if (kern != 0)
					{
						metricSize += kern;
					}
				}
				double newSize = localWidth + metricSize * scale;
				// The piece so far is emitted and the same character is tried again on a fresh
				// piece. A character wider than maxWidth on its own stays in its piece.
				if (newSize > maxWidth && i > prevIndex)
				{
					yield return new WordChunk() { Chunk = text.Substring(prevIndex, i - prevIndex), Width = localWidth };
					prevIndex = i;
					i--;
					localWidth = 0;
				}
				else
				{
					localWidth = newSize;
				}
			}

			if (prevIndex < text.Length)
			{
				yield return new WordChunk() { Chunk = text.Substring(prevIndex, text.Length - prevIndex), Width = localWidth };
			}
		}

		/// <summary>
		/// Sums the advance widths of all glyphs, plus kerning between neighbouring pairs when
		/// enabled, then applies scale.
		/// </summary>
		private static double Measure(Font font, string text, double baseSize, double scale = 1, bool kerning = true)
		{
			double fontScale = 1 / font.UnitsPerEm * baseSize;
			double currentSize = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char chr = text[i];
				GlyphMetrics glyph = font.GetGlyphMetrics(chr, baseSize);
				double metricSize = glyph.AdvanceWidth;
				if (kerning && i < text.Length - 1)
				{
					double kern = font.GetKerningValue(chr, text[i + 1], fontScale);
					if (kern != 0)
					{
						metricSize += kern;
					}
				}
				currentSize += metricSize * scale;
			}

			return currentSize;
		}

		/// <summary>
		/// The tokens are runs of word characters, "\r\n", or a single tab, space, hyphen, \r or
		/// \n. A hyphen becomes its own token and is measured like a word.
		/// </summary>
		private static Regex wordRegex = new Regex(@"[^\n\r\t -]+|\r\n|[\t \-\r\n]", RegexFlags.Multiline);
		private class WordChunk
		{
			public string Chunk;
			public double Width;
		}
	}

	/// <summary>
	/// Equality and hashing use only the raw text, so two wraps of the same string are equal
	/// whatever their layout.
	/// </summary>
	[Obsolete("Use Brivizo.Text.Words and Brivizo.Gui.ScreenString instead")]
	public class WrappedString : IEquatable<string>, IEquatable<WrappedString>
	{
		public readonly string Raw;
		public readonly string Wrapped;
		public readonly double Width, Height;
		public readonly int SelStart;
		public readonly Vector2 SelStartPos;
		public readonly int SelEnd;
		public readonly Vector2 SelEndPos;
		public readonly int? CursorIndex;

		public WrappedString(
			string str,
			string wrapped,
			double width,
			double height,
			int selStart,
			Vector2 selStartPos,
			int selEnd,
			Vector2 selEndPos,
			int? cursorIndex)
		{
			this.Raw = str;
			this.Wrapped = wrapped;
			this.Width = width;
			this.Height = height;
			this.SelStart = selStart;
			this.SelStartPos = selStartPos;
			this.SelEnd = selEnd;
			this.SelEndPos = selEndPos;
			this.CursorIndex = cursorIndex;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			string str = obj as string;
			if (str != null)
			{
				return str == this.Raw;
			}

			WrappedString wrapped = obj as WrappedString;
			if (wrapped != null)
			{
				return wrapped.Raw == this.Raw;
			}

			return false;
		}

		public bool Equals(string other)
		{
			if (other == null)
			{
				return false;
			}

			return this.Raw == other;
		}

		public bool Equals(WrappedString other)
		{
			if (other == null)
			{
				return false;
			}

			return other.Raw == this.Raw;
		}

		public override int GetHashCode()
		{
			return this.Raw.GetHashCode();
		}

		public static bool operator ==(WrappedString lhs, WrappedString rhs)
		{
			if (object.Equals(lhs, null))
			{
				return object.Equals(rhs, null);
			}

			return lhs.Equals(rhs);
		}

		public static bool operator !=(WrappedString lhs, WrappedString rhs)
		{
			if (object.Equals(lhs, null))
			{
				return !object.Equals(rhs, null);
			}

			return !lhs.Equals(rhs);
		}

		/// <summary>
		/// Converting to string gives the wrapped text, not the raw text.
		/// </summary>
		public static implicit operator string(WrappedString str)
		{
			return str.Wrapped;
		}

		public override string ToString()
		{
			return this.Wrapped;
		}

		public string ToStringInvariant()
		{
			return this.Wrapped.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
