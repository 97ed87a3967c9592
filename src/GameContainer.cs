/*
 * Hosts one game: it owns a window provider plus the graphics device, the audio, video and content
 * objects, and the input handler it creates. Run checks that the framework is initialized.
 * Depending on the window, it either starts the main loop at once or calls Start, which runs Init,
 * BindKeys and LoadContent and then starts the loop. Resolution requests are queued in
 * newResolution and applied later by CheckResolution, which resizes the back buffer and scales the
 * viewport. Subclasses override the virtual frame hooks. Most size, title and visibility
 * properties simply forward to the window provider.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brivizo.Audio;
using Brivizo.Ime;
using Brivizo.OpenGL.WebGL;
using Brivizo.Video;

namespace Brivizo {
    public class GameContainer : IDisposable, Gui.IGuiContext {
        #region Fields

        bool closed = false;
        string anchor = null;
        ContainerPosition position;
        GraphicsDevice graphicsDevice;
        AudioContext audioContext;
        VideoContext videoContext;
        ContentManager content;
        TimeSpan nextOGLDebugTime;
        InputHandler input;
        int fps = 0;
        /// <summary>
        /// Holds the resolution switch waiting to be applied, or null when none is waiting.
        /// SetResolution fills it, and CheckResolution consumes it and clears it again.
        /// </summary>
        ResolutionSwitch newResolution = null;
        ScreenState screenState;
        ImeState imeState;
        bool resizable = false;

        IWindowProvider window;
        #endregion
        #region Constructor

        /// <summary>
        /// The window provider has to exist before Width and Height are assigned, because both
        /// properties write straight through to the window.
        /// </summary>
        public GameContainer(int width, int height) {
            CreateWindowProvider();
            Debug = new DebugOptions();

            Width = width;
            Height = height;
            imeState = new ImeState(this);
        }

        /// <summary>
        /// Does the same as the other constructor, but stores anchor before the window provider is
        /// created.
        /// </summary>
        public GameContainer(string anchor, int width, int height) {
            this.anchor = anchor;
            CreateWindowProvider();
            Debug = new DebugOptions();

            Width = width;
            Height = height;
            imeState = new ImeState(this);
        }

        void CreateWindowProvider() {
            window = new FNAWindow(this);
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Displays a message box.
        /// </summary>
        /// <param name="text">The text to display.</param>
        public void MessageBox(string text) {
            window.MessageBox(text);
        }

        /// <summary>
        /// Starts the main game loop.
        /// </summary>
        public void Run() {
            // The check depends on BrivizoFramework.DoInit having been called with a non-null
            // onLoad.
            if (!BrivizoFramework.IsInitialized) {
                throw new InvalidOperationException("Brivizo Framework not initialized, did you forget BrivizoFramework.Init?");
            }

            // When the window asks for the main loop before initialization, the loop starts right
            // away and Start is not called from here.
            if (window.StartMainLoopBeforeInit) {
                MainLoop.GameContainer = this;
                MainLoop.Start();
                return;
            }

            Start(true);
        }

        /// <summary>
        /// While Init, BindKeys and LoadContent run, MainLoop.GameContainer points at this
        /// container, so code inside them sees it as the active one. The previous container is
        /// restored afterwards.
        /// </summary>
        internal void Start(bool startMainLoop) {
            GameContainer oldContainer = MainLoop.GameContainer;
            MainLoop.GameContainer = null;
            MainLoop.GameContainer = this;

            Init();
            BindKeys();
            LoadContent();
            // customMainLoop starts as true and is cleared only here, after content has loaded.
            customMainLoop = false;
            Visible = true;
            // Init set this device as current, and it is cleared again once loading has finished.
            GraphicsDevice.Current = null;

            MainLoop.GameContainer = null;
            MainLoop.GameContainer = oldContainer;

            // When false, the caller is responsible for driving the loop.
            if (startMainLoop) {
                MainLoop.GameContainer = this;
                MainLoop.Start();
            }
        }

        bool customMainLoop = true;
        /// <summary>
        /// The default step is one sixtieth of a second, about 16.67 ms. The TimeStep setter
        /// rejects zero and negative values.
        /// </summary>
        TimeSpan timeStep = TimeSpan.FromSeconds(1.0 / 60);
        TimeSpan maxFrameTime = TimeSpan.Zero;

        /// <summary>
        /// Initializes the game.
        /// </summary>
        public virtual void Init() {
            // The first container to initialize supplies GraphicsDevice.Default, and later
            // containers leave it unchanged. The viewport starts at the full window size, so an
            // 800x600 window gets the viewport (0, 0, 800, 600).
            graphicsDevice = Window.CreateGraphicsDevice();

            if (GraphicsDevice.Default == null) {
                GraphicsDevice.Default = graphicsDevice;
            }

            audioContext = new AudioContext();
            videoContext = new VideoContext(graphicsDevice);
            content = new ContentManager(graphicsDevice, "Content");
            input = new InputHandler(this);
            GraphicsDevice.Current = graphicsDevice;
            graphicsDevice.LoadContent();
            graphicsDevice.SetDefaultState(true);
            graphicsDevice.Viewport = new Rectangle(0, 0, Width, Height);
            graphicsDevice.Clear();
        }

        bool idleThrottle = true;

        public void SetResolution(ScreenState fullscreen) {
            // The values -1 and -1 are passed unchanged to the window and to the queued switch.
            SetResolution(fullscreen, -1, -1);
        }

        /// <summary>
        /// The request is only queued here and passed to the window. The graphics device is not
        /// resized until CheckResolution applies the switch.
        /// </summary>
        public void SetResolution(ScreenState fullscreen, int width, int height) {
            newResolution = new ResolutionSwitch(fullscreen, width, height);
            Window.SetResolution(fullscreen, width, height);
        }

        internal void CheckResolution() {
            // A change made by the user or the OS is turned into a switch to the window's present
            // size and state, unless a SetResolution (or Alt+Enter) request is waiting.
            if (Window.CheckResolutionChanged() != null && newResolution == null) {
                newResolution = new ResolutionSwitch(ScreenState, Width, Height);
            }

            if (newResolution != null) {
                // The field is cleared before the switch is applied. If an OnResolutionChanged
                // handler calls SetResolution, that request stays queued for the next check
                // instead of being wiped out.
                ResolutionSwitch newResolution = this.newResolution;
                this.newResolution = null;

                // The old back buffer size has to be captured before the device is resized,
                // because the viewport is scaled relative to it.
                Size oldSize = new Size(graphicsDevice.BackbufferWidth, graphicsDevice.BackbufferHeight);

                Window.CommitResolutionChange(newResolution);
                graphicsDevice.SetResolution(newResolution.Width, newResolution.Height);
                // Each edge of the viewport is scaled by the ratio of new size to old size and
                // rounded. For example, going from 800x600 to 1600x900 turns the viewport (100,
                // 50, 400, 300) into (200, 75, 800, 450).
                graphicsDevice.Viewport = new Rectangle(
                    Calc.Round(graphicsDevice.Viewport.Left    / (double) oldSize.Width  * newResolution.Width),
                    Calc.Round(graphicsDevice.Viewport.Top     / (double) oldSize.Height * newResolution.Height),
                    Calc.Round(graphicsDevice.Viewport.Width   / (double) oldSize.Width  * newResolution.Width),
                    Calc.Round(graphicsDevice.Viewport.Height  / (double) oldSize.Height * newResolution.Height)
                );
                screenState = newResolution.Fullscreen;

                // The event is copied to a local first, so that a handler unsubscribing between
                // the check and the call cannot cause a null invocation.
                ResolutionChangedHandler resolutionChanged = OnResolutionChanged;
                resolutionChanged?.Invoke(this, newResolution.Width, newResolution.Height);
            }
        }

        public event ResolutionChangedHandler OnResolutionChanged;

        public virtual void BindKeys() { }
        public virtual void LoadContent() { }
        public virtual void Update(TimeSpan gameTime, TimeSpan elapsed) { }

        public virtual void Step(TimeSpan gameTime, TimeSpan elapsed) { }

        public virtual void Interpolate(double frameAlpha) { }
        public virtual void Render(TimeSpan gameTime, TimeSpan elapsed) { }

        TimeSpan lastFrameTime;

        /// <summary>
        /// The game time recorded here is what RedrawWindow renders with. An override that skips
        /// base leaves lastFrameTime at zero, and RedrawWindow then does nothing.
        /// </summary>
        public virtual void StartFrame(TimeSpan gameTime, TimeSpan elapsed) {
            lastFrameTime = gameTime;
        }

        public void RedrawWindow() {
            // Before the first frame starts, lastFrameTime is zero, so redrawing is skipped.
            // Afterwards it renders the last frame's time again, with an elapsed time of zero.
            if (lastFrameTime > TimeSpan.Zero) {
                CheckResolution();
                ProcessEvents();
                Render(lastFrameTime, TimeSpan.Zero);
                SwapBuffers();
            }
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public void Close() {
            Window.Close();
        }

        /// <summary>
        /// Exits the game (cleanup before it's disposed)
        /// </summary>
        public virtual void Exit() { }

        /// <summary>
        /// Actions to perform at the end of the frame.
        /// </summary>
        /// <param name="gameTime">The game time</param>
        /// <param name="elapsed">The elapsed time since the last frame</param>
        public virtual void EndFrame(TimeSpan gameTime, TimeSpan elapsed) {
            // Typed text is therefore visible only for the frame in which it arrived. Overrides
            // need to call base, or the text buffer will build up across frames.
            Input.TextBuffer.Clear();

            if (Debug.OpenGL.Debug) {
                // In Interval mode, with an interval of 1 s, a check at a game time of 10 s
                // schedules the next check for 11 s. Because nextOGLDebugTime starts at zero, the
                // first frame is always checked.
                if (Debug.OpenGL.Frequency == OpenGLDebugFrequency.EveryFrame || (Debug.OpenGL.Frequency == OpenGLDebugFrequency.Interval && nextOGLDebugTime <= gameTime)) {
                    nextOGLDebugTime = gameTime + Debug.OpenGL.Interval;

                    try {
                        GL.ThrowErrors(true);
                    } catch (GLError e) {
                        GL.Debug = true;

                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Processes platform events
        /// </summary>
        public void ProcessEvents() {
            // Both contexts stay null until Init runs, hence the guards.
            if (audioContext != null) { audioContext.CheckEnded(); }
            if (videoContext != null) { videoContext.Update(); }
            Window.ProcessEvents();
        }

        public void SwapBuffers() {
            Window.SwapBuffers();
        }

        /// <summary>
        /// Sets the icon of the window.
        /// </summary>
        /// <param name="path">The path of the icon to use.</param>
        public void SetIcon(string path) {
            Window.SetIcon(path);
        }

        /// <summary>
        /// Sets the icon of the window.
        /// </summary>
        /// <param name="bytes">The bytes of the icon to use.</param>
        public void SetIcon(byte[] bytes) {
            Window.SetIcon(bytes);
        }

        /// <summary>
        /// Sets the icon of the window.
        /// </summary>
        /// <param name="data">The data of the icon to use.</param>
        public void SetIcon(BinaryData data) {
            Window.SetIcon(data);
        }

        /// <summary>
        /// Sets the icon of the window.
        /// </summary>
        /// <param name="stream">The stream of the icon to use.</param>
        public void SetIcon(Stream stream) {
            Window.SetIcon(stream);
        }
        #endregion

        #region IDisposable

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.

        protected virtual void Dispose(bool disposing) {
            // The flag makes any call after the first one return immediately, so Dispose can be
            // called more than once.
            if (disposed) {
                return;
            }

            // If disposing equals true, dispose all managed
            // and unmanaged resources.
            if (disposing) {
                if (content != null) {
                    content.Dispose();
                }

                if (audioContext != null) {
                    audioContext.Dispose();
                }

                if (videoContext != null) {
                    videoContext.Dispose();
                }

                if (input != null) {
                    input.Dispose();
                }

                // The graphics device only exists after Init, so it is disposed only when present.
                if (graphicsDevice != null) {
                    graphicsDevice.Dispose();
                }
                // The window is disposed after the graphics device that it created.
                window.Dispose();
                AudioContext.Exit();

                // ContentManager.Fonts is static, so disposing any container disposes and empties
                // the font cache shared by every container.
                foreach (FileResult<Font> font in ContentManager.Fonts.Values) {
                    font.Value.Dispose();
                }
                ContentManager.Fonts.Clear();
            }

            disposed = true;
        }

        #endregion

        public ImeState Ime => imeState;

        #region Properties

        // Container and window
        public bool Resizable {
            get => resizable;
            set {
                // The window border is rebuilt only when the value actually changes, and it uses
                // the current ScreenState.
                if (resizable != value) {
                    resizable = value;
                    Window?.SetWindowBorder(ScreenState);
                }
            }
        }

        /// <summary>
        /// Sets whether the game loop should sleep to conserve power when the window is not in focus.
        /// </summary>
        public bool IdleThrottle { get => idleThrottle; set => idleThrottle = value; }

        public bool Closed { get => closed; internal set => closed = value; }
        public bool DisableAltEnter { get; set; }
        [Obsolete("Use AltEnterFullscreenMode")]
        public bool AltEnterExclusiveFullscreen { get => AltEnterFullscreenMode != FullscreenMode.Borderless; set => AltEnterFullscreenMode = value ? FullscreenMode.Exclusive : FullscreenMode.Borderless; }
        public FullscreenMode AltEnterFullscreenMode { get; set; }
        public bool UseAvailableScreenSize { get; set; }
        /// <summary>
        /// The container keeps no size of its own: width and height are read from and written to
        /// the window provider.
        /// </summary>
        public int Width { get => Window.Width; set => Window.Width = value; }
        public int Height { get => Window.Height; set => Window.Height = value; }
        public double ContainerWidth { get => Window.ContainerWidth; }
        public double ContainerHeight { get => Window.ContainerHeight; }
        public double X { get => Window.X; set => Window.X = value; }
        public double Y { get => Window.Y; set => Window.Y = value; }
        public bool Visible { get => Window.Visible; set => Window.Visible = value; }
        public bool VSync { get => Window.VSync; set => Window.VSync = value; }
        public bool HasFocus => window.HasFocus;
        public RectangleF ClientRect { get => Window.ClientRect; }
        public string Title { get => Window.Title; set => Window.Title = value; }
        public System.Collections.Generic.IEnumerable<Resolution> SupportedResolutions { get => Window.SupportedResolutions; }
        public bool IsMouseVisible { get => Window.IsMouseVisible; set => Window.IsMouseVisible = value; }
        public int MonitorIndex { get => Window.MonitorIndex; }
        public double MouseScaleX { get => Window.MouseScaleX; }
        public double MouseScaleY { get => Window.MouseScaleY; }
        public VSyncStyle VSyncStyle { get => window.VSyncStyle; set => window.VSyncStyle = value; }

        public string Anchor {
            get { return anchor; }
            set {
                anchor = value;
                // The window is notified only after the new anchor has been stored, so that it
                // reads the updated value.
                Window.AnchorChanged();
            }
        }

        public ContainerPosition Position {
            get { return position; }
            set {
                position = value;
                // As with Anchor, the value is stored first and the window is told afterwards.
                Window.PositionChanged();
            }
        }

        internal IWindowProvider Window => window;
        public ScreenState ScreenState { get => screenState; internal set => screenState = value; }


        // Rendering
        public GraphicsDevice GraphicsDevice => graphicsDevice;

        // Audio and Video

        public AudioContext AudioContext => audioContext;

        public VideoContext VideoContext => videoContext;

        // Content
        public ContentManager Content { get => content; set => content = value; }


        // Input
        public InputHandler Input {
            get { return input; }
            set { input = value; }
        }

        public DebugOptions Debug { get; set; }
        public int FPS { get => fps; set => fps = value; }

        public bool IsFixedTimeStep { get; set; }
        public TimeSpan TimeStep { 
            get => timeStep;
            set {
                // A step of zero or less is rejected.
                if (value <= TimeSpan.Zero) {
                    throw new ArgumentOutOfRangeException(nameof(value), "GameContainer TimeStep can't be zero or less");
                }
                timeStep = value;
            }
        }

        /// <summary>
        /// No validation is done here, and the default is TimeSpan.Zero.
        /// </summary>
        public TimeSpan MaxFrameTime { get => maxFrameTime; set => maxFrameTime = value; }
        #endregion
    }

    /// <summary>
    /// Carries one requested resolution, the target width, height and screen state, from
    /// SetResolution or CheckResolution to the window and the graphics device.
    /// </summary>
    internal class ResolutionSwitch {
        public int Width;
        public int Height;
        public ScreenState Fullscreen;

        public ResolutionSwitch(ScreenState fullscreen, int width, int height) {
            Fullscreen = fullscreen;
            Width = width;
            Height = height;
        }
    }
}
