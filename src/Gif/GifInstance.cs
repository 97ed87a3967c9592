/*
 * Plays an AnimatedGif's frames over time through the states Stopped, Playing, Paused and Ended,
 * driven by a clock function that is Platform.Time unless one is supplied. Play, Pause and Stop
 * change state. Update, called repeatedly while playing, turns elapsed clock time into the frame
 * index that Frame and Canvas read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivizo.Gif
{
    public class GifInstance
    {
        private TimeSpan frameTime;
        private TimeSpan lastTime;
        private int frameIndex;
        private Func<TimeSpan> time;

        public GifInstance(AnimatedGif gif, Func<TimeSpan> time = null)
        {
            this.Parent = gif;
            this.State = GifState.Stopped;
            this.time = time ?? PlatformTime;
        }

        private TimeSpan PlatformTime()
        {
            return Platform.Time;
        }

        public void Play()
        {
            if (State == GifState.Playing)
                return;
            // Resuming from Paused keeps the frame and its elapsed time; any other state restarts
            // at frame 0. Resetting lastTime keeps the paused gap out of the next Update.
            if (State != GifState.Paused)
            {
                frameIndex = 0;
                frameTime = TimeSpan.Zero;
            }
            lastTime = time();
            State = GifState.Playing;
        }

        public void Pause()
        {
            if (State != GifState.Playing)
                return;
            State = GifState.Paused;
        }

        public void Stop()
        {
            if (State == GifState.Stopped)
                return;
            frameIndex = 0;
            lastTime = frameTime = TimeSpan.Zero;
            State = GifState.Stopped;
        }

        public void Update()
        {
            if (State != GifState.Playing || Parent.Duration == TimeSpan.Zero)
                return;
            var now = time();
            var delta = now - lastTime;
            // A non-looping animation whose whole duration has passed since the last update jumps
            // straight to its last frame and ends.
            if (delta >= Parent.Duration && !Parent.Loops)
            {
                frameIndex = Math.Max(0, Parent.Frames.Count - 1);
                State = GifState.Ended;
                return;
            }

            delta = delta.Mod(Parent.Duration);

            frameTime += delta;
            // Each pass spends the current frame's duration and moves on, so Frame then reads the
            // next frame's length. For example, 100 ms frames with 250 ms accumulated advance two
            // frames and keep 50 ms.
            while (frameTime >= Frame.Duration)
            {
                frameTime -= Frame.Duration;
                frameIndex++;
                if (frameIndex >= Parent.Frames.Count)
                {
                    if (Parent.Loops)
                    {
                        frameIndex %= Parent.Frames.Count;
                    } else
                    {
                        State = GifState.Ended;
                        frameIndex = Math.Max(0, Parent.Frames.Count - 1);
                        break;
                    }
                }
            }
            lastTime = now;
        }

        /// <summary>
        /// Update runs only as the sequence is enumerated; a looping animation never reaches Ended,
        /// so the sequence does not finish on its own.
        /// </summary>
        public IEnumerable<int> CoUpdate()
        {
            while (State != GifState.Ended)
            {
                Update();
                yield return frameIndex;
            }
        }

        public GifState State { get; protected set; }
        public AnimatedGif Parent { get; protected set; }
        /// <summary>
        /// The setter does not check the range; Frame and Canvas index Parent.Frames with the value
        /// directly.
        /// </summary>
        public int FrameIndex {
            get { return frameIndex; }
            set { frameIndex = value; }
        }
        public TimeSpan FrameTime {
            get { return frameTime; }
            set { frameTime = value; }
        }
        public GifFrame Frame {
            get { return Parent.Frames[FrameIndex]; }
        }
        public Canvas Canvas {
            get { return Parent.Frames[FrameIndex].Image; }
        }
    }
}
