// Stand-in for FNA (Microsoft.Xna.Framework.Audio): only the members the Brivizo framework calls.
// There is no audio device: sounds keep their PCM and play against the clock.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// A sound held in memory as 16-bit signed little-endian PCM.
    /// </summary>
    public sealed class SoundEffect : IDisposable
    {
        private readonly byte[] pcm;
        internal readonly int SampleRate;
        internal readonly int Channels;

        /// <summary>
        /// Keeps the PCM (16-bit, interleaved by channel) at the given sample rate.
        /// </summary>
        public SoundEffect(byte[] buffer, int sampleRate, AudioChannels channels)
        {
            pcm = buffer;
            SampleRate = sampleRate;
            Channels = (int)channels;
        }

        /// <summary>
        /// Master volume of all sounds, 0 to 1.
        /// </summary>
        public static float MasterVolume { get; set; } = 1f;

        /// <summary>
        /// Number of sample frames in the sound.
        /// </summary>
        internal long Frames
        {
            get { return pcm.Length / (2 * Channels); }
        }

        /// <summary>
        /// Play length of the sound.
        /// </summary>
        public TimeSpan Duration
        {
            get { return TimeSpan.FromSeconds((double)Frames / SampleRate); }
        }

        /// <summary>
        /// Whether Dispose was called.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Makes a new, stopped voice of this sound.
        /// </summary>
        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(this);
        }

        /// <summary>
        /// Marks the sound disposed.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
