using Brivizo.Text;

namespace Brivizo.Gui
{
    /// <summary>
    /// The style text is drawn with: size, bold, italic, underline, kerning and colour. SetParams
    /// sets the defaults; markup tags change the current style and Reset goes back to the defaults.
    /// </summary>
    public class Formatting
    {
        private readonly bool allowFormatting;
        private double defaultSize;
        private bool defaultBold, defaultItalic, defaultUnderline, defaultKerning;
        private Color? defaultColor;

        /// <summary>
        /// With <paramref name="allowFormatting"/> false, style tags (bold, italic, underline, size)
        /// leave the style unchanged; colour tags and the reset tag still apply.
        /// </summary>
        public Formatting(bool allowFormatting)
        {
            this.allowFormatting = allowFormatting;
        }

        /// <summary>
        /// Sets the defaults and the current style to them.
        /// </summary>
        public void SetParams(double size, bool bold, bool italic, bool underline, bool kerning, Color? color)
        {
            defaultSize = size;
            defaultBold = bold;
            defaultItalic = italic;
            defaultUnderline = underline;
            defaultKerning = kerning;
            defaultColor = color;
            Reset();
        }

        /// <summary>
        /// Goes back to the style given to SetParams.
        /// </summary>
        public void Reset()
        {
            Size = defaultSize;
            Bold = defaultBold;
            Italic = defaultItalic;
            Underline = defaultUnderline;
            Kerning = defaultKerning;
            Color = defaultColor;
        }

        /// <summary>
        /// Applies one markup tag. A closing tag returns its part of the style to the default; [/] resets all.
        /// </summary>
        public void ApplyMarkup(MarkupTag tag)
        {
            if (tag == null || (!allowFormatting && !tag.IsColor && !tag.ResetAll))
                return;
            switch (tag.Name)
            {
                case "": Reset(); break;
                case "b": Bold = tag.Closing ? defaultBold : true; break;
                case "i": Italic = tag.Closing ? defaultItalic : true; break;
                case "u": Underline = tag.Closing ? defaultUnderline : true; break;
                case "size": Size = tag.Closing ? defaultSize : tag.Size; break;
                case "color": Color = tag.Closing ? defaultColor : tag.Color; break;
            }
        }

        /// <summary>
        /// Copies the defaults and the current style of <paramref name="other"/>.
        /// </summary>
        public void CopyFrom(Formatting other)
        {
            defaultSize = other.defaultSize;
            defaultBold = other.defaultBold;
            defaultItalic = other.defaultItalic;
            defaultUnderline = other.defaultUnderline;
            defaultKerning = other.defaultKerning;
            defaultColor = other.defaultColor;
            Size = other.Size;
            Bold = other.Bold;
            Italic = other.Italic;
            Underline = other.Underline;
            Kerning = other.Kerning;
            Color = other.Color;
        }

        public Formatting Clone()
        {
            var copy = new Formatting(allowFormatting);
            copy.CopyFrom(this);
            return copy;
        }

        public double Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Kerning { get; set; }
        public Color? Color { get; set; }
    }
}
