namespace Brivizo.Gui
{
    /// <summary>
    /// One font family: the plain, bold, italic and bold-italic faces. A missing face falls back
    /// to a near one and finally to the plain face. Faces given as SpriteFonts are read when
    /// asked for, so a collection can be built before the SpriteFont has loaded.
    /// </summary>
    public class FontCollection
    {
        private readonly object plain, bold, italic, boldItalic;

        public FontCollection(Font plain, Font bold, Font italic, Font boldItalic)
        {
            this.plain = plain;
            this.bold = bold;
            this.italic = italic;
            this.boldItalic = boldItalic;
        }

        public FontCollection(SpriteFont plain, SpriteFont bold, SpriteFont italic, SpriteFont boldItalic)
        {
            this.plain = plain;
            this.bold = bold;
            this.italic = italic;
            this.boldItalic = boldItalic;
        }

        /// <summary>
        /// The face for the style: bold-italic falls back to bold, then italic; any missing face
        /// falls back to the plain one.
        /// </summary>
        public Font Get(bool bold, bool italic)
        {
            Font f = null;
            if (bold && italic)
                f = FontOf(boldItalic) ?? FontOf(this.bold) ?? FontOf(this.italic);
            else if (bold)
                f = FontOf(this.bold);
            else if (italic)
                f = FontOf(this.italic);
            return f ?? Plain;
        }

        /// <summary>
        /// The plain face.
        /// </summary>
        public Font Plain => FontOf(plain);

        /// <summary>
        /// True once the plain face can be used: a SpriteFont has loaded, or a Font has its file read.
        /// </summary>
        public bool Loaded => plain is SpriteFont s ? s.Loaded : Plain != null && (Plain.Loaded || Plain.UnitsPerEm > 0);

        private static Font FontOf(object face) => face as Font ?? (face as SpriteFont)?.Font;
    }
}
