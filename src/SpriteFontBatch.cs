/*
 * A sprite batch for text drawing: each glyph is a textured quad, and with it goes one extra
 * per-vertex byte that tells the font shader which texture channel holds that glyph's coverage.
 * Begin picks the font effect and its "compressed" or "uncompressed" program. Every public
 * DrawGlyph overload first calls the protected DrawGlyph, which handles the flush check and writes
 * the channel bytes, and then calls DrawTextured, which adds the quad. DrawAll binds the channel
 * buffer next to the base vertex data for each flush. SpriteFontGlyph holds a glyph's atlas
 * rectangle, and also the fractions of line height where its top and bottom sit, which the
 * line-gradient overload uses.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Brivizo.OpenGL.WebGL;

namespace Brivizo {
    [DefaultMemberReflectability((MemberReflectability.Minimal))
    ] public class SpriteFontBatch : SpriteBatch {
		/// <summary>
		/// One byte per vertex is enough, because the channel index fits in 0–7.
		/// </summary>
		public const int ChannelComponentCount = 1;

		/// <summary>
		/// There is one channel byte for every vertex the base batch can hold, so this buffer can
		/// never run out before the base vertex buffers do.
		/// </summary>
		public const int ChannelDataCapacity = MaxVertices * ChannelComponentCount;

		public const int InitialChannelCapacity = 4;

		/// <summary>
		/// Holds the channel byte for each vertex. It is filled at the base batch's vertexOffset
		/// and bound again in each DrawAll.
		/// </summary>
		private TypedBuffer<byte> channelBuffer;
		private bool disposed;

		public SpriteFontBatch (GraphicsDevice graphicsDevice)
		: base(graphicsDevice) {
			// Bytes
			channelBuffer = new TypedBuffer<byte>(
				InitialChannelCapacity, ChannelDataCapacity,
				BufferTarget.ArrayBuffer, BufferUsage.Stream
			);
			// The bytes are not normalized, so the shader gets 0.0, 1.0, 2.0 and so on, which its
			// exact comparisons such as inputChannel == 2.0 need; normalized bytes would arrive as
			// n/255 and match nothing.
			channelBuffer.IsNormalized = false;
		}

		protected override void Dispose (bool disposing) {
			// The flag makes a second Dispose call do nothing, so the channel buffer is never
			// disposed twice.
			if (disposed) return;
			if (disposing) channelBuffer.Dispose();
			disposed = true;
			base.Dispose(disposing);
		}
		
		public virtual
		void Begin (bool compressed, BatchSortMode sorting = BatchSortMode.None,
		TextureFilter filter = TextureFilter.Linear,
		TextureWrap wrapping = TextureWrap.Repeat, Effect effect = null) {
			// If no effect is given, the device's built-in font effect is used.
			var e = (effect == null) ? GraphicsDevice.BuiltinAssets.FontEffect :
				effect;
			base.Begin(sorting, filter, wrapping, e);
			var programName = compressed ? "compressed" : "uncompressed";
			// An effect without a program of the requested name leaves CurrentProgram null instead
			// of failing.
			if (e.Programs.Names.Contains(programName))
				CurrentProgram = programName;
			else
				CurrentProgram = null;
		}

		/// <summary>
		/// This older overload sets no CurrentProgram and does not fall back to the font effect; it
		/// passes a null effect straight to the base Begin.
		/// </summary>
		[Obsolete(
			"Call Begin(bool compressed, BatchSortMode sorting, " +
			"TextureFilter filter, TextureWrap wrapping, Effect effect) instead."
		)
		] public new void Begin (BatchSortMode sorting = BatchSortMode.None,
		TextureFilter filter = TextureFilter.Linear,
		TextureWrap wrapping = TextureWrap.Repeat, Effect effect = null) {
			base.Begin(sorting, filter, wrapping, effect);
		}
		
		protected override void DrawAll() {
			// The channel buffer is bound at the same GL vertex offset as the base data before the
			// base draw runs, so vertex i reads channel byte i. It is swapped only after that draw
			// has used it.
			channelBuffer.Bind(0, this.glVertexOffset);
			base.DrawAll();
			channelBuffer.SwapBuffers();
		}

		protected override void EnableVertexAttributes (
		ShaderProgram program, BatchDrawCall drawCall) {
			base.EnableVertexAttributes(program, drawCall);
			// Effects whose program has no inputChannel attribute still draw; the channel
			// attribute is just not enabled.
			var p = program.GetAttribute("inputChannel");
			ShaderParamLocation chanl = null;
			if (p.IsValid) chanl = p.Location;
			if (chanl != null) channelBuffer.EnableVertexAttribute(
				(GLAttributeLocation) chanl, SpriteFontBatch.ChannelComponentCount, 0, 0
			);
		}
		
		/// <summary>
		/// Every public overload calls this before DrawTextured, so the four channel bytes go in at
		/// the vertexOffset where the glyph's quad is about to be written. If CheckFlush reports
		/// another batch in old, it throws.
		/// </summary>
		protected void DrawGlyph (Texture texture, int channel, bool stroke) {
			SpriteBatch old;
			CheckFlush(texture, out old);
			if (old != null) throw new NotImplementedException();

			var c = Cast.ToByte(channel);
			// The stroke layer sits in the channel right after the fill, so a channel of 2 with
			// stroke true writes 3. The uncompressed shader then reads the texture's alpha
			// component.
			if (stroke) c++;
			channelBuffer.SetData((int) this.vertexOffset, c, c, c, c);
		}

		/// <summary>
		/// The quad's size is the glyph's atlas size at dest. When IntersectionOptimization is on,
		/// glyphs entirely outside the viewport are skipped before any channel data is written.
		/// </summary>
		public void DrawGlyph (SpriteFontGlyph glyph, Vector2 dest,
		HdrColor color,
		bool stroke = false, SpriteEffects effects = SpriteEffects.None,
		float z = 0f) {
			var subTexture = glyph.Texture;
			var rect = new RectangleF(
				dest.X, dest.Y, subTexture.Width, subTexture.Height
			);
			if (!IntersectionOptimization || rect.Intersects(
				0, 0, GraphicsDevice.Viewport.Size.Width,
				GraphicsDevice.Viewport.Size.Height
			)) {
				// The flush check uses the atlas base texture, the same texture DrawTextured
				// binds, so all glyphs from one atlas batch together.
				DrawGlyph(glyph.Texture.BaseTexture, glyph.Channel, stroke);
				DrawTextured(
					subTexture.BaseTexture, subTexture.Source, rect,
					color, effects, Vector2.Zero, 0f, z
				);
			}
		}

		public void DrawGlyph (SpriteFontGlyph glyph, RectangleF dest,
		HdrColor color,
		bool stroke = false, SpriteEffects effects = SpriteEffects.None,
		float z = 0f) {
			var subTexture = glyph.Texture;
			if (!IntersectionOptimization || dest.Intersects(
				0, 0, GraphicsDevice.Viewport.Size.Width,
				GraphicsDevice.Viewport.Size.Height
			)) {
				DrawGlyph(glyph.Texture.BaseTexture, glyph.Channel, stroke);
				DrawTextured(
					subTexture.BaseTexture, subTexture.Source, dest,
					color, effects, Vector2.Zero, 0f, z
				);
			}
		}

		public void DrawGlyph (
		SpriteFontGlyph glyph, Vector2 dest, HdrColor color,
		float angle, Vector2 origin, bool stroke = false, SpriteEffects effects = SpriteEffects.None,
		float z = 0f) {
			var subTexture = glyph.Texture;
			var rect = new RectangleF(
				dest.X, dest.Y, subTexture.Width, subTexture.Height
			);
			if (!IntersectionOptimization || rect.Intersects(
				0, 0, GraphicsDevice.Viewport.Size.Width,
				GraphicsDevice.Viewport.Size.Height
			)) {
				DrawGlyph(glyph.Texture.BaseTexture, glyph.Channel, stroke);
				DrawTextured(
					subTexture.BaseTexture, subTexture.Source, rect,
					color, effects, origin, angle, z
				);
			}
		}

		public void DrawGlyph (
		SpriteFontGlyph glyph, RectangleF dest, HdrColor color,
		float angle, Vector2 origin, bool stroke = false, SpriteEffects effects = SpriteEffects.None,
		float z = 0f) {
			var subTexture = glyph.Texture;
			if (!IntersectionOptimization || dest.Intersects(
				0, 0, GraphicsDevice.Viewport.Size.Width,
				GraphicsDevice.Viewport.Size.Height
			)) {
				DrawGlyph(glyph.Texture.BaseTexture, glyph.Channel, stroke);
				DrawTextured(
					subTexture.BaseTexture, subTexture.Source, dest,
					color, effects, origin, angle, z
				);
			}
		}

		/// <summary>
		/// Here topColor and bottomColor span the whole line, not the glyph. Each corner color is
		/// looked up at the glyph's own TopAlpha and BottomAlpha, so a gradient runs on without a
		/// break across glyphs of different heights. With TopAlpha 0.2, the glyph's top is 20% of
		/// the way from the line's top color to its bottom color.
		/// </summary>
		public void DrawGlyph (
		SpriteFontGlyph glyph, Vector2 dest, HdrColor topColor, HdrColor bottomColor,
		bool stroke = false, SpriteEffects effects = SpriteEffects.None,
		float z = 0f) {
			var subTexture = glyph.Texture;
			var rect = new RectangleF(
				dest.X, dest.Y, subTexture.Width, subTexture.Height
			);
			if (!IntersectionOptimization || rect.Intersects(
				0, 0, GraphicsDevice.Viewport.Size.Width,
				GraphicsDevice.Viewport.Size.Height
			)) {
				DrawGlyph(glyph.Texture.BaseTexture, glyph.Channel, stroke);
				// The original top color is saved first, because topColor is overwritten before
				// bottomColor is computed from it.
				var lineTopColor = topColor;
				topColor = HdrColor.Lerp(
					lineTopColor, bottomColor, glyph.TopAlpha, false
				);
				bottomColor = HdrColor.Lerp(
					lineTopColor, bottomColor, glyph.BottomAlpha, false
				);
				DrawTextured(
					subTexture.BaseTexture, subTexture.Source, rect,
					new HdrColors(topColor, topColor, bottomColor, bottomColor),
					effects, Vector2.Zero, 0f, z
				);
			}
		}

		/// <summary>
		/// Unlike the Vector2 gradient overload, this one does not remap the colors by the glyph's
		/// line position; topColor and bottomColor go straight to the glyph's own top and bottom
		/// edges.
		/// </summary>
		public void DrawGlyph (SpriteFontGlyph glyph, RectangleF dest,
		HdrColor topColor, HdrColor bottomColor,
		bool stroke = false, SpriteEffects effects = SpriteEffects.None,
		float z = 0f) {
			var subTexture = glyph.Texture;
			if (!IntersectionOptimization || dest.Intersects(
				0, 0, GraphicsDevice.Viewport.Size.Width,
				GraphicsDevice.Viewport.Size.Height
			)) {
				DrawGlyph(glyph.Texture.BaseTexture, glyph.Channel, stroke);
				DrawTextured(
					subTexture.BaseTexture, subTexture.Source, dest,
					new HdrColors(topColor, topColor, bottomColor, bottomColor),
					effects, Vector2.Zero, 0f, z
				);
			}
		}

		/// <summary>
		/// The colors go to the glyph's own edges as passed, with no line remapping, and the quad
		/// rotates by angle about origin.
		/// </summary>
		public void DrawGlyph (
		SpriteFontGlyph glyph, Vector2 dest, HdrColor topColor, HdrColor bottomColor,
		float angle, Vector2 origin, bool stroke = false,
		SpriteEffects effects = SpriteEffects.None,
		float z = 0f) {
			var subTexture = glyph.Texture;
			var rect = new RectangleF(
				dest.X, dest.Y, subTexture.Width, subTexture.Height
			);
			if (!IntersectionOptimization || rect.Intersects(
				0, 0, GraphicsDevice.Viewport.Size.Width,
				GraphicsDevice.Viewport.Size.Height
			)) {
				DrawGlyph(glyph.Texture.BaseTexture, glyph.Channel, stroke);
				DrawTextured(
					subTexture.BaseTexture, subTexture.Source, rect,
					new HdrColors(topColor, topColor, bottomColor, bottomColor),
					effects, origin, angle, z
				);
			}
		}

		public void DrawGlyph (SpriteFontGlyph glyph, RectangleF dest,
		HdrColor topColor, HdrColor bottomColor,
		float angle, Vector2 origin, bool stroke = false,
		SpriteEffects effects = SpriteEffects.None,
		float z = 0f) {
			var subTexture = glyph.Texture;
			if (!IntersectionOptimization || dest.Intersects(
				0, 0, GraphicsDevice.Viewport.Size.Width,
				GraphicsDevice.Viewport.Size.Height
			)) {
				DrawGlyph(glyph.Texture.BaseTexture, glyph.Channel, stroke);
				DrawTextured(
					subTexture.BaseTexture, subTexture.Source, dest,
					new HdrColors(topColor, topColor, bottomColor, bottomColor),
					effects, origin, angle, z
				);
			}
		}

		/// <summary>
		/// The shader sources are exposed both as single lines and as one string joined with
		/// newlines, for each program in each mode.
		/// </summary>
		public static List<string> UncompressedGlyphVertexLines {
			get { return uncompressedGlyphVertexLines; }
		}
		public static string UncompressedGlyphVertexSource {
			get { return uncompressedGlyphVertexSource; }
		}

		public static List<string> UncompressedGlyphFragLines {
			get { return uncompressedGlyphFragLines; }
		}
		public static string UncompressedGlyphFragSource {
			get { return uncompressedGlyphFragSource; }
		}
		
		public static List<string> CompressedGlyphVertexLines {
			get { return compressedGlyphVertexLines; }
		}
		public static string CompressedGlyphVertexSource {
			get { return compressedGlyphVertexSource; }
		}

		public static List<string> CompressedGlyphFragLines {
			get { return compressedGlyphFragLines; }
		}
		public static string CompressedGlyphFragSource {
			get { return compressedGlyphFragSource; }
		}

		/// <summary>
		/// Rotates each vertex by inputRotation.z about the point inputRotation.xy and then turns
		/// inputChannel into a one-hot mask over the texture's r, g, b and a. A channel outside 0–3
		/// gives an all-zero mask, so the fragment alpha is 0.
		/// </summary>
		static readonly List<string> uncompressedGlyphVertexLines = new List<string> {
			"#ifdef GL_ES",
			"precision mediump float;",
			"#endif",
			"",
			"uniform mat4 matrixTransform;",
			"",
			"attribute vec3 inputPosition;",
			"attribute lowp vec4 inputColor;",
			"attribute vec2 inputTexCoords;",
			"attribute vec3 inputRotation;",
			"attribute float inputChannel;",
			"",
			"varying lowp vec4 vColor;",
			"varying vec2 vTexCoords;",
			"varying vec4 vChannelMult;",
			"",
			"void main() {",
			"    float angle = inputRotation.z;",
			"    vec3 pos = inputPosition;",
			"    pos.x =",
			"        cos(angle) * (inputPosition.x - inputRotation.x) -",
			"        sin(angle) * (inputPosition.y - inputRotation.y) +",
			"        inputRotation.x;",
			"    pos.y =",
			"        sin(angle) * (inputPosition.x - inputRotation.x) +",
			"        cos(angle) * (inputPosition.y - inputRotation.y) +",
			"        inputRotation.y;",
			"    gl_Position = matrixTransform * vec4(pos, 1);",
			"    vColor = inputColor;",
			"    vTexCoords = inputTexCoords;",
			"    ",
			"    float chan0 = float(inputChannel == 0.0);",
			"    float chan1 = float(inputChannel == 1.0);",
			"    float chan2 = float(inputChannel == 2.0);",
			"    float chan3 = float(inputChannel == 3.0);",
			"    vChannelMult = vec4(",
			"        chan0, chan1, chan2, chan3);",
			"}"
		};

		static readonly string uncompressedGlyphVertexSource
		= string.Join("\n", uncompressedGlyphVertexLines);

		/// <summary>
		/// Masks the texel, keeps the largest remaining component as coverage and drops the
		/// fragment when coverage times vertex alpha is at or below testAlpha. Otherwise it writes
		/// the vertex color scaled by coverage.
		/// </summary>
		static readonly List<string> uncompressedGlyphFragLines = new List<string> {
			"#ifdef GL_ES",
			"precision mediump float;",
			"#endif",
			"",
			"uniform sampler2D texSampler;",
			"uniform float testAlpha;",
			"",
			"varying lowp vec4 vColor;",
			"varying vec2 vTexCoords;",
			"varying vec4 vChannelMult;",
			"",
			"void main() {",
			"    vec4 channels = texture2D(texSampler, vTexCoords) * vChannelMult;",
			"    float alpha = max(channels.r, max(channels.g, max(channels.b, channels.a)));",
			"    if (alpha * vColor.a <= testAlpha)",
			"        discard;",
			"    gl_FragColor = vec4(1.0, 1.0, 1.0, 1.0) * alpha * vColor;",
			"}"
		};

		static readonly string uncompressedGlyphFragSource
		= string.Join("\n", uncompressedGlyphFragLines);

		/// <summary>
		/// Packs two 4-bit channels into each texture component. An even channel scales its
		/// component by about 255 to rebuild the byte, and an odd one scales by about 15.9375
		/// (255/16) to get the high nibble. vLow is 1 for even channels. The four vertices of a
		/// quad share one channel, so these varyings stay constant across the quad.
		/// </summary>
		static readonly List<string> compressedGlyphVertexLines = new List<string> {
			"#ifdef GL_ES",
			"precision mediump float;",
			"#endif",
			"",
			"uniform mat4 matrixTransform;",
			"",
			"attribute vec3 inputPosition;",
			"attribute lowp vec4 inputColor;",
			"attribute vec2 inputTexCoords;",
			"attribute vec3 inputRotation;",
			"attribute float inputChannel;",
			"",
			"varying lowp vec4 vColor;",
			"varying vec2 vTexCoords;",
			"varying vec4 vChannelMult;",
			"varying float vLow;",
			"",
			"void main() {",
			"    float angle = inputRotation.z;",
			"    vec3 pos = inputPosition;",
			"    pos.x =",
			"        cos(angle) * (inputPosition.x - inputRotation.x) -",
			"        sin(angle) * (inputPosition.y - inputRotation.y) +",
			"        inputRotation.x;",
			"    pos.y =",
			"        sin(angle) * (inputPosition.x - inputRotation.x) +",
			"        cos(angle) * (inputPosition.y - inputRotation.y) +",
			"        inputRotation.y;",
			"    gl_Position = matrixTransform * vec4(pos, 1);",
			"    vColor = inputColor;",
			"    vTexCoords = inputTexCoords;",
			"    ",
			"    float chan0 = float(inputChannel == 0.0);",
			"    float chan1 = float(inputChannel == 1.0);",
			"    float chan2 = float(inputChannel == 2.0);",
			"    float chan3 = float(inputChannel == 3.0);",
			"    float chan4 = float(inputChannel == 4.0);",
			"    float chan5 = float(inputChannel == 5.0);",
			"    float chan6 = float(inputChannel == 6.0);",
			"    float chan7 = float(inputChannel == 7.0);",
			"    vChannelMult = vec4(",
			"        chan0 * 255.00001 + chan1 * 15.93751,",
			"        chan2 * 255.00001 + chan3 * 15.93751,",
			"        chan4 * 255.00001 + chan5 * 15.93751,",
			"        chan6 * 255.00001 + chan7 * 15.93751);",
			"    vLow = max(chan0, max(chan2, max(chan4, chan6)));",
			"}"
		};

		static readonly string compressedGlyphVertexSource
		= string.Join("\n", compressedGlyphVertexLines);

		/// <summary>
		/// floor recovers whole values. For an even channel, fract(b/16)/0.9375 is the low nibble
		/// over 15; for an odd one, alpha/15 is the high nibble over 15. With byte 167, channel 0
		/// gives fract(10.4375)/0.9375 = 7/15, and channel 1 gives floor(10.4375) = 10, which is
		/// 10/15.
		/// </summary>
		static readonly List<string> compressedGlyphFragLines = new List<string> {
			"#ifdef GL_ES",
			"precision mediump float;",
			"#endif",
			"",
			"uniform sampler2D texSampler;",
			"uniform float testAlpha;",
			"",
			"varying lowp vec4 vColor;",
			"varying vec2 vTexCoords;",
			"varying vec4 vChannelMult;",
			"varying float vLow;",
			"",
			"void main() {",
			"    vec4 channels = floor(texture2D(texSampler, vTexCoords) * vChannelMult);",
			"    float alpha = max(channels.r, max(channels.g, max(channels.b, channels.a)));",
			"    alpha = mix(alpha / 15.0, fract(alpha / 16.0) / 0.9375, vLow);",
			"    if (alpha * vColor.a <= testAlpha)",
			"        discard;",
			"    gl_FragColor = vec4(1.0, 1.0, 1.0, 1.0) * alpha * vColor;",
			"}"
		};

		static readonly string compressedGlyphFragSource
		= string.Join("\n", compressedGlyphFragLines);
    }

	/// <summary>
	/// One glyph in a font atlas: its sub-rectangle, the channel that holds its coverage, and its
	/// vertical place within the padded line.
	/// </summary>
	public class SpriteFontGlyph {
		public readonly SubTexture Texture;
		public readonly GlyphMetrics Metrics;
		public readonly int Channel;
		public readonly double Padding;
		public readonly int Ascent;
		public readonly double BearingX;
		public readonly uint CodePoint;
		public readonly GlyphRegion Region;
		public readonly float TopAlpha, BottomAlpha;
		public bool Invalidated;

		public SpriteFontGlyph (SubTexture texture, uint cp, FontMetrics fontMetrics,
		GlyphMetrics metrics, double padding, int channel, Rectangle rect, int ascent,
		GlyphRegion region) {
			Metrics = metrics;
			Channel = channel;
			Padding = padding;
			Ascent = ascent;
			// The bearing is moved left by half the padding, rounded up, to make up for the
			// padding around the glyph in the atlas.
			BearingX = metrics.BearingX - Calc.Ceiling(padding / 2.0);
			CodePoint = cp;
			Region = region;

			// Texture covers only rect within the given atlas texture; its BaseTexture is what the
			// batch binds and batches on.
			Texture = new SubTexture(texture, rect);

			// Take ascent 10, descent -3 and padding 2. Then ascenderBw = 11, descenderPos = 4 and
			// lineHeight = 15. A glyph with Ascent 8 and a rect height of 10 gets topOffset 3 and
			// bottomOffset min(15, 13) = 13, so TopAlpha is 0.2 and BottomAlpha is about 0.867.
			var ascenderBw = Calc.Ceiling(fontMetrics.Ascent + padding / 2.0);
			var descenderPos = Calc.Ceiling(-(fontMetrics.Descent - padding / 2.0)
			);
			var lineHeight = ascenderBw + descenderPos;
			// The offsets are clamped to the line, so a glyph taller than the padded ascender or
			// descender still gives fractions within 0–1.
			var topOffset = Math.Max(0, ascenderBw - Ascent);
			var bottomOffset = Math.Min(
				lineHeight, ascenderBw - (Ascent - rect.Height)
			);
			TopAlpha = topOffset / (float) lineHeight;
			BottomAlpha = bottomOffset / (float) lineHeight;
		}
		
		/// <summary>
		/// The cast keeps only the low 16 bits in an unchecked context, so code points above U+FFFF
		/// come out as a different character.
		/// </summary>
		[Obsolete("Use the CodePoint field.")]
		public char Character {
			get { return (char) CodePoint; }
		}
	}
}
