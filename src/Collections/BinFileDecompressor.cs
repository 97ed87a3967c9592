/*
 * Decompresses the still-compressed entries of a BinFileCollection in resumable steps. Start takes
 * a snapshot of the entries and ticks each entry's own decompressor until it finishes, yielding
 * the count of finished files along the way. After the last entry it tells the collection to
 * release its archive bytes.
 */
using Brivizo.Compression;
using Brivizo.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivizo.Collections
{
    public class BinFileDecompressor : IResumable
    {
        BinFileCollection bin;
        int filesDecompressed;
        int filesTotal;

        public BinFileDecompressor(BinFileCollection bin)
        {
            this.bin = bin;
        }

        public IEnumerable<int> Start()
        {
            var files = bin.ToList();
            filesDecompressed = 0;
            filesTotal = files.Count;
            foreach (var file in files)
            {
                // Entries stored uncompressed, or already decompressed, still count toward
                // progress.
                if (file.Compressed && !file.Decompressed)
                {
                    var decompressor = file.CreateDecompressor();
                    while (decompressor.Tick())
                    {
                        yield return filesDecompressed;
                    }
                }
                ++filesDecompressed;
                if (filesDecompressed == filesTotal)
                {
                    bin.Decompressed();
                }
                yield return filesDecompressed;
            }
        }

        public double Progress
        {
            get
            {
                // Fraction of entries finished; e.g. 3 of 12 gives 0.25. With no entries this is
                // 0/0, which is NaN in double arithmetic.
                return (double)filesDecompressed / (double)filesTotal;
            }
        }

        public bool Completed
        {
            get
            {
                return filesDecompressed == filesTotal;
            }
        }
    }
}
