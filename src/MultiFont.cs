/*
 * A font built from several font collections with per-character fallback. For metrics, kerning and
 * glyph textures, the first collection whose face for the current bold and italic style has the
 * character is used. The first collection is the default for font-wide metrics and for characters
 * no collection has. GetChunks walks code points, applies inline markup to the formatting object
 * and cuts the text into width-limited chunks. Draw makes up to three passes over the text in the
 * manager's shared batch: selection rectangles, then stroke, then fill. Glyphs are cached by size,
 * code point and style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Brivizo.Text;
using Brivizo.Text.UnicodeExtensions;

namespace Brivizo.Gui {
	[Reflectable(false)]
	public class MultiFont : IFont {
		List<FontCollection> fonts;
		FontCollection defaultFont;
		SpriteFontManager manager;
		/// <summary>
		/// The glyph cache is keyed by font size, then code point, then a style key where bold is
		/// 1, italic 2 and underline 4.
		/// </summary>
		Dictionary<double, Dictionary<uint, Dictionary<int, SpriteFontGlyph>>> glyphs;
		/// <summary>
		/// This list is reused by every Measure call instead of allocating a new one each time.
		/// </summary>
		List<WordChunk> chunks;

		public MultiFont(SpriteFontManager manager, params FontCollection[] fonts) : this(manager, fonts as IEnumerable<FontCollection>) { }
		public MultiFont(SpriteFontManager manager, IEnumerable<FontCollection> fonts) {
			this.fonts = fonts.ToList();
			this.manager = manager;
			// The first collection becomes the default, so an empty sequence makes this indexing
			// throw.
			this.defaultFont = this.fonts[0];
			this.glyphs = new Dictionary<double, Dictionary<uint, Dictionary<int, SpriteFontGlyph>>>();
		}

		public FontMetrics GetFontMetrics(Formatting formatting, double scale) {
			return GetFontMetrics(formatting.Size, scale, formatting.Bold, formatting.Italic);
		}

		/// <summary>
		/// Font-wide metrics come only from the default collection. The scale multiplication is
		/// skipped at 1.0.
		/// </summary>
		public FontMetrics GetFontMetrics(double size, double scale, bool bold, bool italic) {
			var metrics = defaultFont.Get(bold, italic).GetFontMetrics(size);
			if(scale != 1.0)
				return metrics * scale;
			return metrics;
		}

		public GlyphMetrics GetGlyphMetrics(char c, Formatting formatting, double scale) {
			return GetGlyphMetrics((uint)c, formatting.Size, scale, formatting.Bold, formatting.Italic);
		}

		public GlyphMetrics GetGlyphMetrics(uint c, Formatting formatting, double scale) {
			return GetGlyphMetrics(c, formatting.Size, scale, formatting.Bold, formatting.Italic);
		}

		public GlyphMetrics GetGlyphMetrics(char c, double size, double scale, bool bold, bool italic) {
			return GetGlyphMetrics((uint)c, size, scale, bold, italic);
		}

		/// <summary>
		/// The collections are tried in order, and the first face that has the code point wins. The
		/// default collection is used when no face has it.
		/// </summary>
		public GlyphMetrics GetGlyphMetrics(uint c, double size, double scale, bool bold, bool italic) {
			GlyphMetrics metrics;
			for(var i = 0; i < fonts.Count; ++i) {
				var font = fonts[i].Get(bold, italic);
				if(font.HasChar(c)) {
					metrics = font.GetGlyphMetrics(c, size);
					if(scale != 1.0)
						return (metrics * scale);
					return metrics;
				}
			}
			metrics = defaultFont.Get(bold, italic).GetGlyphMetrics(c, size);
			if(scale != 1.0)
				return (metrics * scale);
			return metrics;
		}

		public double GetKerning(char left, char right, Formatting formatting, double scale) {
			return GetKerning((uint)left, (uint)right, formatting.Size, scale, formatting.Bold, formatting.Italic);
		}

		public double GetKerning(uint left, uint right, Formatting formatting, double scale) {
			return GetKerning(left, right, formatting.Size, scale, formatting.Bold, formatting.Italic);
		}

		public double GetKerning(char left, char right, double size, double scale, bool bold, bool italic) {
			return GetKerning((uint)left, (uint)right, size, scale, bold, italic);
		}

		/// <summary>
		/// Only the face that holds the left character is used. Font units are converted with size
		/// / UnitsPerEm, so size 16 at 2048 units per em gives 0.0078125 per unit. When no face has
		/// the left character, the result is 0 with no fallback to the default.
		/// </summary>
		public double GetKerning(uint left, uint right, double size, double scale, bool bold, bool italic) {
			for(var i = 0; i < fonts.Count; ++i) {
				var font = fonts[i].Get(bold, italic);
				if(font.HasChar(left)) {
					var scalar = ((1.0 / font.UnitsPerEm) * size);
					var result = font.GetKerningValue(left, right, scalar);
					if(scale != 1.0)
						return (result * scale);
					return result;
				}
			}
			return 0;
		}

		public WordSize Measure(string text, Formatting formatting, bool allowMarkup=true) {
			return Measure(text, 0, text.Length, formatting, 1.0, allowMarkup);
		}

		public WordSize Measure(string text, Formatting formatting, double scale, bool allowMarkup) {
			return Measure(text, 0, text.Length, formatting, scale, allowMarkup);
		}

		/// <summary>
		/// Passing uint.MaxValue as the width limit normally keeps the whole range in one chunk,
		/// whose size is returned. Markup tags applied along the way change the caller's
		/// formatting.
		/// </summary>
		public WordSize Measure(string text, int index, int length, Formatting formatting, double scale, bool allowMarkup) {
			chunks = chunks ?? new List<WordChunk>();
			chunks.Clear();
			GetChunks(chunks, text, index, length, uint.MaxValue, formatting, scale, allowMarkup);
			return chunks.FirstOrDefault().Size;
		}

		/// <summary>
		/// Keeps the extreme of each field so that a line mixing several sizes gets room for the
		/// largest.
		/// </summary>
		FontMetrics CombineFontMetrics(FontMetrics a, FontMetrics b) {
			return new FontMetrics(
				Math.Max(a.Ascent, b.Ascent),
				Math.Min(a.Descent, b.Descent),
				Math.Max(a.Linegap, b.Linegap),
				Math.Min(a.XMin, b.XMin),
				Math.Min(a.YMin, b.YMin),
				Math.Max(a.XMax, b.XMax),
				Math.Max(a.YMax, b.YMax)
			);
		}

		/// <summary>
		/// Advances plus kerning are summed. When the next character would bring the width to
		/// maxWidth or beyond, the chunk so far is closed and a new one starts at that character.
		/// For example, with maxWidth 20 and advances of 8, the third character closes a
		/// two-character chunk of width 16. Chunk lengths are index differences, so markup
		/// characters are counted. Metrics only grow, so later chunks carry the combined metrics of
		/// every size seen so far.
		/// </summary>
		public void GetChunks(List<WordChunk> chunks, string text, int index, int length, double maxWidth, Formatting formatting, double scale, bool allowMarkup) {
			chunks.Clear();
			var end = index + length;
			var metrics = GetFontMetrics(formatting, scale);
			var width = 0.0;
			var lastIndex = index;
			var e = text.CodePoints(index, end, wantsEnd:false).GetEnumerator();
			try {
				while(e.MoveNext()) {
					var c = e.Current;
					// Non-printable control characters other than the markup start add no width.
					if(c.IsNonPrintableControl()) {
						switch(c) {
							// Markup
							case Markup.Start: {
								if(allowMarkup) {
									var tag = Markup.Read(text, e.Index);
									if(tag != null) {
										formatting.ApplyMarkup(tag);
										if(tag.IsSize || tag.ResetAll) {
											metrics = CombineFontMetrics(metrics, GetFontMetrics(formatting, scale));
										}
										// MoveNext has already consumed the tag's first character,
										// hence the minus one.
										e.Skip(tag.Length - 1);
									}
								}
								break;
							}
						}
					}
					else {
						// Measure character
						var metric = GetGlyphMetrics(c, formatting, 1.0);
						var w = metric.AdvanceWidth;
						// Kerning with following character (if available)
						if(formatting.Kerning && e.Next > 0) {
							w += GetKerning(e.Current, e.Next, formatting, 1.0);
						}

						// Account for scale
						w *= scale;
						if(width + w >= maxWidth) {
							chunks.Add(new WordChunk(new WordSize(metrics.Ascent, metrics.Descent, metrics.Linegap, width), e.Index - lastIndex));
							width = 0;
							lastIndex = e.Index;
						}

						// Add to width
						width += w;
					}
				}
			}
			finally {
				e.Dispose();
			}
			// Whatever is left after the last break becomes the final chunk.
			if(end - lastIndex > 0) {
				chunks.Add(new WordChunk(new WordSize(metrics.Ascent, metrics.Descent, metrics.Linegap, width), end - lastIndex));
			}
		}

		/// <summary>
		/// The stroke size comes from the default collection's plain face, and is 0 until that
		/// collection is loaded.
		/// </summary>
		public double GetStrokeSize(double fontSize) {
			if(defaultFont == null || !defaultFont.Loaded)
				return 0;
			return manager.GetStrokeSize(defaultFont.Plain, fontSize);
		}

		protected virtual void BeginBatch(SpriteFontBatch batch, double scale) {
			// Nearest filtering is used at scale 1 and linear filtering when glyphs are scaled.
			batch.Begin(Manager.Compressed, BatchSortMode.None, scale == 1.0? TextureFilter.Nearest : TextureFilter.Linear, TextureWrap.Repeat);
		}

		Dictionary<uint, Dictionary<int, SpriteFontGlyph>> GetGlyphDictionary(double size) {
			Dictionary<uint, Dictionary<int, SpriteFontGlyph>> d;
			if(!glyphs.TryGetValue(size, out d)) {
				d = new Dictionary<uint, Dictionary<int, SpriteFontGlyph>>();
				glyphs[size] = d;
			}
			return d;
		}

		/// <summary>
		/// On a miss, a null entry or an invalidated glyph, the glyph is requested from the first
		/// face that has the character, or else from the default. If the request yields null for a
		/// glyph that is not empty, the batch is ended, least-recently-used regions are invalidated
		/// and the request is retried before the batch is begun again.
		/// </summary>
		SpriteFontGlyph GetGlyph(SpriteFontBatch batch, uint chr, Formatting formatting, double scale) {
			SpriteFontGlyph g;

			var d = GetGlyphDictionary(formatting.Size);
			int styleKey = (formatting.Bold? 1 : 0) + (formatting.Italic? 2 : 0) + (formatting.Underline? 4 : 0);
			Dictionary<int, SpriteFontGlyph> d1 = null;
			if(!d.TryGetValue(chr, out d1) || !d1.TryGetValue(styleKey, out g) || g == null || g.Invalidated) {
				// The inner dictionary is created only when missing, so cached entries for the
				// character's other styles are kept.
				if(!d.ContainsKey(chr)) {
					d[chr] = new Dictionary<int, SpriteFontGlyph>();
				}
				// Get the glyph and save for later
				Font f;
				for(var i = 0; i < fonts.Count; ++i) {
					f = fonts[i].Get(formatting.Bold, formatting.Italic);
					if(f.HasChar(chr)) {
						g = Manager.RequestGlyph(f, chr, formatting.Size);
						if(g == null && !Manager.IsEmptyGlyph(f, chr, formatting.Size)) {
							batch.End();
							Manager.InvalidateRegionLRU();
							g = Manager.RequestGlyph(f, chr, formatting.Size);
							BeginBatch(batch, scale);
						}
						// A null result is cached too, but the lookup above treats null as a miss,
						// so it is requested again next time.
						d[chr][styleKey] = g;
						return g;
					}
				}
				f = defaultFont.Get(formatting.Bold, formatting.Italic);
				g = Manager.RequestGlyph(f, chr, formatting.Size);
				if(g == null && !Manager.IsEmptyGlyph(f, chr, formatting.Size)) {
					batch.End();
					Manager.InvalidateRegionLRU();
					g = Manager.RequestGlyph(f, chr, formatting.Size);
					BeginBatch(batch, scale);
				}
				d[chr][styleKey] = g;
				return g;
			}
			return g;
		}

		public void Draw(string text, Formatting formatting, double x, double y, HdrColor color, bool stroke = false, HdrColor? strokeColor = null, TextSelection selection = null, Color? selectionColor = null, bool allowMarkup=true, double scale = 1) {
			Draw(text, 0, text.Length, formatting, scale, x, y, color, color, stroke, strokeColor, strokeColor, selection, selectionColor, allowMarkup);
		}

		public void Draw(string text, Formatting formatting, double x, double y, HdrColor topColor, HdrColor bottomColor, bool stroke = false, HdrColor? strokeTopColor = null, HdrColor? strokeBottomColor = null, TextSelection selection = null, Color? selectionColor = null, bool allowMarkup=true, double scale = 1) {
			Draw(text, 0, text.Length, formatting, scale, x, y, topColor, bottomColor, stroke, strokeTopColor, strokeBottomColor, selection, selectionColor, allowMarkup);
		}

		/// <summary>
		/// Coordinates are floored to whole pixels. Only glyphs and selection rectangles whose
		/// index lies in [visibleStartIndex, visibleEndIndex) are drawn, but hidden characters
		/// still advance X and keep their space. A negative end means the end of the range.
		/// </summary>
		public void Draw(string text, int index, int length, Formatting formatting, double scale, double x, double y, HdrColor topColor, HdrColor bottomColor, bool stroke = false, HdrColor? strokeTopColor = null, HdrColor? strokeBottomColor = null, TextSelection selection = null, Color? selectionColor = null, bool allowMarkup=true, int visibleStartIndex=0, int visibleEndIndex=-1) {
			// Force pixel aligned drawing
			x = x.Floor();
			y = y.Floor();
			if(visibleEndIndex < 0)
				visibleEndIndex = index + length;

			var batch = manager.FontBatch;

			var began = false;
			// A selection pass runs only when the selection overlaps the drawn range and a colour
			// is given.
			var hasSelection = selection != null && selection.Length > 0 && (selection.End >= index && selection.Start < index + length) && selectionColor != null;
			Formatting backup = null;
			// Pass 0 draws the selection in its own batch, pass 1 the stroke and pass 2 the fill.
			// The font batch is begun only once for the stroke and fill passes, ending the
			// selection batch first.
			for(var i = 0; i < 3; ++i) {
				if(i == 0 && !hasSelection) continue;
				if(i == 1 && !stroke) continue;
				// Setup batch
				if(i == 0) {
					// Selection
					batch.Begin(BatchSortMode.None, TextureFilter.Linear, TextureWrap.Repeat);
				}
				else if(!began) {
					began = true;
					if(hasSelection)
						batch.End();
					BeginBatch(batch, scale);
				}
					
				// Formatting
				backup = (stroke || hasSelection? formatting.Clone() : formatting);
				var metrics = GetFontMetrics(backup, scale);
				// strokeMetrics follows the current size for the height of selection rectangles,
				// while metrics accumulates the largest values for line spacing.
				var strokeMetrics = GetFontMetrics(backup, scale);

				var selecting = i == 0;
				var stroking = i == 1;
				HdrColor col = backup.Color ?? Color.White;
				// The stroke pass reads both stroke colours with .Value, so a null one throws
				// there.
				HdrColor colTop = col * (stroking? strokeTopColor.Value : topColor);
				HdrColor colBottom = col * (stroking? strokeBottomColor.Value : bottomColor);

				double X = x, ox = X, oy = y;
				int end = index + length;

				// Draw
				var e = text.CodePoints(index, end, wantsEnd:false).GetEnumerator();
				try {
					while(e.MoveNext()) {
						var c = e.Current;
						if(!c.IsNonPrintableControl()) {
							// Line breaks
							if(c == '\n' || c == '\r') {
								X = ox;
								oy += metrics.Linespace;
								if(c == '\r' && e.Next == '\n') e.MoveNext();
								continue;
							}
							if(!selecting) {
								var g = GetGlyph(batch, c, backup, scale);
								if(g != null) {
									// Draw glyph
									var w = g.Metrics.AdvanceWidth * scale;

									// Do kerning
									if(backup.Kerning && e.Next > 0) {
										var kern = GetKerning(c, e.Next, backup, scale);
										if(kern != 0)
											w += kern;
									}

									// Gradient colors
									HdrColor drawTopColor;
									HdrColor drawBottomColor;
									// When the colours differ, each glyph takes its colours from
									// the gradient at its TopAlpha and BottomAlpha fractions.
									if(colTop == colBottom) {
										drawTopColor = colTop;
										drawBottomColor = colBottom;
									}
									else {
										drawTopColor = HdrColor.Lerp(colTop, colBottom, g.TopAlpha, false);
										drawBottomColor = HdrColor.Lerp(colTop, colBottom, g.BottomAlpha, false);
									}

									// oy is the baseline, so a baseline of 100 and a glyph ascent
									// of 12 at scale 1 put the glyph's top at 88.
									var rect = new RectangleF(X + g.BearingX * scale, oy - g.Ascent * scale, g.Texture.Width * scale, g.Texture.Height * scale);
									if(e.Index >= visibleStartIndex && e.Index < visibleEndIndex)
										batch.DrawGlyph(g, rect, drawTopColor, drawBottomColor, stroking, SpriteEffects.None, 0f);

									// Finish off by moving X to X + glyph-width
									g.Region.LastUsed = Platform.Time;
									X += w;
								}
							}
							else {
								// Selection
								var w = GetGlyphMetrics(c, backup, scale).AdvanceWidth;
								if(backup.Kerning && e.Next > 0) {
									var kern = GetKerning(c, e.Next, backup, scale);
									if(kern != 0)
										w += kern;
								}
								// Selection rectangles cover indices from Start up to End, with
								// End excluded.
								if(e.Index >= selection.Start && e.Index < selection.End) {
									var rect = new RectangleF(X, oy - strokeMetrics.Ascent, w, strokeMetrics.Linespace);
									if(e.Index >= visibleStartIndex && e.Index < visibleEndIndex)
										batch.DrawRectangle(rect, selectionColor.Value);
								}
								X += w;
							}
						}
						else if(allowMarkup && c == Markup.Start) {
							// Markup
							var tag = Markup.Read(text, e.Index);
							if(tag != null) {
								backup.ApplyMarkup(tag);
								var reset = tag.ResetAll;
								if(tag.IsSize || reset) {
									strokeMetrics = GetFontMetrics(backup, scale);
									metrics = CombineFontMetrics(metrics, strokeMetrics);
								}
								if(tag.IsColor || reset) {
									col = backup.Color ?? Color.White;
									colTop = col * (stroking? strokeTopColor.Value : topColor);
									colBottom = col * (stroking? strokeBottomColor.Value : bottomColor);
								}
								e.Skip(tag.Length - 1);
							}
						}
					}
				}
				finally {
					e.Dispose();
				}
			}
			// When stroking, the formatting reached at the end of the text is copied back into the
			// caller's object.
			if(stroke)
				formatting.CopyFrom(backup);
			batch.End();
		}

		public List<FontCollection> Fonts { get { return this.fonts; } }
		public SpriteFontManager Manager { get { return this.manager; } }
		/// <summary>
		/// Reports only the default collection's loaded state.
		/// </summary>
		public bool Loaded { get { return defaultFont.Loaded; } }
	}
}
