/*
 * An immutable set of per-glyph metrics: bearings, advance width and bounding box. Scaling is
 * applied when it is built, either from raw values with a factor or from an existing GlyphMetrics.
 * Derived values such as Width and RightSideBearing are computed from the stored fields.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Brivizo;

[DefaultMemberReflectability(MemberReflectability.PublicAndProtected)]
public readonly struct GlyphMetrics
{
    public GlyphMetrics(double bearingX, double bearingY, double advanceWidth, double xMin, double yMin, double xMax, double yMax)
    {
        this.bearingX = bearingX;
        this.bearingY = bearingY;
        this.advanceWidth = advanceWidth;
        this.xMin = xMin;
        this.yMin = yMin;
        this.xMax = xMax;
        this.yMax = yMax;
    }

    /// <summary>
    /// Every raw value is multiplied by the same scale before it is stored.
    /// </summary>
    public GlyphMetrics(double bearingX, double bearingY, double advanceWidth, double xMin, double yMin, double xMax, double yMax, double scale)
    {
        this.bearingX = bearingX * scale;
        this.bearingY = bearingY * scale;
        this.advanceWidth = advanceWidth * scale;
        this.xMin = xMin * scale;
        this.yMin = yMin * scale;
        this.xMax = xMax * scale;
        this.yMax = yMax * scale;
    }

    /// <summary>
    /// The scale is fontSize divided by unitsPerEm. Example: 1000 units per em at size 20 gives
    /// 0.02.
    /// </summary>
    [Obsolete("This method of scaling fonts will cause values that aren't integers and is considered harmful")]
    public GlyphMetrics(double bearingX, double bearingY, double advanceWidth, double xMin, double yMin, double xMax, double yMax, double unitsPerEm, double fontSize) : this(bearingX, bearingY, advanceWidth, xMin, yMin, xMax, yMax, 1 / unitsPerEm * fontSize) { }

    public GlyphMetrics(GlyphMetrics source, double scale)
    {
        bearingX = source.bearingX * scale;
        bearingY = source.bearingY * scale;
        advanceWidth = source.advanceWidth * scale;
        xMin = source.xMin * scale;
        yMin = source.yMin * scale;
        xMax = source.xMax * scale;
        yMax = source.yMax * scale;
    }

    /// <summary>
    /// Uses the same fontSize/unitsPerEm scale, applied to an existing GlyphMetrics.
    /// </summary>
    public GlyphMetrics(GlyphMetrics source, double unitsPerEm, double fontSize) : this(source, 1 / unitsPerEm * fontSize)
    { }

    public double BearingX => bearingX;
    public double BearingY => bearingY;
    public double AdvanceWidth => advanceWidth;
    /// <summary>
    /// The y axis is flipped as in FontMetrics. Example: yMin -10 and yMax 70 give a top of -70 and
    /// a bottom of 10.
    /// </summary>
    public RectangleF BoundingBox => RectangleF.FromLTRB(xMin, -yMax, xMax, -yMin);
    public SizeF BoundingSize => BoundingBox.Size;
    public double Width => xMax - xMin;
    public double Height => yMax - yMin;
    /// <summary>
    /// Example: advance 600, bearingX 50 and xMin 50 to xMax 500 (width 450) give 600 - 50 - 450 =
    /// 100.
    /// </summary>
    public double RightSideBearing => advanceWidth - bearingX - Width;
    public double XMin => xMin;
    public double XMax => xMax;
    public double YMax => yMax;
    public double YMin => yMin;

    /// <summary>
    /// Both operand orders produce the same scaled copy.
    /// </summary>
    public static GlyphMetrics operator *(GlyphMetrics metrics, double scale) => new(metrics, scale);
    public static GlyphMetrics operator *(double scale, GlyphMetrics metrics) => new(metrics, scale);
    
    private readonly double bearingX, bearingY, advanceWidth, xMin, yMin, xMax, yMax;
}
