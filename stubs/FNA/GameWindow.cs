// Stand-in for FNA (Microsoft.Xna.Framework): only the members the Brivizo framework calls.
using System;
using SDL2;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The game window: a real SDL2 window made by FNAPlatform.CreateWindow.
    /// </summary>
    public class GameWindow
    {
        internal GameWindow(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// The SDL_Window pointer.
        /// </summary>
        public IntPtr Handle { get; }

        /// <summary>
        /// The window title, read from and written to SDL.
        /// </summary>
        public string Title
        {
            get { return SDL.SDL_GetWindowTitle(Handle); }
            set { SDL.SDL_SetWindowTitle(Handle, value); }
        }

        /// <summary>
        /// Whether the user can resize the window.
        /// </summary>
        public bool AllowUserResizing
        {
            get { return (SDL.SDL_GetWindowFlags(Handle) & (uint)SDL.SDL_WindowFlags.SDL_WINDOW_RESIZABLE) != 0; }
            set { SDL.SDL_SetWindowResizable(Handle, value ? SDL.SDL_bool.SDL_TRUE : SDL.SDL_bool.SDL_FALSE); }
        }
    }
}
