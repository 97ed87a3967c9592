/*
 * An immutable set of font-wide metrics: ascent, descent, line gap and bounding box. Scaled copies
 * are made by a constructor or by multiplying by a factor.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Brivizo;

[DefaultMemberReflectability(MemberReflectability.PublicAndProtected)]
public readonly struct FontMetrics
{
    public FontMetrics(double ascent, double descent, double linegap, double xMin, double yMin, double xMax, double yMax)
    {
        this.ascent = ascent;
        this.descent = descent;
        this.linegap = linegap;
        this.xMin = xMin;
        this.yMin = yMin;
        this.xMax = xMax;
        this.yMax = yMax;
    }

    public FontMetrics(FontMetrics source, double scale)
    {
        ascent = source.ascent * scale;
        descent = source.descent * scale;
        linegap = source.linegap * scale;
        xMin = source.xMin * scale;
        yMin = source.yMin * scale;
        xMax = source.xMax * scale;
        yMax = source.yMax * scale;
    }

    /// <summary>
    /// The scale is fontSize divided by unitsPerEm. Example: 2048 units per em at size 16 gives a
    /// scale of 0.0078125.
    /// </summary>
    [Obsolete("This method of scaling fonts will cause values that aren't integers and is considered harmful")]
    public FontMetrics(FontMetrics source, double unitsPerEm, double fontSize) : this(source, 1 / unitsPerEm * fontSize)
    { }

    public double Ascent => ascent;
    public double Descent => descent;
    public double Linegap => linegap;
    /// <summary>
    /// Example: ascent 800, descent -200 and linegap 90 give a Linespace of 1090 and a Linesize of
    /// 1000.
    /// </summary>
    public double Linespace => ascent - descent + linegap;
    public double Linesize => ascent - descent;
    /// <summary>
    /// The y axis is flipped. Example: yMin -200 and yMax 800 give a top of -800 and a bottom of
    /// 200.
    /// </summary>
    public RectangleF BoundingBox => RectangleF.FromLTRB(xMin, -yMax, xMax, -yMin);
    public SizeF BoundingSize => BoundingBox.Size;
    public double Width => xMax - xMin;
    public double Height => yMax - yMin;
    public double XMin => xMin;
    public double XMax => xMax;
    public double YMax => yMax;
    public double YMin => yMin;

    /// <summary>
    /// Both operand orders produce the same scaled copy.
    /// </summary>
    public static FontMetrics operator *(FontMetrics metrics, double scale) => new(metrics, scale);
    public static FontMetrics operator *(double scale, FontMetrics metrics) => new(metrics, scale);

    private readonly double ascent, descent, linegap, xMin, yMin, xMax, yMax;
}
