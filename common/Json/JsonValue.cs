using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Brivizo
{
    /// <summary>
    /// A JSON value: null, a boolean, a number, a string, an array or an object. Arrays and objects can be changed.
    /// </summary>
    public class JsonValue
    {
        // null, bool, double, string, List<JsonValue> or Dictionary<string, JsonValue>.
        object value;

        /// <summary>
        /// Wraps a value that <see cref="TryConvertValue"/> accepts. With copy, arrays and objects are copied deeply.
        /// </summary>
        public JsonValue(object value, bool copy)
        {
            object converted;
            if (!TryConvertValue(value, out converted))
                throw new ArgumentException("Cannot store a value of type " + value.GetType().FullName + " in a JsonValue.", nameof(value));
            this.value = copy ? Copy(converted) : converted;
        }

        internal JsonValue(object value)
        {
            this.value = value;
        }

        /// <summary>
        /// The JSON null value.
        /// </summary>
        public static JsonValue Null { get; } = new JsonValue(null);

        /// <summary>
        /// A new empty object on every get.
        /// </summary>
        public static JsonValue Dict => new JObject();

        /// <summary>
        /// Gets or sets a member of an object.
        /// </summary>
        public JsonValue this[string key]
        {
            get
            {
                JsonValue result;
                if (!AsObject().TryGetValue(key, out result))
                    throw new KeyNotFoundException("The JSON object has no key '" + key + "'.");
                return result;
            }
            set { AsObject()[key] = value ?? Null; }
        }

        /// <summary>
        /// Gets or sets an element of an array.
        /// </summary>
        public JsonValue this[int index]
        {
            get { return AsArray()[index]; }
            set { AsArray()[index] = value ?? Null; }
        }

        /// <summary>
        /// The number of elements of an array or members of an object.
        /// </summary>
        public int Count
        {
            get
            {
                if (value is List<JsonValue> list)
                    return list.Count;
                return AsObject().Count;
            }
        }

        /// <summary>
        /// True if this object has the key.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return AsObject().ContainsKey(key);
        }

        /// <summary>
        /// Removes every element of an array or member of an object.
        /// </summary>
        public void Clear()
        {
            if (value is List<JsonValue> list)
                list.Clear();
            else
                AsObject().Clear();
        }

        /// <summary>
        /// Builds a T from the JSON: through <see cref="IMappable{T}"/> if T implements it, else as <see cref="Json.Convert{T}"/>.
        /// </summary>
        public static T Create<T>(JsonValue json)
        {
            if (typeof(IMappable<T>).IsAssignableFrom(typeof(T)))
            {
                T instance = typeof(T).IsValueType ? default(T) : Activator.CreateInstance<T>();
                return ((IMappable<T>)instance).FromJson(json);
            }
            return Json.Convert<T>(json);
        }

        /// <summary>
        /// Converts a .NET value into what a JsonValue holds: null, bool, string, numbers and enums (as double), JsonValues,
        /// dictionaries with string keys and other enumerables. Returns false for anything else.
        /// </summary>
        public static bool TryConvertValue(object value, out object result)
        {
            result = null;
            switch (value)
            {
            case null:
                return true;
            case JsonValue json:
                result = json.value;
                return true;
            case bool _:
            case string _:
            case double _:
            case List<JsonValue> _:
            case Dictionary<string, JsonValue> _:
                result = value;
                return true;
            case IConvertible convertible when IsNumber(convertible.GetTypeCode()):
                result = convertible.ToDouble(System.Globalization.CultureInfo.InvariantCulture);
                return true;
            case IDictionary dict:
                var obj = new Dictionary<string, JsonValue>();
                foreach (DictionaryEntry entry in dict)
                {
                    object item;
                    if (!(entry.Key is string key) || !TryConvertValue(entry.Value, out item))
                        return false;
                    obj[key] = new JsonValue(item);
                }
                result = obj;
                return true;
            case IEnumerable enumerable:
                var arr = new List<JsonValue>();
                foreach (object element in enumerable)
                {
                    object item;
                    if (!TryConvertValue(element, out item))
                        return false;
                    arr.Add(new JsonValue(item));
                }
                result = arr;
                return true;
            default:
                return false;
            }
        }

        static bool IsNumber(TypeCode code)
        {
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        static object Copy(object value)
        {
            if (value is List<JsonValue> list)
            {
                var copy = new List<JsonValue>(list.Count);
                foreach (var item in list)
                    copy.Add(new JsonValue(Copy(item.value)));
                return copy;
            }
            if (value is Dictionary<string, JsonValue> dict)
            {
                var copy = new Dictionary<string, JsonValue>();
                foreach (var pair in dict)
                    copy[pair.Key] = new JsonValue(Copy(pair.Value.value));
                return copy;
            }
            return value;
        }

        List<JsonValue> AsArray()
        {
            if (value is List<JsonValue> list)
                return list;
            throw new InvalidOperationException("The JSON value is not an array.");
        }

        Dictionary<string, JsonValue> AsObject()
        {
            if (value is Dictionary<string, JsonValue> dict)
                return dict;
            throw new InvalidOperationException("The JSON value is not an object.");
        }

        static InvalidCastException CastError(JsonValue json, string type)
        {
            string kind = json == null || json.value == null ? "null" : json.value.GetType().Name;
            return new InvalidCastException("Cannot convert a JSON " + kind + " to " + type + ".");
        }

        /// <summary>
        /// The value of a JSON number.
        /// </summary>
        public static implicit operator double(JsonValue json)
        {
            if (json?.value is double d)
                return d;
            throw CastError(json, "double");
        }

        /// <summary>
        /// The value of a JSON boolean.
        /// </summary>
        public static implicit operator bool(JsonValue json)
        {
            if (json?.value is bool b)
                return b;
            throw CastError(json, "bool");
        }

        /// <summary>
        /// The value of a JSON string; null for JSON null.
        /// </summary>
        public static implicit operator string(JsonValue json)
        {
            if (json == null || json.value == null)
                return null;
            if (json.value is string s)
                return s;
            throw CastError(json, "string");
        }

        /// <summary>
        /// A JSON number as an int (truncated).
        /// </summary>
        public static explicit operator int(JsonValue json)
        {
            return (int)(double)json;
        }

        /// <summary>
        /// A JSON number as a float.
        /// </summary>
        public static explicit operator float(JsonValue json)
        {
            return (float)(double)json;
        }

        /// <summary>
        /// A JSON number.
        /// </summary>
        public static implicit operator JsonValue(double value)
        {
            return new JsonValue(value);
        }

        /// <summary>
        /// A JSON string, or JSON null for null.
        /// </summary>
        public static implicit operator JsonValue(string value)
        {
            return new JsonValue(value);
        }

        /// <summary>
        /// The value as JSON text.
        /// </summary>
        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream))
                    Write(writer);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        void Write(Utf8JsonWriter writer)
        {
            switch (value)
            {
            case null:
                writer.WriteNullValue();
                break;
            case bool b:
                writer.WriteBooleanValue(b);
                break;
            case double d:
                writer.WriteNumberValue(d);
                break;
            case string s:
                writer.WriteStringValue(s);
                break;
            case List<JsonValue> list:
                writer.WriteStartArray();
                foreach (var item in list)
                    item.Write(writer);
                writer.WriteEndArray();
                break;
            case Dictionary<string, JsonValue> dict:
                writer.WriteStartObject();
                foreach (var pair in dict)
                {
                    writer.WritePropertyName(pair.Key);
                    pair.Value.Write(writer);
                }
                writer.WriteEndObject();
                break;
            }
        }

        internal static JsonValue FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
            case JsonValueKind.Object:
                var dict = new Dictionary<string, JsonValue>();
                foreach (var property in element.EnumerateObject())
                    dict[property.Name] = FromElement(property.Value);
                return new JsonValue(dict);
            case JsonValueKind.Array:
                var list = new List<JsonValue>();
                foreach (var item in element.EnumerateArray())
                    list.Add(FromElement(item));
                return new JsonValue(list);
            case JsonValueKind.String:
                return new JsonValue(element.GetString());
            case JsonValueKind.Number:
                return new JsonValue(element.GetDouble());
            case JsonValueKind.True:
                return new JsonValue(true);
            case JsonValueKind.False:
                return new JsonValue(false);
            default:
                return new JsonValue(null);
            }
        }
    }

    /// <summary>
    /// A JSON object, filled with an index initialiser: <c>new JObject { ["key"] = 1 }</c>.
    /// </summary>
    public class JObject : JsonValue
    {
        /// <summary>
        /// Creates an empty object.
        /// </summary>
        public JObject()
            : base(new Dictionary<string, JsonValue>())
        { }
    }

    /// <summary>
    /// Parses JSON text and converts JSON values into .NET objects.
    /// </summary>
    public static class Json
    {
        static readonly JsonSerializerOptions convertOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
        };

        /// <summary>
        /// Parses JSON text.
        /// </summary>
        public static JsonValue Parse(string json)
        {
            using (var document = JsonDocument.Parse(json))
                return JsonValue.FromElement(document.RootElement);
        }

        /// <summary>
        /// Fills a new T from the JSON: object keys go to the public fields and properties of the same name
        /// (case ignored), arrays to lists and arrays.
        /// </summary>
        public static T Convert<T>(JsonValue json)
        {
            return JsonSerializer.Deserialize<T>(json.ToString(), convertOptions);
        }
    }
}
