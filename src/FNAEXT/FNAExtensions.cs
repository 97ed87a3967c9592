/*
 * Converts FNA-style points and rectangles into SDL_Rect values. Float coordinates are floored
 * rather than truncated, so -0.5 becomes -1. Float sizes are taken as the difference between
 * floored edges. Overloads given no size set width and height to -1, which blits that only read
 * the position ignore.
 */
using Microsoft.Xna.Framework;
using SDL2;
using System;

namespace Brivizo.FNAEXT
{
    public static class FNAExtensions
    {
        public static SDL.SDL_Rect ToSDL2Rect(this PointF p, double width, double height)
        {
            var rect = new SDL.SDL_Rect
            {
                x = (int)Math.Floor(p.X),
                y = (int)Math.Floor(p.Y),
            };
            // The width comes from the floored right edge minus the floored left edge. For X 1.6
            // and width 2.6 that gives floor(4.2) - 1 = 3, whereas flooring the width alone would
            // give 2. This keeps adjacent rectangles free of gaps and overlaps.
            rect.w = (int)Math.Floor(p.X + width) - rect.x;
            rect.h = (int)Math.Floor(p.Y + height) - rect.y;
            return rect;
        }
        public static SDL.SDL_Rect ToSDL2Rect(this PointF p, int width, int height)
        {
            // The size here is already an integer and is used exactly as given.
            return new SDL.SDL_Rect
            {
                x = (int)Math.Floor(p.X),
                y = (int)Math.Floor(p.Y),
                w = width,
                h = height
            };
        }
        public static SDL.SDL_Rect ToSDL2Rect(this PointF p)
        {
            return new SDL.SDL_Rect
            {
                x = (int)Math.Floor(p.X),
                y = (int)Math.Floor(p.Y),
                w = -1,
                h = -1
            };
        }
        public static SDL.SDL_Rect ToSDL2Rect(this Point p, int width, int height)
        {
            return new SDL.SDL_Rect
            {
                x = p.X,
                y = p.Y,
                w = width,
                h = height
            };
        }
        public static SDL.SDL_Rect ToSDL2Rect(this Point p)
        {
            return new SDL.SDL_Rect
            {
                x = p.X,
                y = p.Y,
                w = -1,
                h = -1
            };
        }
        public static SDL.SDL_Rect ToSDL2Rect(this RectangleF rect)
        {
            var newRect = new SDL.SDL_Rect
            {
                x = (int)Math.Floor(rect.Left),
                y = (int)Math.Floor(rect.Top)
            };
            // This follows the same edge rule: Left 0.5 and Right 10.4 give x 0 and w 10.
            newRect.w = (int)Math.Floor(rect.Right) - newRect.x;
            newRect.h = (int)Math.Floor(rect.Bottom) - newRect.y;
            return newRect;
        }
        public static SDL.SDL_Rect ToSDL2Rect(this Rectangle rect)
        {
            // Integer rectangles are copied field for field with no rounding.
            return new SDL.SDL_Rect
            {
                x = rect.Left,
                y = rect.Top,
                w = rect.Width,
                h = rect.Height
            };
        }
    }
}
