/*
 * Produces display names for keys. GetName first fills in default format strings. It then sends
 * defined keys, and any value without the scancode bit, to KeyToName, and formats the rest as a
 * bare scancode number. KeyToName asks PlatformInputProvider first when one is set. It then falls
 * back to a fixed table of names, and finally to the enum name, cut to five characters when
 * shortened.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Brivizo;

public static class KeyExtensions
{
	private static readonly Dictionary<Key, string> numberKeyStrings = new Dictionary<Key, string>
	{
		{ Key.N0, "0" }, { Key.N1, "1" }, { Key.N2, "2" },
		{ Key.N3, "3" }, { Key.N4, "4" }, { Key.N5, "5" },
		{ Key.N6, "6" }, { Key.N7, "7" }, { Key.N8, "8" },
		{ Key.N9, "9" },
	};
	/// <summary>
	/// While this is null, KeyToName skips the platform lookup and the layout mapping, so physical
	/// has no effect.
	/// </summary>
	internal static IInputProvider PlatformInputProvider;

	public static string GetName(
		this Key key, 
		bool shortened,
		bool physical,
		string scancodeFormat = null,
		string unknownFormat = null )
	{
		// default format parameters
		scancodeFormat = scancodeFormat ?? ( shortened
				? "#{0}"
				: "Key {0}"
			);
		// Both formats take the numeric code as argument {0}, and the defaults differ only by
		// shortened.
		unknownFormat = unknownFormat ?? ( shortened
				? "#{0}"
				: "Key {0}"
			);

		// Named key (or scancode)
		var scancode = (int)key;
		// Taken when the key is defined or lacks the scancode bit, so only undefined values that
		// carry that bit fall to the else branch.
		if(
			InputHandler.IsKeyDefined( (int)key ) ||
			( scancode & KeyboardButton.ScanCodeBit ) != KeyboardButton.ScanCodeBit
		)
		{
			// Key.Unknown is formatted with its numeric value instead of being named.
			return key == Key.Unknown ?
				string.Format( unknownFormat, scancode ) :
				KeyExtensions.KeyToName( key, shortened, physical );
		}
		else
		{
			// Masks off the scancode bit: with the default formats, 0x400000 | 30 becomes "#30"
			// when shortened or "Key 30" otherwise.
			return string.Format( scancodeFormat, ( scancode ) & ~KeyboardButton.ScanCodeBit );
		}
	}

	// Converts a key to a readable string.
	private static string KeyToName( Key key, bool shortened, bool physical )
	{
		if( PlatformInputProvider != null )
		{
			if( !physical )
			{
				// A virtual name maps the physical key through the provider before naming it.
				key = PlatformInputProvider.LocationalToActual( key );
			}

			string nameByPlatform = PlatformInputProvider.GetKeyNameByPlatform( key, shortened );
			// Null from the provider means it has no name for the key, so the built-in table below
			// is used.
			if( nameByPlatform != null )
			{
				return nameByPlatform;
			}
		}

		string result = key.GetName<Key>();

		switch( key )
		{
			case Key.N1:
			case Key.N2:
			case Key.N3:
			case Key.N4:
			case Key.N5:
			case Key.N6:
			case Key.N7:
			case Key.N8:
			case Key.N9:
			case Key.N0:
				return numberKeyStrings[key];

			case Key.Add:
				return shortened ? "+" : "Numpad +";
			case Key.Backspace:
				return shortened ? "Back" : "Backspace";
			case Key.Equals:
				return "=";
			case Key.Subtract:
				return shortened ? "-" : "Numpad -";
			case Key.Minus:
				return "-";
			case Key.Period:
				return ".";
			case Key.Decimal:
				return shortened ? "." : "Numpad .";
			case Key.Divide:
				return shortened ? "/" : "Numpad /";
			case Key.Escape:
				return shortened ? "Esc" : "Escape";
			case Key.Insert:
				return shortened ? "Ins" : "Insert";
			case Key.Alt:
				return "Alt";
			case Key.Control:
				return shortened ? "Ctrl" : "Control";
			case Key.Shift:
				return shortened ? "Shft" : "Shift";
			case Key.Multiply:
				return shortened ? "*" : "Numpad *";
			case Key.Unknown:
				return shortened ? "(??)" : "Unknown";

			case Key.Numpad0:
				return shortened ? "NP0" : "Numpad 0";
			case Key.Numpad1:
				return shortened ? "NP1" : "Numpad 1";
			case Key.Numpad2:
				return shortened ? "NP2" : "Numpad 2";
			case Key.Numpad3:
				return shortened ? "NP3" : "Numpad 3";
			case Key.Numpad4:
				return shortened ? "NP4" : "Numpad 4";
			case Key.Numpad5:
				return shortened ? "NP5" : "Numpad 5";
			case Key.Numpad6:
				return shortened ? "NP6" : "Numpad 6";
			case Key.Numpad7:
				return shortened ? "NP7" : "Numpad 7";
			case Key.Numpad8:
				return shortened ? "NP8" : "Numpad 8";
			case Key.Numpad9:
				return shortened ? "NP9" : "Numpad 9";

			case Key.Backslash:
				return "\\";
			case Key.RBracket:
				return "]";
			case Key.LBracket:
				return "[";
			case Key.Comma:
				return ",";
			case Key.Slash:
				return "/";
			case Key.Quote:
				return "'";
			case Key.Semicolon:
				return ";";
			case Key.Tilde:
				return "~";

			case Key.PageDown:
				return shortened ? "PgDn" : "Page Down";
			case Key.PageUp:
				return shortened ? "PgUp" : "Page Up";
			case Key.Delete:
				return shortened ? "Del" : "Delete";

			case Key.LWin:
				return shortened ? "LWin" : "Left Windows";
			case Key.RWin:
				return shortened ? "RWin" : "Right Windows";
			case Key.NumLock:
				return shortened ? "NumLk" : "Num Lock";
			case Key.ScrollLock:
				return shortened ? "ScrLk" : "Scroll Lock";

			default:
				// Any other key uses its enum name, and when shortened a seven-letter name such as
				// "Capital" becomes "Capit".
				return shortened && result.Length > 5 ? result.Substring( 0, 5 ) : result;
		}
	}
}
