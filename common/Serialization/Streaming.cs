using System;
using System.Collections.Generic;

namespace Brivizo.Serialization.Streaming
{
    /// <summary>
    /// Reads JSON one value at a time. Types read themselves through a constructor taking the reader.
    /// </summary>
    public interface IJsonReader
    {
        /// <summary>
        /// True if the current value is an object.
        /// </summary>
        bool IsObject();

        /// <summary>
        /// Walks the current object. After each item the reader sits on that item's value.
        /// </summary>
        IEnumerable<KeyValuePair<string, IJsonReader>> ReadObject();

        /// <summary>
        /// True if the current value is a number.
        /// </summary>
        bool IsNumber();

        /// <summary>
        /// True if the current value is a whole number.
        /// </summary>
        bool IsInteger();

        /// <summary>
        /// Reads the current value as a number.
        /// </summary>
        double ReadNumber();

        /// <summary>
        /// Reads the current value as a 32-bit integer.
        /// </summary>
        int ReadInt32();

        /// <summary>
        /// Reads the current value as a single.
        /// </summary>
        float ReadSingle();

        /// <summary>
        /// Reads the current value as a byte.
        /// </summary>
        byte ReadUInt8();
    }

    /// <summary>
    /// Writes JSON one value at a time.
    /// </summary>
    public interface IJsonWriter
    {
        /// <summary>
        /// Starts an object; disposing the result closes it.
        /// </summary>
        IDisposable WriteObject();

        /// <summary>
        /// Writes a value that writes itself, under the given key.
        /// </summary>
        void WriteStreamer(IJsonStreamWriter value, string key, bool optional);

        /// <summary>
        /// Writes a number under the given key.
        /// </summary>
        void WriteNumber(double value, string key);

        /// <summary>
        /// Writes an integer under the given key.
        /// </summary>
        void Write(int value, string key);

        /// <summary>
        /// Writes a single under the given key.
        /// </summary>
        void Write(float value, string key);

        /// <summary>
        /// Writes a byte under the given key.
        /// </summary>
        void Write(byte value, string key);
    }

    /// <summary>
    /// A type that writes itself to an <see cref="IJsonWriter"/>.
    /// </summary>
    public interface IJsonStreamWriter
    {
        /// <summary>
        /// Writes this value.
        /// </summary>
        void WriteJson(IJsonWriter writer);
    }

    /// <summary>
    /// Thrown when streamed JSON does not match the expected shape.
    /// </summary>
    public class StreamingJsonTempException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public StreamingJsonTempException()
            : base("The JSON value does not match the expected shape.")
        { }
    }
}
