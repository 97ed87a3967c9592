/*
 * Draws and measures text from a vector font, using a per-size glyph cache filled by a
 * SpriteFontManager and a sprite batch the manager owns, and also loads that font as an asset.
 * Load either reuses a font already registered in ContentManager.Fonts or starts a file load that
 * FinalizeContent later completes by calling Init, setting Loaded and raising OnLoad. Measure
 * walks code points using font metrics only and touches no textures. Draw and DrawAligned walk the
 * same code points, fetch each glyph from the cache (asking the manager for it, and freeing the
 * least recently used region once if that fails), and queue it into the batch. When stroke is set,
 * a stroke pass is queued before the fill pass; the shorter overloads all forward to the most
 * general form.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brivizo.Text;

namespace Brivizo;

[DefaultMemberReflectability(MemberReflectability.HideKeyword)]
public class SpriteFont : IAsset
{
	/// <summary>
	/// There is no separate readiness state; this only mirrors Loaded.
	/// </summary>
	public bool Ready
	{
		get { return Loaded; }
	}
	/// <summary>
	/// Set only by Load(Font, ...) and FinalizeContent, so instances built with the constructors
	/// stay not loaded.
	/// </summary>
	public bool Loaded { get; protected set; }
	public string Name { get; protected set; }
	public Font Font { get { return font; } }
	public SpriteFontManager Manager { get { return manager; } }
	/// <summary>
	/// Reads through the manager, so it needs a constructor or Load to have set one first.
	/// </summary>
	public bool Compressed { get { return manager.Compressed; } }

	// This is a static to save allocations from a param call, not because its value will ever change
	private static readonly string[] newLines = new string[] { "\r\n", "\r", "\n" };

	private Font font = null;
	private SpriteFontManager manager = null;
	/// <summary>
	/// Glyphs are keyed by the exact double size, so two sizes that differ only slightly each get
	/// their own dictionary. This stays null until Init runs.
	/// </summary>
	private Dictionary<double, Dictionary<uint, SpriteFontGlyph>> glyphs = null; // Size, Code Point, Glyph

	/// <summary>
	/// Holds a stroke width set while no font exists yet; Init copies it into the font, and after
	/// that the StrokeWidth property uses the font's value instead.
	/// </summary>
	private double strokeWidth = -1.0;

	/// <summary>
	/// These hold a load that is still pending between Load and FinalizeContent, and
	/// FinalizeContent clears them.
	/// </summary>
	private FileResult<Font> fileRes = null;
	private string file = null;

	/// <summary>
	/// Raised only from FinalizeContent, not when Load receives a font that has already loaded.
	/// </summary>
	public event AssetLoadedHandler OnLoad;

	/// <summary>
	/// Leaves font, manager and glyphs null, so Load must run before any drawing or measuring.
	/// </summary>
	public SpriteFont() { }
	/// <summary>
	/// Reuses the other instance's Font object and builds a new, empty glyph cache. Init then
	/// writes this instance's stroke width, initially -1.0, into that shared Font.
	/// </summary>
	public SpriteFont (SpriteFont font, SpriteFontManager manager) { Init (font.font, manager); }
	public SpriteFont (Font font, SpriteFontManager manager) { Init (font, manager); }

	/// <summary>
	/// Each call replaces the glyph cache, so every cached glyph for every size is dropped.
	/// </summary>
	protected virtual void Init (Font font, SpriteFontManager manager)
	{
		this.font = font;
		this.manager = manager;
		glyphs = new Dictionary<double, Dictionary<uint, SpriteFontGlyph>>();
		this.font.StrokeWidth = strokeWidth;
	}

	/// <summary>
	/// Compressed selects nearest filtering with true as the first argument; otherwise it selects
	/// linear filtering with false. Both choices use repeat wrapping and no sorting, so glyphs draw
	/// in the order they are queued.
	/// </summary>
	protected virtual void BeginBatch (SpriteFontBatch batch, double scale)
	{
		if (Compressed)
		{
			batch.Begin
			(
				true,
				BatchSortMode.None,
				TextureFilter.Nearest,
				TextureWrap.Repeat
			);
		}
		else
		{
			batch.Begin
			(
				false,
				BatchSortMode.None,
				TextureFilter.Linear,
				TextureWrap.Repeat
			);
		}
	}

	/// <summary>
	/// The width is the widest line and the height is one Linesize plus one Linespace per line
	/// break. For example, "ab\ncd" at scale 1 measures max(width of ab, width of cd) by Linesize +
	/// Linespace. Tabs count as four spaces.
	/// </summary>
	public Vector2 Measure
	(
		string text,
		double baseSize,
		double scale = 1.0,
		bool kerning = true
	)
	{
		// This is baseSize / UnitsPerEm; for example, 16 / 1000 = 0.016. It is passed only to
		// GetKerningValue.
		var fontScale = (1.0 / font.UnitsPerEm) * baseSize;
		var fontMetrics = font.GetFontMetrics (baseSize);
		text = text.Replace ("\t", new string (' ', 4));
		var size = Vector2.Zero;
		var dim = Vector2.Zero;
		dim.Y = fontMetrics.Linesize * scale;

		var iter = StringHelper.CodePoints (text, 0).GetEnumerator();
		while (iter.MoveNext())
		{
			var c = iter.Current;
			switch (c)
			{
				case '\n':
				case '\r':
				{
					dim.Y += fontMetrics.Linespace * scale;
					// Records the width of the finished line before x resets for the next one.
					size.X = System.Math.Max (dim.X, size.X);
					dim.X = 0;

					// A "\r\n" pair counts as one break because its '\n' is consumed here, and a
					// lone '\r' also counts as a break.
					if (c == '\r' && iter.Next == '\n')
					{
						iter.MoveNext();
					}
					continue;
				}
			}

			var fm = font.GetGlyphMetrics (c, baseSize);
			var advance = fm.AdvanceWidth;

			// Kerning is applied only when the iterator's next code point is positive.
			if (kerning && iter.Next > 0)
			{
				var kern = font.GetKerningValue (c, iter.Next, fontScale);

				if (kern != 0)
				{
					advance += kern;
				}
			}

			dim.X += advance * scale;
		}

		// The last line has no break after it, so its width is compared here.
		return new Vector2 (System.Math.Max (size.X, dim.X), dim.Y);
	}

	/// <summary>
	/// Creates the dictionary for a size on first use. It needs Init to have created the glyphs
	/// map.
	/// </summary>
	private Dictionary<uint, SpriteFontGlyph> GetGlyphDictionary
	(
		double size
	)
	{
		Dictionary<uint, SpriteFontGlyph> dict;

		if (!glyphs.TryGetValue (size, out dict))
		{
			dict = new Dictionary<uint, SpriteFontGlyph>();
			glyphs[size] = dict;
		}

		return dict;
	}

	public void Draw
	(
		string text,
		double size,
		Vector2 position,
		HdrColor color,
		bool stroke = false,
		HdrColor? strokeColor = null,
		bool kerning = true
	)
	{
		// Passing the same colour as top and bottom makes the general form skip the gradient
		// blend. With stroke true, strokeColor must have a value or the general form throws.
		Draw (text, size, position, color, color, stroke, strokeColor, strokeColor, kerning);
	}

	public void Draw
	(
		string text,
		double baseSize,
		double scale,
		Vector2 position,
		HdrColor color,
		bool stroke = false,
		HdrColor? strokeColor = null,
		bool kerning = true
	)
	{
		Draw (text, baseSize, scale, position, color, color, stroke, strokeColor, strokeColor, kerning);
	}

	public void Draw
	(
		string text,
		double size,
		Vector2 position,
		HdrColor topColor,
		HdrColor bottomColor,
		bool stroke = false,
		HdrColor? strokeTopColor = null,
		HdrColor? strokeBottomColor = null,
		bool kerning = true
	)
	{
		// A scale of 1.0 makes baseSize the drawn size.
		Draw (text, size, 1.0, position, topColor, bottomColor, stroke, strokeTopColor, strokeBottomColor, kerning);
	}

	public void Draw
	(
		string text,
		double baseSize,
		double scale,
		Vector2 position,
		HdrColor topColor,
		HdrColor bottomColor,
		bool stroke = false,
		HdrColor? strokeTopColor = null,
		HdrColor? strokeBottomColor = null,
		bool kerning = true
	)
	{
		// The check runs before the batch begins, so a throw leaves the batch unopened.
		if (stroke)
		{
			if (!strokeTopColor.HasValue || !strokeBottomColor.HasValue)
			{
				throw new ArgumentNullException ("Stroke top or bottom color values cannot be null when calling Draw with stroke = true");
			}
		}

		// Only the starting point is floored; later x advances can be fractional.
		position = position.Floor();
		var batch = manager.FontBatch;
		// The batch stays open until the single End after both passes, except when glyph eviction
		// closes and reopens it.
		BeginBatch (batch, scale);
		// The cache is keyed by baseSize and not by baseSize × scale, so scaling reuses the same
		// glyph textures and stretches their rectangles.
		var glyphsDict = GetGlyphDictionary (baseSize);
		var fontScale = (1.0 / font.UnitsPerEm) * baseSize;
		var fontMetrics = font.GetFontMetrics (baseSize);
		text = text.Replace ("\t", new string (' ', 4));

		// It's important to draw the whole string multiple times
		// in this manner in order to not have weird z-fighting issues
		// between strokes in multi-line text.
		// ReSharper disable once ForCanBeConvertedToForeach
		for (var iPass = 0; iPass < 2; ++iPass)
		{
			// Pass 0 is the stroke pass and pass 1 is the fill pass; with unsorted batching, the
			// fill is queued after the stroke.
			if (iPass == 0 && !stroke)
			{
				continue;
			}

			var stroking = iPass == 0;
			// Value is read only while stroking, and the check at the top has already required
			// both stroke colours.
			var activeTop = stroking ? strokeTopColor.Value : topColor;
			var activeBottom = stroking ? strokeBottomColor.Value : bottomColor;
			var xBase = position.X;
			var x = xBase;
			var y = position.Y;
			var iter = StringHelper.CodePoints (text, 0).GetEnumerator();
			while (iter.MoveNext())
			{
				var c = iter.Current;

				switch (c)
				{
					case '\n':
					case '\r':
					{
						x = xBase;
						// y is the line the glyph's Ascent is measured up from, since each glyph's
						// rectangle starts Ascent × scale above it.
						y += fontMetrics.Linespace * scale;

						if (c == '\r' && iter.Next == '\n')
						{
							iter.MoveNext();
						}
						continue;
					}
				}

				SpriteFontGlyph fontGlyph;

				// Request glyph data
				if (!glyphsDict.TryGetValue (c, out fontGlyph) || fontGlyph.Invalidated)
				{
					// Runs on a cache miss or when the cached entry is marked Invalidated.
					fontGlyph = Manager.RequestGlyph (font, c, baseSize);

					// A null glyph that is not an empty one means the cache has no free region; an
					// empty glyph (no ink, no advance) has nothing to draw. The batch is ended first,
					// so glyphs already queued are flushed before the least recently used region
					// is freed, then the glyph is requested again and the batch is reopened.
					if (fontGlyph == null && !Manager.IsEmptyGlyph (font, c, baseSize))
					{
						batch.End();
						Manager.InvalidateRegionLRU();
						fontGlyph = Manager.RequestGlyph (font, c, baseSize);
						BeginBatch (batch, scale);
					}

					// A skipped glyph is not drawn, does not move x and is not cached, so it is
					// requested again each time it appears.
					if (fontGlyph == null)
					{
						continue;
					}

					glyphsDict[c] = fontGlyph;
				}

				// The advance comes from the cached glyph's metrics, whereas Measure asks the font
				// directly.
				var advance = fontGlyph.Metrics.AdvanceWidth;

				if (kerning && iter.Next > 0)
				{
					var kern = font.GetKerningValue (c, iter.Next, fontScale);

					if (kern != 0)
					{
						advance += kern;
					}
				}

				HdrColor startColor, endColor;

				// The blend is skipped when both colours match. Otherwise TopAlpha and BottomAlpha
				// choose where each edge of the glyph falls between the top and bottom colours.
				if (activeTop == activeBottom)
				{
					startColor = activeTop;
					endColor = activeBottom;
				}
				else
				{
					startColor = HdrColor.Lerp (activeTop, activeBottom, fontGlyph.TopAlpha);
					endColor = HdrColor.Lerp (activeTop, activeBottom, fontGlyph.BottomAlpha);
				}

				// Draw glyph
				batch.DrawGlyph
				(
					fontGlyph,
					new RectangleF
					(
						x + (fontGlyph.BearingX * scale),
						y - (fontGlyph.Ascent * scale),
						fontGlyph.Texture.Width * scale,
						fontGlyph.Texture.Height * scale
					),
					startColor,
					endColor,
					stroking
				);

				// Update regions' counter
				fontGlyph.Region.LastUsed = Platform.Time;

				// Advance x
				x += advance * scale;
			}
		}

		// One End covers both passes.
		batch.End();
	}

	[Obsolete]
	public void DrawAligned
	(
		WrappedString text,
		double size,
		RectangleF area,
		TextAlign align,
		HdrColor color,
		bool stroke = false,
		HdrColor? strokeColor = null,
		bool kerning = true
	)
	{
		DrawAligned (text, size, area, align, color, color, stroke, strokeColor, strokeColor, kerning);
	}

	[Obsolete]
	public void DrawAligned
	(
		WrappedString text,
		double baseSize,
		double scale,
		RectangleF area,
		TextAlign align,
		HdrColor color,
		bool stroke = false,
		HdrColor? strokeColor = null,
		bool kerning = true
	)
	{
		DrawAligned (text, baseSize, scale, area, align, color, color, stroke, strokeColor, strokeColor, kerning);
	}

	[Obsolete]
	public void DrawAligned
	(
		WrappedString text,
		double size,
		RectangleF area,
		TextAlign align,
		HdrColor topColor,
		HdrColor bottomColor,
		bool stroke = false,
		HdrColor? strokeTopColor = null,
		HdrColor? strokeBottomColor = null,
		bool kerning = true
	)
	{
		DrawAligned (text, size, 1.0, area, align, topColor, bottomColor, stroke, strokeTopColor, strokeBottomColor, kerning);
	}

	[Obsolete]
	public void DrawAligned
	(
		WrappedString text,
		double baseSize,
		double scale,
		RectangleF area,
		TextAlign align,
		HdrColor topColor,
		HdrColor bottomColor,
		bool stroke = false,
		HdrColor? strokeTopColor = null,
		HdrColor? strokeBottomColor = null,
		bool kerning = true
	)
	{
		// The cast to object makes the call bind to the general form; without it, the call would
		// resolve to this same method and recurse.
		DrawAligned (
			(object)text, baseSize, scale, area, align, topColor, bottomColor, stroke, strokeTopColor, strokeBottomColor, kerning
		);
	}

	public void DrawAligned
	(
		string text,
		double size,
		RectangleF area,
		TextAlign align,
		HdrColor color,
		bool stroke = false,
		HdrColor? strokeColor = null,
		bool kerning = true
	)
	{
		DrawAligned (text, size, area, align, color, color, stroke, strokeColor, strokeColor, kerning);
	}

	public void DrawAligned
	(
		string text,
		double baseSize,
		double scale,
		RectangleF area,
		TextAlign align,
		HdrColor color,
		bool stroke = false,
		HdrColor? strokeColor = null,
		bool kerning = true
	)
	{
		DrawAligned (text, baseSize, scale, area, align, color, color, stroke, strokeColor, strokeColor, kerning);
	}

	public void DrawAligned
	(
		string text,
		double size,
		RectangleF area,
		TextAlign align,
		HdrColor topColor,
		HdrColor bottomColor,
		bool stroke = false,
		HdrColor? strokeTopColor = null,
		HdrColor? strokeBottomColor = null,
		bool kerning = true
	)
	{
		DrawAligned (text, size, 1.0, area, align, topColor, bottomColor, stroke, strokeTopColor, strokeBottomColor, kerning);
	}

	public void DrawAligned
	(
		string text,
		double baseSize,
		double scale,
		RectangleF area,
		TextAlign align,
		HdrColor topColor,
		HdrColor bottomColor,
		bool stroke = false,
		HdrColor? strokeTopColor = null,
		HdrColor? strokeBottomColor = null,
		bool kerning = true
	)
	{
		// The cast to object makes the call bind to the general form; without it, the call would
		// resolve to this same method and recurse.
		DrawAligned (
			(object)text, baseSize, scale, area, align, topColor, bottomColor, stroke, strokeTopColor, strokeBottomColor, kerning
		);
	}

	/// <summary>
	/// textObj must be a string or a WrappedString. Null or any other type throws in the cast or
	/// member access below.
	/// </summary>
	public void DrawAligned
	(
		object textObj,
		double baseSize,
		double scale,
		RectangleF area,
		TextAlign align,
		HdrColor topColor,
		HdrColor bottomColor,
		bool stroke = false,
		HdrColor? strokeTopColor = null,
		HdrColor? strokeBottomColor = null,
		bool kerning = true
	)
	{
		var batch = manager.FontBatch;
		BeginBatch (batch, scale);
		var glyphsDict = GetGlyphDictionary (baseSize);
		var fontScale = (1.0 / font.UnitsPerEm) * baseSize;
		var fontMetrics = font.GetFontMetrics (baseSize);
		string text;

		if (textObj is string)
		{
			text = (string)textObj;
		}
		else
		{
			text = ((WrappedString)textObj).Wrapped;
		}

		text = text.Replace ("\t", new string (' ', 4));
		// "\r\n" comes first in newLines, so a CRLF pair splits once and does not leave an empty
		// line.
		var lines = text.Split (newLines, StringSplitOptions.None);
		var halign = align.Horizontal;
		var valign = align.Vertical;

		// This is used only for centring. For a plain string with 3 lines, Linespace 20 and scale
		// 1, it is 60.
		var measuredHeight = textObj is WrappedString wrapped
			? wrapped.Height
			: lines.Length * (fontMetrics.Linespace * scale);

		// It's important to draw the whole string multiple times
		// in this manner in order to not have weird z-fighting issues
		// between strokes in multi-line text.
		// ReSharper disable once ForCanBeConvertedToForeach
		for (var iPass = 0; iPass < 2; ++iPass)
		{
			if (iPass == 0 && !stroke)
			{
				continue;
			}

			var stroking = iPass == 0;
			// When stroke is true, both stroke colours must have values, because Value throws on
			// an empty nullable.
			var activeTop = stroking ? strokeTopColor.Value : topColor;
			var activeBottom = stroking ? strokeBottomColor.Value : bottomColor;

			// Begin horizontal alignment
			var xBase = halign switch
			{
				HAlign.Left => area.Left,
				HAlign.Right => area.Right,
				_ => area.Left
			};

			// Centred text starts from area.Left and is shifted per line, while right-aligned text
			// starts at area.Right and moves left.
			var x = xBase;

			// Begin vertical alignment
			var yBase = valign switch
			{
				VAlign.Top => area.Top + fontMetrics.Ascent,
				VAlign.Bottom => area.Bottom + fontMetrics.Descent,
				_ => ((area.Height - measuredHeight) / 2) + area.Top + fontMetrics.Ascent
			};

			// Top places the first line at Top + Ascent, and Bottom places the last line at Bottom
			// + Descent. Centring with Top 0, Height 100 and measuredHeight 60 gives 20 + Ascent.
			// Ascent and Descent are not multiplied by scale here.
			var y = yBase;

			// Bottom alignment walks the lines from last to first, so y decreases with each line.
			for (var iLine = valign == VAlign.Bottom ? lines.Length - 1 : 0;
				 valign == VAlign.Bottom ? iLine >= 0 : iLine < lines.Length;
				 iLine += valign == VAlign.Bottom ? -1 : 1)
			{
				var line = lines[iLine];

				// Horizontal alignment cont.
				switch (halign)
				{
					case HAlign.Center:
					{
						var width = Measure (line, baseSize, scale, kerning).X;
						x += (area.Width - width) / 2;
						break;
					}
				}

				// Floor the floating point calculations
				x = Calc.Floor (x);
				y = Calc.Floor (y);

				// Right alignment creates the iterator with its last flag set and moves x
				// leftwards.
				var ltr = halign != HAlign.Right;

				var iter = StringHelper.CodePoints (line, 0, -1, !ltr).GetEnumerator();
				while (iter.MoveNext())
				{
					var c = iter.Current;
					SpriteFontGlyph fontGlyph;

					// Request glyph data
					if (!glyphsDict.TryGetValue (c, out fontGlyph) || fontGlyph.Invalidated)
					{
						fontGlyph = Manager.RequestGlyph (font, c, baseSize);

						if (fontGlyph == null && !Manager.IsEmptyGlyph (font, c, baseSize))
						{
							batch.End();
							Manager.InvalidateRegionLRU();
							fontGlyph = Manager.RequestGlyph (font, c, baseSize);
							BeginBatch (batch, scale);
						}

						if (fontGlyph == null)
						{
							continue;
						}

						glyphsDict[c] = fontGlyph;
					}

					var advance = fontGlyph.Metrics.AdvanceWidth;
					// kern stays 0 when kerning is off or the next code point is not positive.
					var kern = 0.0;

					if (kerning && iter.Next > 0)
					{
						// In right-to-left mode the pair is looked up as (Next, current), so the
						// iterator's next code point is treated as the left-hand one.
						kern = ltr
							? font.GetKerningValue (c, iter.Next, fontScale)
							: font.GetKerningValue (iter.Next, c, fontScale);
					}

					HdrColor startColor, endColor;

					if (activeTop == activeBottom)
					{
						startColor = activeTop;
						endColor = activeBottom;
					}
					else
					{
						startColor = HdrColor.Lerp (activeTop, activeBottom, fontGlyph.TopAlpha);
						endColor = HdrColor.Lerp (activeTop, activeBottom, fontGlyph.BottomAlpha);
					}

					if (halign == HAlign.Right)
					{
						// The glyph is drawn after stepping left by its advance. For example, with
						// area.Right 300, advance 10 and scale 1, the glyph is drawn at 290.
						x -= advance * scale;
					}

					// Draw glyph
					batch.DrawGlyph
					(
						fontGlyph,
						new RectangleF
						(
							x + (fontGlyph.BearingX * scale),
							y - (fontGlyph.Ascent * scale),
							fontGlyph.Texture.Width * scale,
							fontGlyph.Texture.Height * scale
						),
						startColor,
						endColor,
						stroking
					);

					// Update regions' counter
					fontGlyph.Region.LastUsed = Platform.Time;

					if (halign != HAlign.Right)
					{
						// Left and centre alignment step right by the advance plus the kern after
						// drawing.
						x += (advance + kern) * scale;
					}
					else
					{
						x -= kern * scale;
					}
				}

				// Reset horizontal alignment
				x = xBase;

				// Advance y
				y += valign == VAlign.Bottom
					? -(fontMetrics.Linespace * scale)
					: fontMetrics.Linespace * scale;
			}
		}

		// One End covers both passes.
		batch.End();
	}

	public void Load
	(
		ContentManager content,
		string file,
		string name,
		params object[] args
	)
	{
		this.file = file;
		// A non-null args[0] that is not a SpriteFontManager throws InvalidCastException; a
		// missing or null one falls back to the device's default manager.
		var fontManager = args.Length > 0 ? (SpriteFontManager)args[0] : null;

		if (fontManager == null)
		{
			fontManager = content.GraphicsDevice.DefaultFontManager;
		}

		// ContentManager.Fonts is keyed by file, so SpriteFonts loaded from the same file share
		// one FileResult.
		if (ContentManager.Fonts.ContainsKey (file))
		{
			var fontRes = ContentManager.Fonts[file];

			if (fontRes.Loaded)
			{
				// This finishes loading at once, so OnLoad is not raised.
				Load (fontRes.Value, name, fontManager);
			}
			else
			{
				// The pending result is stored and FinalizeContent completes it later.
				Load (fontRes, name, fontManager);
			}
		}
		else
		{
			// This starts a new load and registers it so other SpriteFonts can share it.
			Load (file, name, fontManager);
		}
	}

	/// <summary>
	/// This does not set fileRes, so FinalizeContent does nothing afterwards.
	/// </summary>
	void Load
	(
		Font font,
		string name,
		SpriteFontManager manager
	)
	{
		Name = name;
		Init (font, manager);
		Loaded = true;
	}

	/// <summary>
	/// font stays null until FinalizeContent, so StrokeWidth values go into the local field
	/// meanwhile.
	/// </summary>
	void Load
	(
		FileResult<Font> fontRes,
		string name,
		SpriteFontManager manager
	)
	{
		Name = name;
		this.manager = manager;
		fileRes = fontRes;
	}

	void Load
	(
		string file,
		string name,
		SpriteFontManager manager
	)
	{
		Name = name;
		this.manager = manager;
		fileRes = File.Load<Font> (file);
		// The result is registered before it finishes, so later Loads for this file take the
		// pending path.
		ContentManager.Fonts[file] = fileRes;
	}

	public void FinalizeContent()
	{
		// Does nothing until the file result is loaded, or when a shared font was already loaded
		// in Load (no file result). The Loaded check keeps Init and OnLoad from running twice.
		if (fileRes is { Loaded: true } && !Loaded)
		{
			var fileFont = fileRes.Value;
			ContentManager.Fonts[file] = fileRes;
			Init (fileFont, manager);
			Loaded = true;
			// Clearing these makes later FinalizeContent calls skip even if Loaded were reset.
			fileRes = null;
			file = null;

			// This is raised after Loaded is set, so handlers see Ready as true.
			OnLoad?.Invoke (this);
		}
	}

	/// <summary>
	/// Before a font exists, the value lives in the field. After that, reads and writes go straight
	/// to the Font, which the copy constructor shares between instances.
	/// </summary>
	public double StrokeWidth
	{
		get
		{
			if (font == null)
			{
				return strokeWidth;
			}

			return font.StrokeWidth;
		}
		set
		{
			if (font == null)
			{
				strokeWidth = value;
				return;
			}

			font.StrokeWidth = value;
		}
	}
}
