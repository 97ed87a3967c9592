/*
 * Tests the engine's file and content layer from start to finish. Files are written into a
 * per-test temporary folder or read from the shared test data. They are loaded through the static
 * File queue, packed into BIN archives and read back, registered as virtual files, and cached by a
 * ContentManager. Asynchronous loads finish only while a queue is pumped, so most tests start a
 * load and then call PumpFiles, or the fixture's Pump, until a callback or Loaded flag shows it is
 * done. The GL fixture supplies the running game whose ContentManager one test uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Brivizo.Collections;
using Brivizo.Localization;
using Brivizo.Text;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// Threaded file loading, BIN archives and virtual files, the ContentManager cache and language files.
    /// In the GL collection because MainLoop pumps the same static File queues.
    /// </summary>
    [Collection("GL")]
    public class ContentTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own TempFolder,
        /// and Dispose disposes it when that test ends.
        /// </summary>
        readonly TempFolder temp = new TempFolder(Path.GetTempPath());
        /// <summary>
        /// Only two members of the shared fixture are used: its running Game's ContentManager and
        /// its Pump loop.
        /// </summary>
        readonly GLFixture gl;

        public ContentTests(GLFixture gl)
        {
            this.gl = gl;
        }

        public void Dispose()
        {
            temp.Dispose();
        }

        /// <summary>
        /// Starts File.Load with callbacks that store whichever result arrives, pumps the file
        /// queue until one of them is set, and then fails the test if the error result carries an
        /// Error. The caller casts the returned result to FileResult&lt;T&gt;.
        /// </summary>
        static FileResult LoadAndWait<T>(string path, FileLocation location = FileLocation.Direct) where T : class, IFileResult
        {
            FileResult loaded = null, failed = null;
            File.Load<T>(path, r => loaded = r, r => failed = r, location);
            PumpFiles(() => loaded != null || failed != null);
            // On success failed stays null, so failed?.Error is null and the assertion passes. On
            // failure xUnit shows the error value.
            Assert.Null(failed?.Error);
            return loaded;
        }

        [Fact]
        public void LoadCallsOnLoadWithTextBinaryAndImageValues()
        {
            // The é takes two bytes in UTF-8, so this checks that TextFile decodes multibyte text
            // and keeps the "\n".
            string text = temp.Write("a.txt", Encoding.UTF8.GetBytes("héllo\nworld"));
            // The 0 and 255 bytes at the ends of the value range check that BinaryData returns the
            // bytes unchanged.
            string bin = temp.Write("b.dat", new byte[] { 0, 1, 2, 255 });

            var textRes = (FileResult<TextFile>)LoadAndWait<TextFile>(text);
            Assert.True(textRes.Loaded);
            Assert.Equal("héllo\nworld", textRes.Value.Contents);

            var binRes = (FileResult<BinaryData>)LoadAndWait<BinaryData>(bin);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, (byte[])binRes.Value);

            var imgRes = (FileResult<Canvas>)LoadAndWait<Canvas>(DataFile("content_image.png"));
            // content_image.png in the test data is a 2x2 image. Its top-left pixel is red, its
            // top-right is green and its bottom-left is blue, each fully opaque.
            var pixels = imgRes.Value.GetPixelData();
            Assert.Equal((2, 2), (pixels.Width, pixels.Height));
            Assert.Equal((255, 0, 0, 255), Rgba(pixels.GetPixel(0, 0)));
            Assert.Equal((0, 255, 0, 255), Rgba(pixels.GetPixel(1, 0)));
            Assert.Equal((0, 0, 255, 255), Rgba(pixels.GetPixel(0, 1)));
        }

        [Fact]
        public void MissingFileThrowsToTheCallerOfLoad()
        {
            // The folder exists, but nothing named missing.txt is ever written into it.
            string missing = Path.Combine(temp.FullPath, "missing.txt");

            // Both callbacks throw, so the test fails if either one runs. A missing file has to
            // surface as a FileLoadException from the Load call itself.
            var error = Assert.Throws<FileLoadException>(() => File.Load<TextFile>(missing,
                r => throw new Exception("onLoad called"), r => throw new Exception("onError called"), FileLocation.Direct));

            // FileNotFound separates a missing file from other load failures.
            Assert.True(error.FileNotFound);
            // The File queues are static and shared with other tests in the GL collection, so the
            // test ends by emptying them and running one Update.
            File.EmptyQueue();
            File.Update();
        }

        [Fact]
        public void MissingAssetThrowsAtTheCallAndTheGameRunsOn()
        {
            ContentManager content = gl.Game.Content;
            // The missing pixel font makes the call throw at once, not later through the content
            // manager.
            Assert.Throws<FileLoadException>(() => content.LoadPixelFont("nosuchpix", ".png"));

            int frames = 0;
            // ++frames > 3 first becomes true on the fourth call, so the game runs at least four
            // pumped frames after the failed load. IsContentReady then shows that the failed asset
            // is not left pending.
            gl.Pump(() => ++frames > 3);
            Assert.True(content.IsContentReady);
        }

        [Fact]
        public void PathsMapToTheirFileLocations()
        {
            // AppContent paths are joined under AppContentPath, and their forward slashes become
            // separate path segments.
            Assert.Equal(Path.Combine(Platform.AppContentPath, "img", "a.png"), File.TransformPath("img/a.png", FileLocation.AppContent));
            Assert.Equal(Path.Combine(Platform.GetStoragePath(), "save.dat"), File.TransformPath("save.dat", FileLocation.Storage));
            // For SpecificStorage the first segment names the other storage folder, and the rest
            // is passed to GetStoragePath as the path inside it.
            Assert.Equal(Platform.GetStoragePath("OtherGame", "slot1/a.bin"), File.TransformPath("OtherGame/slot1/a.bin", FileLocation.SpecificStorage));
            // A rooted path ignores the location; SpecificStorage needs a base folder.
            Assert.Equal(Path.Combine(temp.FullPath, "x.txt"), File.TransformPath(Path.Combine(temp.FullPath, "x.txt"), FileLocation.Storage));
            // A SpecificStorage path with no folder segment has no base folder, so TransformPath
            // throws InvalidFormatException.
            Assert.Throws<InvalidFormatException>(() => File.TransformPath("nofolder.bin", FileLocation.SpecificStorage));
        }

        [Theory]
        [InlineData("content_image.png", "image/png")]
        [InlineData("content_anim.gif", "image/gif")]
        [InlineData("tone.ogg", "audio/ogg")]
        public void MimeTypeComesFromTheNameAndTheBytes(string file, string mime)
        {
            // The name is upper-cased, so matching on the extension must ignore case.
            Assert.Equal(mime, File.MimeTypeFromFile(file.ToUpperInvariant()));
            // The same type must also come from the file's bytes alone, with no name given.
            Assert.Equal(mime, File.MimeTypeFromBinary(new BinaryData(System.IO.File.ReadAllBytes(DataFile(file)))));
        }

        [Fact]
        public void PackedArchiveReadsBackStoredAndCompressedEntries()
        {
            // "brivizo " repeated 500 times is 4000 bytes of one short pattern, which compresses
            // well.
            byte[] compressible = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("brivizo ", 500)));
            byte[] random = new byte[300];
            // Seeding with 7 keeps the 300 noise bytes the same on every run. They do not shrink,
            // and the test expects them to be stored uncompressed even though packing is called
            // with true.
            new Random(7).NextBytes(random);
            string a = temp.Write(Path.Combine("pack", "text.txt"), compressible);
            string b = temp.Write(Path.Combine("pack", "sub", "noise.bin"), random);
            string archive = Path.Combine(temp.FullPath, "out.bin");

            // Entry names are relative to the pack folder given as the second argument. This is
            // why the entries are looked up as "text.txt" and as "sub" joined to "noise.bin" with
            // the platform separator.
            BinFileCollection.PackToFile(archive, Path.Combine(temp.FullPath, "pack"), true, a, b);
            var bin = new BinFileCollection(System.IO.File.ReadAllBytes(archive));

            Assert.Equal(2, bin.Count());
            var text = bin["text.txt"];
            var noise = bin[Path.Combine("sub", "noise.bin")];
            Assert.True(text.Compressed);
            // Size is the stored size, so a compressed entry reports less than the 4000 source
            // bytes.
            Assert.True(text.Size < compressible.Length);
            Assert.False(noise.Compressed);
            Assert.Equal(compressible, (byte[])text.Read());
            Assert.Equal(random, (byte[])noise.Read());

            // Repacking the read entries gives an archive with the same contents.
            string repacked = Path.Combine(temp.FullPath, "re.bin");
            // Repack writes the entries of an already read collection to a new archive file.
            BinFileCollection.Repack(repacked, bin);
            var again = new BinFileCollection(System.IO.File.ReadAllBytes(repacked));
            Assert.Equal(compressible, (byte[])again["text.txt"].Read());
            Assert.Equal(random, (byte[])again[Path.Combine("sub", "noise.bin")].Read());
        }

        [Fact]
        public void StepByStepDecompressCompletesEveryEntry()
        {
            // Each source is "one " or "two " repeated 3000 times, which gives 12000 bytes.
            byte[] one = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("one ", 3000)));
            byte[] two = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("two ", 3000)));
            string a = temp.Write(Path.Combine("steps", "one.txt"), one);
            string b = temp.Write(Path.Combine("steps", "two.txt"), two);
            string archive = Path.Combine(temp.FullPath, "steps.bin");
            BinFileCollection.PackToFile(archive, Path.Combine(temp.FullPath, "steps"), true, a, b);
            var bin = new BinFileCollection(System.IO.File.ReadAllBytes(archive));
            // Entries of a freshly read archive are compressed and not yet decompressed, so
            // Decompress has work to do on every entry.
            Assert.All(bin, e => Assert.True(e.Compressed && !e.Decompressed));

            var job = bin.Decompress();
            bool finished = false;
            job.OnFinish += r => finished = true;
            int ticks = 0;
            // Tick returns true while work remains, and OnFinish must not fire before the Tick
            // that returns false.
            while (job.Tick())
            {
                ticks++;
                Assert.False(finished);
            }

            Assert.True(finished);
            // At least two true ticks show that the work is spread over several calls, not done in
            // one.
            Assert.True(ticks >= 2);
            Assert.True(job.Value.Completed);
            Assert.Equal(1.0, job.Value.Progress);
            Assert.All(bin, e => Assert.True(e.Decompressed));
            Assert.Equal(one, (byte[])bin["one.txt"].Read());
            Assert.Equal(two, (byte[])bin["two.txt"].Read());
        }

        [Fact]
        public void RegisteredVirtualFileLoadsThroughFileLoad()
        {
            // A unique folder inside the archive keeps the name apart from other registrations.
            string folder = "virtual" + Guid.NewGuid().ToString("N");
            // The text is written under vroot/folder and packed relative to vroot, so its entry
            // name is folder/hello.txt.
            string a = temp.Write(Path.Combine("vroot", folder, "hello.txt"), Encoding.UTF8.GetBytes("from the archive"));
            string archive = Path.Combine(temp.FullPath, "v.bin");
            BinFileCollection.PackToFile(archive, Path.Combine(temp.FullPath, "vroot"), true, a);
            // With the source file deleted, the later load can only be served from the archive.
            System.IO.File.Delete(a);

            string name = folder + "/hello.txt";
            // The GUID folder name guarantees that the name is not registered before
            // AddVirtualFiles runs.
            Assert.False(File.IsVirtualFile(name));
            File.AddVirtualFiles(new BinFileCollection(System.IO.File.ReadAllBytes(archive)));
            Assert.True(File.IsVirtualFile(name));

            // The load goes through File.Load with AppContent, so registered virtual files resolve
            // on the normal load path.
            var res = (FileResult<TextFile>)LoadAndWait<TextFile>(name, FileLocation.AppContent);
            Assert.Equal("from the archive", res.Value.Contents);
        }

        [Fact]
        public void ContentManagerLoadsOnceServesTheCacheAndUnloads()
        {
            // A tab-separated table: a header row with key and English, then one row for hello.
            temp.Write("strings.tsv", Encoding.UTF8.GetBytes("key\tEnglish\nhello\tHello\n"));
            // The temp folder is the content root, so relative asset names such as "strings.tsv"
            // resolve inside it.
            var content = new ContentManager(new GraphicsDevice(null, 1, 1), temp.FullPath);

            var lang = content.LoadLanguage("strings.tsv");
            // The second call returns the cached object even though its load has not finished yet.
            Assert.Same(lang, content.LoadLanguage("strings.tsv"));
            Assert.True(content.HasAsset<GameLanguage>("strings.tsv"));
            // While the language is still pending, LoadingContent is true and IsContentReady is
            // false.
            Assert.True(content.LoadingContent);
            Assert.False(content.IsContentReady);

            IAsset reported = null;
            lang.OnLoad += a => reported = a;
            // The content manager is passed in as well, so its loading state is brought up to date
            // along with the file queue.
            PumpFiles(() => lang.Loaded, content);
            Assert.Same(lang, reported);
            Assert.False(content.LoadingContent);
            Assert.True(content.IsContentReady);
            Assert.Equal("Hello", lang["hello"]);

            // A loaded asset from the cache calls onLoad at once.
            IAsset cached = null;
            Assert.Same(lang, content.Load<GameLanguage>("strings.tsv", a => cached = a, null, true));
            Assert.Same(lang, cached);

            // After Unload the cache no longer holds the asset, so the next LoadLanguage creates
            // and loads a new object.
            content.Unload(lang);
            Assert.False(content.HasAsset<GameLanguage>("strings.tsv"));
            var again = content.LoadLanguage("strings.tsv");
            Assert.NotSame(lang, again);
            // The second load is pumped to completion as well before the test returns.
            PumpFiles(() => again.Loaded, content);
        }

        [Theory]
        [InlineData("French", true, "Bonjour")]
        [InlineData(null, true, "Hello")]
        [InlineData(null, false, "Hello")]
        public void LanguageFileGivesTheStringOfItsColumn(string language, bool hasHeader, string expected)
        {
            // CRLF rows with the columns key, English and French.
            string table = "key\tEnglish\tFrench\r\nhello\tHello\tBonjour\r\nbye\tBye\tAu revoir\r\n";
            // The case without a header cuts the table just after its first '\n', so the hello row
            // comes first.
            temp.Write("lang.tsv", Encoding.UTF8.GetBytes(hasHeader ? table : table.Substring(table.IndexOf('\n') + 1)));
            var content = new ContentManager(new GraphicsDevice(null, 1, 1), temp.FullPath);

            // With a null language the expected strings are English, the first value column,
            // whether or not there is a header.
            var lang = content.LoadLanguage("lang.tsv", language, hasHeader);
            PumpFiles(() => lang.Loaded, content);

            Assert.Equal(expected, lang["hello"]);
            // French is the last column, so "Au revoir" matching exactly shows the "\r" of each
            // CRLF row ending is stripped.
            Assert.Equal(language == "French" ? "Au revoir" : "Bye", lang["bye"]);
        }
    }
}
