namespace Brivizo.Gif
{
    /// <summary>
    /// Represents a Color Table (Global or Local)
    /// </summary>
    internal class GifColorTable
    {
        private Color[] entries;
        
        /// <summary>
        /// Reads numColors RGB triples of 3 bytes each. Alpha is always 255, so 8 entries consume
        /// 24 bytes.
        /// </summary>
        public GifColorTable(IBinaryReader reader, int numColors)
        {
            entries = new Color[numColors];
            for (var i = 0; i < numColors; i++)
            {
                var r = reader.ReadByte();
                var g = reader.ReadByte();
                var b = reader.ReadByte();
                entries[i] = new Color(r, g, b, 255);
            }
        }
        
        /// <summary>
        /// Writes RGB only and drops alpha, matching the 3 bytes per entry the constructor reads.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            foreach (var col in entries)
            {
                writer.WriteByte(col.R);
                writer.WriteByte(col.G);
                writer.WriteByte(col.B);
            }
        }

        /// <summary>
        /// Gets or sets an array of color entries
        /// </summary>
        /// <remarks>Each element should be R,G,B in sequence</remarks>
        public Color[] Entries
        {
            // Returns the live array, not a copy. GifFrame rewrites its entries in place on BGRA
            // layouts.
            get
            {
                return entries;
            }
            set
            {
                entries = value;
            }
        }
    }
}
