namespace Brivizo
{
    /// <summary>
    /// The intermediate form File.Load reads a file as; a [LoadableFrom] type needs a public
    /// constructor taking that form. Names that mean the same form share its value.
    /// </summary>
    public enum FileType
    {
        /// <summary>An image decoded to a Canvas.</summary>
        Canvas,
        /// <summary>Raw bytes as BinaryData.</summary>
        Binary,
        /// <summary>Text as a string.</summary>
        Text,
        /// <summary>Decoded audio as a Sound.</summary>
        BufferedAudio,
        /// <summary>Streamed audio as a Music.</summary>
        StreamingAudio,
        /// <summary>A decoded AnimatedGif.</summary>
        AnimatedGif,

        /// <summary>Same as Canvas.</summary>
        Image = Canvas,
        /// <summary>Same as Binary.</summary>
        Bitmap = Binary,
        /// <summary>Same as Binary.</summary>
        CompressedData = Binary,
        /// <summary>Same as Text.</summary>
        Json = Text,
        /// <summary>Same as BufferedAudio.</summary>
        AudioSound = BufferedAudio,
        /// <summary>Same as StreamingAudio.</summary>
        AudioMusic = StreamingAudio,
        /// <summary>Same as AnimatedGif.</summary>
        Gif = AnimatedGif,
    }

    /// <summary>
    /// Marks a type that File.Load can produce.
    /// </summary>
    public interface IFileResult
    {
    }

    /// <summary>
    /// Names the FileType File.Load reads before constructing the marked type from it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class LoadableFromAttribute : System.Attribute
    {
        /// <summary>
        /// Marks the type as loaded from the given form.
        /// </summary>
        public LoadableFromAttribute(FileType fileType)
        {
            FileType = fileType;
        }

        /// <summary>
        /// The form the file is read as.
        /// </summary>
        public FileType FileType { get; }
    }
}
