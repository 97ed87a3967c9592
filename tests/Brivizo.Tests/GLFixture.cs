using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Brivizo.OpenGL.WebGL;
using SDL2;
using Xunit;

// A GL context is current on one thread only, so every test runs on the same single xunit worker
// thread.
[assembly: CollectionBehavior(MaxParallelThreads = 1)]

namespace Brivizo.Tests
{
    /// <summary>
    /// All tests that need a window or a GL context share this collection and its one game.
    /// </summary>
    [CollectionDefinition("GL")]
    public class GLCollection : ICollectionFixture<GLFixture>
    {
    }

    /// <summary>
    /// One game window with the framework's own GL context, started the way a game starts:
    /// BrivizoFramework.Init, then a GameContainer subclass whose Init builds the device. Run() is
    /// not called, so no main loop blocks; Pump does what the loop does for content.
    /// </summary>
    public class GLFixture : IDisposable
    {
        public const int Width = 256;
        public const int Height = 256;

        /// <summary>
        /// The smallest game: a GameContainer subclass.
        /// </summary>
        public class TestGame : GameContainer
        {
            public TestGame(int width, int height)
                : base(width, height)
            {
            }
        }

        delegate void ReadPixelsFunc(int x, int y, int width, int height, int format, int type, IntPtr pixels);
        delegate void ReadBufferFunc(int mode);

        readonly TestGame game;
        readonly IntPtr window;
        readonly IntPtr context;
        readonly ReadPixelsFunc glReadPixels;
        readonly ReadBufferFunc glReadBuffer;

        public GLFixture()
        {
            TestGame created = null;
            BrivizoFramework.Init(() =>
            {
                created = new TestGame(Width, Height);
                created.Init();
            });
            game = created;

            // Init leaves the new context current on this thread.
            window = SDL.SDL_GL_GetCurrentWindow();
            context = SDL.SDL_GL_GetCurrentContext();

            // Read-back is a test need only, so the framework's GL table does not carry it.
            glReadPixels = Marshal.GetDelegateForFunctionPointer<ReadPixelsFunc>(SDL.SDL_GL_GetProcAddress("glReadPixels"));
            glReadBuffer = Marshal.GetDelegateForFunctionPointer<ReadBufferFunc>(SDL.SDL_GL_GetProcAddress("glReadBuffer"));
        }

        /// <summary>
        /// The game, with its context and device made current again (other tests may have made
        /// their own).
        /// </summary>
        public TestGame Game
        {
            get
            {
                Activate();
                return game;
            }
        }

        public GraphicsDevice Device => Game.GraphicsDevice;

        public void Activate()
        {
            if (SDL.SDL_GL_GetCurrentContext() != context)
                SDL.SDL_GL_MakeCurrent(window, context);

            // MainLoop.Tick does this each frame; its setter is internal.
            if (GraphicsDevice.Current != game.GraphicsDevice)
                typeof(GraphicsDevice).GetProperty("Current").SetValue(null, game.GraphicsDevice);
        }

        /// <summary>
        /// What the main loop does for loading content (the game's, or the given manager's), until
        /// done() holds.
        /// </summary>
        public void Pump(Func<bool> done, ContentManager content = null)
        {
            TestSupport.PumpFiles(done, content ?? Game.Content);
        }

        /// <summary>
        /// Reads RGBA pixels of the bound framebuffer (or its colour attachment n) with
        /// glReadPixels. x and y are from the top-left, as in the device's Viewport, for a surface
        /// of the given height.
        /// </summary>
        public byte[] ReadPixels(int x, int y, int width, int height, int surfaceHeight, int attachment = 0)
        {
            Activate();
            var data = new byte[width * height * 4];
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                if (attachment != 0)
                    glReadBuffer(GL.COLOR_ATTACHMENT0 + attachment);
                glReadPixels(x, surfaceHeight - y - height, width, height, GL.RGBA, GL.UNSIGNED_BYTE, handle.AddrOfPinnedObject());
                if (attachment != 0)
                    glReadBuffer(GL.COLOR_ATTACHMENT0);
            }
            finally
            {
                handle.Free();
            }

            // GL rows go bottom-up; turn them top-down.
            var rows = new byte[data.Length];
            for (int row = 0; row < height; row++)
                Buffer.BlockCopy(data, (height - 1 - row) * width * 4, rows, row * width * 4, width * 4);
            return rows;
        }

        /// <summary>
        /// One pixel of the bound framebuffer, from the top-left of the current render target or
        /// backbuffer.
        /// </summary>
        public Color Pixel(int x, int y, int attachment = 0)
        {
            byte[] p = ReadPixels(x, y, 1, 1, game.GraphicsDevice.CurrentHeight, attachment);
            return new Color(p[0], p[1], p[2], p[3]);
        }

        /// <summary>
        /// One texel of a texture as the GPU holds it (row 0 is the first uploaded row), read
        /// through a framebuffer made with the framework's GL calls.
        /// </summary>
        public Color Texel(Texture texture, int x, int y)
        {
            Activate();
            GLFramebuffer framebuffer = GL.CreateFramebuffer();
            GL.BindFramebuffer(GL.FRAMEBUFFER, framebuffer);
            GL.FramebufferTexture2D(GL.FRAMEBUFFER, GL.COLOR_ATTACHMENT0, GL.TEXTURE_2D, texture, 0);
            // The texture's first row is row 0 of the framebuffer, i.e. its bottom.
            byte[] p = ReadPixels(x, texture.Height - 1 - y, 1, 1, texture.Height);
            RenderTarget target = game.GraphicsDevice.RenderTarget;
            GL.BindFramebuffer(GL.FRAMEBUFFER, target != null ? target.Framebuffer : null);
            GL.DeleteFramebuffer(framebuffer);
            return new Color(p[0], p[1], p[2], p[3]);
        }

        public void Dispose()
        {
            Activate();
            game.Dispose();
        }
    }
}
