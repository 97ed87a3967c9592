/*
 * Immutable spacing value with a double per side. It is built from one number (all sides), two
 * (horizontal, vertical) or four (left, top, right, bottom), by implicit conversion from any
 * built-in numeric type, or from a comma-separated string. It maps to JSON as a JsonValue tree
 * through FromJson and ToJson, and by streaming through the IJsonReader constructor and WriteJson,
 * always under the keys left, top, right and bottom. ToString writes the one-, two- or four-number
 * comma form that the string conversion reads back.
 */
using System;
using Brivizo.Dynamic;
using Brivizo.Gui.Documentation;
using Brivizo.Serialization.Streaming;

namespace Brivizo.Gui {
	[GuiSupport]
	[Parsable]
	public readonly struct Padding : IEquatable<Padding>, IMappable<Padding>, IJsonStreamWriter {
		private static readonly char[] commaCharArr = new char[] { ',' };
		/// <summary>
		/// All four sides are 0; Zero returns this, and so does the string conversion for a null
		/// string.
		/// </summary>
		private static Padding zero = default(Padding);

		public readonly double Left, Top, Right, Bottom;

		public Padding(double padding)
			: this(padding, padding, padding, padding) {}

		/// <summary>
		/// Horizontal goes to Left and Right and vertical to Top and Bottom, so new Padding(4, 2)
		/// is left 4, top 2, right 4, bottom 2.
		/// </summary>
		public Padding(double horizontal, double vertical)
			: this(horizontal, vertical, horizontal, vertical) {}

		public Padding(double left, double top, double right, double bottom) {
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public override Boolean Equals(Object obj) {
			if (obj is null) return false;
			Padding? _obj = obj as Padding?;
			if (_obj == null) return false;
			return ((Padding)_obj).Left == Left && ((Padding)_obj).Top == Top && ((Padding)_obj).Right == Right && ((Padding)_obj).Bottom == Bottom;
		}

		public Boolean Equals(Padding b) {
			return b.Left == Left && b.Top == Top && b.Right == Right && b.Bottom == Bottom;
		}

		/// <summary>
		/// XOR ignores which side each hash came from, so (1, 2, 3, 4) and (4, 3, 2, 1) hash alike
		/// while Equals still tells them apart.
		/// </summary>
		public override int GetHashCode() {
			return Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode();
		}

		public static Boolean operator ==(Padding lhs, Padding rhs) {
			return lhs.Equals(rhs);
		}

		public static Boolean operator !=(Padding lhs, Padding rhs) {
			return !lhs.Equals(rhs);
		}

		public Padding FromJson(JsonValue json) {
			return new Padding(json["left"], json["top"], json["right"], json["bottom"]);
		}

		public JsonValue ToJson() {
			return new JObject {
				["left"] = Left,
				["top"] = Top,
				["right"] = Right,
				["bottom"] = Bottom
			};
		}

		public static implicit operator Padding(Byte padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(SByte padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(Int16 padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(UInt16 padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(Int32 padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(UInt32 padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(Int64 padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(UInt64 padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(Single padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(Double padding) {
			return new Padding(padding);
		}

		public static implicit operator Padding(String str) {
			if (str is null) return Zero;

			// The limit of 5 keeps everything past the fourth comma in one fifth token, so four or
			// more commas always yield 5 tokens and the input is rejected below; tokens keep any
			// spaces around them and go to Calc.TryParseNumber as they are.
			String[] tokens = str.Split(commaCharArr, 5);

			// Only 1, 2 or 4 numbers are accepted: "6" fills all sides, "4,2" gives 4, 2, 4, 2,
			// and "1,2,3,4" sets left, top, right, bottom in that order.
			if (tokens.Length == 5 || tokens.Length == 3 || tokens.Length == 0) {
				throw new FormatException("Could not parse value '" + str + "' as Padding, incorrect number of tokens");
			}

			try {
				if (tokens.Length == 1) {

					double x;

					if (!Calc.TryParseNumber(tokens[0], out x)) {
						throw new FormatException("Could not parse value '" + str + "' as Padding, value was not a number");
					}

					return new Padding(
						x
					);

				} else if (tokens.Length == 2) {

					double x;
					double y;

					if (!Calc.TryParseNumber(tokens[0], out x)) {
						throw new FormatException("Could not parse value '" + str + "' as Padding, first value was not a number");
					}
					if (!Calc.TryParseNumber(tokens[1], out y)) {
						throw new FormatException("Could not parse value '" + str + "' as Padding, second value was not a number");
					}

					return new Padding(
						x, y
					);

				} else if (tokens.Length == 4) {

					double x;
					double y;
					double z;
					double w;

					if (!Calc.TryParseNumber(tokens[0], out x)) {
						throw new FormatException("Could not parse value '" + str + "' as Padding, first value was not a number");
					}
					if (!Calc.TryParseNumber(tokens[1], out y)) {
						throw new FormatException("Could not parse value '" + str + "' as Padding, second value was not a number");
					}
					if (!Calc.TryParseNumber(tokens[2], out z)) {
						throw new FormatException("Could not parse value '" + str + "' as Padding, third value was not a number");
					}
					if (!Calc.TryParseNumber(tokens[3], out w)) {
						throw new FormatException("Could not parse value '" + str + "' as Padding, fourth value was not a number");
					}

					return new Padding(
						x, y, z, w
					);

				} else {
					throw new FormatException("Could not parse value '" + str + "' as Padding, incorrect number of tokens");
				}
			} catch (Exception e) {
				// FormatExceptions raised above pass through unchanged; any other failure, such as
				// one from Calc.TryParseNumber, is wrapped so callers only see FormatException,
				// with the original kept as the inner exception.
				if (e is FormatException) throw;
				throw new FormatException("Could not parse value '" + str + "' as Padding: " + e.Message, e);
			}
		}

		public override string ToString() {
			// Chooses the shortest form: sides 5, 5, 5, 5 give "5", and sides 4, 2, 4, 2 give "4,
			// 2".
			if (Left == Top && Top == Right && Right == Bottom) {
				return Left.ToStringInvariant();
			} else if (Left == Right && Top == Bottom) {
				// Like the single-value branch these use the invariant culture, so the decimal
				// separator never clashes with the comma the parser splits on.
				return Left.ToStringInvariant() + ", " + Top.ToStringInvariant();
			} else {
				return Left.ToStringInvariant() + ", " + Top.ToStringInvariant() + ", " + Right.ToStringInvariant() + ", " + Bottom.ToStringInvariant();
			}
		}

		public double Horizontal => Left + Right;

		public double Vertical => Top + Bottom;

		public static Padding Zero => zero;

		/// <summary>
		/// Fields start at 0, so a side whose key is absent stays 0. The reader must be positioned
		/// on an object, and any other key or a non-number value throws StreamingJsonTempException.
		/// A repeated key keeps its last value.
		/// </summary>
		public Padding(IJsonReader reader) {
			Left = 0d;
			Top = 0d;
			Right = 0d;
			Bottom = 0d;

			if (!reader.IsObject()) throw new StreamingJsonTempException();

			foreach (var kvp in reader.ReadObject()) {
				switch (kvp.Key) {
					case "left":
						if (!reader.IsNumber()) throw new StreamingJsonTempException();
						Left = reader.ReadNumber();
						break;
					case "top":
						if (!reader.IsNumber()) throw new StreamingJsonTempException();
						Top = reader.ReadNumber();
						break;
					case "right":
						if (!reader.IsNumber()) throw new StreamingJsonTempException();
						Right = reader.ReadNumber();
						break;
					case "bottom":
						if (!reader.IsNumber()) throw new StreamingJsonTempException();
						Bottom = reader.ReadNumber();
						break;
					default:
						throw new StreamingJsonTempException();
				}
			}
		}

		/// <summary>
		/// Writes the four sides inside the object opened by WriteObject, under the same keys the
		/// IJsonReader constructor accepts.
		/// </summary>
		public void WriteJson(IJsonWriter writer) {
			using (var obj = writer.WriteObject()) {
				writer.WriteNumber(Left, "left");
				writer.WriteNumber(Top, "top");
				writer.WriteNumber(Right, "right");
				writer.WriteNumber(Bottom, "bottom");
			}
		}
	}
}
