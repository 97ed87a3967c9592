/*
 * Stores four corner colors as an immutable value, in the order top-left, top-right, bottom-left,
 * bottom-right, which is also the index, enumeration and JSON key order. It can be built from one
 * color or four, from packed integers with a premultiplied flag, or from JSON through the
 * streaming reader or FromJson. WriteJson writes it back under the keys color0 to color3. Foreach
 * uses the struct Enumerator, while the interface enumerators yield the same four values.
 */
namespace Brivizo;

using System;
using System.Collections;
using System.Collections.Generic;
using Brivizo.Serialization.Streaming;
using System.Runtime.CompilerServices;

[DefaultMemberReflectability(MemberReflectability.PublicAndProtected)]
public readonly struct Colors : IJsonStreamWriter, IEnumerable<Color>, IMappable<Colors>, IMappable
{
	[PreserveName]
	readonly Color topLeft;

	[PreserveName]
	readonly Color topRight;

	[PreserveName]
	readonly Color bottomLeft;

	[PreserveName]
	readonly Color bottomRight;

	public Colors(IJsonReader reader)
	{
		topLeft = default;
		topRight = default;
		bottomLeft = default;
		bottomRight = default;
		// Input must be a JSON object holding exactly the keys color0 to color3: any other key
		// throws, a missing key throws after the loop, and a repeated key overwrites the earlier
		// color.
		if (!reader.IsObject())
			throw new StreamingJsonTempException();
		bool readcolor0 = false;
		bool readcolor1 = false;
		bool readcolor2 = false;
		bool readcolor3 = false;
		foreach (var field in reader.ReadObject())
		{
			switch(field.Key)
			{
			case "color0":
				readcolor0 = true;
				topLeft = new Color(reader);
				break;
			case "color1":
				readcolor1 = true;
				topRight = new Color(reader);
				break;
			case "color2":
				readcolor2 = true;
				bottomLeft = new Color(reader);
				break;
			case "color3":
				readcolor3 = true;
				bottomRight = new Color(reader);
				break;
			default:
				throw new StreamingJsonTempException();
			}
		}
		if (!readcolor0 || !readcolor1 || !readcolor2 || !readcolor3)
			throw new StreamingJsonTempException();
	}

	public void WriteJson(IJsonWriter writer)
	{
		using (var obj = writer.WriteObject())
		{
			// Writes the keys in corner order, matching what the reader constructor accepts.
			writer.WriteStreamer(this.topLeft, "color0", false);
			writer.WriteStreamer(this.topRight, "color1", false);
			writer.WriteStreamer(this.bottomLeft, "color2", false);
			writer.WriteStreamer(this.bottomRight, "color3", false);
		}
	}

	public Colors(Color color)
		: this(color, color, color, color) { }

	public Colors(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
	{
		this.topLeft = topLeft;
		this.topRight = topRight;
		this.bottomLeft = bottomLeft;
		this.bottomRight = bottomRight;
	}

	public Colors(uint color, bool premultiplied = true)
		: this(color, color, color, color, premultiplied) { }

	/// <summary>
	/// The same premultiplied flag applies to all four corners.
	/// </summary>
	public Colors(uint topLeft, uint topRight, uint bottomLeft, uint bottomRight, bool premultiplied = true)
	{
		this.topLeft = new Color(topLeft, premultiplied);
		this.topRight = new Color(topRight, premultiplied);
		this.bottomLeft = new Color(bottomLeft, premultiplied);
		this.bottomRight = new Color(bottomRight, premultiplied);
	}

	public Colors(int color, bool premultiplied = true)
		: this(color, color, color, color, premultiplied) { }

	public Colors(int topLeft, int topRight, int bottomLeft, int bottomRight, bool premultiplied = true)
	{
		this.topLeft = new Color(topLeft, premultiplied);
		this.topRight = new Color(topRight, premultiplied);
		this.bottomLeft = new Color(bottomLeft, premultiplied);
		this.bottomRight = new Color(bottomRight, premultiplied);
	}

	/// <summary>
	/// Reads json but ignores this, returning a new value built from the four keys.
	/// </summary>
	public Colors FromJson(JsonValue json)
	{
		return new Colors(
		    JsonValue.Create<Color>(json["color0"]),
		    JsonValue.Create<Color>(json["color1"]),
		    JsonValue.Create<Color>(json["color2"]),
		    JsonValue.Create<Color>(json["color3"])
		);
	}

	public Enumerator GetEnumerator()
	{
		return new Enumerator(this);
	}

	/// <summary>
	/// Iterator-based, so each call allocates; it is used when Colors is seen as
	/// IEnumerable&lt;Color&gt;.
	/// </summary>
	IEnumerator<Color> IEnumerable<Color>.GetEnumerator()
	{
		yield return topLeft;
		yield return topRight;
		yield return bottomLeft;
		yield return bottomRight;
	}

	[Reflectable(false)]
	IEnumerator IEnumerable.GetEnumerator()
	{ return ((IEnumerable<Color>)this).GetEnumerator(); }

	public static implicit operator HdrColors(Colors colors)
	{
		return new HdrColors ((HdrColor)colors.topLeft,  (HdrColor)colors.topRight, (HdrColor)colors.bottomLeft, (HdrColor)colors.bottomRight);
	}

	/// <summary>
	/// Out-of-range indices fall back to default(Color); only the public indexer rejects them.
	/// </summary>
	Color GetColorByIndex(int index)
	{
		switch (index)
		{
		case 0: return this.topLeft;
		case 1: return this.topRight;
		case 2: return this.bottomLeft;
		case 3: return this.bottomRight;
		default: return default(Color);
		}
	}

	public static implicit operator Colors(Color color) { return new Colors(color); }

	public override string ToString()
	{
		return $"[Colors: {topLeft}, {topRight}, {bottomLeft}, {bottomRight}]";
	}

	/// <summary>
	/// Index 0 is top-left and 3 is bottom-right; any other index throws IndexOutOfRangeException.
	/// </summary>
	public Color this[int index]
	{
		get
		{
			if (index < 0 || index > 3) throw new IndexOutOfRangeException();
			return GetColorByIndex(index);
		}
	}

	public Color TopLeft
	{
		[InlineCode("{this}.topLeft")]
		get { return this.topLeft; }
	}
	public Color TopRight
	{
		[InlineCode("{this}.topRight")]
		get { return this.topRight; }
	}
	public Color BottomLeft
	{
		[InlineCode("{this}.bottomLeft")]
		get { return this.bottomLeft; }
	}
	public Color BottomRight
	{
		[InlineCode("{this}.bottomRight")]
		get { return this.bottomRight; }
	}

	/// <summary>
	/// index counts the corners already produced; 5 marks an enumerator that has run past the end.
	/// </summary>
	public struct Enumerator : IEnumerator<Color>
	{
		Colors colors;
		int index;
		Color current;

		internal Enumerator(Colors colors)
		{
			this.colors = colors;
			this.index = 0;
			this.current = default(Color);
		}

		public void Dispose()
		{
		}

		public bool MoveNext()
		{
			Colors colors = this.colors; // ldfld takes less space than ldarg.0.
			// Four MoveNext calls return true for corners 0 to 3; the fifth sets the end marker
			// and returns false.
			if (index < 4)
			{
				this.current = colors.GetColorByIndex(this.index);
				this.index++;
				return true;
			}
			return MoveNextRare();
		}

		bool MoveNextRare()
		{
			this.index = 5;
			this.current = default(Color);
			return false;
		}

		public Color Current { get { return this.current; } }

		/// <summary>
		/// The boxed Current throws before the first MoveNext and after the end; after the fourth
		/// call index is 4, so it still returns the last corner.
		/// </summary>
		object IEnumerator.Current { get { if (this.index == 0 || this.index == 5) throw new InvalidOperationException(); return this.Current; } }

		void IEnumerator.Reset()
		{
			this.index = 0;
			this.current = default(Color);
		}
	}
}
