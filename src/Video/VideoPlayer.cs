using System;

namespace Brivizo.Video
{
    /// <summary>
    /// Front end over an IVideoPlayerProvider. Owns one batch for the video and one for the
    /// background of DrawCentered.
    /// </summary>
    public class VideoPlayer : IDisposable
    {
        #region Drawing Methods

        /// <summary>
        /// Draws the player's current frame to a specified spot
        /// </summary>
        /// <param name="pos">Where to draw</param>
        /// <param name="color">Color to tint the video</param>
        public void Draw(Vector2 pos, Color color)
        {
            // Draws at the video's own pixel size, with no scaling.
            Draw(new RectangleF(pos, new Size(Width, Height)), color);
        }

        /// <summary>
        /// Draws the player's current frame to a specified spot
        /// </summary>
        /// <param name="dest">Where to draw</param>
        /// <param name="color">Color to tint the video</param>
        public void Draw(RectangleF dest, Color color)
        {
            // Only draw if a video is loaded
            if (Texture != null)
            {
                // Begin and End must bracket the batch draw so the provider can set up and undo
                // its drawing state around it.
                provider.BeginDrawTexture(batch, dest, color);
                batch.Draw(Texture, dest, (HdrColors)color);
                provider.EndDrawTexture(batch);
            }
        }

        /// <summary>
        /// Draws the player's current frame centered to a specified rectangle
        /// </summary>
        /// <param name="rect">The center rectangle</param>
        /// <param name="color">Color to tint the video</param>
        /// <param name="backgroundColor">Background color</param>
        public void DrawCentered(RectangleF rect, Color color, Color backgroundColor)
        {
            #region Background Color
            // The batch is begun and ended even when the background is fully transparent and
            // nothing is drawn.
            rectBatch.Begin();
            if (backgroundColor.A > 0)
            {
                rectBatch.DrawRectangle(rect, backgroundColor);
            }
            rectBatch.End();
            #endregion

            #region Video
            //Calculate aspect ratio
            double width = rect.Width;
            // Fits the video inside rect and keeps its aspect ratio. A 1280x720 video in 800x600
            // becomes 800x450. In 800x300 the height is capped at 300, so the width becomes about
            // 533.3.
            double height = ((double)Height / (double)Width) * width;
            if (height > rect.Height)
            {
                height = rect.Height;
                width = ((double)Width / (double)Height) * height;
            }

            // Center rectangle
            RectangleF goodRect = new RectangleF(
                rect.Left + Calc.Center(rect.Width, width, CenterOptions.X),
                rect.Top + Calc.Center(rect.Height, height, CenterOptions.Y),
                width,
                height
            );

            // Draw the video, only if a video is loaded
            if (Texture != null)
            {
                provider.BeginDrawTexture(batch, goodRect, color);
                batch.Draw(Texture, goodRect, (HdrColors)color);
                provider.EndDrawTexture(batch);
            }
            #endregion
        }
        #endregion

        #region Internal Members

        internal IVideoPlayerProvider Provider
        {
            get { return provider; }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// The context that the video will use
        /// </summary>
        public VideoContext Context
        {
            get { return context; }
        }

        /// <summary>
        /// The GraphicsDevice that the video will use
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            // Taken from the context, so every player in one context uses the same device.
            get { return context.GraphicsDevice; }
        }

        /// <summary>
        /// The file that the player will attempt to play
        /// </summary>
        public string Location
        {
            get { return location; }
        }

        // The current state of the player
        public VideoState State
        {
            get { return provider.State; }
        }

        /// <summary>
        /// The width of the video
        /// </summary>
        public int Width
        {
            get { return provider.Width; }
        }

        /// <summary>
        /// The height of the video
        /// </summary>
        public int Height
        {
            get { return provider.Height; }
        }

        /// <summary>
        /// Relative volume from 0 to 1
        /// </summary>
        public double Volume
        {
            get
            {
                return provider.Volume;
            }

            set
            {
                // Passed to the provider as given. This class does no clamping.
                provider.Volume = value;
            }
        }
        #endregion

        #region Protected Members

        // The current video frame
        protected Texture Texture
        {
            get { return provider.Texture; }
        }

        #endregion

        #region Private Members

        // Internal VideoContext
        private VideoContext context;

        // Internal IVideoPlayerProvider
        private IVideoPlayerProvider provider;

        // Internal SpriteBatch for a video to be drawn to
        private SpriteBatch batch;

        // SpriteBatch for DrawCentered
        private SpriteBatch rectBatch;

        // File location
        private string location;

        // To detect redundant calls
        private bool disposed;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Creates a new VideoPlayer
        /// </summary>
        /// <param name="context">The context to use</param>
        /// <param name="location">The video file to use (without format extension)</param>
        public VideoPlayer(VideoContext context, string location)
        {
            // Check to see if Context is empty
            if (context == null) throw new ArgumentNullException("Video context cannot be null");

            // Defaults
            this.context = context;
            // Stored without a format extension. The provider may also supply its own batch;
            // otherwise a plain SpriteBatch is created.
            this.location = location;

            // Create backend player
            provider = new FNAVideoPlayer(this);

            // Create batch
            batch = provider.CreateBatch() ?? new SpriteBatch(this.GraphicsDevice);

            // Create SpriteBatch for color rectangles
            rectBatch = new SpriteBatch(this.GraphicsDevice);
        }

        /// <summary>
        /// This destructor will run only if the Dispose method does not get called.
        /// </summary>
        ~VideoPlayer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes any resources associated with the context
        /// because we have access to managed object dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected Disposable pattern to elimate code duplication
        /// </summary>
        /// <param name="disposing">
        /// True: safe to free managed resources
        /// False: called from destructor, free only unmanaged memory
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                // The provider and both batches are only released on an explicit Dispose. The
                // finalizer path frees nothing.
                provider.Dispose(); // Dispose Provider
                batch.Dispose(); // Dispose Batch
                rectBatch.Dispose(); // Dispose rectBatch
            }

            // Set disposed regardless of disposing flag to prevent frivolous dispose calls
            disposed = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Plays any loaded videos
        /// </summary>
        public void Play()
        {
            provider.Play();
        }

        /// <summary>
        /// Stops any playing videos and resets them
        /// </summary>
        public void Stop()
        {
            provider.Stop();
        }

        #endregion
    }
}
