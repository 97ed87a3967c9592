/*
 * Implements clipboard access through SDL with plain text only; any RTF or HTML text passed in is
 * discarded.
 */
using SDL2;

namespace Brivizo
{
	internal class FNAClipboard : IClipboardProvider
	{
		public void SetText(string text, bool fromKeyboardShortcut)
		{
			SDL.SDL_SetClipboardText(text);
		}

		public void SetText(string plainText, string rtfText, string htmlText)
		{
			SDL.SDL_SetClipboardText(plainText);
		}

		public string Text
		{
			get
			{
				// A null from SDL becomes an empty string, so Text never returns null.
				return SDL.SDL_GetClipboardText() ?? string.Empty;
			}
		}
	}
}
