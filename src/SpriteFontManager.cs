/*
 * Renders font glyphs on demand into one shared texture atlas and returns SpriteFontGlyph objects
 * that point into it. The texture is split into 16-pixel cells, and the cells are grouped into
 * 16×16-cell regions. Each region is given to a single power-of-two glyph size, from 16 to 256
 * pixels, the first time that size needs room. RequestGlyph picks the size, reuses or claims a
 * square area for it, draws the fill and the stroke on a scratch canvas, packs both alphas into
 * spare channels of the area's pixel buffer and uploads the whole area. An area holds two glyphs,
 * or four when compressed, so the wip arrays keep each size's partly filled area between calls;
 * invalidation clears a region's cells, flags its glyphs and adds its space back to the free
 * count.
 */
using System;
using System.Linq;
using Brivizo.OpenGL.WebGL;

namespace Brivizo {
    /// <summary>
    /// Transforms fonts into drawable surfaces
    /// </summary>
    public class SpriteFontManager : IDisposable {
        /// <summary>
        /// A square of claimed cells, in cell units, and the region it lies in; every cell it
        /// covers in claims points to this same object, which lets ClaimArea jump past it using its
        /// X and Width.
        /// </summary>
        protected class ClaimedRect {
            public int X, Y, Width, Height;
            public GlyphRegion Region;
        }

        /// <summary>
        /// Numeric value of the GL_TEXTURE_2D target, used for the bind and upload calls.
        /// </summary>
        private const int GLTexture2D = 3553;

        private GraphicsDevice graphicsDevice;

        private Texture glyphsTexture;
        private Canvas renderArea;

        /// <summary>
        /// Work-in-progress state per size class, indexed 0 to 4 for 16, 32, 64, 128 and 256
        /// pixels: the pixel buffer of the open area, its pixel rectangle in the texture, the next
        /// channel slot (-1 when no area is open) and its claim.
        /// </summary>
        private CanvasPixelData[] wipData;
        private Rectangle[] wipPosition;
        private int[] wipChannel;
        private ClaimedRect[] wipClaim;

        /// <summary>
        /// Owner of each 16-pixel cell of the texture, indexed [column, row], null when free.
        /// </summary>
        private ClaimedRect[,] claims;

        /// <summary>
        /// Capacity in cell-slots: each cell counts glyphsPerPixel times, and a glyph costs the
        /// number of cells its area covers. Example: 2048×1024 uncompressed gives 128 × 64 × 2 =
        /// 16384.
        /// </summary>
        private int freeSpace;
        private int maxFreeSpace;

        private SpriteFontBatch batch;

        private GlyphRegion[,] regions;
        private double strokeWidth = 1.0;

        private bool compressed;
        /// <summary>
        /// Glyphs stored per area: two uncompressed (fill and stroke in a channel pair each), four
        /// compressed (fill and stroke nibbles sharing one channel each).
        /// </summary>
        private int glyphsPerPixel;

        private bool disposed = false;

        /// <summary>
        /// Creates a new Font manager with the specified texture size.
        /// </summary>
        /// <param name="textureWidth">Width of the glyph texture.</param>
        /// <param name="textureHeight">Height of the glyph texture.</param>
        /// <param name="compressed">If <c>true</c>, store two glyphs in a single pixel channel. Glyphs will be half as large.</param>
        /// <param name="maxGlyphSize">Maximum size that a glyph can be. Must be a power of 2, less than or equal to 1024, and no larger than the provided small texture dimension. Passing anything less than or equal to 0 will have no limit.</param>
        public SpriteFontManager(GraphicsDevice graphicsDevice, int textureWidth, int textureHeight, bool compressed, int maxGlyphSize = 0) {
            this.graphicsDevice = graphicsDevice;

            this.compressed = compressed;
            glyphsPerPixel = compressed ? 4 : 2;

            // Zero or negative means no limit, so only positive values must be powers of two.
            if (maxGlyphSize > 0 && !Calc.IsPowerOfTwo(maxGlyphSize)) {
                throw new ArgumentException("Maximum glyph size must be 0 or less, or a power of 2, was " + maxGlyphSize, nameof(maxGlyphSize));
            }

            Init(textureWidth, textureHeight, maxGlyphSize);
            batch = new SpriteFontBatch(this.graphicsDevice);
        }



        /// <summary>
        /// Builds the texture, scratch canvas, wip slots, regions and cell grid for the given size;
        /// ResizeTexture calls it again, so any existing texture and canvas are disposed first.
        /// </summary>
        private void Init(int textureWidth, int textureHeight, int maxGlyphSize) {
            if (glyphsTexture != null) {
                glyphsTexture.Dispose();
            }

            if (renderArea != null) {
                renderArea.Dispose();
            }

            glyphsTexture = new Texture(textureWidth, textureHeight, false);

            freeSpace = (glyphsTexture.Width / 16) * (glyphsTexture.Height / 16) * glyphsPerPixel;
            maxFreeSpace = freeSpace;

            // Scratch canvas side: with no limit, a quarter of the larger dimension but at least
            // 256, capped by the smaller dimension; e.g. 2048×1024 gives min(1024, max(256, 512))
            // = 512. A limit replaces the quarter rule but is still capped.
            int renderSize = maxGlyphSize <= 0 ?
                Math.Min(Math.Min(textureWidth, textureHeight), Math.Max(256, Math.Max(textureWidth, textureHeight) / 4)) :
                Math.Min(Math.Min(textureWidth, textureHeight), maxGlyphSize);

            renderArea = new Canvas(renderSize, renderSize);

            wipData = new CanvasPixelData[5];
            wipPosition = new Rectangle[5];
            wipChannel = new int[5];
            wipClaim = new ClaimedRect[5];

            for (int i = 0; i < wipData.Length; i++) {
                // Slot i is for size 2^(i+4); these origin rectangles also supply the 16-pixel
                // cell size and 256-pixel region size used below.
                int size = Calc.Pow(2, i + 4);
                wipPosition[i] = new Rectangle(0, 0, size, size);
                wipChannel[i] = -1;
            }

            int regionWidth = wipPosition[0].Width; // 16
            int regionHeight = wipPosition[0].Height; // also 16
            int arrWidth = wipPosition[wipPosition.Length-1].Width; // 256
            int arrHeight = wipPosition[wipPosition.Length-1].Height; // also 256

            // Integer division: pixels past the last whole 256-pixel band belong to no region.
            int regionColumns = textureWidth / arrWidth; // 2048/256 -> 8
            int regionRows = textureHeight / arrHeight; // 1024/256 -> 4

            regions = new GlyphRegion[regionColumns, regionRows];
            for (int y = 0; y < regionRows; y++) {
                for (int x = 0; x < regionColumns; x++) {
                    // Region position and extent are in cells, the same units as the claims grid.
                    regions[x,y] = new GlyphRegion() {
                        X = x * arrWidth / regionWidth, // value * 16
                        Y = y * arrHeight / regionHeight,
                        Width = arrWidth / regionWidth, // 256 / 16 -> 16
                        Height = arrHeight / regionHeight,
                    };
                }
            }
            claims = new ClaimedRect[textureWidth / 16, textureHeight / 16];
        }

        /// <summary>
        /// Resize the glyph texture. Invalidates all glyphs.
        /// </summary>
        /// <param name="maxGlyphSize">Maximum size that a glyph can be. Must be a power of 2, less than or equal to the provided texture dimensions. Passing less than 0 will have no limit.</param>
        public void ResizeTexture(int width, int height, int maxGlyphSize = 0) {
            if (maxGlyphSize > 0 && !Calc.IsPowerOfTwo(maxGlyphSize)) {
                throw new ArgumentException("Maximum glyph size must be 0 or less, or a power of 2, was " + maxGlyphSize, nameof(maxGlyphSize));
            }

            // Invalidate runs before Init so glyphs made on the old texture are flagged while the
            // old regions still list them.
            Invalidate();
            Init(width, height, maxGlyphSize);
        }

        public void Invalidate() {
            foreach(GlyphRegion region in regions) {
                InvalidateRegion(region);
            }
        }

        /// <summary>
        /// Clears the region with the earliest LastUsed among those whose LastUsed is non-negative;
        /// regions still at the reset value of -1 ticks are skipped, and it throws when none
        /// qualify.
        /// </summary>
        public void InvalidateRegionLRU() {
            GlyphRegion region = regions
                .Cast<GlyphRegion>()
                .Where(r => r.LastUsed.Ticks >= 0)
                .OrderBy(r => r.LastUsed)
                .FirstOrDefault();

            if (region == null) {
                throw new InvalidOperationException("Could not find region to invalidate.");
            }

            InvalidateRegion(region);
        }

        /// <summary>
        /// Flags every glyph stored in the region, returns the region to unassigned and empty, and
        /// frees its cells.
        /// </summary>
        protected virtual void InvalidateRegion(GlyphRegion region) {
            foreach (SpriteFontGlyph glyph in region.Glyphs) {
                glyph.Invalidated = true;
            }

            region.Size = 0;
            region.Full = false;
            region.Glyphs.Clear();
            region.LastUsed = new TimeSpan(-1);

            for (int y = region.Y; y < region.Y + region.Height; y++) {
                for (int x = region.X; x < region.X + region.Width; x++) {
                    claims[x, y] = null;
                }
            }

            // Adds back the whole region's capacity, 16 × 16 × glyphsPerPixel, whatever share of
            // it was in use.
            freeSpace += region.Width * region.Height * glyphsPerPixel;

            // An open wip slot whose area lies in this region is closed, so the next glyph of that
            // size claims new cells instead of writing into the freed ones.
            for (int i = 0; i < wipClaim.Length; i++) {
                if (wipClaim[i] != null && wipClaim[i].Region == region) {
                    wipChannel[i] = -1;
                    wipClaim[i] = null;
                    wipData[i] = null;
                }
            }
        }

        public double StrokeWidth {
            get {
                return strokeWidth;
            }
            set {
                strokeWidth = value;
            }
        }

        /// <summary>
        /// Stroke in pixels: 250 font units scaled to the font size, times the font's StrokeWidth,
        /// or the manager's when the font's is negative. Example: UnitsPerEm 1000, size 16, width 1
        /// gives 250 × 0.016 × 1 = 4.
        /// </summary>
        public double GetStrokeSize(Font font, double fontSize) {
            return 250.0 * ((1.0 / font.UnitsPerEm) * fontSize) *
                (font.StrokeWidth >= 0 ? font.StrokeWidth : strokeWidth);
        }

        /// <summary>
        /// Request the metrics and position of a glyph.
        /// </summary>
        /// <returns>Null if no glyph could be created.</returns>
        /// <param name="glyph">Character</param>
        /// <param name="fontSize">Font size.</param>
        public SpriteFontGlyph RequestGlyph(Font font, char glyph, double fontSize) {
            return RequestGlyph(font, (uint) glyph, glyph.ToStringInvariant(), fontSize);
        }

        /// <summary>
        /// Request the metrics and position of a glyph.
        /// </summary>
        /// <returns>Null if no glyph could be created.</returns>
        /// <param name="glyph">Character</param>
        /// <param name="fontSize">Font size.</param>
        public SpriteFontGlyph RequestGlyph(Font font, uint glyph, double fontSize) {
            return RequestGlyph(font, glyph, StringHelper.FromCodePoint(glyph), fontSize);
        }

        /// <summary>
        /// True for a glyph with no ink and no advance (such as U+200B): RequestGlyph gives null for
        /// it although the texture is not full.
        /// </summary>
        public bool IsEmptyGlyph(Font font, uint glyph, double fontSize) {
            GlyphMetrics metrics = font.GetGlyphMetrics(glyph, fontSize);
            return (metrics.Width <= 0 || metrics.Height <= 0) && metrics.AdvanceWidth <= 0;
        }

        /// <summary>
        /// Finds the size class, opens or reuses that size's area, renders fill and stroke, packs
        /// them at the next channel slot and uploads the area; returns null when no area can be
        /// claimed.
        /// </summary>
        private SpriteFontGlyph RequestGlyph(Font font, uint glyph, string glyphStr, double fontSize) {
            FontMetrics fontMetrics = font.GetFontMetrics(fontSize);
            GlyphMetrics metrics = font.GetGlyphMetrics(glyph, fontSize);

            // Glyphs with no ink but a positive advance continue and take a slot, so the caller
            // still gets their metrics.
            if (metrics.Width <= 0 || metrics.Height <= 0) {
                // Not all empty glyphs will have 0 advance width. Eg space and no-break space.
                if (metrics.AdvanceWidth <= 0) {
                    return null;
                }
            }

            int index;
            double strokeSize = GetStrokeSize(font, fontSize);
            // Three stroke widths of padding leave room for the stroke around the ink; half of it
            // is added on each side below.
            double strokePadding = strokeSize * 3;
            int size = SizeFromMetrics(metrics, strokePadding, out index);

            ClaimedRect claim;
            // No open area for this size: claim cells and start a zeroed buffer, converting the
            // claim from cells to pixels.
            if (wipChannel[index] < 0) {
                if ((claim = ClaimArea(size)) == null) {
                    return null;
                }

                wipPosition[index] = new Rectangle(claim.X * 16, claim.Y * 16, size, size);
                wipChannel[index] = 0;
                wipClaim[index] = claim;
                wipData[index] = new CanvasPixelData(size, size, 0);
            } else {
                claim = wipClaim[index];
            }

            CanvasPixelData glyphTexDataCanvas;
            CanvasPixelData strokeTexDataCanvas;
            Rectangle glyphBounds;
            int glyphBaseline;

            // Drawing happens at the canvas origin, so reading back (0, 0, size, size) yields
            // exactly the area's pixels.
            using (ICanvasContext context = renderArea.CreateContext()) {
                // Box height is the ink height plus half the padding above and below; the width is
                // the ink width plus the rounded half-padding on each side. The baseline sits at
                // the rounded top extent, so the top of the ink lands inside the box.
                double glyphMaxY = metrics.YMax + strokePadding/2D; // top bearing
                double glyphMinY = -(metrics.YMin - strokePadding/2D);
                int glyphHeight = Calc.Ceiling(glyphMaxY) + Calc.Ceiling(glyphMinY);
                int glyphWidth = Calc.Ceiling(metrics.Width) + Calc.Ceiling(strokePadding/2D) * 2 /*stroke for extra room*/;
                double baseline = Calc.Ceiling(glyphMaxY);

                // Centres the ink horizontally in the box and takes out the left side bearing,
                // since text is drawn from its origin.
                double offsetX = (glyphWidth - metrics.Width)/2D - metrics.BearingX;

                // Centres the box in the size square. Example: size 64 and a 40×50 box give
                // offsets 12 and 7.
                int offsetX_int = (size-glyphWidth)/2;
                int offsetY_int = (size-glyphHeight)/2;

                PointF position = new PointF(offsetX_int + offsetX, offsetY_int + baseline);

                // Fill is read back and the canvas cleared before the stroke is drawn at the same
                // position, so both images line up pixel for pixel; the last clear leaves the
                // canvas blank for the next request.
                context.DrawText(font, glyphStr, Color.White, fontSize, position, false);

                glyphTexDataCanvas = renderArea.GetPixelData(new Rectangle(0, 0, wipPosition[index].Width, wipPosition[index].Height));

                context.Clear();

                context.StrokeText(font, glyphStr, Color.White, fontSize, position, strokeSize, false);

                strokeTexDataCanvas = renderArea.GetPixelData(new Rectangle(0, 0, wipPosition[index].Width, wipPosition[index].Height));

                context.Clear();

                glyphBounds = new Rectangle(offsetX_int, offsetY_int, glyphWidth, glyphHeight);
                glyphBaseline = Calc.Ceiling(glyphMaxY);
            }

            CanvasPixelData wipDataArr = wipData[index];

            int wipChannelIndex = wipChannel[index];
            // Uncompressed slots 0 and 2 map to channel pairs R,G and B,A; compressed slots 0, 2,
            // 4 and 6 map to single channels 0 to 3.
            int erasePos = compressed ? Calc.Floor(wipChannelIndex / 2) : wipChannelIndex;

            // Only this slot's channels are rewritten, so the buffer keeps earlier glyphs of the
            // area in its other channels and can be uploaded whole again.
            CombineData(wipDataArr, glyphTexDataCanvas, strokeTexDataCanvas, erasePos);

            GL.BindTexture(GLTexture2D, (GLTexture) glyphsTexture);
            GL.TexSubImage2D(GLTexture2D, 0, wipPosition[index].Left, wipPosition[index].Top, wipDataArr, false);

            // A glyph costs 4^index cells: 1 at 16 pixels, 4 at 32, 256 at 256.
            freeSpace -= Calc.Pow(2, index + index);

            // Moves to the next slot; once the area's 2 or 4 glyphs are used, the slot closes and
            // the next request of this size claims new cells. wipPosition is kept, so the
            // SubTexture below still gets this area's rectangle.
            wipChannel[index] += 2;
            if (wipChannel[index] >= (compressed ? 8 : 4)) {
                wipChannel[index] = -1;
                wipClaim[index] = null;
                wipData[index] = null;
            }

            // wipChannelIndex is the slot just written; the glyph is listed in its region so that
            // invalidation can flag it.
            SpriteFontGlyph glyphObj = new SpriteFontGlyph(new SubTexture(glyphsTexture, wipPosition[index]), glyph, fontMetrics, metrics, strokePadding, wipChannelIndex, glyphBounds, glyphBaseline, claim.Region);
            claim.Region.Glyphs.Add(glyphObj);
            return glyphObj;
        }

        /// <summary>
        /// Compressed: fill alpha / 16 goes in the low nibble and stroke alpha / 16 in the high
        /// nibble of one channel; e.g. fill 200 and stroke 255 give 12 | 240 = 252. Uncompressed:
        /// fill goes to the channel and stroke to the next one, unchanged.
        /// </summary>
        protected void CombineData(CanvasPixelData canvasData, CanvasPixelData glyphData, CanvasPixelData strokeData, int rgbaChannel) {
            if (compressed) {
                for (int y = 0; y < canvasData.Height; y++) {
                    for (int x = 0; x < canvasData.Width; x++) {
                        byte newByte = 0;

                            byte glyphAlpha = glyphData[x, y, 3];
                            if (glyphAlpha > 0) {
                                newByte = (byte) ((glyphAlpha / 16) & 0b1111);
                            }

                            byte strokeAlpha =  strokeData[x, y, 3];
                            if (strokeAlpha > 0) {
                                byte shiftedStrokeAlpha = (byte) (((strokeAlpha / 16) << 4) & 0b11110000);
                                newByte |= shiftedStrokeAlpha;
                            }

                        canvasData[x, y, rgbaChannel] = newByte;
                    }
                }
            } else {
                    for (int y = 0; y < canvasData.Height; y++) {
                        for (int x = 0; x < canvasData.Width; x++) {
                                byte glyphAlpha = glyphData[x, y, 3];

                                byte strokeAlpha = strokeData[x, y, 3];

                            canvasData[x, y, rgbaChannel] = glyphAlpha;

                            canvasData[x, y, rgbaChannel + 1] = strokeAlpha;
                        }
                    }
            }
        }

        /// <summary>
        /// Returns the first non-full region already given this cell size, or else gives the first
        /// unassigned region that size; regions holding another size are skipped. Regions are
        /// visited in array order, with the second index varying fastest.
        /// </summary>
        protected GlyphRegion GetRegion(int arrSize) {
            foreach (GlyphRegion region in regions) {
                if (region.Full) {
                    continue;
                }

                if (region.Size == arrSize) {
                    return region;
                }

                if (region.Size == 0) {
                    region.Size = arrSize;
                    return region;
                }
            }
            return null;
        }

        /// <summary>
        /// Claims the first free square of size/16 cells (at least 1) in a region for that size,
        /// records it in every covered cell and returns it, or null when no region has room.
        /// </summary>
        protected ClaimedRect ClaimArea(int size) {
            int sizeInCells = Math.Max(1, size / 16);
            ClaimedRect claim = null;

            GlyphRegion region = GetRegion(sizeInCells);
            if (region != null) {
                int regYMax = region.Y + region.Height;
                int regXMax = region.X + region.Width;

                // Scans row by row for the first free square of sizeInCells cells.
                for (int y = region.Y; y <= regYMax - sizeInCells; y++) {
                    for (int x = region.X; x <= regXMax - sizeInCells; x++) {
                        if (claims[x, y] != null) {
                            continue;
                        }

                        claim = new ClaimedRect() {
                            X = x,
                            Y = y,
                            Width = sizeInCells,
                            Height = sizeInCells,
                            Region = region
                        };

                        for (int v = y; v < y + sizeInCells; v++) {
                            for (int u = x; u < x + sizeInCells; u++) {
                                if (claims[u, v] != null) {
                                    claim = null;
                                    // Jumps to the last column of the blocking claim; the loop's
                                    // increment then resumes just past it.
                                    x = claims[u, v].X + claims[u, v].Width - 1;
                                    break;
                                }
                            }
                            if (claim == null) {
                                break;
                            }
                        }

                        if (claim != null) {
                            // The first-fit scan reaches the bottom-right corner only when no
                            // earlier position fits, so after this claim the region has no room
                            // left for its size.
                            if (claim.X + claim.Width == regXMax && claim.Y + claim.Height == regYMax) {
                                region.Full = true;
                            }
                            break;
                        }
                    }
                    if (claim != null) {
                        break;
                    }
                }
            }

            if (claim != null) {
                for (int v = 0; v < sizeInCells; v++) {
                    for (int u = 0; u < sizeInCells; u++) {
                        claims[u + claim.X, v + claim.Y] = claim;
                    }
                }
            } else if (region != null) {
                region.Full = true;
                return ClaimArea(size); // Try again in another chunk.
            }

            return claim;
        }

        /// <summary>
        /// Smallest power of two from 16 to 256 that holds the ink plus padding on both axes; index
        /// is its slot, 0 to 4. Example: 20×30 ink with 12 padding needs 32×42, giving 64 and index
        /// 2. Anything larger throws.
        /// </summary>
        public int SizeFromMetrics(GlyphMetrics metrics, double strokeSize, out int index) {
            int width = Calc.Ceiling(metrics.Width + strokeSize);
            int height = Calc.Ceiling(metrics.Height + strokeSize);
            for (int i = 4; i < 9; i++) {
                int size = Calc.Pow(2, i);
                if (size >= width && size >= height) {
                    index = i - 4;
                    return size;
                }
            }
            throw new NotImplementedException("Could not fit glyph.");
        }

        /// <summary>
        /// The percentage is of space still free; e.g. 4096 free of 16384 reports 25%.
        /// </summary>
        public string ReportFreeSpace() {
            return $"Using {maxFreeSpace - freeSpace} of {maxFreeSpace} glyph regions, {freeSpace} available ({(int) ((((float) freeSpace) / maxFreeSpace) * 100)}%)";
        }

        public SpriteFontBatch FontBatch {
            get {
                return batch;
            }
        }

        public GraphicsDevice GraphicsDevice {
            get {
                return graphicsDevice;
            }
        }

        public int FreeSpace {
            get {
                return freeSpace;
            }
        }

        public int MaxFreeSpace {
            get {
                return maxFreeSpace;
            }
        }

        public bool Compressed {
            get {
                return compressed;
            }
        }

        public Texture GlyphsTexture {
            get {
                return glyphsTexture;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed resources are released only on an explicit Dispose; the finalizer path just
        /// marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposed) {
                return;
            }

            if (disposing) {
                glyphsTexture?.Dispose();
                renderArea?.Dispose();
                batch?.Dispose();
            }

            disposed = true;
        }

        ~SpriteFontManager() {
            Dispose(false);
        }

    }
}
