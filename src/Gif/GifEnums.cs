namespace Brivizo.Gif
{
    /// <summary>
    /// What happens to a frame's area before the next frame is drawn (graphic control extension).
    /// </summary>
    public enum GifDisposalMethod : ushort
    {
        /// <summary>No disposal specified: the next frame draws over this one.</summary>
        NotSpecified = 0,
        /// <summary>Leave the frame in place.</summary>
        DoNotDispose = 1,
        /// <summary>Restore the area to the background.</summary>
        RestoreToBackground = 2,
        /// <summary>Restore the area to what it was before the frame.</summary>
        RestorePrevious = 3,
        /// <summary>The frame had no graphic control extension (-1); not part of the GIF specification.</summary>
        DontCare = 0xFFFF,
    }

    /// <summary>
    /// GIF extension block labels.
    /// </summary>
    public enum GifExtensionType : byte
    {
        PlainText = 0x01,
        Graphics = 0xF9,
        Comment = 0xFE,
        Application = 0xFF,
    }

    /// <summary>
    /// Playback state of a GifInstance.
    /// </summary>
    public enum GifState
    {
        Stopped,
        Playing,
        Paused,
        Ended,
    }

    /// <summary>
    /// GIF format versions, named as in the file header.
    /// </summary>
    public enum GifVersion
    {
        GIF87a,
        GIF89a,
    }
}
