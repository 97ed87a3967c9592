/*
 * Builds one fully composed, screen-sized canvas for a single GIF image. It starts a canvas the
 * size of the logical screen and pre-fills it from an earlier frame, chosen by the previous
 * frame's disposal method. It then maps this image's decoded color indexes through the color table
 * into its rectangle, leaving transparent indexes showing whatever was pre-filled. Delay is in
 * hundredths of a second and Duration converts it to a TimeSpan. The frame owns its canvas and
 * disposes it.
 */
using Brivizo;
using System;
using System.Collections.Generic;

namespace Brivizo.Gif
{
    public class GifFrame : IDisposable
    {
        private System.TimeSpan? duration = null;
        public Canvas Image { get; protected set; }
        public GifDisposalMethod Disposal { get; set; }
        public int Delay { get; set; }
        public bool Transparency { get; set; }

        /// <summary>
        /// frames holds the frames decoded so far, in file order; only the last one or two are
        /// read.
        /// </summary>
        internal unsafe GifFrame(GifImageDescriptor imgDesc, GifColorTable colorTable, GifGraphicsControlExtension gfxExtension, BinaryData pixels, GifLogicalScreenDescriptor screen, List<GifFrame> frames)
        {
            // Rows are restored to top-to-bottom order before mapping, because the copy loop
            // assumes sequential rows.
            if (imgDesc.Interlaced)
                pixels = Deinterlace(pixels, imgDesc.Width, imgDesc.Height);

            Image = new Canvas(screen.Width, screen.Height);

            // Without a graphics control extension, disposal is DontCare, the delay is 0 and there
            // is no transparency.
            Disposal = gfxExtension != null ? gfxExtension.DisposalMethod : GifDisposalMethod.DontCare;
            Delay = gfxExtension?.Delay ?? 0;
            Transparency = gfxExtension?.Transparency ?? false;

            if (frames.Count > 0)
            {
                var prev = frames[frames.Count - 1];
                // With these methods the new frame starts from the previous composed image; any
                // method not handled here leaves the new canvas as created.
                if (prev.Disposal == GifDisposalMethod.DontCare || prev.Disposal == GifDisposalMethod.NotSpecified || prev.Disposal == GifDisposalMethod.DoNotDispose)
                {
                    using (var ctx = Image.CreateContext())
                    {
                        ctx.Draw(prev.Image, PointF.Zero);
                    }
                }
                else if (prev.Disposal == GifDisposalMethod.RestorePrevious && frames.Count > 1)
                {
                    // RestorePrevious draws the frame before the previous one; with only one
                    // earlier frame, nothing is drawn.
                    using (var ctx = Image.CreateContext())
                    {
                        ctx.Draw(frames[frames.Count - 2].Image, PointF.Zero);
                    }
                }
            }

            var pixel_data = Image.GetPixelData();
            
            // Pixels are written straight into this byte array, then pushed back into Image by
            // SetPixelData at the end.
            var dstArr = (byte[])pixel_data.ToByteArray().UnderlyingObject;
            var srcArr = ((IBinaryDataDotNet)pixels).Data;
            // -1 never equals a byte value, so every pixel is written when there is no
            // transparency.
            int transparentColor = gfxExtension != null && gfxExtension.Transparency ? gfxExtension.TransparentColor : -1;

            // Clips the right and bottom edges to the screen. For example, Left 90, Width 20 and
            // screen width 100 give j = 100, so only 10 columns are drawn.
            int j = Math.Min(imgDesc.Left + imgDesc.Width, (int)screen.Width);
            int k = Math.Min(imgDesc.Top + imgDesc.Height, (int)screen.Height);

            // Swapping R and B in the table entries lets the copy loop always write R, G, B, A and
            // still match a BGRA canvas.
            if (CanvasPixelData.InternalLayout == CanvasPixelDataInternalLayout.BGRA)
            {
                for (int l = 0; l < colorTable.Entries.Length; l++)
                {
                    var ent = colorTable.Entries[l];
                    colorTable.Entries[l] = new Color(ent.B, ent.G, ent.R, ent.A);
                }
            }

            unsafe
            {
                fixed (byte* dstv = dstArr, srcv = srcArr)
                {
                    var stride = pixel_data.Stride;
                    for (int y = imgDesc.Top; y < k; y++)
                    {
                        // The source row advances by the image's full width even when clipped,
                        // while the destination uses the canvas stride at 4 bytes per pixel.
                        var src = srcv + ((y - imgDesc.Top) * imgDesc.Width);
                        var dst = dstv + (y * stride) + (imgDesc.Left * 4);
                        for (int i = imgDesc.Left; i < j; i++)
                        {
                            byte clr = *src;
                            // Skipped pixels keep the colour left by the compositing step.
                            if (clr != transparentColor)
                            {
                                var entry = colorTable.Entries[clr];
                                dst[0] = entry.R;
                                dst[1] = entry.G;
                                dst[2] = entry.B;
                                dst[3] = entry.A;
                            }
                            src++;
                            dst += 4;
                        }
                    }
                }
            }
            
            pixel_data.SetPixelData(Image);
        }

        /// <summary>
        /// Interlaced GIF rows come in four passes: every 8th row from 0, every 8th from 4, every
        /// 4th from 2 and every 2nd from 1. Source rows are read in sequence and placed
        /// accordingly; for height 5 they land on rows 0, 4, 2, 1, 3.
        /// </summary>
        private BinaryData Deinterlace(BinaryData interlaced, int width, int height)
        {
            BinaryData decomp = new BinaryData(interlaced.Length);
            int row;
            int increment;
            int srcIndex = 0;
            for (int pass = 0; pass < 4; pass++)
            {
                if (pass == 0 || pass == 1)
                {
                    row = pass == 0 ? 0 : 4;
                    increment = 8;
                }
                else if (pass == 2)
                {
                    row = 2;
                    increment = 4;
                }
                else
                {
                    row = 1;
                    increment = 2;
                }
                while (row < height)
                {
                    BinaryData.BlockCopy(interlaced, srcIndex, decomp, row * width, width);
                    row += increment;
                    srcIndex += width;
                }
            }
            return decomp;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// The disposed flag makes repeated calls do nothing; the finalizer path skips the canvas.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                Image.Dispose();
            }
            disposed = true;
        }
        ~GifFrame()
        {
            Dispose(false);
        }
        
        public System.TimeSpan Duration {
            get {
                if (duration.HasValue) return duration.Value;
                // A tick is 100 ns, so one second is 10,000,000 ticks; Delay 7 gives 0.07 s, or
                // 700,000 ticks. The value is truncated and cached on first read.
                duration = System.TimeSpan.FromTicks((long)Calc.Truncate(Delay / 100.0 * 10000000));
                return duration.Value;
            }
        }
    }
}
