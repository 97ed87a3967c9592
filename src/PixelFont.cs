/*
 * Renders bitmap text from one texture atlas that a JSON layout describes. Init walks the JSON
 * glyph list in order and packs each non-blank glyph left to right in rows of the texture. It
 * builds per-codepoint tables for the fill glyphs and, when present, a second outline set placed
 * in rows below them. Draw reads those tables through GetGlyph, which tries fallback fonts and
 * then a replacement glyph, and paints selection boxes, outlines and fill glyphs in separate
 * passes. Measure and GetChunks use the same advance widths to size and split text. Content-loaded
 * fonts stay unready until FinalizeContent sees both the texture and the JSON finished, runs Init
 * and raises OnLoad.
 */
extern alias oldHashcode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Brivizo.Gui;
using Brivizo.Serialization;
using Brivizo.Text;
using StringHelper = oldHashcode::Brivizo.StringHelper;

namespace Brivizo {

	[DefaultMemberReflectability(MemberReflectability.None)]
	public class PixelFont : IFont, IAsset {
		
		/// <summary>
		/// Fonts searched in insertion order when this font lacks a code point, before the
		/// replacement glyph is used.
		/// </summary>
		private List<PixelFont> fallbacks = new List<PixelFont>();


		/// <summary>
		/// Mirrors Loaded, which only FinalizeContent sets, so a font built through the
		/// texture-and-JSON constructors reports false here.
		/// </summary>
		public bool Ready {
			get { return Loaded; }
		}


		public bool Loaded { get; protected set; }


		public string Name { get; protected set; }


		public event AssetLoadedHandler OnLoad;



		readonly struct Glyph {
			public readonly SubTexture Texture;
			public readonly GlyphMetrics Metrics;
			public readonly bool IgnoreColor;
			public Glyph(SubTexture texture, GlyphMetrics metrics, bool ignoreColor) {
				Texture = texture;
				Metrics = metrics;
				IgnoreColor = ignoreColor;
			}
		}

		private FontMetrics fontMetrics;
		/// <summary>
		/// Starts as a copy of fontMetrics and is replaced only when the JSON gives both
		/// strokeAscent and strokeDescent.
		/// </summary>
		private FontMetrics strokeFontMetrics;

		private Dictionary<uint, GlyphMetrics> glyphMetrics;
		private Dictionary<uint, Glyph> glyphs;
		private Dictionary<uint, GlyphMetrics> strokeMetrics;
		/// <summary>
		/// Stays null unless the JSON has a "stroke" array; Draw and GetGlyph treat null as having
		/// no outline set.
		/// </summary>
		private Dictionary<uint, Glyph> strokes;

		/// <summary>
		/// Scratch list reused by Measure, so concurrent or nested Measure calls on one font share
		/// it.
		/// </summary>
		private List<WordChunk> chunks;
		/// <summary>
		/// Reused by the simple Draw overload and reset through SetParams on each call.
		/// </summary>
		private Formatting formatting;

		private SpriteBatch _batch;
		/// <summary>
		/// Created on first use with whatever GraphicsDevice.Current is at that moment.
		/// </summary>
		private SpriteBatch spriteBatch => _batch ?? (_batch = new SpriteBatch(GraphicsDevice.Current));


		private Texture assetTexture;
		/// <summary>
		/// Both asset fields are held only between Load and FinalizeContent, which clears them
		/// after Init.
		/// </summary>
		private FileResult<Brivizo.Text.TextFile> assetJson;

		/// <summary>
		/// Used by the content path, where Load starts the asset reads and FinalizeContent later
		/// calls Init.
		/// </summary>
		public PixelFont() { }

		public PixelFont(Texture texture, JsonValue json) : this(new SubTexture(texture), json) { }

		public PixelFont(SubTexture texture, JsonValue json) {
			Init(texture, json);
		}



		public void AddFallbackFont(PixelFont fallback) {
			fallbacks.Add(fallback);
		}

		public bool RemoveFallbackFont(PixelFont fallback) {
			return fallbacks.Remove(fallback);
		}



		/// <summary>
		/// Reads the layout in a fixed order: font metrics, fill glyphs, outline glyphs, then
		/// synthesized tabs. The shared curY keeps the outline rows below the fill rows in the same
		/// texture.
		/// </summary>
		public void Init(SubTexture texture, JsonValue json) {
			double strokeSize = 0;

			double descent = (double)json["descent"];
			double ascent = (double)json["ascent"];

			double maxWidth = 0;
			// A first pass only finds the widest glyph, which becomes the XMax of fontMetrics;
			// XMin is strokeSize, which is 0.
			for (int i = 0; i < json["glyphs"].Count; i++) {
				JsonValue glyph = json["glyphs"][i];
				maxWidth = Math.Max(maxWidth, (double)glyph["width"]);
			}

			fontMetrics = new FontMetrics((double)json["ascent"], (double)json["descent"], (double)json["linegap"], +strokeSize, descent, maxWidth, ascent);

			strokeFontMetrics = fontMetrics;

			if (json.ContainsKey("strokeAscent") && json.ContainsKey("strokeDescent")) {
				double strokeAscent = json["strokeAscent"];
				double strokeDescent = json["strokeDescent"];
				// Leading is the main Linespace minus the outline's ascent-to-descent span. For
				// example, Linespace 14, strokeAscent 9 and strokeDescent -3 give 14 - 12 = 2.
				double leading = strokeFontMetrics.Linespace - ((strokeAscent) - (strokeDescent));
				strokeFontMetrics = new FontMetrics(strokeAscent, strokeDescent, leading, strokeFontMetrics.XMin, strokeDescent, strokeFontMetrics.XMax, strokeAscent);
			}



			glyphMetrics = new Dictionary<uint, GlyphMetrics>();
			glyphs = new Dictionary<uint, Glyph>();

			// Packing starts at x = 1 and leaves one pixel after each glyph, so atlas neighbours
			// are one pixel apart.
			double curX = 1;
			double curY = 0;
			for (int i = 0; i < json["glyphs"].Count; i++) {
				JsonValue glyph = json["glyphs"][i];

				// Only the first code point of "chr" is used. A repeated character overwrites the
				// earlier entry in both dictionaries, yet each copy still takes atlas space.
				uint codepoint = StringHelper.GetCodePointAt(glyph["chr"], 0);

				bool blank = false;

				if (glyph.ContainsKey("blank")) {
					blank = glyph["blank"];
				} else {
					// Without an explicit "blank" flag, only ASCII space and the ideographic space
					// are blank; blank glyphs get no texture and take no atlas space.
					if (codepoint == 32 || codepoint == Characters.IdeographicSpace) {
						blank = true;
					}
				}

				bool ignoreColor = false;
				if (glyph.ContainsKey("ignoreColor")) {
					ignoreColor = glyph["ignoreColor"];
				}

				double bearingX = 0;
				if (glyph.ContainsKey("bearingX")) {
					bearingX = glyph["bearingX"];
				}
				bool newRow = false;
				if (glyph.ContainsKey("newRow")) {
					newRow = glyph["newRow"];
				}
				// A glyph starts a new row when it would reach the texture's right edge, or when
				// "newRow" forces it. With width 64, curX 60 and glyph width 4 give 64 >= 64, so
				// it wraps to x = 1 one rounded line height lower.
				if ((!blank && curX + (double)glyph["width"] >= texture.Width) || newRow) {
					curX = 1;
					curY += Calc.Round(fontMetrics.Height);
				}

				// Advance is bearing plus glyph width plus the font-wide "advance" spacing, e.g.
				// bearingX 0, width 5, advance 1 gives 6. BearingY is the font ascent, so every
				// glyph's top sits one ascent above the pen's y.
				GlyphMetrics metrics = new GlyphMetrics(bearingX, fontMetrics.Ascent, bearingX + (double)glyph["width"] + json["advance"], bearingX, fontMetrics.Descent, bearingX + glyph["width"], fontMetrics.Ascent);
				glyphMetrics[codepoint] = metrics;
				glyphs[codepoint] = new Glyph(blank ? null : new SubTexture(texture, new Rectangle(Calc.Round(curX), Calc.Round(curY), Calc.Round(glyph["width"]), Calc.Round(fontMetrics.Height))), metrics, ignoreColor);

				if (!blank) {
					// With curX 1 and width 5, the glyph occupies x 1..5 and the next one starts
					// at 7.
					curX += (glyph["width"] + 1);
				}
			}

			// Closes the last fill row so outline glyphs begin on a fresh row below it.
			curY += Calc.Round(fontMetrics.Height);


			// Stroke
			if (json.ContainsKey("stroke")) {
				strokeMetrics = new Dictionary<uint, GlyphMetrics>();
				strokes = new Dictionary<uint, Glyph>();

				curX = 1;
				for (int i = 0; i < json["stroke"].Count; i++) {
					JsonValue glyph = json["stroke"][i];

					uint codepoint = StringHelper.GetCodePointAt(glyph["chr"], 0);

					bool blank = false;

					if (glyph.ContainsKey("blank")) {
						blank = glyph["blank"];
					} else {
						if (codepoint == 32 || codepoint == Characters.IdeographicSpace) {
							blank = true;
						}
					}

					if (!blank) {
						bool ignoreColor = false;
						if (glyph.ContainsKey("ignoreColor")) {
							ignoreColor = glyph["ignoreColor"];
						}

						double glyphSize = 0;
						double advance = 0;
						if (glyphs.ContainsKey(codepoint)) {
							glyphSize = glyphs[codepoint].Texture.Width;

							var p = glyphs[codepoint];
							advance = p.Metrics.AdvanceWidth;
						}

						// By default the outline is centred over the fill glyph's texture width,
						// e.g. fill width 5 and outline width 7 give a bearing of -1.
						double bearingX = (glyphSize - (double)glyph["width"]) / 2;
						if (glyph.ContainsKey("bearingX")) {
							bearingX = glyph["bearingX"];
						}
						bool newRow = false;
						if (glyph.ContainsKey("newRow")) {
							newRow = glyph["newRow"];
						}
						if ((!blank && curX + (double)glyph["width"] >= texture.Width) || newRow) {
							curX = 1;
							curY += Calc.Round(strokeFontMetrics.Height);
						}

						// Reuses the fill glyph's advance when it has one, so outlined and filled
						// text move by the same amount. Otherwise it derives the advance from
						// bearing, fill width and the "advance" spacing.
						GlyphMetrics metrics = new GlyphMetrics(bearingX, strokeFontMetrics.Ascent, (advance != 0) ? advance : (bearingX + glyphSize + (double)json["advance"]), bearingX, strokeFontMetrics.Descent, bearingX + glyph["width"], strokeFontMetrics.Ascent);
						strokeMetrics[codepoint] = metrics;
						strokes[codepoint] = new Glyph(blank ? null : new SubTexture(texture, new Rectangle(Calc.Round(curX), Calc.Round(curY), Calc.Round(glyph["width"]), Calc.Round(strokeFontMetrics.Height))), metrics, ignoreColor);



						if (!blank) {
							curX += (glyph["width"] + 1);
						}
					}


				}
			}



			// If the layout has no tab but has a space, the tab spans four space advances plus
			// three bearings. For example, advance 4 and bearing 0 give 16.
			if (!glyphs.ContainsKey(9)) {
				if (glyphs.ContainsKey(32)) {
					var space = glyphs[32];

					GlyphMetrics metrics = new GlyphMetrics(space.Metrics.BearingX, space.Metrics.BearingY, space.Metrics.AdvanceWidth * 4 + space.Metrics.BearingX * 3, space.Metrics.XMin, space.Metrics.YMin, space.Metrics.XMax, space.Metrics.YMax);

					glyphs[9] = new Glyph(null, metrics, false);
					glyphMetrics[9] = metrics;
				}
			}
			// The outline tab copies the outline space when one exists, otherwise the fill space,
			// so both passes agree on the tab width.
			if (strokes != null && !strokes.ContainsKey(9)) {
				if (strokes.ContainsKey(32)) {
					var space = strokes[32];

					GlyphMetrics metrics = new GlyphMetrics(space.Metrics.BearingX, space.Metrics.BearingY, space.Metrics.AdvanceWidth * 4 + space.Metrics.BearingX * 3, space.Metrics.XMin, space.Metrics.YMin, space.Metrics.XMax, space.Metrics.YMax);

					strokes[9] = new Glyph(null, metrics, false);
				} else if (glyphs.ContainsKey(32)) {
					var space = glyphs[32];

					GlyphMetrics metrics = new GlyphMetrics(space.Metrics.BearingX, space.Metrics.BearingY, space.Metrics.AdvanceWidth * 4 + space.Metrics.BearingX * 3, space.Metrics.XMin, space.Metrics.YMin, space.Metrics.XMax, space.Metrics.YMax);

					strokes[9] = new Glyph(null, metrics, false);
				}
			}
		}



		/// <summary>
		/// Returns zero for every size; this font adds no size-dependent outline padding.
		/// </summary>
		public double GetStrokeSize(double fontSize) {
			return 0;
		}



		/// <summary>
		/// The fallback flag is false when the call comes from another font, so a fallback font
		/// never substitutes its own replacement glyph and the first font's replacement wins.
		/// </summary>
		private Glyph? GetGlyph(uint chr, bool stroke, bool fallback = true) {
			if (!stroke) {
				if (!glyphs.TryGetValue(chr, out var glyph)) {
					// If the replacement glyph itself is missing, the lookup stops here with null
					// instead of recursing again.
					if (chr == Characters.NonUnicodeQuestionMark) {
						return null;
					} else {
						foreach (var font in fallbacks) {
							var r = font.GetGlyph(chr, stroke, false);
							if (r != null) {
								return r;
							}
						}
						if (!fallback) {
							return null;
						}
						return GetGlyph(Characters.NonUnicodeQuestionMark, stroke, true);
					}
				} else {
					return glyph;
				}
			} else {
				// Stroke lookup also works when strokes is null. A glyph that has no outline gets a
				// texture-less stroke entry, cached here, so the stroke pass still advances by the
				// right width.
				if (strokes == null || !strokes.TryGetValue(chr, out var glyph)) {
					if (glyphs.ContainsKey(chr)) {
						if (strokes == null) {
							return new Glyph(null, glyphs[chr].Metrics, false);
						}
						strokes[chr] = new Glyph(null, glyphs[chr].Metrics, false);
						return strokes[chr];
					} else {
						foreach (var font in fallbacks) {
							var r = font.GetGlyph(chr, stroke, false);
							if (r != null) {
								return r;
							}
						}
						// Checking the replacement code point stops the recursion when even that
						// glyph has no outline or fill entry.
						if (!fallback || chr == Characters.NonUnicodeQuestionMark) {
							return null;
						}
						return GetGlyph(Characters.NonUnicodeQuestionMark, stroke, true);
					}
				} else {
					return glyph;
				}
			}
		}



		public void Draw(string text, int x, int y, Color color, int size = 1, bool allowMarkup = false, int visibleStartIndex = 0, int visibleEndIndex = -1, bool stroke = true, Color? strokeColor = null) {
			this.Draw(text, new Vector2(x, y), color, size, allowMarkup, visibleStartIndex, visibleEndIndex, stroke, strokeColor);
		}

		/// <summary>
		/// Passes white as the gradient colours so the formatting colour alone tints the text. The
		/// outline defaults to the text colour when strokeColor is null.
		/// </summary>
		public void Draw(string text, Vector2 pos, Color color, int size = 1, bool allowMarkup = false, int visibleStartIndex = 0, int visibleEndIndex = -1, bool stroke = true, Color? strokeColor = null) {
			formatting = formatting ?? new Formatting(false);
			formatting.SetParams(size, false, false, false, false, color);
			// The whole string is drawn. The scale argument of 1 is replaced inside by
			// formatting.Size.
			Draw(text, 0, text.Length, formatting, 1, pos.X, pos.Y, HdrColor.White, HdrColor.White, stroke, (HdrColor)(strokeColor ?? color), (HdrColor)(strokeColor ?? color), null, null, allowMarkup, visibleStartIndex, visibleEndIndex);
		}

		/// <summary>
		/// The visible range becomes a start and length: visibleEndIndex -1 with a 10-character
		/// text and start 2 gives length 8.
		/// </summary>
		public void DrawInto(string text, Rectangle area, Color color, HAlign hAlign, VAlign vAlign, int size = 1, bool allowMarkup = false, int visibleStartIndex = 0, int visibleEndIndex = -1, bool wrapped = true, bool stroke = true, Color? strokeColor = null) {
			ScreenString str = new ScreenString(this, size, text, true, 1, false, false, null, true) {
				Wrapped = wrapped,
				MaxWidth = area.Width,
				MaxHeight = area.Height,
				Color = color,
				AllowMarkup = allowMarkup
			};
			str.WordWrap();

			str.Draw(new Vector2(area.Left, area.Top), HdrColor.White, stroke, (HdrColor)(strokeColor ?? color), null, null, new TextAlign(hAlign, vAlign), visibleStartIndex, (visibleEndIndex < 0 ? text.Length : visibleEndIndex) - visibleStartIndex);
		}

		public void DrawAligned(string text, int x, int y, Color color, HAlign hAlign, VAlign vAlign, int size = 1, bool allowMarkup = false, int visibleStartIndex = 0, int visibleEndIndex = -1, bool stroke = true, Color? strokeColor = null) {
			DrawAligned(text, new Vector2(x, y), color, hAlign, vAlign, size, allowMarkup, visibleStartIndex, visibleEndIndex, stroke, strokeColor);
		}

		/// <summary>
		/// A zero-size rectangle at the rounded point with wrapping off makes alignment relative to
		/// that point rather than an area.
		/// </summary>
		public void DrawAligned(string text, Vector2 pos, Color color, HAlign hAlign, VAlign vAlign, int size = 1, bool allowMarkup = false, int visibleStartIndex = 0, int visibleEndIndex = -1, bool stroke = true, Color? strokeColor = null) {
			DrawInto(text, new Rectangle(Calc.Round(pos.X), Calc.Round(pos.Y), 0, 0), color, hAlign, vAlign, size, allowMarkup, visibleStartIndex, visibleEndIndex, false, stroke, strokeColor);
		}



		/// <summary>
		/// The effective scale is formatting.Size. Pen positions are floored to whole pixels, and
		/// the given y is the baseline because glyph tops are placed one ascent above it.
		/// </summary>
		public void Draw(string text, int index, int length, Formatting formatting, double scale, double x, double y, HdrColor topColor, HdrColor bottomColor, bool stroke = false, HdrColor? strokeTopColor = null, HdrColor? strokeBottomColor = null, TextSelection selection = null, Color? selectionColor = null, bool allowMarkup = true, int visibleStartIndex = 0, int visibleEndIndex = -1) {

			scale = formatting.Size;
			stroke = stroke && strokes != null && strokes.Count > 0;

			x = Calc.Floor(x);
			y = Calc.Floor(y);

			if (visibleEndIndex < 0) {
				visibleEndIndex = index + length;
			}

			var batch = spriteBatch;

			bool beganBatch = false;

			bool hasSelection = selection != null && selection.Length > 0 && selection.End >= index && selection.Start < index + length && selectionColor != null;

			Formatting currentFormatting = null;

			// Pass 0 draws selection boxes, pass 1 outlines and pass 2 fill glyphs, so fills land
			// on top. The first two passes run only when there is a selection or an outline set,
			// and pass 2 runs every time.
			for (int pass = 0; pass < 3; pass++) {
				if (pass == 0 && !hasSelection) {
					continue;
				}
				if (pass == 1 && !stroke) {
					continue;
				}
				if (pass == 0) {
					// Selection boxes use their own linear-filtered batch, which is ended before
					// the glyph batch begins. The glyph passes share the single batch from
					// BeginBatch, closed once at the end.
					batch.Begin(BatchSortMode.None, TextureFilter.Linear, TextureWrap.Repeat);
				} else {
					if (!beganBatch) {
						beganBatch = true;
						if (hasSelection) {
							batch.End();
						}
						BeginBatch(batch, scale);
					}
				}
				// When more than one pass runs, each pass starts from a clone so markup applied
				// during one pass does not carry into the next. With a single pass, markup changes
				// go straight onto the caller's Formatting object.
				currentFormatting = (stroke || hasSelection ? formatting.Clone() : formatting);
				var currentFontMetrics = GetFontMetrics(currentFormatting, scale);
				var selectionFontMetrics = GetFontMetrics(currentFormatting, scale);

				var selecting = pass == 0;
				var currentStroke = pass == 1;

				// The formatting colour is multiplied by the gradient colours, or by the outline
				// colours in pass 1, with white standing in for any null.
				HdrColor currentTopColor = ((currentFormatting.Color ?? Color.White) * ((!currentStroke) ? topColor : (strokeTopColor ?? Color.White)));
				HdrColor currentBottomColor = ((currentFormatting.Color ?? Color.White) * ((!currentStroke) ? bottomColor : (strokeBottomColor ?? Color.White)));

				double subX = x;
				double fx = subX;
				double fy = y;

				int end = index + length;
				var chars = StringHelper.CodePoints(text, index, end).GetEnumerator();
				try {
					while (chars.MoveNext()) {
						uint c = chars.Current;
						if (c.IsNonPrintableControl()) {
							if (allowMarkup && c == Markup.Start) {
								// Size tags are read but ignored, while the rest of the tag is
								// skipped either way. Colour and reset tags recompute the pass's
								// colours.
								MarkupTag info = Markup.Read(text, chars.Index);
								if (info != null && !info.IsSize) {
									currentFormatting.ApplyMarkup(info);
									if (info.IsColor || info.ResetAll) {
										currentTopColor = ((currentFormatting.Color ?? Color.White) * ((!currentStroke) ? topColor : (strokeTopColor ?? Color.White)));
										currentBottomColor = ((currentFormatting.Color ?? Color.White) * ((!currentStroke) ? bottomColor : (strokeBottomColor ?? Color.White)));
									}
								}
								if (info != null) {
									chars.Skip(info.Length - 1);
								}
							}

							continue;
						}

						switch (c) {
							case Characters.LineFeed:
							case Characters.CarriageReturn:
								fx = subX;
								fy += currentFontMetrics.Linespace;
								// A carriage return followed by a line feed counts as one line
								// break.
								if (c == Characters.CarriageReturn && chars.Next == Characters.LineFeed) {
									chars.MoveNext();
								}
								continue;
						}

						if (!selecting) {
							var gl = GetGlyph(c, currentStroke);
							if (gl != null) {
								var glyph = gl.Value;
								double advance = glyph.Metrics.AdvanceWidth * scale;

								// GetKerning returns 0 for every pair, so this branch does not
								// change the advance.
								if (currentFormatting.Kerning && chars.Next > 0) {
									double k = GetKerning(c, chars.Next, currentFormatting, scale);
									if (k != 0) {
										advance += k * scale;
									}
								}

								if (glyph.Texture != null) {
									HdrColors colors;
									// For opaque text, IgnoreColor glyphs draw in white to keep
									// their own texture colours. For translucent text they get
									// white scaled by the text alpha, so they fade with the rest.
									if (currentTopColor.A == 1.0f && currentBottomColor.A == 1.0f) {
										// The top colour goes to the first two corners and the
										// bottom colour to the other two, giving a vertical
										// gradient.
										colors = (glyph.IgnoreColor ? defaultColors : new HdrColors(currentTopColor, currentTopColor, currentBottomColor, currentBottomColor));
									} else {
										colors = (glyph.IgnoreColor ? new HdrColors(HdrColor.White * currentTopColor.A, HdrColor.White * currentTopColor.A, HdrColor.White * currentBottomColor.A, HdrColor.White * currentBottomColor.A) : new HdrColors(currentTopColor, currentTopColor, currentBottomColor, currentBottomColor));
									}
									var rect = new RectangleF(fx + glyph.Metrics.BearingX * scale, fy - glyph.Metrics.BearingY * scale, glyph.Texture.Width * scale, glyph.Texture.Height * scale);
									// Characters outside the visible range still move the pen, so
									// partially revealed text keeps its final layout.
									if (chars.Index >= visibleStartIndex && chars.Index < visibleEndIndex) {
										batch.Draw(glyph.Texture, rect, colors, SpriteEffects.None, 0);
									}
								}
								fx += advance;
							}
						} else {
							// The selection pass measures rather than draws, using the fill glyph
							// metrics for outline and fill alike.
							var metrics = GetGlyphMetrics(c, currentFormatting, scale);
							double advance = metrics.AdvanceWidth * scale;

							if (currentFormatting.Kerning && chars.Next > 0) {
								double k = GetKerning(c, chars.Next, currentFormatting, scale);
								if (k != 0) {
									advance += k;
								}
							}

							// The selection box width is advance, which already includes scale,
							// matching how the glyph passes move.
							if (chars.Index >= selection.Start && chars.Index < selection.End) {
								var rect = new RectangleF(fx, fy - selectionFontMetrics.Ascent, advance, selectionFontMetrics.Linespace);
								if (chars.Index >= visibleStartIndex && chars.Index < visibleEndIndex) {
									batch.DrawRectangle(rect, selectionColor.Value, 0);
								}
							}
							fx += advance;
						}
					}
				} finally {
					chars.Dispose();
				}
			}

			// Closes the glyph batch that pass 2 always opens.
			batch.End();
		}

		/// <summary>
		/// Shared all-white corner colours, used for opaque IgnoreColor glyphs.
		/// </summary>
		private static HdrColors defaultColors = new HdrColors(HdrColor.White, HdrColor.White, HdrColor.White, HdrColor.White);




		public WordSize Measure(string text, Formatting formatting, double scale, bool allowMarkup) {
			return this.Measure(text, 0, text.Length, formatting, scale, allowMarkup);
		}

		/// <summary>
		/// Passing uint.MaxValue as the width limit keeps the measured range in one chunk, whose
		/// size is returned. Markup in the text updates the caller's Formatting.
		/// </summary>
		public WordSize Measure(string text, int index, int length, Formatting formatting, double scale, bool allowMarkup) {
			scale = 1.0;
			chunks = chunks ?? new List<WordChunk>();
			chunks.Clear();
			GetChunks(chunks, text, index, length, uint.MaxValue, formatting, scale, allowMarkup);
			return chunks.FirstOrDefault().Size;
		}



		public FontMetrics GetFontMetrics(double size, double scale, bool bold, bool italic) {
			scale = 1.0;

			// The size is rounded, so 2.4 uses size 2. Size 1 returns the stored metrics, and any
			// other size builds scaled metrics from them. Bold and italic have no effect.
			size = Calc.Round(size);

			if (size != 1) {
				return new FontMetrics(fontMetrics, size);
			}

			return fontMetrics;
		}

		public FontMetrics GetFontMetrics(Formatting formatting, double scale) {
			return GetFontMetrics(formatting.Size, scale, formatting.Bold, formatting.Italic);
		}


		public GlyphMetrics GetGlyphMetrics(char c, double size, double scale, bool bold, bool italic) {
			return GetGlyphMetrics((uint)c, size, scale, bold, italic);
		}

		/// <summary>
		/// Metrics do not depend on size; callers multiply AdvanceWidth by the scale themselves. A
		/// code point with no glyph, fallback or replacement yields a default GlyphMetrics.
		/// </summary>
		public GlyphMetrics GetGlyphMetrics(uint c, double size, double scale, bool bold, bool italic) {
			scale = 1.0;
			size = Calc.Round(size);

			var glyph = GetGlyph(c, false);
			if (glyph == null) {
				return new GlyphMetrics();
			}
			return glyph.Value.Metrics;
		}

		public GlyphMetrics GetGlyphMetrics(char c, Formatting formatting, double scale) {
			return GetGlyphMetrics((uint)c, formatting.Size, scale, formatting.Bold, formatting.Italic);
		}

		public GlyphMetrics GetGlyphMetrics(uint c, Formatting formatting, double scale) {
			return GetGlyphMetrics(c, formatting.Size, scale, formatting.Bold, formatting.Italic);
		}



		public double GetKerning(char left, char right, double size, double scale, bool bold, bool italic) {
			return GetKerning((uint)left, (uint)right, size, scale, bold, italic);
		}

		/// <summary>
		/// Returns zero for every pair and setting.
		/// </summary>
		public double GetKerning(uint left, uint right, double size, double scale, bool bold, bool italic) {
			scale = 1.0;
			return 0;
		}

		public double GetKerning(char left, char right, Formatting formatting, double scale) {
			return GetKerning((uint)left, (uint)right, formatting.Size, scale, formatting.Bold, formatting.Italic);
		}

		public double GetKerning(uint left, uint right, Formatting formatting, double scale) {
			return GetKerning(left, right, formatting.Size, scale, formatting.Bold, formatting.Italic);
		}



		/// <summary>
		/// Splits text into pieces whose width stays below maxWidth, measured at formatting.Size.
		/// Chunk lengths are index differences in text, and markup tags are applied to the caller's
		/// Formatting as they pass.
		/// </summary>
		public void GetChunks(List<WordChunk> chunks, string text, int index, int length, double maxWidth, Formatting formatting, double scale, bool allowMarkup) {
			chunks.Clear();

			scale = formatting.Size;

			int end = index + length;

			var metrics = GetFontMetrics(formatting, scale);

			double curWidth = 0;
			int start = index;
			var chars = StringHelper.CodePoints(text, index, end).GetEnumerator();
			try {
				while (chars.MoveNext()) {
					uint chr = chars.Current;
					if (chr.IsNonPrintableControl()) {
						if (allowMarkup && chr == Markup.Start) {
							MarkupTag info = Markup.Read(text, chars.Index);
							if (info != null && !info.IsSize) {
								formatting.ApplyMarkup(info);
							}
							if (info != null) {
								chars.Skip(info.Length - 1);
							}
						}

						continue;
					}

					var glyphMetrics = GetGlyphMetrics(chr, formatting, 1);
					double width = glyphMetrics.AdvanceWidth;

					if (formatting.Kerning && chars.Next > 0) {
						width += GetKerning(chr, chars.Next, formatting, 1);
					}

					width *= scale;

					// A character that would reach maxWidth starts a new chunk. With width 4 per
					// character and maxWidth 10, totals go 4, 8, then 12 >= 10, so the first chunk
					// covers two characters at width 8. If the first character alone reaches
					// maxWidth, a zero-length chunk is added before it.
					if (curWidth + width >= maxWidth) {
						chunks.Add(new WordChunk(new WordSize(metrics.Ascent, metrics.Descent, metrics.Linegap, curWidth), chars.Index - start));
						curWidth = 0;
						start = chars.Index;
					}

					curWidth += width;
				}
			} finally {
				chars.Dispose();
			}

			// Whatever follows the last split becomes the final chunk. An empty range adds
			// nothing.
			if (end - start > 0) {
				chunks.Add(new WordChunk(new WordSize(metrics.Ascent, metrics.Descent, metrics.Linegap, curWidth), end - start));
			}
		}


		/// <summary>
		/// Virtual so a subclass can choose another filter or sort mode for the outline and fill
		/// passes.
		/// </summary>
		protected virtual void BeginBatch(SpriteBatch batch, double scale) {
			// @NOTE: We generally prefer nearest-neighbor filtering for all pixel fonts since interpolation *usually* only results in blurred text
			batch.Begin(BatchSortMode.Texture, TextureFilter.Nearest, TextureWrap.Repeat);
		}



		/// <summary>
		/// No arguments mean ".png" with premultiplied alpha, no mipmaps and canvas disposal. One
		/// argument replaces only the extension. Longer arrays are read as extension, premultiply,
		/// mipmap and dispose flags in that order.
		/// </summary>
		public void Load(ContentManager content, string file, string name, params object[] args) {
			if (args == null || args.Length == 0) {
				Load(content, file, ".png", name, true, false, true);
			} else if (args.Length == 1) {
				Load(content, file, (string)args[0], name, true, false, true);
			} else {
				Load(content, file, (string)args[0], name, (bool)args[1], (bool)args[2], (bool)args[3]);
			}
		}


		private void Load(ContentManager content, string file, string ext, string name, bool premultiplyAlpha, bool mipmapped, bool disposeCanvas) {
			// A bare extension gets its dot, so "png" and ".png" both work.
			if (!ext.StartsWith(".")) {
				ext = "." + ext;
			}
			string textureFile = file + ext;

			// Paths under the content root are made relative to it by dropping the root and one
			// separator, e.g. root "Content" and "Content/fonts/a.png" give "fonts/a.png". The
			// JSON path keeps the original file name.
			if (textureFile.StartsWith(content.ContentRoot) && textureFile.Length > content.ContentRoot.Length) {
				textureFile = textureFile.Substring(content.ContentRoot.Length + 1);
			}

			Name = name;
			assetTexture = content.LoadTexture(textureFile, premultiplyAlpha, mipmapped, disposeCanvas);
			assetJson = File.Load<Brivizo.Text.TextFile>(file + ".json");
		}

		/// <summary>
		/// Does nothing until both asset loads have finished, and nothing again once Loaded is set.
		/// The asset references are dropped before OnLoad fires, so handlers see a fully
		/// initialised font.
		/// </summary>
		public void FinalizeContent() {
			if (!Loaded && assetJson.Loaded && assetTexture.Loaded) {
				Init(assetTexture, Json.Parse(assetJson.Value.Contents));
				Loaded = true;
				assetTexture = null;
				assetJson = null;
				OnLoad?.Invoke(this);
			}
		}
	}
}
