namespace Brivizo
{
    /// <summary>
    /// Byte order of the pixels behind a Canvas. SDL surfaces here are ABGR8888, which is R, G, B,
    /// A in memory.
    /// </summary>
    public enum CanvasPixelDataInternalLayout
    {
        RGBA,
        BGRA
    }
}
