/*
 * Loads image files through SDL_image into a surface converted to the renderer's format, then
 * wraps that surface in a Canvas.
 */
namespace Brivizo;

using System;
using System.IO;
using SDL2;
using Brivizo.FNAEXT;

class FNAFileProvider : IFileProvider
{
    public System.Object LoadImage(FileResult res)
    {
        FNAEXT.FNAPlatformEXT.Init();
        IntPtr img;
        using (var rw = new RWOps(File.OpenRead(res.Location)))
            img = SDL_image.IMG_Load_RW((IntPtr)rw, 0);
        if (img == System.IntPtr.Zero)
        {
            // Failure is reported through res.Error and a null return rather than an exception.
            res.Error = new FileLoadException(
                res.Location,
                false,
                "SDL2 couldn't load Canvas from file '" + res.Location + "': " + SDL.SDL_GetError()
            );
            return null;
        }
        // now convert the surface into the correct format for our renderer
        return global::Brivizo.SDLBitmap.INTERNAL_convertSurfaceFormat(img);
    }

    public Canvas ImageToCanvas(FileResult result)
    {
        return new Canvas(new SDLBitmap((IntPtr)result.IntermediateValue));
    }
}
