using System;
using System.Linq;

using Brivizo.Serialization.Streaming;

namespace Brivizo
{
    /// <summary>
    /// Represents a resolution for a display driver.
    /// </summary>
    public readonly struct Resolution : IMappable<Resolution>, IJsonStreamWriter
    {
        /// <summary>
        /// The horizontal resolution.
        /// </summary>
        public readonly int Width;
        /// <summary>
        /// The vertical resolution.
        /// </summary>
        public readonly int Height;
        /// <summary>
        /// The refresh rate at this resolution.
        /// Set to 0 to ignore this value if it doesn't apply.
        /// </summary>
        public readonly float RefreshRate;
        /// <summary>
        /// The bits per pixel at this resolution.
        /// Set to 0 to ignore this value if it doesn't apply.
        /// </summary>
        public readonly int BitsPerPixel;

        /// <summary>
        /// Create a new resolution.
        /// </summary>
        /// <param name="width">The horizontal resolution.</param>
        /// <param name="height">The vertical resolution.</param>
        /// <param name="rate">The refresh rate.</param>
        /// <param name="depth">The bits per pixel.</param>
        public Resolution(int width, int height, float rate, int depth)
        {
            Width = width;
            Height = height;
            RefreshRate = rate;
            BitsPerPixel = depth;
        }

        /// <summary>
        /// Convert this resolution to a standardized string.
        /// </summary>
        /// <returns>{width}x{height}:{refresh rate} ({bits per pixel})</returns>
        public override string ToString()
        {
            // Zero or negative rate and depth are left out: 1920x1080 at 60 with depth 0 gives
            // "1920x1080:60". The rate is formatted with the current culture.
            if (RefreshRate > 0 && BitsPerPixel > 0)
                return string.Format("{0}x{1}:{2} ({3} bit)", Width, Height, RefreshRate, BitsPerPixel);
            else if (RefreshRate > 0)
                return string.Format("{0}x{1}:{2}", Width, Height, RefreshRate);
            else if (BitsPerPixel > 0)
                return string.Format("{0}x{1} ({2} bit)", Width, Height, BitsPerPixel);

            return string.Format("{0}x{1}", Width, Height);
        }


        // Inherited from IMappable

        public Resolution FromJson(JsonValue json)
        {
            // Uses the same key names as ToJson and the streaming reader.
            return new Resolution(
                (int)json["width"],
                (int)json["height"],
                (float)json["refreshRate"],
                (int)json["bitsPerPixel"]
            );
        }
        public JsonValue ToJson()
        {
            return new JObject()
            {
                ["width"] =         Width,
                ["height"] =        Height,
                ["refreshRate"] =   RefreshRate,
                ["bitsPerPixel"] =  BitsPerPixel
            };
        }


        // Inherited from IJsonStreamReader

        /// <summary>
        /// Instantiate a resolution from the streaming JSON reader.
        /// </summary>
        public Resolution(IJsonReader reader)
        {
            bool foundWidth = false, foundHeight = false, foundRefreshRate = false, foundBitsPerPixel = false;

            // A struct constructor must assign every field before returning, and the loop below
            // may assign none; these values are overwritten because every key is required.
            Width = 0;
            Height = 0;
            RefreshRate = 0;
            BitsPerPixel = 32;
            
            if (!reader.IsObject())
                throw new StreamingJsonTempException();

            foreach (var item in reader.ReadObject())
            {
                switch(item.Key)
                {
                    case "width":
                        foundWidth = true;
                        if (!reader.IsInteger())
                            throw new StreamingJsonTempException();

                        Width = reader.ReadInt32();
                        break;
                    case "height":
                        foundHeight = true;
                        if (!reader.IsInteger())
                            throw new StreamingJsonTempException();

                        Height = reader.ReadInt32();
                        break;
                    case "refreshRate":
                        foundRefreshRate = true;
                        if (!reader.IsNumber())
                            throw new StreamingJsonTempException();

                        RefreshRate = reader.ReadSingle();
                        break;
                    case "bitsPerPixel":
                        foundBitsPerPixel = true;
                        if (!reader.IsInteger())
                            throw new StreamingJsonTempException();

                        // Read as an unsigned byte, so the streamed value must be 0 through 255.
                        BitsPerPixel = reader.ReadUInt8();
                        break;
                    // Unknown keys are rejected rather than skipped, so this reader fails on any
                    // field added to the format.
                    default:
                        throw new StreamingJsonTempException();
                }
            }
            
            // All four keys are required. A key given twice passes, and its last value wins.
            if (!foundWidth || !foundHeight || !foundRefreshRate || !foundBitsPerPixel)
                throw new StreamingJsonTempException();
        }

        public void WriteJson(IJsonWriter writer)
        {
            using (writer.WriteObject())
            {
                writer.Write(Width, "width");
                writer.Write(Height, "height");
                writer.Write(RefreshRate, "refreshRate");
                // Truncated to a byte to match ReadUInt8: in the default unchecked context 288 is
                // written as 32. ToJson keeps the full int.
                writer.Write((byte)BitsPerPixel, "bitsPerPixel");
            }
        }
    }
}
