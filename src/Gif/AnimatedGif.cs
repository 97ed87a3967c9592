/*
 * Parses a GIF byte stream into a list of fully composed frames, along with the screen size and
 * loop settings. FromStream and FromBinary(BinaryData) wrap their input in a little-endian reader
 * and hand it to FromBinary(IBinaryReader). That method reads the header, the logical screen
 * descriptor and any global color table, then loops over blocks until the trailer byte. It builds
 * a GifFrame for each image descriptor and remembers the latest graphics control and application
 * extensions. Each new frame receives the frames already built so it can composite over them, so
 * frames must be created in file order. An instance owns its frames and disposes them; copies
 * share the same frame list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Brivizo.Gif
{
    [LoadableFrom(FileType.Gif)]
    public class AnimatedGif : IDisposable, IFileResult
    {
        public List<GifFrame> Frames { get; protected set; }
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public bool Loops { get; protected set; }
        /// <summary>
        /// Set only when an application extension was present; otherwise it stays 0 and Loops stays
        /// false.
        /// </summary>
        public int RepeatCount { get; protected set; }
        
        [System.Runtime.CompilerServices.Reflectable]
        public AnimatedGif(BinaryData data) : this(FromBinary(data)) {}
        [System.Runtime.CompilerServices.Reflectable]
        public AnimatedGif(AnimatedGif cloneSource) : this() 
        {
            // The copy is shallow: the Frames list and its GifFrame objects are shared, so
            // disposing either instance disposes the other's frames too.
            Copy(cloneSource, this);
        }        

        protected AnimatedGif() { }
        public virtual GifInstance CreateInstance(Func<System.TimeSpan> time = null) {
            return new GifInstance(this, time);
        }

        internal static void Copy(AnimatedGif cloneSource, AnimatedGif cloneTarget)
        {
            cloneTarget.Frames = cloneSource.Frames;
            cloneTarget.Width = cloneSource.Width;
            cloneTarget.Height = cloneSource.Height;
            cloneTarget.Loops = cloneSource.Loops;
            cloneTarget.RepeatCount = cloneSource.RepeatCount;
        }

        /// <summary>
        /// Loops becomes true whenever any application extension was read; its content beyond
        /// RepeatCount is not examined.
        /// </summary>
        internal AnimatedGif(GifLogicalScreenDescriptor screen, GifApplicationExtension appExtension, List<GifFrame> frames)
        {
            Frames = frames;
            Width = screen.Width;
            Height = screen.Height;
            if (appExtension != null)
            {
                Loops = true;
                RepeatCount = appExtension.RepeatCount;
            }
        }

        /// <summary>
        /// The GIF trailer byte; FromBinary stops reading blocks when it meets this value.
        /// </summary>
        public const byte TrailerByte = 0x3B;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// The disposed flag makes repeated calls do nothing. On the finalizer path (disposing
        /// false) frames are left alone, since other managed objects may already have been
        /// finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                for (var i = 0; i < Frames.Count; i++)
                {
                    Frames[i].Dispose();
                }
            }
            disposed = true;
        }
        ~AnimatedGif()
        {
            Dispose(false);
        }

        public static AnimatedGif FromStream(Stream stream)
        {
            // All blocks up to the trailer are parsed, and every frame canvas is built, before the
            // reader is disposed.
            using (var reader = new BinDataStreamReader(stream, Endian.Little))
            {
                return FromBinary(reader);
            }
        }
        public static AnimatedGif FromBinary(BinaryData data)
        {
            using (var mem = new BinaryStream(data))
            using (var reader = new BinDataStreamReader(mem, Endian.Little))
            {
                return FromBinary(reader);
            }
        }

        public static AnimatedGif FromBinary(IBinaryReader reader)
        {
            // A graphics control extension applies only to the next image and is reset to null
            // after each frame is built.
            GifGraphicsControlExtension gfxExtension = null;
            GifLogicalScreenDescriptor screen;
            GifApplicationExtension appExtension = null;
            var frames = new List<GifFrame>();

            // Constructed only to consume the header bytes; the result is discarded.
            new GifHeader(reader);

            screen = new GifLogicalScreenDescriptor(reader);

            GifColorTable globalTable = null;
            // The descriptor stores the size as an exponent, so for example a value of 7 gives 256
            // entries.
            if (screen.HasGlobalColorTable)
                globalTable = new GifColorTable(reader, GifHelper.EntriesFromColorTableSize(screen.GlobalColorTableSize));

            // Each iteration consumes one block-type byte; a byte that is neither an image
            // separator nor an extension introducer is skipped with nothing else read.
            for (var blockType = reader.ReadByte(); blockType != TrailerByte; blockType = reader.ReadByte())
            {
                if (blockType == GifImageDescriptor.Seperator)
                {
                    var imgDesc = new GifImageDescriptor(reader);

                    GifColorTable localTable = null;
                    if (imgDesc.HasLocalColorTable)
                    {
                        localTable = new GifColorTable(reader, GifHelper.EntriesFromColorTableSize(imgDesc.LocalColorTableSize));
                        // When the file has no global table, the first local table becomes the
                        // fallback for later frames that lack their own table.
                        if (globalTable == null)
                            globalTable = localTable;
                    }

                    // Returns one color index per pixel, width times height bytes, for this
                    // image's rectangle.
                    var data = GifLZW.Inflate(reader, imgDesc.Width, imgDesc.Height);

                    // A local table takes precedence over the global or fallback table.
                    GifFrame frame = new GifFrame(imgDesc, localTable ?? globalTable, gfxExtension, data, screen, frames);
                    frames.Add(frame);
                    gfxExtension = null;
                    continue;
                }
                if (blockType == GifExtension.Introducer)
                {
                    // Each extension constructor consumes its own bytes; plain text and comment
                    // results are discarded.
                    switch ((GifExtensionType)reader.ReadByte())
                    {
                        case GifExtensionType.PlainText:
                            new GifPlainTextExtension(reader);
                            break;
                        case GifExtensionType.Comment:
                            new GifCommentExtension(reader);
                            break;
                        case GifExtensionType.Application:
                            // A later application extension replaces an earlier one.
                            appExtension = new GifApplicationExtension(reader);
                            break;
                        case GifExtensionType.Graphics:
                            gfxExtension = new GifGraphicsControlExtension(reader);
                            break;
                    }
                    continue;
                }
            }
            return new AnimatedGif(screen, appExtension, frames);
        }

        /// <summary>
        /// Computed on the first read of Duration and then cached.
        /// </summary>
        private System.TimeSpan? duration = null;
        public System.TimeSpan Duration {
            get {
                if (duration.HasValue) return duration.Value;
                // Sums every frame's duration; for example, delays of 10, 20 and 30 hundredths
                // give 0.6 seconds.
                var dur = TimeSpan.Zero;
                for (var i = 0; i < Frames.Count; i++)
                {
                    dur += Frames[i].Duration;
                }
                duration = dur;
                return duration.Value;
            }
        }
    }
}
