/*
 * Wraps a TheoraPlayer for one VideoPlayer, opening the parent's location when constructed. Play
 * and Stop change state and register or unregister the player with the FNA video context. While
 * registered, the context's Update calls this Update each frame, which reapplies volume times the
 * context's MasterVolume and stops once playback has ended. Drawing comes in pairs:
 * BeginDrawTexture begins the batch with the video effect, and EndDrawTexture ends it.
 */
using System;

namespace Brivizo.Video
{
    /// <summary>
    /// Provides FNA-specific implementation for video playing
    /// </summary>
    internal class FNAVideoPlayer : IVideoPlayerProvider, IDisposable
    {
        VideoPlayer parent;
        TheoraPlayer player;
        VideoState state;
        bool disposed;
        double volume = 1d;

        #region Public Properties

        public VideoContext Context { get { return parent.Context; } }
        /// <summary>
        /// Casts the context's provider, so it throws if that provider is not an FNAVideoContext.
        /// </summary>
        public FNAVideoContext FNAContext { get { return (FNAVideoContext)parent.Context.Provider; } }
        public int Width { get { return player.Width; } }
        public int Height { get { return player.Height; } }
        public double Volume { get { return volume; } set { volume = value; } }
        public VideoState State { get { return state; } }
        public Texture Texture { get { return player.GetTexture(); } }
        public GraphicsDevice GraphicsDevice { get { return parent.Context.GraphicsDevice; } }
        #endregion

        public FNAVideoPlayer(VideoPlayer parent)
        {
            this.parent = parent;
            player = new TheoraPlayer(GraphicsDevice);
            player.Open(parent.Location);
        }

        public void Play()
        {
            if (state != VideoState.Playing)
            {
                // Volume is applied before playback starts, so the first frames already use the
                // combined level.
                player.Volume = volume * parent.Context.MasterVolume;
                player.UpdateVolume();
                player.Play();
                state = VideoState.Playing;
                FNAContext.Add(this);
            }
        }

        public void Stop()
        {
            if (state != VideoState.Stopped)
            {
                player.Stop();
                state = VideoState.Stopped;
                FNAContext.Remove(this);
            }
        }

        public void Update()
        {
            if (state != VideoState.Playing) return;
            if (player.Ended)
            {
                Stop();
                return;
            }

            // Reapplied on each update so that changes to Volume or to MasterVolume take effect
            // during playback.
            player.Volume = volume * parent.Context.MasterVolume;
            player.UpdateVolume();
        }

        public SpriteBatch CreateBatch()
        {
            return null;
        }

        public void BeginDrawTexture(SpriteBatch batch, RectangleF rect, Color color)
        {
            batch.Begin(BatchSortMode.None, TextureFilter.Linear, TextureWrap.Repeat, this.GraphicsDevice.BuiltinAssets.VideoEffect);
            player.BeginDrawTexture(batch, rect, color);
        }

        public void EndDrawTexture(SpriteBatch batch)
        {
            batch.End();
            // Ending is also checked after each draw, so a finished video stops here as well as in
            // Update.
            if (player.Ended) Stop();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                // Only the TheoraPlayer is released; removal from the context happens in Stop,
                // which the context's Dispose calls before this.
                player.Dispose();
            }

            disposed = true;
        }

        ~FNAVideoPlayer()
        {
            Dispose(false);
        }
    }
}
