/*
 * Wraps an SDL window created through the FNAEXT platform helper and serves as the IWindowProvider
 * for a GameContainer. The constructor builds the window and a buffer of key-up events.
 * ProcessEvents is meant to run every frame: it drains the SDL queue, tracks focus, sets a resize
 * flag, forwards controller hot-plug and quit requests, and shows a one-time no-audio warning.
 * CheckResolutionChanged reads Alt+Enter presses from the key buffer and the resize flag, and asks
 * the container to switch modes. CommitResolutionChange applies a ResolutionSwitch to the window.
 * It saves the windowed size and position for later restore and records the size it set, so
 * CheckResolutionChanged can tell its own changes from user resizes.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System;
using System.Collections.Generic;
using SDL2;

using Vec2 = System.Numerics.Vector2;
using System.IO;
#endregion

namespace Brivizo
{
    /// <summary>
    /// Most geometry properties query SDL on each access rather than caching values. Width and
    /// Height in particular read the GL drawable size each time they are used.
    /// </summary>
    internal class FNAWindow : IWindowProvider
    {
        /// <summary>
        /// The steps run in order: platform init, then the high-DPI environment variable, then
        /// window creation, cursor and dispatcher setup. The default title is the app domain's
        /// friendly name.
        /// </summary>
        public FNAWindow(GameContainer container)
        {
            this.container = container;
            title = AppDomain.CurrentDomain.FriendlyName;
            FNAEXT.FNAPlatformEXT.Init();
            Environment.SetEnvironmentVariable("FNA_GRAPHICS_ENABLE_HIGHDPI", "0");
            window = FNAEXT.FNAPlatformEXT.CreateWindow();
            IsMouseVisible = true;
            FrameworkDispatcher.Update();

            // Only SDL_KEYUP events are captured. CheckResolutionChanged walks this buffer to
            // detect Alt+Enter.
            keyEvent = new FNAEvent(new SDL.SDL_EventType[] { SDL.SDL_EventType.SDL_KEYUP });

            // osxUseSpaces can become true only when the platform string is "Mac OS X", and then
            // only if the fullscreen-spaces hint is unset, empty or "1". On every other platform
            // it stays false, so focus changes toggle fullscreen in ProcessEvents.
            if (SDL.SDL_GetPlatform() == "Mac OS X")
            {
                var hint = SDL.SDL_GetHint("SDL_VIDEO_MAC_FULLSCREEN_SPACES");
                osxUseSpaces = string.IsNullOrEmpty(hint) || hint.Equals("1");
            }
        }
        public void FNALog(string text)
        {
            Console.WriteLine(text);
        }
        /// <summary>
        /// Pumps the audio context and checks for ended sounds. It does nothing when the container
        /// has no audio context.
        /// </summary>
        public void OnWMPaint()
        {
            if (container.AudioContext != null)
            {
                container.AudioContext.Update();
                container.AudioContext.CheckEnded();
            }
        }
        /// <summary>
        /// Long text is wrapped at 192 before display. The box uses the current Title as its
        /// caption and this window as its parent.
        /// </summary>
        public void MessageBox(string text)
        {
            text = StringHelper.WrapLength(text, 192);
            SDL.SDL_ShowSimpleMessageBox(SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_INFORMATION, Title, text, window.Handle);
        }
        #region Methods

        /// <summary>
        /// Marks the container closed. The sender and event arguments are ignored.
        /// </summary>
        private void game_Exiting(object sender, EventArgs e)
        {
            container.Closed = true;
        }

        /// <summary>
        /// Only raises the resize flag. ProcessEvents calls it with nulls on
        /// SDL_WINDOWEVENT_RESIZED, and CheckResolutionChanged clears the flag.
        /// </summary>
        private void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            resized = true;
        }

        /// <summary>
        /// The device is created once and cached. The first call shows and raises the window, then
        /// sizes the device from the current drawable Width and Height. The VSync and VSyncStyle
        /// setters call this lazily when no device exists yet.
        /// </summary>
        public GraphicsDevice CreateGraphicsDevice()
        {
            if (graphicsDevice != null)
            {
                return graphicsDevice;
            }
            SDL.SDL_ShowWindow(window.Handle);
            SDL.SDL_RaiseWindow(window.Handle);
            graphicsDevice = new GraphicsDevice(container, Width, Height);
            return graphicsDevice;
        }

        /// <summary>
        /// The state argument is not used. Only the container's Resizable setting is applied.
        /// </summary>
        public void SetWindowBorder(ScreenState state)
        {
            window.AllowUserResizing = (container.Resizable);
        }

        public void SetResolution(ScreenState fullscreen, int width, int height)
        {}

        /// <summary>
        /// A negative res.Width or res.Height means "choose a default"; they are filled in from the
        /// monitor, the saved windowed size or the current size. Any exit from fullscreen happens
        /// before MonitorBounds is read and before sizes are chosen. Border changes happen before
        /// entering fullscreen. The call ends by recording the resulting size as the expected size.
        /// </summary>
        public void CommitResolutionChange(ResolutionSwitch res)
        {
            // The windowed geometry is saved only while still windowed. Later transitions back to
            // Windowed restore from these fields.
            if (container.ScreenState == ScreenState.Windowed)
            {
                windowedWidth = Width;
                windowedHeight = Height;
                windowedX = X;
                windowedY = Y;
            }
            bool hasBorders = (SDL.SDL_GetWindowFlags(window.Handle) & (uint) SDL.SDL_WindowFlags.SDL_WINDOW_BORDERLESS) == 0;
            // The border must change when the target is Borderless and the window still has
            // borders, or when the target is anything else and the window is borderless. Example:
            // Borderless to Windowed gives hasBorders false and a non-Borderless target, so
            // borderChanged is true.
            bool borderChanged = (res.Fullscreen == ScreenState.Borderless && hasBorders) || (res.Fullscreen != ScreenState.Borderless && !hasBorders);

            // Only Fullscreen and FullscreenDesktop count as fullscreen here; Borderless is an
            // ordinary window without borders.
            bool oldFullscreen = container.ScreenState == ScreenState.Fullscreen || container.ScreenState == ScreenState.FullscreenDesktop;
            bool newFullscreen = res.Fullscreen == ScreenState.Fullscreen || res.Fullscreen == ScreenState.FullscreenDesktop;
            // This is true only for a direct switch between exclusive and desktop fullscreen. That
            // case both leaves and re-enters fullscreen.
            bool fullscreenToBorderlessFullscreen = ((res.Fullscreen == ScreenState.FullscreenDesktop && container.ScreenState == ScreenState.Fullscreen) || (res.Fullscreen == ScreenState.Fullscreen && container.ScreenState == ScreenState.FullscreenDesktop));
            // Exit fullscreen if:
            //    Leaving a fullscreen state for a non-fullscreen one
            //    Switching between exclusive and desktop fullscreen
            bool needsFullscreenExit = fullscreenToBorderlessFullscreen || (!newFullscreen && oldFullscreen);
            // Enter fullscreen if:
            //     Changing from a non-fullscreen state to a fullscreen one
            //     Switching between exclusive and desktop fullscreen
            bool needsFullscreenEnter = fullscreenToBorderlessFullscreen || (newFullscreen && !oldFullscreen);

            if (needsFullscreenExit)
            {
                SDL.SDL_SetWindowFullscreen(window.Handle, 0);
            }

            // This is Rectangle.Empty when the window overlaps no display. A defaulted Borderless
            // or FullscreenDesktop size would then be 0.
            Rectangle monitorBounds = MonitorBounds;

            // When going from Borderless to exclusive Fullscreen, the window is first returned to
            // the saved windowed size.
            if (res.Fullscreen == ScreenState.Fullscreen && container.ScreenState == ScreenState.Borderless)
            {
                Width = windowedWidth;
                Height = windowedHeight;
            }

            // Example on a 1920x1080 monitor: Borderless or FullscreenDesktop gets 1920; returning
            // to Windowed from any other state gets the saved windowedWidth; every other case
            // keeps the current Width.
            if (res.Width < 0)
            {
                if (res.Fullscreen == ScreenState.Borderless || res.Fullscreen == ScreenState.FullscreenDesktop)
                {
                    res.Width = monitorBounds.Width;
                }
                else if (res.Fullscreen == ScreenState.Windowed && container.ScreenState != ScreenState.Windowed)
                {
                    res.Width = windowedWidth;
                }
                else
                {
                    res.Width = Width;
                }
            }

            if (res.Height < 0)
            {
                if (res.Fullscreen == ScreenState.Borderless || res.Fullscreen == ScreenState.FullscreenDesktop)
                {
                    res.Height = monitorBounds.Height;
                }
                else if (res.Fullscreen == ScreenState.Windowed && container.ScreenState != ScreenState.Windowed)
                {
                    res.Height = windowedHeight;
                }
                else
                {
                    res.Height = Height;
                }
                // This applies only when the height was defaulted. Example: a defaulted borderless
                // height of 1080 on Windows becomes 1081.
                if (res.Fullscreen == ScreenState.Borderless && SDL.SDL_GetPlatform().Equals("Windows"))
                {
                    res.Height++;
                }
            }

            if (borderChanged)
            {
                // The window is bordered for every target except Borderless.
                SDL.SDL_SetWindowBordered(window.Handle, res.Fullscreen == ScreenState.Borderless ? SDL.SDL_bool.SDL_FALSE : SDL.SDL_bool.SDL_TRUE);
            }

            // Only Fullscreen and FullscreenDesktop can reach this branch, because Borderless
            // never sets newFullscreen. The size is applied after the fullscreen flag is set.
            if (needsFullscreenEnter)
            {
                if (res.Fullscreen == ScreenState.Fullscreen)
                {
                    SDL.SDL_SetWindowFullscreen(window.Handle, (uint) SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN);
                }
                else if (res.Fullscreen == ScreenState.FullscreenDesktop)
                {
                    SDL.SDL_SetWindowFullscreen(window.Handle, (uint) SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP);
                }
                Width = res.Width;
                Height = res.Height;
            }
            else
            {
                // This also runs when staying in the same fullscreen mode. In that case the window
                // is moved back to the saved windowed position.
                Width = res.Width;
                Height = res.Height;
                if (res.Fullscreen == ScreenState.Borderless)
                {
                    // Set this to ensure that the window also moves to where it can be full-screen
                    X = monitorBounds.Left;
                    Y = monitorBounds.Top;
                }
                else
                {
                    X = windowedX;
                    Y = windowedY;
                }
            }

            // These values let CheckResolutionChanged ignore resize events caused by this call. It
            // reports a switch only when the live size differs from them.
            expectedWidth = Width;
            expectedHeight = Height;
        }

        /// <summary>
        /// Returns null unless a resize event arrived and the size no longer matches the last
        /// committed size. Example: after a commit at 1280x720, the user drags the window to
        /// 1300x720; the resize flag is set, and the next call returns a switch in the current
        /// ScreenState at 1300x720 and clears the flag. Alt+Enter handling only calls
        /// container.SetResolution and does not affect the return value.
        /// </summary>
        public ResolutionSwitch CheckResolutionChanged()
        {
            bool altEnter = false;
            if (keyEvent != null)
            {
                // The loop stops at the first key-up that is Enter, keypad Enter or Return2 with
                // either Alt key held.
                foreach (FNAEvent.Event e in keyEvent)
                {
                    var key = e.Evt.key.keysym.sym;
                    if ((e.Evt.key.keysym.mod & SDL.SDL_Keymod.KMOD_LALT) > 0 || (e.Evt.key.keysym.mod & SDL.SDL_Keymod.KMOD_RALT) > 0)
                    {
                        if (key == SDL.SDL_Keycode.SDLK_KP_ENTER || key == SDL.SDL_Keycode.SDLK_RETURN || key == SDL.SDL_Keycode.SDLK_RETURN2)
                        {
                            altEnter = true;
                            break;
                        }
                    }
                }
            }

            // The container's DisableAltEnter setting suppresses the toggle.
            if (altEnter && !container.DisableAltEnter)
            {
                // From Windowed, AltEnterFullscreenMode picks the target; any value other than
                // Borderless or Desktop means exclusive Fullscreen. From any other state, the
                // window returns to Windowed at the saved windowed size.
                if (container.ScreenState == ScreenState.Windowed)
                {
                    if (container.AltEnterFullscreenMode == FullscreenMode.Borderless)
                    {
                        container.SetResolution(ScreenState.Borderless);
                    }
                    else if (container.AltEnterFullscreenMode == FullscreenMode.Desktop)
                    {
                        container.SetResolution(ScreenState.FullscreenDesktop);
                    }
                    else
                    {
                        container.SetResolution(ScreenState.Fullscreen);
                    }
                }
                else
                {
                    container.SetResolution(ScreenState.Windowed, windowedWidth, windowedHeight);
                }
            }

            if (resized)
            {
                resized = false;
                if (expectedWidth != Width || expectedHeight != Height)
                {
                    return new ResolutionSwitch(container.ScreenState, Width, Height);
                }
            }
            return null;  
        }


        /// <summary>
        /// This only sets a flag. The container is exited on the next ProcessEvents call.
        /// </summary>
        public void Close()
        {
            quit = true;
        }

        /// <summary>
        /// After Close, events are no longer polled. The container is exited and marked closed on
        /// each call.
        /// </summary>
        public void ProcessEvents()
        {
            if (quit)
            {
                container.Exit();
                container.Closed = true;
                return;
            }
            // Every pending event is handled in one call, not just one per frame.
            while (SDL.SDL_PollEvent(out var evt) == 1)
            {
                if (evt.type == SDL.SDL_EventType.SDL_WINDOWEVENT)
                {
                    if (evt.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_GAINED)
                    {
                        // On focus gain, the fullscreen mode matching the container's ScreenState
                        // is reapplied, unless osxUseSpaces is set. Windowed and Borderless states
                        // clear fullscreen. The screen saver is blocked while focused.
                        hasFocus = true;
                        if (!osxUseSpaces)
                        {
                            if (container.ScreenState == ScreenState.FullscreenDesktop)
                            {
                                SDL.SDL_SetWindowFullscreen(window.Handle, (uint)SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP);
                            }
                            else if (container.ScreenState == ScreenState.Fullscreen)
                            {
                                SDL.SDL_SetWindowFullscreen(window.Handle, (uint)SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN);
                            }
                            else
                            {
                                SDL.SDL_SetWindowFullscreen(window.Handle, 0);
                            }
                        }
                        SDL.SDL_DisableScreenSaver();
                    }
                    else if (evt.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_LOST)
                    {
                        // Losing focus drops out of fullscreen, unless osxUseSpaces is set, and
                        // re-enables the screen saver. The next focus gain restores the mode from
                        // ScreenState.
                        hasFocus = false;
                        if (!osxUseSpaces)
                        {
                            SDL.SDL_SetWindowFullscreen(window.Handle, 0);
                        }
                        SDL.SDL_EnableScreenSaver();
                    }
                    else if (evt.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_RESIZED)
                    {
                        // This only marks the size as changed. The new size is reported later by
                        // CheckResolutionChanged.
                        Window_ClientSizeChanged(null, null);
                    }
                    else if (evt.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_EXPOSED)
                    {
                        container.RedrawWindow();
                    }
                    else if (evt.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_ENTER)
                    {
                        SDL.SDL_DisableScreenSaver();
                    }
                    else if (evt.window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_LEAVE)
                    {
                        SDL.SDL_EnableScreenSaver();
                    }
                }
                else if (evt.type == SDL.SDL_EventType.SDL_CONTROLLERDEVICEADDED)
                {
                    // The controller's device index from the event is passed to the platform
                    // helper.
                    FNAEXT.FNAPlatformEXT.AddDeviceInstance(evt.cdevice.which);
                }
                else if (evt.type == SDL.SDL_EventType.SDL_CONTROLLERDEVICEREMOVED)
                {
                    FNAEXT.FNAPlatformEXT.RemoveDeviceInstance(evt.cdevice.which);
                }
                else if (evt.type == SDL.SDL_EventType.SDL_QUIT)
                {
                    // Unlike Close, this happens mid-loop, so any remaining queued events are
                    // still drained.
                    container.Exit();
                    container.Closed = true;
                }
            }

            // Shown at most once per run, since the flag is never reset. The console line is
            // always written; the message box depends on BRIVIZO_DISABLE_AUDIO_WARNING.
            if (NoAudioHardware && !noAudioHardwareWarningShown)
            {
                noAudioHardwareWarningShown = true;
                Console.WriteLine("No audio device could be found, falling back to dummy driver. Audio will be disabled.");
                if (System.Environment.GetEnvironmentVariable("BRIVIZO_DISABLE_AUDIO_WARNING").IsNullOrEmpty(false))
                {
                    MessageBox("No audio device could be found, falling back to dummy driver. Audio will be disabled. Set the environment variable BRIVIZO_DISABLE_AUDIO_WARNING=1 to disable this warning.");
                }
                else
                {
                    Console.WriteLine("BRIVIZO_DISABLE_AUDIO_WARNING was set, skipping warning message box.");
                }
            }
        }

        /// <summary>
        /// Nothing is presented once the container is closed. The container's GraphicsDevice is
        /// used here, not the cached graphicsDevice field.
        /// </summary>
        public void SwapBuffers()
        {
            if (!container.Closed)
            {
                GraphicsDevice.SwapBuffers();
            }
        }

        /// <summary>
        /// All SetIcon overloads funnel into the BinaryData overload. Any read or decode failure is
        /// swallowed and leaves the icon unchanged.
        /// </summary>
        public void SetIcon(string path)
        {
            try
            {
                SetIcon(File.ReadAllBytes(path));
            }
            catch {}
        }

        public void SetIcon(byte[] bytes)
        {
            SetIcon(new BinaryData(bytes));
        }

        /// <summary>
        /// The stream is copied in 4096-byte chunks until Read returns 0. The caller keeps
        /// ownership of the stream, which is neither reset nor closed here.
        /// </summary>
        public void SetIcon(Stream stream)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    byte[] data = new byte[4096];
                    int count;
                    while ((count = stream.Read(data, 0, data.Length)) > 0)
                    {
                        ms.Write(data, 0, count);
                    }
                    ms.Flush();
                    SetIcon(new BinaryData(ms.ToArray()));
                }
            }
            catch {}
        }

        /// <summary>
        /// The image type is detected from the bytes, not a file name. The image is decoded to a
        /// Canvas, and its SDL bitmap is set as the window icon before the canvas is disposed.
        /// </summary>
        public void SetIcon(BinaryData data)
        {
            try
            {
                string mime = File.MimeTypeFromBinary(data);
                using (Canvas source = Canvas.FromBinary(data, mime))
                {
                    IntPtr icon = ((SDLBitmap)source.Bitmap).bitmap;
                    SDL.SDL_SetWindowIcon(window.Handle, icon);
                }
            }
            catch {}
        }
        
        public void AnchorChanged()
        {
        }

        public void PositionChanged()
        {
        }

        /// <summary>
        /// Picks the display whose bounds overlap ClientRect the most. Example: a window
        /// overlapping display 0 by 100x100 and display 1 by 200x300 selects display 1. With no
        /// overlap, it returns false with index 0, isPrimary true and empty bounds. Displays whose
        /// bounds query fails are skipped. On equal overlap the earlier display wins, because the
        /// comparison is strict.
        /// </summary>
        public bool GetSDLMonitorIndex(out int index, out bool isPrimary, out Rectangle bounds)
        {
            int displayCount = SDL.SDL_GetNumVideoDisplays();
            RectangleF clientRect = ClientRect;
            
            RectangleF intersectRect;
            double intersectArea, largestIntersectArea = 0;
            index = 0;
            isPrimary = true;
            bounds = Rectangle.Empty;

            for (int i = 0; i < displayCount; i++)
            {
                if (SDL.SDL_GetDisplayBounds(i, out var rect) == 0)
                {
                    intersectRect = RectangleF.Intersect(new RectangleF(rect.x, rect.y, rect.w, rect.h), clientRect);
                    if (intersectRect != RectangleF.Empty)
                    {
                        intersectArea = intersectRect.Width * intersectRect.Height;
                        if (intersectArea > largestIntersectArea)
                        {
                            bounds = new Rectangle(rect.x, rect.y, rect.w, rect.h);
                            index = i;
                            // A display counts as primary only when its bounds start at 0,0.
                            isPrimary = bounds.Left == 0 && bounds.Top == 0;
                            largestIntersectArea = intersectArea;
                        }
                    }
                }
            }
            return largestIntersectArea > 0;
        }
        #endregion

        #region IWindowProvider Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed resources, the key buffer and the window, are released only on an explicit
        /// Dispose. The finalizer path only marks the object as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            
            if (disposing)
            {
                keyEvent.Dispose();
                FNAEXT.FNAPlatformEXT.DisposeWindow(window);
                
            }
            
            disposed = true;
        }
        
        ~FNAWindow()
        {
            Dispose(false);
        }
        
        /// <summary>
        /// The getter returns the GL drawable width. The setter resizes the window through SDL
        /// while keeping the current Height.
        /// </summary>
        public int Width
        {
            get
            {
                SDL.SDL_GL_GetDrawableSize(window.Handle, out int x, out int y);
                return x;
            }
            set
            {
                SDL.SDL_SetWindowSize(window.Handle, value, Height);
            }
        }

        public int Height
        {
            get
            {
                SDL.SDL_GL_GetDrawableSize(window.Handle, out int x, out int y);
                return y;
            }
            set
            {
                SDL.SDL_SetWindowSize(window.Handle, Width, value);
            }
        }

        /// <summary>
        /// Adds the left and right border sizes to Width. Example: Width 800 with 1-pixel borders
        /// gives 802.
        /// </summary>
        public double ContainerWidth
        {
            get
            {
                SDL.SDL_GetWindowBordersSize(window.Handle, out int top, out int left, out int bottom, out int right);
                return Width + left + right;
            }
        }

        /// <summary>
        /// Adds the top and bottom border sizes to Height.
        /// </summary>
        public double ContainerHeight
        {
            get
            {
                SDL.SDL_GetWindowBordersSize(window.Handle, out int top, out int left, out int bottom, out int right);
                return Height + top + bottom;
            }
        }

        /// <summary>
        /// The setter floors the new value and keeps the current Y. Y does the same, keeping the
        /// current X.
        /// </summary>
        public double X
        {
            get
            {
                SDL.SDL_GetWindowPosition(window.Handle, out int x, out int y);
                return x;
            }
            set
            {
                SDL.SDL_SetWindowPosition(window.Handle, Calc.Floor(value), Calc.Floor(Y));
            }
        }

        public double Y
        {
            get
            {
                SDL.SDL_GetWindowPosition(window.Handle, out int x, out int y);
                return y;
            }
            set
            {
                SDL.SDL_SetWindowPosition(window.Handle, Calc.Floor(X), Calc.Floor(value));
            }
        }

        private bool visible = true;
        /// <summary>
        /// The flag is stored before the window is shown or hidden, so the getter reflects the last
        /// request.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                if (visible)
                {
                    SDL.SDL_ShowWindow(window.Handle);
                }
                else
                {
                    SDL.SDL_HideWindow(window.Handle);
                }
            }
        }

        /// <summary>
        /// Creates the graphics device if needed. If the device does not support adaptive vsync,
        /// any change is refused with a console message, whatever the requested style. A real
        /// change reapplies the current VSync value so the new style takes effect.
        /// </summary>
        public VSyncStyle VSyncStyle
        {
            get
            {
                return vsyncStyle;
            }
            set
            {
                if (graphicsDevice == null)
                {
                    CreateGraphicsDevice();
                }

                if (!graphicsDevice.AdaptiveVsyncSupported)
                {
                    Console.WriteLine("Adaptive vsync is not supported on this device.");
                    return;
                }

                // If we were previously in any vsync mode, we need to recalculate
                // presentation intervals after changing the style
                if (vsyncStyle != value)
                {
                    vsyncStyle = value;
                    VSync = VSync;
                }
            }
        }

        public bool VSync
        {
            get
            {
                return vsync;
            }
            // Creates the graphics device if needed. The late-swap-tear variable is set only for
            // the duration of the SetPresentationInterval call: "1" for Uncapped, "0" for
            // Adaptive, and left unchanged for other styles. It is then restored to its earlier
            // value; a null earlier value removes it. VSync true maps to PresentInterval.Default,
            // false to Immediate.
            set
            {
                if (graphicsDevice == null)
                {
                    CreateGraphicsDevice();
                }
                vsync = value;
                string origLST = Environment.GetEnvironmentVariable("FNA_OPENGL_DISABLE_LATESWAPTEAR");

                if (vsyncStyle == VSyncStyle.Uncapped)
                {
                    Environment.SetEnvironmentVariable("FNA_OPENGL_DISABLE_LATESWAPTEAR", "1");
                }
                else if (vsyncStyle == VSyncStyle.Adaptive)
                {
                    Environment.SetEnvironmentVariable("FNA_OPENGL_DISABLE_LATESWAPTEAR", "0");
                }
                // Tell the FNA platform to update the presentation interval
                FNAEXT.FNAPlatformEXT.SetPresentationInterval(
                    vsync
                        ? PresentInterval.Default
                        : PresentInterval.Immediate);
                Environment.SetEnvironmentVariable("FNA_OPENGL_DISABLE_LATESWAPTEAR", origLST);
            }
        }

        public bool HasFocus
        {
            get
            {
                return hasFocus;
            }
        }

        /// <summary>
        /// Built from the window position and the drawable size. GetSDLMonitorIndex uses it to find
        /// the monitor.
        /// </summary>
        public RectangleF ClientRect
        {
            get
            {
                return new RectangleF(X, Y, Width, Height);
            }
        }

        private string title;
        /// <summary>
        /// The title is always stored but is pushed to the window only while the container is not
        /// Borderless.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                if (container.ScreenState != ScreenState.Borderless)
                {
                    window.Title = title;
                }
            }
        }

        public Rectangle MonitorBounds
        {
            get
            {
                if (GetSDLMonitorIndex(out int index, out bool primary, out Rectangle bounds))
                {
                    return bounds;
                }
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Lazily yields the display modes of the monitor under the window. It yields nothing when
        /// the window overlaps no display, and skips modes whose query fails. Bit depth comes from
        /// the mode's pixel format.
        /// </summary>
        public IEnumerable<Resolution> SupportedResolutions
        {
            get
            {
                if (GetSDLMonitorIndex(out int index, out bool isPrimary, out Rectangle bounds))
                {
                    int modeCount = SDL.SDL_GetNumDisplayModes(index);
                    for (var j = 0; j < modeCount; j++)
                    {
                        if (SDL.SDL_GetDisplayMode(index, j, out var mode) == 0)
                        {
                            yield return new Resolution(mode.w, mode.h, mode.refresh_rate, (int) SDL.SDL_BITSPERPIXEL(mode.format));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 both for a display at 0,0 and when no display overlaps the window. Otherwise
        /// it returns the SDL display index.
        /// </summary>
        public int MonitorIndex
        {
            get
            {
                if (GetSDLMonitorIndex(out int index, out bool isPrimary, out Rectangle bounds))
                {
                    return isPrimary ? -1 : index;
                }
                return -1;
            }
        }

        public double MouseScaleX
        {
            get
            {
                return 1;
            }
        }

        public double MouseScaleY
        {
            get
            {
                return 1;
            }
        }

        public GameContainer Container
        {
            get
            {
                return container;
            }
        }

        private bool isMouseVisible;
        public bool IsMouseVisible
        {
            get
            {
                return isMouseVisible;
            }
            set
            {
                isMouseVisible = value;
                SDL.SDL_ShowCursor(isMouseVisible ? 1 : 0);
            }
        }

        /// <summary>
        /// Returns the container's device, not the graphicsDevice field set by
        /// CreateGraphicsDevice.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                return container.GraphicsDevice;
            }
        }

        #endregion

        public GameWindow Window
        {
            get
            {
                return window;
            }
        }

        /// <summary>
        /// ProcessEvents reads this flag to decide whether to show the no-audio warning.
        /// </summary>
        internal static bool NoAudioHardware { get; set; }
        public bool StartMainLoopBeforeInit => false;

        #region Fields
        private GameContainer container;
        private GameWindow window;
        /// <summary>
        /// Saved by CommitResolutionChange only while Windowed. Used to restore the window's size
        /// and position when leaving other states.
        /// </summary>
        private int windowedWidth;
        private int windowedHeight;
        private double windowedX;
        private double windowedY;

        /// <summary>
        /// Set by resize events and cleared by CheckResolutionChanged.
        /// </summary>
        private bool resized;
        /// <summary>
        /// The size recorded at the end of the last CommitResolutionChange. A resize is reported
        /// only when the live size differs from it.
        /// </summary>
        private int expectedWidth, expectedHeight;
        private bool hasFocus;
        /// <summary>
        /// When true, focus changes leave the fullscreen state alone.
        /// </summary>
        private bool osxUseSpaces;

        private FNAEvent keyEvent;
        
        private bool vsync;
        private VSyncStyle vsyncStyle;

        /// <summary>
        /// The device from CreateGraphicsDevice; it is null until first needed.
        /// </summary>
        private GraphicsDevice graphicsDevice;

        /// <summary>
        /// Set by Close and acted on by ProcessEvents.
        /// </summary>
        private bool quit;
        private bool noAudioHardwareWarningShown;

        private bool disposed;
        #endregion
    }
}
