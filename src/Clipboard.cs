namespace Brivizo
{
    /// <summary>
    /// A platform clipboard.
    /// </summary>
    public interface IClipboardProvider
    {
        void SetText(string text, bool fromKeyboardShortcut);
        void SetText(string plainText, string rtfText, string htmlText);
        string Text { get; }
    }

    /// <summary>
    /// The system clipboard; BrivizoFramework.Init installs the platform's provider.
    /// </summary>
    public static class Clipboard
    {
        private static IClipboardProvider provider;

        public static void Init()
        {
            provider = new FNAClipboard();
        }

        /// <summary>
        /// The clipboard's text, empty if it holds none.
        /// </summary>
        public static string Text => provider.Text;

        public static void SetText(string text, bool fromKeyboardShortcut)
        {
            provider.SetText(text, fromKeyboardShortcut);
        }

        /// <summary>
        /// Sets the text in plain, RTF and HTML form, as far as the platform keeps them.
        /// </summary>
        public static void SetText(string plainText, string rtfText, string htmlText)
        {
            provider.SetText(plainText, rtfText, htmlText);
        }
    }
}
