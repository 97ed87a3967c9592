namespace Brivizo.Text
{
    /// <summary>
    /// Code points the text code refers to by name.
    /// </summary>
    public static class Characters
    {
        public const uint LineFeed = 0x0A;
        public const uint CarriageReturn = 0x0D;
        public const uint IdeographicSpace = 0x3000;
        /// <summary>
        /// The plain ASCII question mark, drawn in place of a character a font lacks.
        /// </summary>
        public const uint NonUnicodeQuestionMark = 0x3F;
    }
}
