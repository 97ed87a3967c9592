/*
 * Keeps the six-byte version text of a GIF header. Reading and writing always move exactly six
 * bytes, and the string view pads short values.
 */
using Brivizo.Text;
using System;

namespace Brivizo.Gif
{
    internal class GifHeader
    {
        private const int maxVersionLen = 6;
        BinaryData version = UTF8.ToBinaryData(GifVersion.GIF89a.GetName());

        public GifHeader() { }

        public GifHeader(IBinaryReader reader)
        {
            reader.Read(version, 0, maxVersionLen);
        }
        
        public void Write(IBinaryWriter writer)
        {
            writer.Write(version, 0, maxVersionLen);
        }

        public string Version
        {
            get
            {
                return UTF8.FromBinaryData(version, true);
            }
            set
            {
                // Longer values throw, and a null value fails on Length; shorter ones are padded
                // with NUL characters, so "GIF" becomes "GIF" plus three NULs and Write still
                // emits six bytes.
                if (value.Length > maxVersionLen)
                {
                    throw new FormatException($"Version must be {maxVersionLen} characters or less.");
                }
                if (value.Length < maxVersionLen)
                {
                    value = value + new string('\0', maxVersionLen - value.Length);
                }
                version = UTF8.ToBinaryData(value);
            }
        }
    }
}
