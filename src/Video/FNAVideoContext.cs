/*
 * Tracks the players that are currently playing and drives their per-frame Update. Players add and
 * remove themselves through Add and Remove when they start and stop, and Add ignores a player that
 * is already listed. Dispose stops every tracked player and then disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivizo.Video
{
    /// <summary>
    /// FNA-specific context for video which keeps the playing videos updated
    /// </summary>
    internal class FNAVideoContext : IVideoContextProvider, IDisposable
    {
        VideoContext parent;
        List<FNAVideoPlayer> videos;
        bool disposed;

        public FNAVideoContext(VideoContext parent)
        {
            this.parent = parent;
            this.videos = new List<FNAVideoPlayer>();
        }
        

        public void Update()
        {
            // Walks backwards because a player's Update can call Stop, which removes that player
            // from videos during the loop.
            for (int i = (videos.Count - 1); i >= 0; i--)
            {
                videos[i].Update();
            }
        }

        public void Add(FNAVideoPlayer video)
        {
            if (!videos.Contains(video))
            {
                videos.Add(video);
            }
        }

        public void Remove(FNAVideoPlayer video)
        {
            videos.Remove(video);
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
                // Stop and dispose all videos
                var all = videos.ToList();
                // Works on a copy because each Stop removes the player from videos; failures are
                // swallowed so that one player cannot keep the rest from being stopped or
                // disposed.
                for (int i = 0; i < all.Count; i++)
                {
                    try { all[i].Stop(); }
                    catch { }
                }

                for (int i = 0; i < all.Count; i++)
                {
                    try { all[i].Dispose(); }
                    catch { }
                }
            }

            disposed = true;
        }

        ~FNAVideoContext()
        {
            // Passes false, so the finalizer leaves the players untouched.
            Dispose(false);
        }
    }
}
