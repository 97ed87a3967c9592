/*
 * Draws onto an SDLBitmap's SDL surface: rectangle fills, blits of other canvases (plain, scaled,
 * or with a temporary alpha modulation) and FreeType text. Text is drawn one code point at a time.
 * FreeType rasterizes each glyph to an 8-bit gray bitmap, and ToSurface copies that into a
 * paletted SDL surface whose palette maps each gray level to the alpha of the chosen color. That
 * surface is converted, blitted with blending and freed. The pen advances by the font's glyph
 * metrics, a newline sends x back to the start and moves down one line space, and kerning against
 * the previous code point shifts only the glyph being drawn.
 */
using System;
using System.Linq;
using static Brivizo.StringHelper;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SDL2;
using static SDL2.SDL;

using SharpFont;

namespace Brivizo.FNAEXT
{
    public class CanvasContext : ICanvasContext, IDisposable
    {
        private SDLBitmap bitmap;
        private IntPtr surface;
        public CanvasContext(SDLBitmap bitmap)
        {
            this.bitmap = bitmap;
            this.surface = bitmap.bitmap;
        }
        public void Clear(RectangleF rectangle)
        {
            this.Clear(Color.Transparent, rectangle);
        }
        public void Clear()
        {
            // The rectangle covers the whole bitmap.
            this.Clear(Color.Transparent, new RectangleF(0f, 0f, bitmap.Width, bitmap.Height));
        }
        public void Clear(Color color, RectangleF rectangle)
        {
            var SDLRect = rectangle.ToSDL2Rect();
            // SDL_FillRect writes the packed value straight into the pixels with no blending, so
            // clearing to Transparent erases what is there rather than drawing over it.
            SDL_FillRect(surface, ref SDLRect, color.Packed);
        }
        public void Clear(Color color)
        {
            this.Clear(color, new RectangleF(0f, 0f, bitmap.Width, bitmap.Height));
        }
        
        public void Draw(Canvas source, PointF destination, RectangleF sourceRect)
        {
            var sourceBitmap = ((SDLBitmap)source.Bitmap).bitmap;
            var sourceSDL = sourceRect.ToSDL2Rect();
            // A destination built from a point carries a size of -1. SDL_BlitSurface reads only x
            // and y from the destination rectangle and takes the size from the source rectangle.
            var destSDL = destination.ToSDL2Rect();
            SDL_BlitSurface(sourceBitmap, ref sourceSDL, surface, ref destSDL);
        }
        public void Draw(Canvas source, PointF destination)
        {
            this.Draw(source, destination, new RectangleF(0f, 0f, source.Width, source.Height));
        }
        public void Draw(Canvas source, RectangleF destRect, RectangleF sourceRect)
        {
            var sourceSDL = sourceRect.ToSDL2Rect();
            var sourceBitmap = ((SDLBitmap)source.Bitmap).bitmap;
            var destSDL = destRect.ToSDL2Rect();
            // SDL_BlitScaled stretches the source rectangle to fill the whole destination
            // rectangle.
            SDL_BlitScaled(sourceBitmap, ref sourceSDL, surface, ref destSDL);
        }
        public void Draw(Canvas source, RectangleF destRect)
        {
            this.Draw(source, destRect, new RectangleF(0f, 0f, source.Width, source.Height));
        }
        public void Draw(Canvas source, Point destination, float opacity, RectangleF sourceRect)
        {
            var sourceSDL = sourceRect.ToSDL2Rect();
            var sourceBitmap = ((SDLBitmap)source.Bitmap).bitmap;
            var destSDL = destination.ToSDL2Rect();

            // Opacity is expected in 0..1 and maps to 0..255 by flooring, so 0.5 becomes 127 and 1
            // becomes 255.
            byte opac = (byte)Math.Floor(opacity * 255f);
            // The alpha modulation belongs to the source surface itself, which is why it is set
            // back to 255 once the blit is done.
            SDL_SetSurfaceAlphaMod(sourceBitmap, opac);
            SDL_BlitSurface(sourceBitmap, ref sourceSDL, surface, ref destSDL);
            // Restores full alpha mod so later blits from the source are not left faded.
            // When opacity was already 255 there is nothing to undo.
            if (opac != 255)
                SDL_SetSurfaceAlphaMod(sourceBitmap, 255);
        }
        public void Draw(Canvas source, Point destination, float opacity)
        {
            this.Draw(source, destination, opacity, new RectangleF(0f, 0f, source.Width, source.Height));
        }
        public void Draw(Canvas source, Rectangle destRect, float opacity, RectangleF sourceRect)
        {
            var sourceSDL = sourceRect.ToSDL2Rect();
            var sourceBitmap = ((SDLBitmap)source.Bitmap).bitmap;
            var destSDL = destRect.ToSDL2Rect();

            // The opacity is handled the same way as in the unscaled overload: floored to a byte,
            // applied to the source surface and then restored.
            byte opac = (byte)Math.Floor(opacity * 255f);
            SDL_SetSurfaceAlphaMod(sourceBitmap, opac);
            SDL_BlitScaled(sourceBitmap, ref sourceSDL, surface, ref destSDL);
            if (opac != 255)
                SDL_SetSurfaceAlphaMod(sourceBitmap, 255);
        }
        public void Draw(Canvas source, Rectangle destRect, float opacity)
        {
            this.Draw(source, destRect, opacity, new RectangleF(0f, 0f, source.Width, source.Height));
        }
        public void DrawText(Font font, string text, Color color, double fontSize, PointF position, bool kerning = true)
        {
            // This is fontSize / UnitsPerEm, the size of one font unit. For example, 16 / 2048 =
            // 0.0078125.
            double kerningUnitScale = (1d / font.UnitsPerEm) * fontSize;

            double drawX = position.X;
            double drawY = position.Y;

            Face ftFont = ((FNAFontProvider)font.Provider).FTFont;
            // The face comes from the font provider, so its size is set again on every call. At 72
            // dpi one point equals one pixel, and a character width of 0 tells FreeType to use the
            // height.
            ftFont.SetCharSize(0, (Fixed26Dot6)fontSize, 72, 72);

            // The enumerator is driven by hand rather than with foreach so that its Prev member
            // can be read for kerning; the finally block disposes it.
            var codePoints = CodePoints(text).GetEnumerator();
            try
            {
                while (codePoints.MoveNext())
                {
                    uint code = codePoints.Current;
                    // A newline draws nothing and only moves the pen to the start of the next
                    // line.
                    if (code == '\n')
                    {
                        drawX = position.X;
                        drawY += font.GetFontMetrics(fontSize).Linespace;
                        continue;
                    }

                    // Load character
                    uint ftIndex = ftFont.GetCharIndex(code);
                    // FreeType returns index 0 for a code point the face has no glyph for. Such
                    // characters are skipped without moving the pen.
                    if (ftIndex == 0)
                        continue;
                    ftFont.LoadGlyph(ftIndex, LoadFlags.Default, LoadTarget.Normal);
                    ftFont.Glyph.RenderGlyph(RenderMode.Normal);

                    // Make it a surface
                    var glyphMap = this.ToSurface(ftFont.Glyph.Bitmap, color);
                    GlyphMetrics metrics = font.GetGlyphMetrics(code, fontSize);
                    // A Zero surface means an empty bitmap, such as a space, which is not blitted
                    // but still advances the pen. The glyph's top is placed BearingY above drawY,
                    // so position is taken as the baseline.
                    if (glyphMap != IntPtr.Zero)
                    {
                        // Calculate the render position
                        SDL_Rect glyphPos = new SDL_Rect
                        {
                            x = Calc.Floor(drawX + metrics.BearingX),
                            y = Calc.Floor(drawY - metrics.BearingY)
                        };

                        // Shift the glyph by the current kerning value
                        if (kerning)
                        {
                            // A Prev of 0 means there is no earlier code point. The kerning value
                            // is cast toward zero, so -1.7 becomes -1. It moves only this glyph
                            // and not drawX, so kerning does not add up along the line.
                            if (codePoints.Prev > 0)
                                glyphPos.x += (int)font.GetKerningValue(codePoints.Prev, code, kerningUnitScale);
                        }

                        // Blit it
                        SDL_SetSurfaceBlendMode(glyphMap, SDL_BlendMode.SDL_BLENDMODE_BLEND);
                        // IntPtr.Zero as the source rectangle blits the whole glyph surface. Each
                        // glyph gets a new surface, which is freed straight after the blit.
                        SDL_BlitSurface(glyphMap, IntPtr.Zero, this.surface, ref glyphPos);
                        SDL_FreeSurface(glyphMap);
                    }

                    // Move draw position to the next glyph
                    drawX += metrics.AdvanceWidth;
                }
            }
            finally
            {
                codePoints.Dispose();
            }
        }
        public void StrokeText(Font font, string text, Color color, double fontSize, PointF position, double strokeSize, bool kerning = true)
        {
            double kerningUnitScale = (1d / font.UnitsPerEm) * fontSize;

            double drawX = position.X;
            double drawY = position.Y;

            Face ftFont = ((FNAFontProvider)font.Provider).FTFont;
            ftFont.SetCharSize(0, (Fixed26Dot6)fontSize, 72, 72);

            Stroker stroker = new Stroker(FNAFontProvider.FTLibrary);
            // FreeType takes the stroke radius in 26.6 fixed point, so strokeSize × 32 is a radius
            // of half strokeSize pixels. For example, 4 gives 128, which is 2 pixels. Caps and
            // joins are round.
            stroker.Set(Calc.Floor(strokeSize * 32d), StrokerLineCap.Round, StrokerLineJoin.Round, 0);

            var codePoints = CodePoints(text).GetEnumerator();
            try
            {
                while (codePoints.MoveNext())
                {
                    uint code = codePoints.Current;
                    if (code == '\n')
                    {
                        drawX = position.X;
                        drawY += font.GetFontMetrics(fontSize).Linespace;
                        continue;
                    }

                    // Load character
                    uint ftIndex = ftFont.GetCharIndex(code);
                    if (ftIndex == 0)
                        continue;
                    ftFont.LoadGlyph(ftIndex, LoadFlags.Default, LoadTarget.Normal);
                    Glyph glyph = ftFont.Glyph.GetGlyph();
                    Glyph outlineGlyph = glyph.Stroke(stroker, false);
                    // Stroke was told not to destroy its source, so the unstroked glyph is
                    // released here.
                    glyph.Dispose();
                    // Converts outlineGlyph in place into a bitmap glyph, which is what ToBitmapGlyph
                    // reads.
                    outlineGlyph.ToBitmap(RenderMode.Normal, new FTVector26Dot6(0, 0), true);

                    // Make it a surface
                    BitmapGlyph strokeGlyph = outlineGlyph.ToBitmapGlyph();
                    var glyphMap = this.ToSurface(strokeGlyph, color);

                    // Positions come from the stroked bitmap's Left and Top instead of the glyph
                    // metrics, because stroking widens the bitmap on every side. The advance
                    // further down still uses the plain glyph metrics.
                    if (glyphMap != IntPtr.Zero)
                    {
                        // Calculate the render position
                        SDL_Rect glyphPos = new SDL_Rect
                        {
                            x = Calc.Floor(drawX + strokeGlyph.Left),
                            y = Calc.Floor(drawY - strokeGlyph.Top)
                        };

                        // Shift the glyph by the current kerning value
                        if (kerning)
                        {
                            if (codePoints.Prev > 0)
                                glyphPos.x += (int)font.GetKerningValue(codePoints.Prev, code, kerningUnitScale);
                        }

                        // Blit it
                        SDL_SetSurfaceBlendMode(glyphMap, SDL_BlendMode.SDL_BLENDMODE_BLEND);
                        SDL_BlitSurface(glyphMap, IntPtr.Zero, this.surface, ref glyphPos);
                        SDL_FreeSurface(glyphMap);
                    }
                    strokeGlyph.Dispose();

                    // Move draw position to the next glyph
                    drawX += font.GetGlyphMetrics(code, fontSize).AdvanceWidth;
                }
            }
            finally
            {
                codePoints.Dispose();
            }
            stroker.Dispose();
        }

        /// <summary>
        /// Only 8-bit gray FreeType bitmaps are accepted. Other pixel modes throw, and an empty
        /// bitmap returns IntPtr.Zero so that callers skip the blit.
        /// </summary>
        internal IntPtr ToSurface(FTBitmap bmp, Color color)
        {
            if (bmp.PixelMode != PixelMode.Gray)
                throw new NotSupportedException("Unsupported pixel mode for Freetype bitmap '" + bmp.PixelMode + "' in CanvasContext");

            if (bmp.Width == 0 || bmp.Rows == 0)
                return IntPtr.Zero;

            // Depth 8 with all masks zero gives a paletted surface, so each copied gray byte
            // becomes a palette index.
            IntPtr glyphMap = SDL_CreateRGBSurface(0, bmp.Width, bmp.Rows, 8, 0, 0, 0, 0);
            unsafe
            {
                SDL_Surface* surface = (SDL_Surface*)glyphMap;
                // SDL and FreeType can pad their rows differently. Each row is therefore copied on
                // its own, starting at its own pitch, for the shorter of the two row lengths.
                int pitch = Math.Min(surface->pitch, Math.Abs(bmp.Pitch));
                for (int i = 0; i < bmp.Rows; i += 1)
                {
                    byte* src = (byte*)bmp.Buffer + (i * bmp.Pitch);
                    byte* dst = (byte*)surface->pixels + (i * surface->pitch);
                    byte* dst_end = dst + pitch;
                    while (dst != dst_end)
                    {
                        *dst = *src;
                        dst++;
                        src++;
                    }
                    SDL_PixelFormat* dstFmt = (SDL_PixelFormat*)surface->format;
                    SDL_Color[] colors = GetGlyphColors(color, false);
                    // The palette turns gray level i into the chosen color with alpha scaled by i,
                    // and this is how antialiasing turns into transparency.
                    SDL_SetPaletteColors(dstFmt->palette, colors, 0, 256);
                }
            }

            // Return the surface
            return SDLBitmap.INTERNAL_convertSurfaceFormat(glyphMap);
        }

        /// <summary>
        /// This does the same copy as the FTBitmap overload, reading the bitmap from a stroked
        /// BitmapGlyph. It has no early return for an empty bitmap.
        /// </summary>
        internal IntPtr ToSurface(BitmapGlyph glyph, Color color)
        {
            FTBitmap bmp = glyph.Bitmap;

            if (bmp.PixelMode != PixelMode.Gray)
                throw new NotSupportedException("Unsupported pixel mode for Freetype bitmap '" + bmp.PixelMode + "' in CanvasContext");

            IntPtr glyphMap = SDL_CreateRGBSurface(0, bmp.Width, bmp.Rows, 8, 0, 0, 0, 0);
            unsafe
            {
                SDL_Surface* surface = (SDL_Surface*)glyphMap;
                int pitch = Math.Min(surface->pitch, Math.Abs(bmp.Pitch));
                for (int i = 0; i < bmp.Rows; i += 1)
                {
                    byte* src = (byte*)bmp.Buffer + (i * bmp.Pitch);
                    byte* dst = (byte*)surface->pixels + (i * surface->pitch);
                    byte* dst_end = dst + pitch;
                    while (dst != dst_end)
                    {
                        *dst = *src;
                        dst++;
                        src++;
                    }
                    SDL_PixelFormat* dstFmt = (SDL_PixelFormat*)surface->format;
                    SDL_Color[] colors = GetGlyphColors(color, false);
                    SDL_SetPaletteColors(dstFmt->palette, colors, 0, 256);
                }
            }


            // Return the surface
            return SDLBitmap.INTERNAL_convertSurfaceFormat(glyphMap);
        }

        /// <summary>
        /// The caches are built with force set to true. Otherwise GetGlyphColors would hand back
        /// these same fields while they are still null during static initialization.
        /// </summary>
        private static SDL_Color[] whiteGlyphColors = GetGlyphColors(Color.White, true);
        private static SDL_Color[] blackGlyphColors = GetGlyphColors(Color.Black, true);
        
        private static SDL_Color[] GetGlyphColors(Color color, bool force)
        {
            // Unforced calls for white or black share the cached arrays instead of building 256
            // new entries each time.
            if (!force)
            {
                // Caching! It's such a familiar concept.
                if (color == Color.White || color == Color.Black)
                    return color == Color.White ? whiteGlyphColors : blackGlyphColors;
            }

            // Create the 8-bit palette
            double alpha = color.A / 255d;
            // The alpha has already been read from the color as passed in, before this call, and
            // the palette takes its RGB from the result.
            color = ColorHelper.Unmultiply(color);
            SDL_Color[] glyphPalette = new SDL_Color[256];
            // Entry i gets alpha i × color.A / 255. With A = 128, for example, gray 255 becomes
            // alpha 128 and gray 0 stays 0.
            for (int i = 0; i < 256; i += 1)
            {
                glyphPalette[i] = new SDL_Color
                {
                    a = (byte)(i * alpha),
                    r = color.R,
                    g = color.G,
                    b = color.B,
                };
            }
            return glyphPalette;
        }
        
        #region IDisposable Support

        private bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The context owns nothing of its own, and disposing it does not free the bitmap or
            // its surface.
            if (disposed) return;
            this.disposed = true;
        }

        ~CanvasContext()
        {
            Dispose(false);
        }
        #endregion
    }
}
