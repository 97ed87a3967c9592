using System.IO;

namespace Brivizo.Utilities
{
    /// <summary>
    /// Helpers for streams.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the rest of the stream into a new block.
        /// </summary>
        public static BinaryData ToBinaryData(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return new BinaryData(memory.ToArray());
            }
        }
    }
}
