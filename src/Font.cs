/*
 * A font backed by an IFontProvider, FNAFontProvider by default, which supplies glyph and font
 * metrics, character coverage and kerning. Drawing and stroking are passed to an ICanvasContext
 * with this font. As an asset, Load starts a file load, and a later FinalizeContent call copies
 * the loaded font's provider, metrics and units-per-em into this instance once the load completes,
 * then raises OnLoad.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Zip;

namespace Brivizo;

#region Font

[LoadableFrom(FileType.CompressedData)]
public partial class Font : IFileResult, IAsset, IDisposable
{
    public Font()
    {
        provider = new FNAFontProvider();
    }

    [Reflectable]
    public Font(BinaryData data) : this()
    {
        provider.Initialize(this, data);
    }

    /// <summary>
    /// Stores the unscaled metrics and units-per-em that GetFontMetrics passes to the provider for
    /// scaling.
    /// </summary>
    public void Init(double unitsPerEm, FontMetrics metrics)
    {
        this.unitsPerEm = unitsPerEm;
        this.metrics = metrics;
    }

    public FontMetrics GetFontMetrics(double fontSize)
        => provider.GetFontMetrics(metrics, unitsPerEm, fontSize);

    /// <summary>
    /// A tab is measured as a space with four times its advance, keeping the space's bearings and
    /// bounds. Example: a space advance of 5 gives a tab advance of 20.
    /// </summary>
    public GlyphMetrics GetGlyphMetrics(char c, double fontSize)
    {
        if (c != '\t')
            return provider.GetGlyphMetrics(c, fontSize);
        var sMetrics = provider.GetGlyphMetrics(' ', fontSize);
        return new(
            sMetrics.BearingX, sMetrics.BearingY, sMetrics.AdvanceWidth * 4,
            sMetrics.XMin, sMetrics.YMin, sMetrics.XMax, sMetrics.YMax
            );
    }

    /// <summary>
    /// Code points up to 0xFFFF take the char path, so tabs get the same handling. Larger values go
    /// straight to the provider.
    /// </summary>
    public GlyphMetrics GetGlyphMetrics(uint c, double fontSize)
        => c <= 0xffff
            ? GetGlyphMetrics((char)c, fontSize)
            : provider.GetGlyphMetrics(c, fontSize);
    
    public void Draw(ICanvasContext context, string text, Color color, double fontSize, PointF position,
        bool kerning = true) =>
        context.DrawText(this, text, color, fontSize, position, kerning);

    public void Stroke(ICanvasContext context, string text, Color color, double fontSize, PointF position,
        double strokeSize, bool kerning = true) =>
        context.StrokeText(this, text, color, fontSize, position, strokeSize, kerning);

    public bool HasChar(char c) => provider.HasChar(c);
    public bool HasChar(uint c) => provider.HasChar(c);

    public int GetKerningValue(char left, char right) => provider.GetKerningValue(left, right);
    public int GetKerningValue(uint left, uint right) => provider.GetKerningValue(left, right);

    public double GetKerningValue(char left, char right, double scale) => provider.GetKerningValue(left, right, scale);
    public double GetKerningValue(uint left, uint right, double scale) => provider.GetKerningValue(left, right, scale);
}

#endregion

#region IDisposable

public partial class Font
{
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The provider is disposed only on an explicit Dispose. Repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
            return;

        if (disposing && provider is not null)
        {
            provider.Dispose();
        }

        disposed = true;
    }

    ~Font() => Dispose(false);
}

#endregion

#region Properties

public partial class Font
{
    public double UnitsPerEm => unitsPerEm;
    public IEnumerable<string> Names => provider.Names;

    public double StrokeWidth
    {
        get => strokeWidth;
        set => strokeWidth = value;
    }

    internal IFontProvider Provider => provider;
}

#endregion

#region IAsset

public partial class Font
{
    public bool Ready => Loaded;
    
    public bool Loaded { get; protected set; }
    public string Name { get; protected set; }
    
    public event AssetLoadedHandler? OnLoad;

    public void Load(ContentManager content, string file, string name, params object[] args)
    {
        Name = name;
        fileRes = File.Load<Font>(file);
    }
    
    /// <summary>
    /// Does nothing until the file result reports Loaded, or once this font is already loaded.
    /// After copying the loaded font's state, clearing fileRes and setting Loaded make later calls
    /// no-ops.
    /// </summary>
    public void FinalizeContent()
    {
        if (fileRes is not { Loaded: true } || Loaded) 
            return;
        provider = fileRes.Value.provider;
        metrics = fileRes.Value.metrics;
        unitsPerEm = fileRes.Value.unitsPerEm;
        Loaded = true;
        fileRes = null;
        OnLoad?.Invoke(this);
    }
}

#endregion

#region Fields

public partial class Font
{
    private IFontProvider provider;

    private double unitsPerEm;
    private FontMetrics metrics;
    private bool disposed;
    private FileResult<Font>? fileRes;
    /// <summary>
    /// Starts at -1 until a value is assigned.
    /// </summary>
    private double strokeWidth = -1;
}

#endregion
