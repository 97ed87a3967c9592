// Stand-in for FNA (Microsoft.Xna.Framework): the SDL2 platform functions, including the members
// Brivizo's FNAPlatformEXT binds by reflection (INTERNAL_AddInstance, INTERNAL_RemoveInstance,
// FakeRWops.Alloc and FakeRWops.Free). Names and signatures must stay as they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using SDL2;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Window, swap interval, image saving and game controller slots over SDL2.
    /// </summary>
    internal static class SDL2_FNAPlatform
    {
        /// <summary>
        /// Makes a hidden SDL window with the OpenGL flag; the caller makes its own GL context on
        /// it. FNA_OPENGL_FORCE_ES3=1 asks for an OpenGL ES 3.0 context, otherwise SDL's default
        /// (compatibility) profile is used. FNA_GRAPHICS_ENABLE_HIGHDPI=1 allows a high-DPI drawable.
        /// </summary>
        public static GameWindow CreateWindow()
        {
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_RED_SIZE, 8);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_GREEN_SIZE, 8);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_BLUE_SIZE, 8);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_ALPHA_SIZE, 8);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_DEPTH_SIZE, 24);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_STENCIL_SIZE, 8);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_DOUBLEBUFFER, 1);
            if (Environment.GetEnvironmentVariable("FNA_OPENGL_FORCE_ES3") == "1")
            {
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_CONTEXT_PROFILE_MASK, SDL.SDL_GLprofile.SDL_GL_CONTEXT_PROFILE_ES);
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_CONTEXT_MAJOR_VERSION, 3);
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_CONTEXT_MINOR_VERSION, 0);
            }

            SDL.SDL_WindowFlags flags = SDL.SDL_WindowFlags.SDL_WINDOW_OPENGL | SDL.SDL_WindowFlags.SDL_WINDOW_HIDDEN |
                SDL.SDL_WindowFlags.SDL_WINDOW_INPUT_FOCUS | SDL.SDL_WindowFlags.SDL_WINDOW_MOUSE_FOCUS;
            if (Environment.GetEnvironmentVariable("FNA_GRAPHICS_ENABLE_HIGHDPI") == "1")
            {
                flags |= SDL.SDL_WindowFlags.SDL_WINDOW_ALLOW_HIGHDPI;
            }

            IntPtr window = SDL.SDL_CreateWindow(
                AppDomain.CurrentDomain.FriendlyName,
                SDL.SDL_WINDOWPOS_CENTERED,
                SDL.SDL_WINDOWPOS_CENTERED,
                800,
                480,
                flags
            );
            if (window == IntPtr.Zero)
            {
                throw new InvalidOperationException("SDL_CreateWindow failed: " + SDL.SDL_GetError());
            }
            return new GameWindow(window);
        }

        /// <summary>
        /// Destroys the SDL window.
        /// </summary>
        public static void DisposeWindow(GameWindow window)
        {
            SDL.SDL_DestroyWindow(window.Handle);
        }

        /// <summary>
        /// Sets the swap interval of the current GL context. Default uses late swap tearing (-1)
        /// where the driver has it, unless FNA_OPENGL_DISABLE_LATESWAPTEAR is "1" or the platform
        /// is macOS or WinRT; then plain vertical sync (1). Immediate turns sync off (0).
        /// </summary>
        public static void SetPresentationInterval(PresentInterval interval)
        {
            if (interval == PresentInterval.Default)
            {
                string platform = SDL.SDL_GetPlatform();
                bool disableLateSwapTear = platform.Equals("Mac OS X") || platform.Equals("WinRT") ||
                    Environment.GetEnvironmentVariable("FNA_OPENGL_DISABLE_LATESWAPTEAR") == "1";
                if (disableLateSwapTear || SDL.SDL_GL_SetSwapInterval(-1) == -1)
                {
                    SDL.SDL_ClearError();
                    SDL.SDL_GL_SetSwapInterval(1);
                }
            }
            else
            {
                SDL.SDL_GL_SetSwapInterval(0);
            }
        }

        /// <summary>
        /// Writes RGBA pixels (imgWidth x imgHeight) to the stream as PNG, scaled to width x height.
        /// </summary>
        public static void SavePNG(Stream stream, int width, int height, int imgWidth, int imgHeight, byte[] data)
        {
            IntPtr surface = GetScaledSurface(data, imgWidth, imgHeight, width, height);
            IntPtr rw = FakeRWops.Alloc(stream);
            SDL_image.IMG_SavePNG_RW(surface, rw, 0);
            FakeRWops.Free(rw);
            SDL.SDL_FreeSurface(surface);
        }

        /// <summary>
        /// Writes RGBA pixels (imgWidth x imgHeight) to the stream as JPEG (quality 100), scaled to
        /// width x height.
        /// </summary>
        public static void SaveJPG(Stream stream, int width, int height, int imgWidth, int imgHeight, byte[] data)
        {
            IntPtr surface = GetScaledSurface(data, imgWidth, imgHeight, width, height);
            IntPtr rw = FakeRWops.Alloc(stream);
            SDL_image.IMG_SaveJPG_RW(surface, rw, 0, 100);
            FakeRWops.Free(rw);
            SDL.SDL_FreeSurface(surface);
        }

        /// <summary>
        /// Copies the RGBA bytes into a new width x height surface, scaling when the sizes differ.
        /// </summary>
        private static IntPtr GetScaledSurface(byte[] data, int srcWidth, int srcHeight, int dstWidth, int dstHeight)
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            IntPtr src = SDL.SDL_CreateRGBSurfaceWithFormatFrom(pin.AddrOfPinnedObject(), srcWidth, srcHeight, 32, srcWidth * 4, SDL.SDL_PIXELFORMAT_ABGR8888);
            IntPtr dst = SDL.SDL_CreateRGBSurfaceWithFormat(0, dstWidth, dstHeight, 32, SDL.SDL_PIXELFORMAT_ABGR8888);
            SDL.SDL_SetSurfaceBlendMode(src, SDL.SDL_BlendMode.SDL_BLENDMODE_NONE);
            if (srcWidth == dstWidth && srcHeight == dstHeight)
            {
                SDL.SDL_BlitSurface(src, IntPtr.Zero, dst, IntPtr.Zero);
            }
            else
            {
                SDL.SDL_BlitScaled(src, IntPtr.Zero, dst, IntPtr.Zero);
            }
            SDL.SDL_FreeSurface(src);
            pin.Free();
            return dst;
        }

        #region Game controllers

        /// <summary>
        /// The opened SDL game controller of each player slot, or zero.
        /// </summary>
        internal static readonly IntPtr[] INTERNAL_devices = new IntPtr[4];

        /// <summary>
        /// The GamePad.GetGUIDEXT string of each slot: vendor and product id, 4 hex digits each.
        /// </summary>
        internal static readonly string[] INTERNAL_guids = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };

        /// <summary>
        /// SDL joystick instance id -> player slot.
        /// </summary>
        private static readonly Dictionary<int, int> INTERNAL_instanceList = new Dictionary<int, int>();

        /// <summary>
        /// Opens the game controller at SDL device index dev in the first free slot (the event of
        /// SDL_CONTROLLERDEVICEADDED). A fifth controller is ignored.
        /// </summary>
        private static void INTERNAL_AddInstance(int dev)
        {
            int which = Array.IndexOf(INTERNAL_devices, IntPtr.Zero);
            if (which < 0)
            {
                return;
            }

            IntPtr device = SDL.SDL_GameControllerOpen(dev);
            if (device == IntPtr.Zero)
            {
                return;
            }
            IntPtr joystick = SDL.SDL_GameControllerGetJoystick(device);
            int instance = SDL.SDL_JoystickInstanceID(joystick);
            if (INTERNAL_instanceList.ContainsKey(instance))
            {
                // Already open (SDL can report a device twice).
                SDL.SDL_GameControllerClose(device);
                return;
            }
            INTERNAL_instanceList.Add(instance, which);
            INTERNAL_devices[which] = device;

            // The GUID string is 32 hex digits; the vendor id sits at 8..11 and the product id at
            // 16..19 (both little endian).
            byte[] guidBytes = new byte[33];
            SDL.SDL_JoystickGetGUIDString(SDL.SDL_JoystickGetGUID(joystick), guidBytes, guidBytes.Length);
            string guid = Encoding.ASCII.GetString(guidBytes).TrimEnd('\0');
            INTERNAL_guids[which] = guid.Length == 32 ? guid.Substring(8, 4) + guid.Substring(16, 4) : guid;
        }

        /// <summary>
        /// Closes the controller with SDL joystick instance id dev (the event of
        /// SDL_CONTROLLERDEVICEREMOVED) and frees its slot.
        /// </summary>
        private static void INTERNAL_RemoveInstance(int dev)
        {
            if (!INTERNAL_instanceList.TryGetValue(dev, out int which))
            {
                return;
            }
            INTERNAL_instanceList.Remove(dev);
            SDL.SDL_GameControllerClose(INTERNAL_devices[which]);
            INTERNAL_devices[which] = IntPtr.Zero;
            INTERNAL_guids[which] = string.Empty;
        }

        #endregion

        /// <summary>
        /// An SDL_RWops whose callbacks read, write and seek a .NET Stream, so SDL and SDL_image can
        /// load from and save to any stream. The stream itself is left open.
        /// </summary>
        internal static class FakeRWops
        {
            private static readonly Dictionary<IntPtr, Stream> streamMap = new Dictionary<IntPtr, Stream>();

            // Held in static fields so the native function pointers stay valid.
            private static readonly SDL.SDLRWopsSizeCallback sizeFunc = size;
            private static readonly SDL.SDLRWopsSeekCallback seekFunc = seek;
            private static readonly SDL.SDLRWopsReadCallback readFunc = read;
            private static readonly SDL.SDLRWopsWriteCallback writeFunc = write;
            private static readonly SDL.SDLRWopsCloseCallback closeFunc = close;

            /// <summary>
            /// Makes an SDL_RWops over the stream.
            /// </summary>
            public static unsafe IntPtr Alloc(Stream stream)
            {
                IntPtr rwops = SDL.SDL_AllocRW();
                SDL.SDL_RWops* ops = (SDL.SDL_RWops*)rwops;
                ops->size = Marshal.GetFunctionPointerForDelegate(sizeFunc);
                ops->seek = Marshal.GetFunctionPointerForDelegate(seekFunc);
                ops->read = Marshal.GetFunctionPointerForDelegate(readFunc);
                ops->write = Marshal.GetFunctionPointerForDelegate(writeFunc);
                ops->close = Marshal.GetFunctionPointerForDelegate(closeFunc);
                ops->type = SDL.SDL_RWOPS_UNKNOWN;
                lock (streamMap)
                {
                    streamMap.Add(rwops, stream);
                }
                return rwops;
            }

            /// <summary>
            /// Releases an SDL_RWops made by Alloc (without closing its stream).
            /// </summary>
            public static void Free(IntPtr io)
            {
                lock (streamMap)
                {
                    streamMap.Remove(io);
                }
                SDL.SDL_FreeRW(io);
            }

            private static Stream GetStream(IntPtr context)
            {
                lock (streamMap)
                {
                    return streamMap[context];
                }
            }

            private static long size(IntPtr context)
            {
                Stream stream = GetStream(context);
                return stream.CanSeek ? stream.Length : -1;
            }

            private static long seek(IntPtr context, long offset, int whence)
            {
                Stream stream = GetStream(context);
                if (!stream.CanSeek)
                {
                    return -1;
                }
                // RW_SEEK_SET, RW_SEEK_CUR and RW_SEEK_END have SeekOrigin's values.
                return stream.Seek(offset, (SeekOrigin)whence);
            }

            private static unsafe IntPtr read(IntPtr context, IntPtr ptr, IntPtr size, IntPtr maxnum)
            {
                Stream stream = GetStream(context);
                long total = (long)size * (long)maxnum;
                if (total == 0)
                {
                    return IntPtr.Zero;
                }
                Span<byte> target = new Span<byte>((void*)ptr, (int)total);
                int done = 0;
                while (done < total)
                {
                    int n = stream.Read(target.Slice(done));
                    if (n <= 0)
                    {
                        break;
                    }
                    done += n;
                }
                return (IntPtr)(done / (long)size);
            }

            private static unsafe IntPtr write(IntPtr context, IntPtr ptr, IntPtr size, IntPtr num)
            {
                Stream stream = GetStream(context);
                stream.Write(new ReadOnlySpan<byte>((void*)ptr, (int)((long)size * (long)num)));
                return num;
            }

            private static int close(IntPtr context)
            {
                Free(context);
                return 0;
            }
        }
    }
}
