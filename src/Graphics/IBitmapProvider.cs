using System;

namespace Brivizo
{
    /// <summary>
    /// The platform bitmap behind a Canvas.
    /// </summary>
    public interface IBitmapProvider : IDisposable
    {
        int Width { get; }
        int Height { get; }

        ICanvasContext CreateContext();

        Canvas FromBinary(BinaryData data, string mimeType);

        Canvas FromBase64(string base64, int dataStartLoc);
    }
}
