/*
 * An immutable key press that pairs a key code with the character it typed, compared by code and
 * character only.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace Brivizo;

[Gui.Documentation.GuiSupport ]
public readonly struct KeyPress : IEquatable<KeyPress>
{
	public readonly int KeyCode;
	public readonly Key Key;
	public readonly char Char;

	public KeyPress( int keyCode, Key key, char chr )
	{
		KeyCode = keyCode;
		Key = key;
		Char = chr;
	}

	/// <summary>
	/// A zero KeyCode counts as no key.
	/// </summary>
	public bool IsKey
	{
		get { return KeyCode != 0; }
	}

	public bool IsCharacter
	{
		get { return Char != '\0'; }
	}

	public override string ToString()
	{
		return $"[KeyPress: KeyCode={KeyCode}, Key={Key.GetName( true, false, "Scan #{0}", "Unknown #{0}" )}, Char={(int)Char}]";
	}

	/// <summary>
	/// Key is not compared, so two presses with equal KeyCode and Char are equal whatever their
	/// Key; GetHashCode uses the same two fields.
	/// </summary>
	public override bool Equals( object obj )
	{
		if( obj == null )
		{
			return false;
		}

		var b = obj as KeyPress?;
		if( !b.HasValue )
		{
			return false;
		}

		return b.Value.KeyCode == KeyCode
			&& b.Value.Char == Char;
	}

	public bool Equals( KeyPress b )
	{
		return b.KeyCode == KeyCode
			&& b.Char == Char;
	}

	public override int GetHashCode()
	{
		return KeyCode.GetHashCode()
			^ Char.GetHashCode();
	}

	public static bool operator ==( KeyPress lhs, KeyPress rhs ) => lhs.Equals( rhs );
	public static bool operator !=( KeyPress lhs, KeyPress rhs ) => !lhs.Equals( rhs );
}
