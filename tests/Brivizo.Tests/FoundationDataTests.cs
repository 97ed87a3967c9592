/*
 * Tests JSON parsing, lookup and conversion into typed classes, and JSON objects built in code. It
 * also covers BinaryData reads and relative seeks in either byte order, the stream writer and
 * reader, and gzip inflated whole and step by step from an offset. The rest covers code point
 * enumeration over surrogate pairs, newline detection, and the Regex wrapper's Exec and Match.
 * Each test builds its own input, and nothing is shared between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivizo.Compression;
using Brivizo.Serialization;
using Brivizo.Text;
using Xunit;

namespace Brivizo.Tests
{
    /// <summary>
    /// Rules of the shared data layer that content loading rests on: JSON, binary reads, gzip, code points and
    /// regular expressions.
    /// </summary>
    public class FoundationDataTests
    {
        public class Sheet
        {
            public string Name;
            public List<Row> Rows;
        }

        /// <summary>
        /// Row mixes an array, a ReflectableList and a property, so one conversion must fill each
        /// kind of target.
        /// </summary>
        public class Row
        {
            public int[] Cells;
            public ReflectableList<string> Tags;
            public double Scale { get; set; }
        }

        [Fact]
        public void JsonParsesAndConvertsIntoNestedLists()
        {
            // The second row has an empty cells array, null tags and an integer scale of 2.
            var json = Json.Parse("{\"name\":\"grid\",\"rows\":[{\"cells\":[1,2,3],\"tags\":[\"a\",\"b\"],\"scale\":0.5},{\"cells\":[],\"tags\":null,\"scale\":2}]}");

            // The tree reads the way PixelFont and Resolution read it.
            Assert.Equal(2, json["rows"].Count);
            Assert.True(json["rows"][0].ContainsKey("cells"));
            // Keys are looked up exactly: "name" is present, but "Name" is not.
            Assert.False(json.ContainsKey("Name"));
            Assert.Equal(3, (int)json["rows"][0]["cells"][2]);
            // A JsonValue takes part in arithmetic directly: 1 + 0.5 = 1.5.
            Assert.Equal(1.5, 1 + json["rows"][0]["scale"]);
            Assert.Equal("grid", (string)json["name"]);
            // Indexing a missing key throws instead of returning null.
            Assert.Throws<KeyNotFoundException>(() => json["missing"]);

            // camelCase keys fill PascalCase fields and properties, as Effect JSON files do.
            var sheet = Json.Convert<Sheet>(json);
            Assert.Equal("grid", sheet.Name);
            Assert.Equal(2, sheet.Rows.Count);
            Assert.Equal(new[] { 1, 2, 3 }, sheet.Rows[0].Cells);
            Assert.Equal(new[] { "a", "b" }, sheet.Rows[0].Tags);
            Assert.Equal(0.5, sheet.Rows[0].Scale);
            // An empty JSON array becomes an empty array, and a JSON null leaves the list field
            // null.
            Assert.Empty(sheet.Rows[1].Cells);
            Assert.Null(sheet.Rows[1].Tags);
        }

        [Fact]
        public void JsonObjectsBuiltInCodeConvertLikeParsedOnes()
        {
            // JObject initialisers as Padding.ToJson and Resolution.ToJson write them.
            JsonValue built = new JObject { ["name"] = "built", ["rows"] = Json.Parse("[{\"cells\":[7]}]") };
            // ToString writes compact JSON with the keys in the order they were added.
            Assert.Equal("{\"name\":\"built\",\"rows\":[{\"cells\":[7]}]}", built.ToString());
            Assert.Equal(7, Json.Convert<Sheet>(built).Rows[0].Cells[0]);

            // Dict hands out a new object every time, so clearing one leaves the next empty.
            JsonValue global = JsonValue.Dict;
            global["a"] = 1;
            // Setting "a" on one Dict leaves the next Dict with a Count of 0.
            Assert.Equal(0, JsonValue.Dict.Count);
            global.Clear();
            Assert.Equal(0, global.Count);
        }

        [Theory]
        [InlineData(Endian.Big, 0x0102, 0x03040506)]
        [InlineData(Endian.Little, 0x0201, 0x06050403)]
        public void BinaryDataReadsInItsEndianAndSeeksRelatively(Endian endian, int expectedUInt16, int expectedInt32)
        {
            // Eight bytes: 0xFF and then 1 to 7.
            var data = new BinaryData(new byte[] { 0xFF, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 });
            data.Endian = endian;

            // Seeking is relative. From 0, Seek(1) moves to 1. ReadUInt16 reads bytes 1 and 2 and
            // leaves Location at 3, so Seek(-2) returns to 1. Seek(2) moves to 3, and ReadInt32
            // reads bytes 3 to 6.
            data.Seek(1);
            Assert.Equal(expectedUInt16, data.ReadUInt16());
            data.Seek(-2);
            Assert.Equal(1, data.Location);
            data.Seek(2);
            Assert.Equal(expectedInt32, data.ReadInt32());
            Assert.Equal(7, data.ReadByte());
            // After the last byte, Location equals Length (8). Reading or seeking forward past it
            // throws.
            Assert.Equal(data.Length, data.Location);
            Assert.ThrowsAny<Exception>(() => data.ReadByte());
            Assert.ThrowsAny<Exception>(() => data.Seek(1));
        }

        [Fact]
        public void BinaryStreamsWriteAndReadBackInTheirEndian()
        {
            var stream = new BinaryStream();
            using (var writer = new BinDataStreamWriter(stream, Endian.Big, true))
            {
                writer.WriteUInt16(0x1234);
                writer.Write(new BinaryData(new byte[] { 9, 8, 7 }));
            }
            var written = stream.ToBinary();
            // Big-endian 0x1234 is written high byte first, and the BinaryData bytes follow
            // unchanged.
            Assert.Equal(new byte[] { 0x12, 0x34, 9, 8, 7 }, (byte[])written);

            // The same bytes read little-endian turn 0x12, 0x34 into 0x3412. Skip(1) then passes
            // the 9.
            using (var reader = new BinDataStreamReader(new BinaryStream(written, false), Endian.Little))
            {
                Assert.Equal(0x3412, reader.ReadUInt16());
                reader.Skip(1);
                Assert.Equal(new byte[] { 8, 7 }, (byte[])reader.ReadData(2));
            }
        }

        [Fact]
        public void GZipRoundTripsFromAnOffsetAndStepByStep()
        {
            var original = new byte[200000];
            // % and / bind tighter than ^, so each byte is (i % 251) ^ (i / 1000). The result
            // repeats with period 251 and shifts every 1000 bytes, so it compresses without being
            // uniform.
            for (int i = 0; i < original.Length; i++)
                original[i] = (byte)(i % 251 ^ i / 1000);
            var packed = (byte[])GZip.Deflate(new BinaryData(original), GZip.CompressionLevel.Level3);
            Assert.True(packed.Length < original.Length);

            // Stored inside a bigger block, as BIN archive entries are.
            var archive = new byte[packed.Length + 10];
            // The packed bytes start at offset 7 and have 3 spare bytes after them. Inflate must
            // read only that span.
            Buffer.BlockCopy(packed, 0, archive, 7, packed.Length);
            var block = new BinaryData(archive);

            Assert.Equal(original, (byte[])GZip.Inflate(block, 7, packed.Length));

            var resumable = GZip.BeginInflate(block, 7, packed.Length);
            int finished = 0;
            resumable.OnFinish += r => finished++;
            int ticks = 0;
            // The resumable is cast to Resumable to reach Tick, which returns true while inflation
            // is unfinished.
            while (((Resumable)resumable).Tick())
            {
                ticks++;
                Assert.False(resumable.Value.Completed);
            }
            Assert.True(ticks > 1);
            Assert.Equal(1, finished);
            Assert.True(resumable.Value.Completed);
            Assert.Equal(1.0, resumable.Value.Progress);
            Assert.Equal(original, (byte[])resumable.Value.Result);
            // A Tick after completion returns false and does not fire OnFinish again.
            Assert.False(((Resumable)resumable).Tick());
            Assert.Equal(1, finished);
        }

        [Fact]
        public void CodePointsWalkSurrogatePairsAsOneInBothDirections()
        {
            // "a", U+1F600 (two chars), "b", U+20000 (two chars)
            string text = "a\U0001F600b\U00020000";

            // Each tuple holds the code point, its char index, and the previous and next code
            // points, with 0 past either end.
            var forward = new List<(uint, int, uint, uint)>();
            var e = StringHelper.CodePoints(text).GetEnumerator();
            while (e.MoveNext())
                forward.Add((e.Current, e.Index, e.Prev, e.Next));
            Assert.Equal(new[]
            {
                ((uint)'a', 0, 0u, 0x1F600u),
                (0x1F600u, 1, (uint)'a', (uint)'b'),
                ((uint)'b', 3, 0x1F600u, 0x20000u),
                (0x20000u, 4, (uint)'b', 0u),
            }, forward);

            // Backwards over [0, 4): Next is the code point before, as right-aligned text needs.
            var backward = new List<(uint, int, uint)>();
            // The range [0, 4) covers "a", U+1F600 and "b". U+20000 at chars 4 and 5 lies outside
            // it.
            e = StringHelper.CodePoints(text, 0, 4, startFromEnd: true).GetEnumerator();
            while (e.MoveNext())
                backward.Add((e.Current, e.Index, e.Next));
            Assert.Equal(new[] { ((uint)'b', 3, 0x1F600u), (0x1F600u, 1, (uint)'a'), ((uint)'a', 0, 0u) }, backward);

            // Skip jumps whole code points, as markup tags are skipped.
            e = StringHelper.CodePoints(text, 0).GetEnumerator();
            e.MoveNext();
            e.Skip(2);
            // From "a", Skip(2) passes U+1F600 and lands on "b" at index 3. The next MoveNext then
            // yields U+20000, and the one after that reaches the end.
            Assert.Equal(3, e.Index);
            Assert.True(e.MoveNext());
            Assert.Equal(0x20000u, e.Current);
            Assert.False(e.MoveNext());

            // Index 2 is the second half of U+1F600. It counts as part of a pair only when the
            // flag is true.
            Assert.True(text.IsSurrogatePair(2, true));
            Assert.False(text.IsSurrogatePair(2, false));
            // Index 4 starts the pair for U+20000, and index 5 is its second half, which does not
            // count by default.
            Assert.True(StringHelper.IsSurrogatePair(text, 4));
            Assert.False(StringHelper.IsSurrogatePair(text, 5));
            Assert.Equal(0x1F600u, StringHelper.GetCodePointAt(text, 1));
            Assert.Equal("\U0001F600", StringHelper.FromCodePoint(0x1F600));
        }

        [Theory]
        [InlineData("a\r\nb", 1, true, 1, 2)]
        [InlineData("a\r\nb", 2, true, 1, 2)]
        [InlineData("a\nb", 1, true, 1, 1)]
        [InlineData("a\rb", 1, true, 1, 1)]
        [InlineData("a\r\nb", 0, false, 0, 0)]
        [InlineData("a\r\nb", -1, false, 0, 0)]
        public void NewlinesAreFoundFromEitherCharOfACrLf(string text, int index, bool isNewline, int start, int length)
        {
            // Index 1 or 2 of "\r\n" both report the whole pair (start 1, length 2). A lone "\r"
            // or "\n" has length 1, and index 0 or -1 returns false with a zero start and length.
            Assert.Equal(isNewline, text.IsNewline(index, out var info));
            Assert.Equal(start, info.StartIndex);
            Assert.Equal(length, info.Length);
        }

        [Fact]
        public void RegexFindsMatchesTheJavaScriptWay()
        {
            // The patterns Shader.cs uses to find the file and line in GL error logs.
            var ati = new Regex("^\\s*(?:error)\\s*:\\s*(\\d+)\\s*:\\s*(\\d+)", RegexFlags.IgnoreCase | RegexFlags.Multiline);
            // Multiline lets ^ match after each newline, and IgnoreCase lets "error" match
            // "ERROR". Exec returns only the first match: the whole match, then groups 2 and 17.
            var m = ati.Exec("compiled\nERROR: 2:17: 'x' undeclared\nERROR: 0:3: more");
            Assert.True(m.Success);
            Assert.Equal(new[] { "ERROR: 2:17", "2", "17" }, m.Groups);
            // Without Multiline, ^ matches only at the start of the string, so "x\nerror" finds
            // nothing.
            Assert.False(new Regex("^error", RegexFlags.None).Exec("x\nerror").Success);

            var data = new Regex("data:([^/]+\\/[^;]+)(;charset)?;", RegexFlags.None).Exec("data:image/png;base64,AAAA");
            Assert.Equal("image/png", data.Groups[1]);
            // The optional (;charset) group does not take part in the match, so its entry is null,
            // not an empty string.
            Assert.Null(data.Groups[2]);

            // Match returns every match. The "\r\n" alternative comes before the single-character
            // class, so a CRLF comes back as one token.
            var words = new Regex(@"[^\n\r\t -]+|\r\n|[\t \-\r\n]", RegexFlags.Multiline).Match("one two\r\nthree");
            Assert.Equal(new[] { "one", " ", "two", "\r\n", "three" }, words.Select(w => (string)w));
        }
    }
}
