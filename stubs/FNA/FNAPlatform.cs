// Stand-in for FNA (Microsoft.Xna.Framework): the platform table that Brivizo's FNAPlatformEXT
// binds by reflection. Field names and delegate signatures must stay as they are.
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using SDL2;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Static table of the platform functions. Reading any field runs the static constructor,
    /// which starts SDL's video, joystick and game controller subsystems.
    /// </summary>
    internal static class FNAPlatform
    {
        public delegate GameWindow CreateWindowFunc();
        public delegate void DisposeWindowFunc(GameWindow window);
        public delegate void SetPresentationIntervalFunc(PresentInterval interval);
        public delegate void SaveImageFunc(Stream stream, int width, int height, int imgWidth, int imgHeight, byte[] data);

        public static readonly CreateWindowFunc CreateWindow;
        public static readonly DisposeWindowFunc DisposeWindow;
        public static readonly SetPresentationIntervalFunc SetPresentationInterval;
        public static readonly SaveImageFunc SavePNG;
        public static readonly SaveImageFunc SaveJPG;

        static FNAPlatform()
        {
            if (SDL.SDL_Init(SDL.SDL_INIT_VIDEO | SDL.SDL_INIT_JOYSTICK | SDL.SDL_INIT_GAMECONTROLLER) != 0)
            {
                throw new InvalidOperationException("SDL_Init failed: " + SDL.SDL_GetError());
            }

            CreateWindow = SDL2_FNAPlatform.CreateWindow;
            DisposeWindow = SDL2_FNAPlatform.DisposeWindow;
            SetPresentationInterval = SDL2_FNAPlatform.SetPresentationInterval;
            SavePNG = SDL2_FNAPlatform.SavePNG;
            SaveJPG = SDL2_FNAPlatform.SaveJPG;
        }
    }
}
