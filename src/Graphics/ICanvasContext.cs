/*
 * Declares the drawing operations a platform context offers on a Canvas: clearing it, drawing
 * another canvas at a point, and filling or outlining text.
 */
using System;

namespace Brivizo
{
    /// <summary>
    /// Draws onto a Canvas.
    /// </summary>
    public interface ICanvasContext : IDisposable
    {
        void Clear();

        void Draw(Canvas source, PointF destination);

        void DrawText(Font font, string text, Color color, double fontSize, PointF position, bool kerning = true);

        void StrokeText(Font font, string text, Color color, double fontSize, PointF position, double strokeSize, bool kerning = true);
    }
}
