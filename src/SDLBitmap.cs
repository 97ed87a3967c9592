using System;
using System.IO;

using Brivizo.FNAEXT;
using Brivizo.Text;

using SDL2;

namespace Brivizo
{
    /// <summary>
    /// A bitmap which uses SDL2 to load from file, or store in memory.
    /// </summary>
    [LoadableFrom(FileType.Image)]
    public class SDLBitmap : IBitmapProvider, IDisposable
    {
        /// <summary>
        /// The SDLBitmap implementation of Bitmap addsa a pointer
        /// to an SDL2 surface as a .NET IntPtr object.
        /// </summary>
        public IntPtr bitmap;

        /// <summary>
        /// The width of this SDLBitmap, set when loading from file.
        /// </summary>
        private int width;
        /// <summary>
        /// The height of this SDLBitmap, set when loading from file.
        /// </summary>
        private int height;

        /// <summary>
        /// Allocate an SDL surface of a specific width and height.
        /// </summary>
        public static IntPtr CreateSurface(int width, int height)
        {
            // Red in the low byte and alpha in the high byte is the ABGR8888 layout, the same
            // format INTERNAL_convertSurfaceFormat converts loaded images to.
            const uint rMask = 0x000000FF;
			const uint gMask = 0x0000FF00;
			const uint bMask = 0x00FF0000;
			const uint aMask = 0xFF000000;
            IntPtr bitmap;
            bitmap = SDL.SDL_CreateRGBSurface(0, width, height, 32, rMask, gMask, bMask, aMask);
            if (bitmap == IntPtr.Zero)
                throw new InvalidOperationException("SDL_CreateRGBSurface() failed: " + SDL.SDL_GetError());
            // Surfaces from here start with blending off; the SDLBitmap constructors and the Targa
            // path switch them to BLEND, so NONE stays only for direct callers.
            SDL.SDL_SetSurfaceBlendMode(bitmap, SDL.SDL_BlendMode.SDL_BLENDMODE_NONE);
            return bitmap;
        }

        /// <summary>
        /// An empty SDLBitmap. It will need to be passed to an ImageLoader before being used.
        /// </summary>
        public SDLBitmap() { }
        /// <summary>
        /// Manually create an SDLBitmap of a specific width and height.
        /// </summary>
        public SDLBitmap(int width, int height)
            : this(CreateSurface(width, height))
        {
        }
        /// <summary>
        /// Populate an SDLBitmap with the data from an SDL2 surface.
        /// </summary>
        public unsafe SDLBitmap(IntPtr bitmap)
        {
            this.bitmap = bitmap;
			// bitmap must point to a live surface; its size is read directly from the struct.
			SDL.SDL_Surface* surface = (SDL.SDL_Surface*) bitmap;
            width = surface->w;
            height = surface->h;

            SDL.SDL_SetSurfaceBlendMode(this.bitmap, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
        }
        

        /// <summary>
        /// Create a Canvas from this bitmap, usually to draw on top of it.
        /// </summary>
        public ICanvasContext CreateContext()
        {
            return new CanvasContext(this);
        }

        /// <summary>
        /// Populate the data of this bitmap from a stream of binary data.
        /// </summary>
        /// <param name="data">The binary stream of image data.</param>
        /// <returns>The Canvas object for this bitmap.</returns>
        public unsafe Canvas FromBinary(BinaryData data, string mimeType)
        {
            // Loading is one-shot: a bitmap that already holds a surface is never reloaded.
            if (bitmap != IntPtr.Zero)
                throw new InvalidOperationException("Cannot call FromBinary on initialized IBitmapProvider");
            
            if (mimeType == "image/x-targa" || mimeType == "image/x-tga")
            {
                CanvasPixelData pixelData = Targa.TargaImage.FromData(data);
                bitmap = CreateSurface(pixelData.Width, pixelData.Height);
                
                SDL.SDL_Surface* surface = (SDL.SDL_Surface*) bitmap;
                width = surface->w;
                height = surface->h;
                SDL.SDL_SetSurfaceBlendMode(bitmap, SDL.SDL_BlendMode.SDL_BLENDMODE_BLEND);
                
                Canvas canvas = new Canvas(this);

                pixelData.SetPixelData(canvas);

                return canvas;
            }

            // Only IBinaryDataDotNet data is accepted here; any other BinaryData fails the cast.
            using (MemoryStream mem = new MemoryStream(((IBinaryDataDotNet)data).Data))
            using (RWOps ops = new RWOps(mem))
                bitmap = SDL_image.IMG_Load_RW(ops, 0);

            if (bitmap == IntPtr.Zero)
                throw new InvalidOperationException("SDL_image.IMG_Load_RW() failed: " + SDL.SDL_GetError());

            // bitmap is replaced here; the pointer IMG_Load_RW returned may already be freed and
            // must not be kept elsewhere.
            bitmap = INTERNAL_convertSurfaceFormat(bitmap);
			SDL.SDL_Surface* image = (SDL.SDL_Surface*) bitmap;
            width = image->w;
            height = image->h;

            return new Canvas(this);
        }

        /// <summary>
        /// Populate the data of this bitmap from a base64 encoded bitmap image.
        /// </summary>
        /// <param name="base64">The Base64 image data.</param>
        /// <param name="dataStartLoc">The character to start reading base64 data from.</param>
        /// <returns>The Brivizo.Canvas object for this bitmap.</returns>
        public Canvas FromBase64(string base64, int dataStartLoc)
        {
            if (bitmap != IntPtr.Zero)
                throw new InvalidOperationException("Cannot call FromBase64 on initialized IBitmapProvider");

            BinaryData data = Base64.Decode(base64.Substring(dataStartLoc));
            // The MIME type is read from the whole string, not from dataStartLoc onwards:
            // "data:image/png;base64,..." gives "image/png" while decoding starts past the prefix.
            Match md = new Regex("data:([^/]+\\/[^;]+);", RegexFlags.None).Exec(base64);
            string mimeType = md.Success && !md.Groups[1].IsNullOrEmpty(true) ? md.Groups[1].Trim() :
                File.MimeTypeFromExt("");
            return FromBinary(data, mimeType);
        }

        /// <summary>
        /// Converts an SDL_Surface object to the correct pixel format.
        /// Most cases this will do nothing. If the surface is not in ABGR8888 format,
        /// it is converted and the original surface is freed.
        /// </summary>
        internal static unsafe IntPtr INTERNAL_convertSurfaceFormat(IntPtr surface)
        {
            IntPtr res = surface;
            SDL.SDL_Surface* image = (SDL.SDL_Surface*) surface;
            SDL.SDL_PixelFormat* imageFormat = (SDL.SDL_PixelFormat*) image->format;
            if (imageFormat->format != SDL.SDL_PIXELFORMAT_ABGR8888)
            {
                res = SDL.SDL_ConvertSurfaceFormat(surface, SDL.SDL_PIXELFORMAT_ABGR8888, 0 /* unused flags */);
                // The input surface is freed when converted, so only the returned pointer is valid
                // afterwards.
                SDL.SDL_FreeSurface(surface);
            }
            return res;
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }
        
        public object UnderlyingObject
        {
            get
            {
                return bitmap;
            }
        }
        
        public IntPtr Bitmap
        {
            get
            {
                return bitmap;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            
            // Freed on both the Dispose and finalizer paths, since the surface is unmanaged. A
            // bitmap never loaded holds IntPtr.Zero, which SDL_FreeSurface ignores.
            SDL.SDL_FreeSurface(bitmap);
            disposed = true;
        }
        ~SDLBitmap()
        {
            Dispose(false);
        }
        private bool disposed;
    }
}
