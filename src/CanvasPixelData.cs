/*
 * Copies RGBA pixels between an SDL-backed Canvas and a managed byte array, four bytes per pixel
 * in R, G, B, A order, with rows stride bytes apart. A canvas-reading constructor locks the
 * surface and copies a clipped rectangle row by row, and the SetPixelData overloads copy back the
 * same way after checking that the block fits. Between those copies, callers read and write pixels
 * through SetPixel, GetPixel and the channel indexer, or cut regions out with Crop and CropInto.
 * Surface addresses use a pitch of canvas width times four.
 */
namespace Brivizo;

using System;
using System.Runtime.CompilerServices;
using Buffer = System.Buffer;
using static Brivizo.SafeMarshal.Marshal;

/// <summary>
/// Facilitates getting and setting the data of a canvas using something akin to a BitmapData from FlashDevelop,
/// or System.Drawing.Bitmap.LockBits/UnlockBits from C#.
/// </summary>
public class CanvasPixelData
{
    public static readonly CanvasPixelDataInternalLayout InternalLayout;

    /// <summary>
    /// Row-major pixel bytes; the byte for pixel (x, y) and channel c sits at y * stride + x * 4 +
    /// c.
    /// </summary>
    private byte[] data;
    private int stride;

    public readonly int Width;
    public readonly int Height;

    /// <summary>
    /// A stride of zero or less means tightly packed rows: width 10 gives 40 bytes per row and a
    /// 400-byte array for height 10.
    /// </summary>
    public CanvasPixelData(int width, int height, int stride = 0) : this(width, height)
    {
        if (stride <= 0)
            this.stride = width * 4;
        else
            this.stride = stride;
        this.data = new byte[height * this.stride];
    }
    public CanvasPixelData(Canvas canvas) : this(canvas, new Rectangle(0, 0, canvas.Width, canvas.Height)) { }
    /// <summary>
    /// Only the right and bottom edges are clamped to the canvas, so Width and Height are reset
    /// from the clipped rectangle; a 100-wide rect at left 50 on a 120-wide canvas yields Width 70.
    /// </summary>
    public CanvasPixelData(Canvas canvas, Rectangle rect) : this(rect.Width, rect.Height)
    {
        rect = Rectangle.FromLTRB(
            rect.Left,
            rect.Top,
            Math.Min(canvas.Width, rect.Right),
            Math.Min(canvas.Height, rect.Bottom)
        );
        this.Width = rect.Width;
        this.Height = rect.Height;

        // Now that we have data, prepare that data
        var p_SDL_Surface = ((SDLBitmap)canvas.Bitmap).bitmap;
        SDL2.SDL.SDL_LockSurface(p_SDL_Surface);
        unsafe
        {
            var s = (SDL2.SDL.SDL_Surface*)p_SDL_Surface;

            // The copy is always tightly packed, whatever the canvas pitch.
            this.stride = Width * 4;
            this.data = new byte[Height * this.stride];

            int pitch = canvas.Width * 4;
            for (int y = 0; y < Height; ++y)
            {
                int sourceY = rect.Top + y;
                Copy(
                    s->pixels + (sourceY * pitch + rect.Left * 4),
                    this.data,
                    y * this.stride,
                    Width * 4
                );
            }
        }
        SDL2.SDL.SDL_UnlockSurface(p_SDL_Surface);
    }

    // Sets the pixel data of the canvas to this texture data.
    public void SetPixelData(Canvas canvas, Point pos)
    {
        // Both checks guard only the far edges; the whole Width by Height block is then written
        // starting at pos.
        if (pos.X + Width > canvas.Width)
            throw new InvalidOperationException("CanvasPixelData width exceeds Canvas width.");
        if (pos.Y + Height > canvas.Height)
            throw new InvalidOperationException("CanvasPixelData height exceeds Canvas height.");

        var p_SDL_Surface = ((SDLBitmap)canvas.Bitmap).bitmap;
        SDL2.SDL.SDL_LockSurface(p_SDL_Surface);
        unsafe
        {
            var s = (SDL2.SDL.SDL_Surface*)p_SDL_Surface;

            int pitch = canvas.Width * 4;
            for (int y = 0; y < Height; ++y)
            {
                int canvasY = pos.Y + y;
                var dest = s->pixels + (canvasY * pitch + pos.X * 4);
                Copy(this.data, y * this.stride, dest, this.Width * 4);
            }
        }
        SDL2.SDL.SDL_UnlockSurface(p_SDL_Surface);
    }

    // Copies a portion of the texture data into a section of the canvas.
    public void SetPixelData(Canvas canvas, Point pos, Rectangle source)
    {
        // Shift and clip the top corner
        if (source.Left < 0)
        {
            // A negative source left moves the destination right by the same amount and shrinks
            // the width: Left -3 at pos.X 10 becomes Left 0 at pos.X 13, three pixels narrower.
            pos = new Point(pos.X - source.Left, pos.Y);
            source = new Rectangle(0, source.Top, source.Width + source.Left, source.Height);
        }
        if (source.Top < 0)
        {
            pos = new Point(pos.X, pos.Y - source.Top);
            source = new Rectangle(source.Left, 0, source.Width, source.Height + source.Top);
        }

        // Clip the bottom corner
        source = Rectangle.Intersect(source, new Rectangle(0, 0, Width, Height));

        // The fit check runs after clipping, so it compares the clipped size at the shifted
        // position.
        if (pos.X + source.Width > canvas.Width)
            throw new InvalidOperationException("CanvasPixelData source width exceeds Canvas width.");
        if (pos.Y + source.Height > canvas.Height)
            throw new InvalidOperationException("CanvasPixelData source height exceeds Canvas height.");

        var p_SDL_Surface = ((SDLBitmap)canvas.Bitmap).bitmap;
        SDL2.SDL.SDL_LockSurface(p_SDL_Surface);
        unsafe
        {
            var s = (SDL2.SDL.SDL_Surface*)p_SDL_Surface;

            int pitch = canvas.Width * 4;
            for (int y = 0; y < source.Height; ++y)
            {
                int cy = pos.Y + y;
                var dest = s->pixels + (cy * pitch + pos.X * 4);
                // Source rows are read using this array's own stride, offset by the clipped source
                // origin.
                int offset = (source.Top + y) * this.stride + source.Left * 4;
                Copy(this.data, offset, dest, source.Width * 4);
            }
        }
        SDL2.SDL.SDL_UnlockSurface(p_SDL_Surface);
    }

    public Brivizo.Collections.ByteArray ToByteArray()
    {
        return new Brivizo.Collections.ByteArray(data);
    }

    public CanvasPixelData Crop(Rectangle source)
    {
        // The requested region is first clipped to this data's bounds, and the result is a new
        // tightly packed copy, so a 20x10 crop holds 800 bytes.
        source = Rectangle.Intersect(source, new Rectangle(0, 0, Width, Height));
        var cropped = new CanvasPixelData(source.Width, source.Height, 0);
        for (var y = 0; y < source.Height; y++)
            Buffer.BlockCopy(data, (source.Top + y) * this.stride + source.Left * 4, cropped.data, y * cropped.stride, source.Width * 4);
        return cropped;
    }

    public void CropInto(Brivizo.Collections.ByteArray bytes, Rectangle source)
    {
        source = Rectangle.Intersect(source, new Rectangle(0, 0, Width, Height));
        var srcStride = source.Width * 4;
        // The target must hold the clipped region tightly packed: a 10x5 region needs at least 200
        // bytes, with rows written from offset 0 at 40 bytes apart.
        if (bytes.Length < srcStride * source.Height)
            throw new InvalidOperationException("ByteArray was not large enough to hold data in CanvasPixelData.CropInto");
        var b = (byte[])bytes.UnderlyingObject;
        for (var y = 0; y < source.Height; y++)
        {
            var dstIndex = y * srcStride;
            var srcIndex = (source.Top + y) * this.stride + source.Left * 4;
            Buffer.BlockCopy(data, srcIndex, b, dstIndex, source.Width * 4);
        }
    }

    /// <summary>
    /// Returns the internal array itself, so writes through the result change this object.
    /// </summary>
    public static explicit operator byte[](CanvasPixelData data) { return data.data; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetPixel(int x, int y, Color c)
    {
        // Coordinates are not range-checked here; only the array bounds apply.
        int i = y * this.stride + x * 4;
        data[i++] = c.R;
        data[i++] = c.G;
        data[i++] = c.B;
        data[i++] = c.A;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetPixel(int x, int y, HdrColor c)
    {
        int i = y * this.stride + x * 4;
        // Each channel is clamped to 0..1, then scaled and truncated: 0.5 gives 127, 1.5 gives 255
        // and -0.2 gives 0.
        data[i++] = (byte)((c.R > 1 ? 1f : c.R < 0 ? 0 : c.R) * 255.0);
        data[i++] = (byte)((c.G > 1 ? 1f : c.G < 0 ? 0 : c.G) * 255.0);
        data[i++] = (byte)((c.B > 1 ? 1f : c.B < 0 ? 0 : c.B) * 255.0);
        data[i++] = (byte)((c.A > 1 ? 1f : c.A < 0 ? 0 : c.A) * 255.0);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetPixel(int x, int y, int r, int g, int b, int a)
    {
        int i = y * this.stride + x * 4;
        // Values are cast, not clamped, so 256 stores 0 and 300 stores 44.
        data[i++] = (byte)r;
        data[i++] = (byte)g;
        data[i++] = (byte)b;
        data[i++] = (byte)a;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Color GetPixel(int x, int y)
    {
        int i = y * this.stride + x * 4;
        byte r = data[i++];
        byte g = data[i++];
        byte b = data[i++];
        byte a = data[i++];
        return new Color(r, g, b, a);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public HdrColor GetPixelHdr(int x, int y)
    {
        int i = y * this.stride + x * 4;
        byte r = data[i++];
        byte g = data[i++];
        byte b = data[i++];
        byte a = data[i++];
        return new HdrColor(r, g, b, a);
    }

    public byte this[int x, int y, int rgbaChannel]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            // rgbaChannel 0 to 3 selects R, G, B or A, in the layout SetPixel writes.
            return data[y * this.stride + x * 4 + rgbaChannel];
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            data[y * this.stride + x * 4 + rgbaChannel] = value;
        }
    }

    /// <summary>
    /// Sets only the dimensions; data and stride stay unset, so derived constructors must allocate
    /// them.
    /// </summary>
    protected CanvasPixelData(int width, int height)
    {
        Width = width;
        Height = height;
    }

    // Sets the pixel data of the canvas to this texture data.
    public void SetPixelData(Canvas canvas)
    {
        SetPixelData(canvas, Point.Zero);
    }

    CanvasPixelDataInternalLayout layout { get { return InternalLayout; } }

    /// <summary>
    /// Bytes per row; it equals Width * 4 for the canvas-reading constructor and for Crop results.
    /// </summary>
    public int Stride { get { return this.stride; } }
}
