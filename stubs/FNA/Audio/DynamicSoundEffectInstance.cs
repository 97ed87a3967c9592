// Stand-in for FNA (Microsoft.Xna.Framework.Audio): only the members the Brivizo framework calls.
// There is no audio device: queued buffers are kept and played out against the clock.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// A voice fed with PCM buffers by its owner. While playing, FrameworkDispatcher.Update raises
    /// BufferNeeded until three buffers are queued; a played buffer leaves the queue. When the
    /// queue runs dry the voice keeps Playing (in silence) until it is stopped.
    /// </summary>
    public sealed class DynamicSoundEffectInstance : SoundEffectInstance
    {
        private const int MinimumBufferCheck = 3;

        private readonly int channels;
        private readonly Queue<QueuedBuffer> queue = new Queue<QueuedBuffer>();
        private double headPlayed;

        /// <summary>
        /// A voice for PCM at this sample rate and channel count.
        /// </summary>
        public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels)
            : base(sampleRate)
        {
            this.channels = (int)channels;
        }

        /// <summary>
        /// Raised (from FrameworkDispatcher.Update and Play) while fewer than three buffers are queued.
        /// </summary>
        public event EventHandler<EventArgs> BufferNeeded;

        /// <summary>
        /// Buffers queued and not yet played out.
        /// </summary>
        public int PendingBufferCount
        {
            get
            {
                Advance();
                return queue.Count;
            }
        }

        /// <summary>
        /// Queues a copy of count bytes of 16-bit signed PCM.
        /// </summary>
        public void SubmitBuffer(byte[] buffer, int offset, int count)
        {
            byte[] pcm = new byte[count];
            Array.Copy(buffer, offset, pcm, 0, count);
            Advance();
            queue.Enqueue(new QueuedBuffer(pcm, count / (2 * channels)));
        }

        /// <summary>
        /// Queues a copy of count 32-bit float samples.
        /// </summary>
        public void SubmitFloatBufferEXT(float[] buffer, int offset, int count)
        {
            float[] pcm = new float[count];
            Array.Copy(buffer, offset, pcm, 0, count);
            Advance();
            queue.Enqueue(new QueuedBuffer(pcm, count / channels));
        }

        /// <summary>
        /// Starts (or resumes) playing the queue and asks for buffers if fewer than three are queued.
        /// </summary>
        public override void Play()
        {
            base.Play();
            FrameworkDispatcher.Add(this);
            Update();
        }

        /// <summary>
        /// Raises BufferNeeded once for each buffer missing up to three, while playing.
        /// </summary>
        internal void Update()
        {
            if (State != SoundState.Playing)
            {
                return;
            }
            for (int i = MinimumBufferCheck - PendingBufferCount; i > 0 && BufferNeeded != null; i -= 1)
            {
                BufferNeeded(this, EventArgs.Empty);
            }
        }

        private protected override bool Consume(double frames)
        {
            while (frames > 0 && queue.Count > 0)
            {
                double left = queue.Peek().Frames - headPlayed;
                if (frames < left)
                {
                    headPlayed += frames;
                    frames = 0;
                }
                else
                {
                    frames -= left;
                    headPlayed = 0;
                    queue.Dequeue();
                }
            }
            return queue.Count > 0 || !stopAfterPlayout;
        }

        private protected override void SetStopped()
        {
            base.SetStopped();
            queue.Clear();
            headPlayed = 0;
            FrameworkDispatcher.Remove(this);
        }

        /// <summary>
        /// A submitted buffer: its PCM copy and its length in sample frames.
        /// </summary>
        private sealed class QueuedBuffer
        {
            public readonly Array Pcm;
            public readonly int Frames;

            public QueuedBuffer(Array pcm, int frames)
            {
                Pcm = pcm;
                Frames = frames;
            }
        }
    }
}
