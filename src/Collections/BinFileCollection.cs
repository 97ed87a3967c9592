/*
 * Reads and writes a packed archive of named files laid out as a 12-byte header, an index of
 * per-file records, then the file bodies. Construction parses the header and index into a
 * name-to-entry dictionary, and each entry keeps pointing into the shared backing bytes.
 * Decompress hands the collection to a BinFileDecompressor, which calls Decompressed to drop those
 * bytes once every entry has been handled. PackToFile and Repack share one write sequence: write
 * the header, reserve the index space, write the bodies while recording offsets, sizes and
 * compression flags, then go back to fill the index and check that it ended where it was reserved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Brivizo.Collections;
using Brivizo.Compression;
using Brivizo.Text;

namespace Brivizo.Collections
{
    /// <summary>
    /// A read-only collection of file data, repackaged for efficiency. This file format can be generated offline.
    /// </summary>
    public class BinFileCollection : IEnumerable<BinFileEntry>
    {
        /// <summary>
        /// Backing archive bytes; Decompressed sets this to null, after which IndexData returns
        /// without reading anything.
        /// </summary>
        private BinaryData data;
        /// <summary>
        /// Maps each entry name to its entry; names are unique because indexing rejects duplicates.
        /// </summary>
        private Dictionary<string, BinFileEntry> index;
        /// <summary>
        /// Holds the decompression run most recently started by Decompress; each call replaces it.
        /// </summary>
        private Resumable<BinFileDecompressor> decompressor;

        /// <summary>
        /// Version written by WriteHeader, so every archive produced here uses the V1 index layout,
        /// which has a compression byte per entry.
        /// </summary>
        private const int currentVersion = 1;

        /// <summary>
        /// Bytes before the index: "BIN" (3) + null (1) + version Int32 (4) + entry count Int32 (4)
        /// = 12.
        /// </summary>
        private const int headerSize = 12;

        /// <summary>
        /// A compressed body is kept only if it is at most 90% of the original size; e.g. 1,000
        /// bytes must deflate to 900 or fewer, otherwise the raw bytes are stored and the flag is
        /// false.
        /// </summary>
        private const double minimumCompression = 0.9;

        /// <summary>
        /// Initializes a new instance of the <see cref="BinFileCollection"/> class backed by an arbitrary BinaryData source.
        /// </summary>
        /// <param name="binary">The backing data source. This must be a valid BIN archive.</param>
        [ScriptName("$ctor_fromBinaryData")]
        public BinFileCollection(BinaryData binary)
        {
            data = binary;
            // All integers in the format are little-endian; because the field shares the caller's
            // BinaryData object, this switch also changes the caller's instance.
            if (data.Endian != Endian.Little)
            {
                data.Endian = Endian.Little;
            }
            index = new Dictionary<string, BinFileEntry>();
            // Any exception raised while indexing is rethrown as InvalidFormatException, with the
            // original message appended and the original kept as the inner exception.
            try
            {
                IndexData();
            }
            catch (Exception ex)
            {
                throw new InvalidFormatException("BinFileCollection does not appear to be a valid bin file: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinFileCollection"/> class backed by an arbitrary byte[] source.
        /// </summary>
        /// <param name="binary">The backing data source. This must be a valid BIN archive.</param>
        public BinFileCollection(byte[] binary) : this(new BinaryData(binary))
        {

        }

        public Resumable<BinFileDecompressor> Decompress()
        {
            // Wraps this collection so that decompression can run in steps; after the decompressor
            // finishes the last entry, it calls Decompressed.
            decompressor = new Resumable<BinFileDecompressor>(new BinFileDecompressor(this));
            return decompressor;
        }
        internal void Decompressed()
        {
            // Drops only the collection's reference to the archive bytes; entries created during
            // indexing still hold their own reference.
            data = null;
        }

        /// <summary>
        /// Indexes the data.
        /// </summary>
        protected virtual void IndexData()
        {
            // Only the index is read here; the entries keep referring to the backing data.
            if (data == null)
            {
                return;
            }
            var magicBytes = ASCII.FromBinaryData(data, 0, 3);
            // Bytes 0–3 must be 'B', 'I', 'N', 0; anything else is rejected before the version is
            // looked at.
            if (magicBytes != "BIN" || data[3] != 0)
            {
                throw new InvalidFormatException("Invalid header, BIN followed by null expected");
            }
            data.Seek(4);
            // The version picks the index layout: 0 is the older layout without compression flags,
            // 1 is the one WriteIndex produces.
            int version = data.ReadInt32();
            switch (version)
            {
                case 0:
                    IndexV0Data();
                break;
                case 1:
                    IndexV1Data();
                break;
                default:
                    throw new InvalidFormatException("Unsupported BIN version " + version.ToStringInvariant());
            }
        }

        protected virtual void IndexV0Data()
        {
            // V0 records are offset, size and name length (three Int32 values) followed by the
            // name, with no compression byte, so entries are built without a compression flag.
            var numEntries = data.ReadInt32();
            
            for (int i = 0; i < numEntries; ++i)
            {
                var offset = data.ReadInt32();
                if(offset < 0)
                {
                    throw new InvalidFormatException("Invalid offset for entry " + i + ": " + offset);
                }
                var size = data.ReadInt32();
                if (size < 0)
                {
                    throw new InvalidFormatException("Invalid size for entry " + i + ": " + size);
                }
                var bytes = data.ReadInt32();
                if (bytes < 0)
                {
                    throw new InvalidFormatException("Invalid filename size for entry " + i + ": " + bytes);
                }
                var entryName = ASCII.FromBinaryData(data, data.Location, bytes);
                data.Seek(bytes);
                // A repeated name makes the archive invalid, instead of letting a later record
                // overwrite an earlier one.
                if (index.ContainsKey(entryName))
                {
                    throw new InvalidFormatException("Duplicate entry for file '" + entryName + "'");
                }
                index[entryName] = new BinFileEntry(data, entryName, offset, size);
            }
        }
        protected virtual void IndexV1Data()
        {
            // V1 records match what WriteIndex emits: Int32 offset, one compression byte (any
            // non-zero value means gzip), Int32 size, Int32 name length, then the name.
            var numEntries = data.ReadInt32();

            for (int i = 0; i < numEntries; ++i)
            {
                var offset = data.ReadInt32();
                if (offset < 0)
                {
                    throw new InvalidFormatException("Invalid offset for entry " + i + ": " + offset);
                }
                var isGZip = data.ReadByte() != 0;
                var size = data.ReadInt32();
                if (size < 0)
                {
                    throw new InvalidFormatException("Invalid size for entry " + i + ": " + size);
                }
                var bytes = data.ReadInt32();
                if (bytes < 0)
                {
                    throw new InvalidFormatException("Invalid filename size for entry " + i + ": " + bytes);
                }
                var entryName = ASCII.FromBinaryData(data, data.Location, bytes);
                data.Seek(bytes);
                if (index.ContainsKey(entryName))
                {
                    throw new InvalidFormatException("Duplicate entry for file '" + entryName + "'");
                }
                index[entryName] = new BinFileEntry(data, entryName, offset, size, isGZip);
            }
        }

        /// <summary>
        /// Gets the <see cref="BinFileEntry"/> with the specified name.
        /// </summary>
        /// <value>
        /// The <see cref="BinFileEntry"/>.
        /// </value>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public BinFileEntry this[string name]
        {
            get
            {
                // Looks up the exact name as stored in the index; a missing name throws
                // KeyNotFoundException from the dictionary.
                return index[name];
            }
        }

        private static void WriteHeader(BinaryWriter writer, int numFiles, bool silent = true)
        {
            if(!silent)
            {
                Console.WriteLine("Writing header");
            }
            // Produces exactly headerSize (12) bytes; the entry count written here must equal the
            // number of records that WriteIndex writes later.
            writer.Write(Encoding.ASCII.GetBytes("BIN"));
            writer.Write((byte)0);
            writer.Write(BinConverter.GetBytes(currentVersion, Endian.Little));
            writer.Write(BinConverter.GetBytes(numFiles, Endian.Little));
        }
        /// <summary>
        /// Counts 13 fixed bytes plus the name length for each entry; e.g. the name "img/a.png" (9
        /// characters) takes 4+1+4+4+9 = 22 bytes. Using the character count as the byte count
        /// relies on ASCII names.
        /// </summary>
        private static int CalculateIndexSize(BinaryWriter writer, IEnumerable<string> names, bool silent = true)
        {
            if (!silent)
            {
                Console.WriteLine("Calculating index size");
            }
            var ret = 0;
            foreach (var key in names)
            {
                ret += 4 + 1 + 4 + 4 + key.Length;
            }
            return ret;
        }
        private static void WriteFiles<T>(BinaryWriter writer, Func<T, Tuple<byte[], bool>> getBytes, int indexSize, Dictionary<T, int> offsets, Dictionary<T, int> sizes, Dictionary<T, bool> compressionInfo, IEnumerable<T> files, bool silent = true)
        {
            if (!silent)
            {
                Console.WriteLine("Writing files");
            }
            // Bodies start right after the space reserved for the index, because their offsets are
            // known only once they are written; WriteIndex fills the gap afterwards.
            writer.Seek(headerSize + indexSize, SeekOrigin.Begin);
            foreach (var file in files)
            {
                // Records the absolute position in the output stream, which is the value readers
                // use to locate the body.
                offsets[file] = (int)writer.BaseStream.Position;
                if (!silent)
                {
                    Console.WriteLine("Writing file '" + file + "' to offset " + FormatSize(offsets[file]));
                }
                var bytesComp = getBytes(file);
                var bytes = bytesComp.Item1;
                // This is the stored length, so it is the compressed length when the flag is true.
                sizes[file] = bytes.Length;
                writer.Write(bytes);
                compressionInfo[file] = bytesComp.Item2;
            }
        }
        private static void WriteIndex<T>(BinaryWriter writer, Dictionary<T, string> names, Dictionary<T, int> offsets, Dictionary<T, int> sizes, Dictionary<T, bool> compressionInfo, IEnumerable<T> files, bool silent = true)
        {
            if (!silent)
            {
                Console.WriteLine("Writing index");
            }
            // Rewinds to the reserved gap and writes one record per file, in the same order as
            // files.
            writer.Seek(headerSize, SeekOrigin.Begin);
            foreach (var file in files)
            {
                writer.Write(BinConverter.GetBytes(offsets[file], Endian.Little)); // 4 bytes
                writer.Write(compressionInfo[file] ? (byte)1 : (byte)0); // 1 byte
                writer.Write(BinConverter.GetBytes(sizes[file], Endian.Little)); // 4 bytes
                writer.Write(BinConverter.GetBytes(names[file].Length, Endian.Little)); // 4 bytes
                writer.Write(Encoding.ASCII.GetBytes(names[file]));
                if (!silent)
                {
                    Console.WriteLine("Index for '" + names[file] + "' (size " + names[file].Length + "): " + FormatSize(offsets[file]) + ", " + FormatSize(sizes[file]) + (compressionInfo[file] ? ", compressed" : ""));
                }
            }
        }
        private static void VerifyEndPoint(BinaryWriter writer, int indexSize, bool silent = true)
        {
            if (!silent)
            {
                Console.WriteLine("Verifying endpoint");
            }
            // After WriteIndex the stream must sit exactly at headerSize + indexSize. The same
            // entry or path listed twice breaks this, because the size is computed from dictionary
            // keys but a record is written for each element.
            if (writer.BaseStream.Position != headerSize + indexSize)
            {
                throw new InvalidFormatException("Unexpected index endpoint " + FormatSize(writer.BaseStream.Position) + ", expected " + FormatSize(headerSize + indexSize));
            }
        }

        public static void Repack(string outFile, params BinFileEntry[] entries)
        {
            Repack(outFile, (IEnumerable<BinFileEntry>)entries);
        }
        public static void Repack(string outFile, IEnumerable<BinFileEntry> entries)
        {
            Func<BinFileEntry, Tuple<byte[], bool>> processFunc = (f) =>
            {
                // An entry that was stored compressed and has since been decompressed in memory is
                // recompressed from its current data using the 90% threshold. Every other entry is
                // copied byte for byte from its slice of the archive and keeps its original flag.
                if(f.Compressed && f.Decompressed)
                {
                    var unCompressed = ((IBinaryDataDotNet)f.Data).Data;
                    var compressed = ((IBinaryDataDotNet)GZip.Deflate(new BinaryData(unCompressed),  GZip.CompressionLevel.Level3)).Data;
                    if(compressed.Length <= (minimumCompression * unCompressed.Length))
                    {
                        return new Tuple<byte[], bool>(compressed, true);
                    }
                    return new Tuple<byte[], bool>(unCompressed, false);
                }
                return new Tuple<byte[], bool>(((IBinaryDataDotNet)f.Data.Slice(f.Offset, f.Size)).Data, f.Compressed);
            };

            // Per-entry tables keyed by the entry object and shared by WriteFiles and WriteIndex.
            var names = new Dictionary<BinFileEntry, string>();
            var offsets = new Dictionary<BinFileEntry, int>();
            var sizes = new Dictionary<BinFileEntry, int>();
            var compressionInfo = new Dictionary<BinFileEntry, bool>();

            foreach (var key in entries)
            {
                names[key] = key.Name;
            }

            using (var fs = new FileStream(outFile, FileMode.Create))
            {
                using (var writer = new BinaryWriter(fs))
                {
                    // entries is enumerated here, in WriteFiles and in WriteIndex, so it must
                    // yield the same entries on each pass for the count and the index to match the
                    // bodies.
                    WriteHeader(writer, entries.Count());
                    var indexSize = CalculateIndexSize(writer, names.Values);
                    WriteFiles(writer, processFunc, indexSize, offsets, sizes, compressionInfo, entries);
                    WriteIndex(writer, names, offsets, sizes, compressionInfo, entries);
                    VerifyEndPoint(writer, indexSize);
                }
            }
        }

        public static void PackToFile(string outFile, string root, bool silent, params string[] files)
        {
            // Turning root into a full path that ends in a separator stops the prefix test from
            // matching sibling folders; e.g. root /srv/a does not accept /srv/ab/x.
            root = Path.GetFullPath(root);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            var finalFilenames = new Dictionary<string, string>();
            var offsets = new Dictionary<string, int>();
            var sizes = new Dictionary<string, int>();
            var compressionInfo = new Dictionary<string, bool>();

            var processFunc = new Func<string, Tuple<byte[], bool>>((f) =>
            {
                // Reads the whole file into memory and deflates it at level 3, keeping the
                // deflated form only if it meets the 90% threshold.
                var unCompressed = File.ReadAllBytes(f);
                var compressed = ((IBinaryDataDotNet)GZip.Deflate(new BinaryData(unCompressed), GZip.CompressionLevel.Level3)).Data;
                if (compressed.Length <= (minimumCompression * unCompressed.Length))
                {
                    return new Tuple<byte[], bool>(compressed, true);
                }
                return new Tuple<byte[], bool>(unCompressed, false);
            });

            using (var fs = new FileStream(outFile, FileMode.Create))
            {
                using (var writer = new BinaryWriter(fs))
                {
                    WriteHeader(writer, files.Length, silent);
                    if (!silent)
                    {
                        Console.WriteLine("Processing path names");
                    }
                    foreach (var file in files)
                    {
                        var finalFN = Path.GetFullPath(file);
                        // The comparison ignores case. The stored name is the path relative to
                        // root, with the platform's separators kept; e.g. root /srv/assets/ and
                        // file /srv/assets/img/a.png give img/a.png.
                        if (!finalFN.ToLowerInvariant().StartsWith(root.ToLowerInvariant()))
                        {
                            throw new InvalidOperationException("File '" + finalFN + "' was not inside root '" + root + "'");
                        }
                        finalFN = finalFN.Substring(root.Length);
                        foreach (var ch in finalFN)
                        {
                            // Names must be ASCII because the index stores the character count as
                            // the byte length and writes the names with ASCII encoding.
                            if (ch > 127)
                            {
                                throw new FormatException("File '" + finalFN + "' contains non-ASCII characters");
                            }
                        }
                        finalFilenames[file] = finalFN;
                        if (!silent)
                        {
                            Console.WriteLine("Processed file '" + file + "' as '" + finalFN + "'");
                        }
                    }

                    // The index size comes from the relative names, while the bodies and records
                    // follow the order of files.
                    var indexSize = CalculateIndexSize(writer, finalFilenames.Values, silent);
                    WriteFiles(writer, processFunc, indexSize, offsets, sizes, compressionInfo, files, silent);
                    WriteIndex(writer, finalFilenames, offsets, sizes, compressionInfo, files, silent);
                    VerifyEndPoint(writer, indexSize, silent);
                }
            }
        }

        private static string FormatSize(int size)
        {
            // Uses invariant group separators for log output; e.g. 1234567 becomes "1,234,567".
            return string.Format(CultureInfo.InvariantCulture, "{0:n0}", size);
        }
        private static string FormatSize(long size)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:n0}", size);
        }
        /// <summary>
        /// Yields one entry per indexed name, in the dictionary's enumeration order.
        /// </summary>
        public IEnumerator<BinFileEntry> GetEnumerator()
        {
            foreach (var file in index.Values)
            {
                yield return file;
            }
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
