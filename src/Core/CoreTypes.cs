using System;
using System.Collections.Generic;
using System.IO;

namespace Brivizo
{
    /// <summary>
    /// The platform window behind a GameContainer.
    /// </summary>
    internal interface IWindowProvider : IDisposable
    {
        void MessageBox(string text);
        /// <summary>
        /// True when the main loop must run before the container's Init.
        /// </summary>
        bool StartMainLoopBeforeInit { get; }
        GraphicsDevice CreateGraphicsDevice();
        void SetResolution(ScreenState fullscreen, int width, int height);
        /// <summary>
        /// A switch to apply for Alt+Enter or an outside resize, or null.
        /// </summary>
        ResolutionSwitch CheckResolutionChanged();
        void CommitResolutionChange(ResolutionSwitch res);
        void Close();
        void ProcessEvents();
        void SwapBuffers();
        void SetIcon(string path);
        void SetIcon(byte[] bytes);
        void SetIcon(BinaryData data);
        void SetIcon(Stream stream);
        void SetWindowBorder(ScreenState state);
        void AnchorChanged();
        void PositionChanged();
        int Width { get; set; }
        int Height { get; set; }
        double ContainerWidth { get; }
        double ContainerHeight { get; }
        double X { get; set; }
        double Y { get; set; }
        bool Visible { get; set; }
        bool VSync { get; set; }
        VSyncStyle VSyncStyle { get; set; }
        bool HasFocus { get; }
        RectangleF ClientRect { get; }
        string Title { get; set; }
        IEnumerable<Resolution> SupportedResolutions { get; }
        bool IsMouseVisible { get; set; }
        int MonitorIndex { get; }
        double MouseScaleX { get; }
        double MouseScaleY { get; }
    }

    /// <summary>
    /// How the window fills the screen.
    /// </summary>
    public enum ScreenState
    {
        Windowed,
        Fullscreen,
        FullscreenDesktop,
        Borderless,
    }

    /// <summary>
    /// The screen state Alt+Enter switches a windowed game to.
    /// </summary>
    public enum FullscreenMode
    {
        Exclusive,
        Borderless,
        Desktop,
    }

    /// <summary>
    /// How VSync waits: the platform's default, adaptive (late frames tear), or plain vsync.
    /// </summary>
    public enum VSyncStyle
    {
        Default,
        Adaptive,
        Uncapped,
    }

    /// <summary>
    /// Placement of the container in a host page; a desktop window has none to choose.
    /// </summary>
    public enum ContainerPosition
    {
    }

    /// <summary>
    /// Raised after the container's resolution changed.
    /// </summary>
    public delegate void ResolutionChangedHandler(GameContainer sender, int width, int height);

    /// <summary>
    /// Features a game can ask BrivizoFramework.IsSupported about.
    /// </summary>
    public enum Features
    {
        WebWorkers,
        WebAudio,
        LocalStorage,
        Gamepad,
    }

    /// <summary>
    /// The start callback given to BrivizoFramework.Init.
    /// </summary>
    public delegate void LoadedDelegate();

    /// <summary>
    /// When GameContainer.EndFrame checks for OpenGL errors.
    /// </summary>
    public enum OpenGLDebugFrequency
    {
        EveryFrame,
        Interval,
    }
}
