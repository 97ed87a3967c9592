// Stand-in for FNA (Microsoft.Xna.Framework.Audio): only the members the Brivizo framework calls.
// There is no audio device: a voice plays against the clock, so its state changes when its
// sound would have ended on real hardware.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// One voice of a SoundEffect. The play position advances with real time, scaled by Pitch
    /// (in octaves), and is brought up to date whenever State is read.
    /// </summary>
    public class SoundEffectInstance : IDisposable
    {
        private readonly SoundEffect parent;
        private readonly int sampleRate;
        private readonly Stopwatch clock = new Stopwatch();
        private SoundState state = SoundState.Stopped;
        private double position;
        private float pitch;

        /// <summary>
        /// Set by Stop(false): the voice ends at the end of what it has, without looping.
        /// </summary>
        private protected bool stopAfterPlayout;

        internal SoundEffectInstance(SoundEffect parent)
            : this(parent.SampleRate)
        {
            this.parent = parent;
        }

        private protected SoundEffectInstance(int sampleRate)
        {
            this.sampleRate = sampleRate;
            Volume = 1f;
        }

        /// <summary>
        /// Volume, 0 to 1.
        /// </summary>
        public float Volume { get; set; }

        /// <summary>
        /// Pan, -1 (left) to 1 (right).
        /// </summary>
        public float Pan { get; set; }

        /// <summary>
        /// Pitch in octaves, -1 to 1: 1 plays twice as fast, -1 half as fast.
        /// </summary>
        public float Pitch
        {
            get { return pitch; }
            set
            {
                Advance();
                pitch = value;
            }
        }

        /// <summary>
        /// Whether the sound starts over when it reaches its end.
        /// </summary>
        public bool IsLooped { get; set; }

        /// <summary>
        /// Whether Dispose was called.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Playing, Paused or Stopped (a sound that is not looped stops at its end).
        /// </summary>
        public SoundState State
        {
            get
            {
                Advance();
                return state;
            }
        }

        /// <summary>
        /// Starts playing from the beginning, or resumes a paused voice.
        /// </summary>
        public virtual void Play()
        {
            if (State == SoundState.Playing)
            {
                return;
            }
            if (state == SoundState.Paused)
            {
                Resume();
                return;
            }
            stopAfterPlayout = false;
            position = 0;
            state = SoundState.Playing;
            clock.Restart();
        }

        /// <summary>
        /// Holds the play position.
        /// </summary>
        public void Pause()
        {
            if (State == SoundState.Playing)
            {
                clock.Reset();
                state = SoundState.Paused;
            }
        }

        /// <summary>
        /// Goes on from the held play position.
        /// </summary>
        public void Resume()
        {
            if (state == SoundState.Paused)
            {
                state = SoundState.Playing;
                clock.Restart();
            }
        }

        /// <summary>
        /// Stops at once.
        /// </summary>
        public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Stops at once, or (immediate false) lets the voice play out what it has without looping.
        /// </summary>
        public void Stop(bool immediate)
        {
            if (immediate)
            {
                SetStopped();
            }
            else
            {
                stopAfterPlayout = true;
            }
        }

        /// <summary>
        /// Stops the voice and marks it disposed.
        /// </summary>
        public void Dispose()
        {
            Stop(true);
            IsDisposed = true;
        }

        /// <summary>
        /// Moves the play position on by the time passed since the last call.
        /// </summary>
        internal void Advance()
        {
            if (state != SoundState.Playing)
            {
                return;
            }
            double frames = clock.Elapsed.TotalSeconds * sampleRate * Math.Pow(2.0, pitch);
            clock.Restart();
            if (!Consume(frames))
            {
                SetStopped();
            }
        }

        /// <summary>
        /// Plays the given number of sample frames; false once there is nothing left to play.
        /// </summary>
        private protected virtual bool Consume(double frames)
        {
            position += frames;
            long length = parent.Frames;
            if (position < length)
            {
                return true;
            }
            if (IsLooped && !stopAfterPlayout && length > 0)
            {
                position %= length;
                return true;
            }
            return false;
        }

        private protected virtual void SetStopped()
        {
            state = SoundState.Stopped;
            clock.Reset();
            position = 0;
        }
    }
}
