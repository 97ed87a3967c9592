using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace Brivizo.Compression
{
    /// <summary>
    /// Gzip (RFC 1952) compression of <see cref="BinaryData"/>, over SharpZipLib. An instance inflates step by step.
    /// </summary>
    public class GZip : IResumable
    {
        /// <summary>
        /// Deflate levels, from 0 (store) to 9 (smallest).
        /// </summary>
        public enum CompressionLevel
        {
            /// <summary>No compression.</summary>
            Level0,
            /// <summary>Level 1, fastest.</summary>
            Level1,
            /// <summary>Level 2.</summary>
            Level2,
            /// <summary>Level 3.</summary>
            Level3,
            /// <summary>Level 4.</summary>
            Level4,
            /// <summary>Level 5.</summary>
            Level5,
            /// <summary>Level 6.</summary>
            Level6,
            /// <summary>Level 7.</summary>
            Level7,
            /// <summary>Level 8.</summary>
            Level8,
            /// <summary>Level 9, smallest.</summary>
            Level9,
        }

        // Bytes inflated per step.
        const int StepSize = 64 * 1024;

        readonly BinaryData data;
        readonly int offset;
        readonly int size;
        int consumed;

        GZip(BinaryData data, int offset, int size)
        {
            this.data = data;
            this.offset = offset;
            this.size = size;
        }

        /// <summary>
        /// The inflated bytes, once <see cref="Completed"/>.
        /// </summary>
        public BinaryData Result { get; private set; }

        /// <inheritdoc/>
        public double Progress => size == 0 ? (Completed ? 1 : 0) : (double)consumed / size;

        /// <inheritdoc/>
        public bool Completed => Result != null;

        /// <inheritdoc/>
        public IEnumerable<int> Start()
        {
            var input = new MemoryStream(((IBinaryDataDotNet)data).Data, offset, size, false);
            using (var gzip = new GZipInputStream(input))
            using (var output = new MemoryStream())
            {
                var buffer = new byte[StepSize];
                int read;
                while ((read = gzip.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    consumed = (int)input.Position;
                    yield return consumed;
                }
                consumed = size;
                Result = new BinaryData(output.ToArray());
            }
        }

        /// <summary>
        /// Compresses the whole block into gzip format.
        /// </summary>
        public static BinaryData Deflate(BinaryData data, CompressionLevel level)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipOutputStream(output))
                {
                    gzip.SetLevel((int)level);
                    gzip.Write(((IBinaryDataDotNet)data).Data, 0, data.Length);
                }
                return new BinaryData(output.ToArray());
            }
        }

        /// <summary>
        /// Inflates the gzip data held at offset..offset+size of the block.
        /// </summary>
        public static BinaryData Inflate(BinaryData data, int offset, int size)
        {
            var gzip = new GZip(data, offset, size);
            foreach (var step in gzip.Start())
            {
            }
            return gzip.Result;
        }

        /// <summary>
        /// Starts inflating the gzip data held at offset..offset+size of the block; each tick inflates a share.
        /// </summary>
        public static Resumable<GZip> BeginInflate(BinaryData data, int offset, int size)
        {
            return new Resumable<GZip>(new GZip(data, offset, size));
        }
    }
}
