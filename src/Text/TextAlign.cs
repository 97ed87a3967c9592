namespace Brivizo.Text
{
    /// <summary>
    /// Horizontal alignment. Left is the default, so Default and Left are the same value.
    /// </summary>
    public enum HAlign
    {
        Default = 0,
        Left = Default,
        Center,
        Right
    }

    /// <summary>
    /// Vertical alignment. Top is the default, so Default and Top are the same value.
    /// </summary>
    public enum VAlign
    {
        Default = 0,
        Top = Default,
        Center,
        Bottom
    }

    /// <summary>
    /// A horizontal and a vertical alignment.
    /// </summary>
    public readonly struct TextAlign
    {
        public readonly HAlign Horizontal;
        public readonly VAlign Vertical;

        public TextAlign(HAlign horizontal, VAlign vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public static TextAlign TopLeft => new TextAlign(HAlign.Left, VAlign.Top);
    }
}
