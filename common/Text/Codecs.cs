using System;
using System.Text;

namespace Brivizo.Text
{
    /// <summary>
    /// ASCII text in <see cref="BinaryData"/>.
    /// </summary>
    public static class ASCII
    {
        /// <summary>
        /// Decodes count bytes from an absolute offset; the cursor does not move.
        /// </summary>
        public static string FromBinaryData(BinaryData data, int offset, int count)
        {
            return Encoding.ASCII.GetString(((IBinaryDataDotNet)data).Data, offset, count);
        }
    }

    /// <summary>
    /// UTF-8 text in <see cref="BinaryData"/>.
    /// </summary>
    public static class UTF8
    {
        /// <summary>
        /// The text's UTF-8 bytes.
        /// </summary>
        public static BinaryData ToBinaryData(string text)
        {
            return new BinaryData(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Decodes all the bytes; with stopAtNull, the text ends at the first NUL (as in a NUL-padded field).
        /// </summary>
        public static string FromBinaryData(BinaryData data, bool stopAtNull)
        {
            var bytes = ((IBinaryDataDotNet)data).Data;
            int length = bytes.Length;
            if (stopAtNull)
            {
                int nul = Array.IndexOf(bytes, (byte)0);
                if (nul >= 0)
                    length = nul;
            }
            return Encoding.UTF8.GetString(bytes, 0, length);
        }
    }

    /// <summary>
    /// Base64 text for <see cref="BinaryData"/>.
    /// </summary>
    public static class Base64
    {
        /// <summary>
        /// The bytes the base64 text stands for.
        /// </summary>
        public static BinaryData Decode(string base64)
        {
            return new BinaryData(Convert.FromBase64String(base64));
        }
    }
}
