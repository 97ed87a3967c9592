/*
 * Draws a bar chart of recent integer samples into a 210x50 canvas and blits it with a shared
 * static SpriteBatch. It then writes the first stored value, the maximum and an optional label
 * underneath. Init must run once before any Render, because batch is set only there; the font is
 * optional, and text is skipped when it is missing or unloaded. Each Render rebuilds the whole
 * image from the stored counts.
 */
namespace Brivizo;

using System;
using System.Linq;
using Brivizo.Collections;
using Brivizo.Gui;

public class DebugGraph
{
    public const int Width = 210;
    public const int Height = 50;

    static SpriteBatch batch;
    static MultiFont font;

    Canvas canvas;
    Texture texture;
    Brivizo.Collections.Buffer<int> counts;

    public static void Init(GraphicsDevice device, MultiFont fnt)
    {
        batch = new SpriteBatch(device);
        font = fnt;
    }

    public Color Color { get; set; }
    public string Label { get; set; }
    public bool SeparatePeriods { get; set; }

    public DebugGraph(Color color, string label = null)
    {
        canvas = new Canvas(Width, Height);
        texture = new Texture(canvas, true, false, false);
        counts = new Brivizo.Collections.Buffer<int>(canvas.Width);
        Color = color;
        Label = label;
        SeparatePeriods = true;
    }

    public void Update(int count)
    {
        counts.Add(count);
    }

    public void Render(int x, int y)
    {
        var pixels = new CanvasPixelData(canvas.Width, canvas.Height);
        // A max of 0, from no samples or from all-zero samples, is handled in PlotGraph without
        // dividing.
        int max = counts.Count > 0 ? counts.Max() : 0;
        PlotGraph(pixels, counts, max);
        pixels.SetPixelData(canvas);
        texture.UpdateRegion();

        batch.Begin(BatchSortMode.None, TextureFilter.Linear, TextureWrap.Repeat, null);
        batch.Draw(texture, new Vector2(x, y), Color.White, SpriteEffects.None, 0);
        batch.End();

        DrawNumberAndLabel(counts.FirstOrDefault(), max, x, y);
    }

    Gui.Formatting formatting;
    void DrawNumberAndLabel(int mostRecent, int max, int x, int y)
    {
        if (font == null || !font.Loaded)
            return;
        int height = DebugGraph.Height;
        string number = SeparatePeriods ? mostRecent.ToString(true) : mostRecent.ToStringInvariant();
        formatting = formatting ?? new Gui.Formatting(true);
        formatting.SetParams(12, false, false, false, true, Color.White);
        var sz = font.Measure(number, formatting, false);
        // The numbers are right-aligned to the texture edge and start three pixels below the
        // graph, one and two text lines down; the label sits left-aligned on the first line.
        font.Draw(number, formatting, x + this.texture.Width - sz.Width, y + height + 3 + sz.Height, Color.White);
        number = (SeparatePeriods ? max.ToString(true) : max.ToStringInvariant()) + " max";
        sz = font.Measure(number, formatting, false);
        font.Draw(number, formatting, x + this.texture.Width - sz.Width, y + height + 3 + sz.Height * 2, Color.White);
        if (Label != null)
        {
            font.Draw(Label, formatting, x, y + height + 3 + sz.Height, Color.White);
        }
    }

    void PlotGraph(CanvasPixelData pixels, Collections.Buffer<int> buffer, double max)
    {
        int height = DebugGraph.Height;
        // Bars are drawn right to left, with the first sample enumerated in the rightmost column,
        // and drawing stops once column 0 is filled.
        int x = pixels.Width - 1;
        foreach (var c in buffer)
        {
            // Bar height is scaled to the max and is at least one pixel: with max 200, a count of
            // 80 gives a 20-pixel bar filling rows 30 to 49.
            int h = max == 0 ? 1 : (int)Calc.Round((c / max) * height);
            if (h == 0)
                h = 1;
            var col = Color;
            byte r = col.R;
            byte g = col.G;
            byte b = col.B;
            byte a = col.A;
            for (int y = height - h; y < height; y++)
            {
                pixels.SetPixel(x, y, r, g, b, a);
            }
            x--;
            if (x < 0)
                break;
        }
    }

    public Size Size
    {
        get
        {
            formatting = formatting ?? new Gui.Formatting(true);
            formatting.SetParams(12, false, false, false, true, Color.White);
            // The height covers the graph, the 3-pixel gap and two lines of text measured from an
            // M, rounded up; without a loaded font it is just 53.
            return new Size(DebugGraph.Width, Calc.Ceiling(DebugGraph.Height + 3 + ((font != null && font.Loaded) ? font.Measure("M", formatting, true).Height * 2 : 0)));
        }
    }
}
