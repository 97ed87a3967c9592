/*
 * Stands in for a streamed sound without producing any audio: playback is a Stopwatch measured
 * against the Ogg Vorbis duration of a file or of in-memory data. That duration is read at
 * construction and again on every Play, by opening the stream through Vorbisfile, asking for its
 * total time and closing it. Play stops any current run, resets the timer, registers with the
 * attached manager and marks the sound Playing. CheckEnded, polled by the manager, stops a sound
 * that does not loop once its elapsed time reaches the duration. Volume and LoopTo are only
 * stored.
 */
using Brivizo.Audio;
using System;
using System.Diagnostics;
using System.IO;

namespace Brivizo.FNAEXT
{
    /// <summary>
    /// A dummy streamed sound, mostly used for testing purposes.
    /// </summary>
    class DummyStreamedSound : IStreamedSound, IFNAInstance
    {
        private IAudioManager manager;
        private AudioState state = AudioState.Uninitialized;
        private string file;
        private TimeSpan loopTo;
        private BinaryData data;
        private double volume = 1f;
        private TimeSpan duration;
        private Stopwatch timer;
        private bool isLooped;
        public DummyStreamedSound(string file)
        {
            // Only the path constructor checks that its source exists; the BinaryData constructor
            // accepts its data as given.
            if (!File.Exists(file))
                throw new FileNotFoundException(String.Format("Streamed audio file {0} not found.", file));

            this.file = file;
            this.duration = GetDuration(file);
            timer = new Stopwatch();
        }

        public DummyStreamedSound(BinaryData data)
        {
            this.data = data;
            this.duration = GetDuration(data);
            timer = new Stopwatch();
        }

        private TimeSpan GetDuration(string file)
        {
            IntPtr musicHandle;
            Vorbisfile.ov_fopen(file, out musicHandle);
            // Link index 0 asks for the length of the first logical bitstream, in seconds.
            TimeSpan duration = TimeSpan.FromSeconds(Vorbisfile.ov_time_total(musicHandle, 0));
            if (musicHandle != IntPtr.Zero)
                Vorbisfile.ov_clear(ref musicHandle);
            return duration;
        }
        private TimeSpan GetDuration(BinaryData data)
        {
            IntPtr musicHandle = FNAAudio.OpenVorbisStream(data);
            TimeSpan duration = TimeSpan.FromSeconds(Vorbisfile.ov_time_total(musicHandle, 0));
            if (musicHandle != IntPtr.Zero)
                Vorbisfile.ov_clear(ref musicHandle);
            return duration;
        }

        public void CheckEnded()
        {
            // A looped sound never ends here; it runs until Stop is called.
            if (isLooped)
                return;
            // The Uninitialized check keeps a sound that was never played from being stopped and
            // removed from the manager.
            if (state != AudioState.Uninitialized && timer.Elapsed >= duration)
                Stop();
        }

        void CreateStream(bool loop)
        {
            timer.Reset();
            // The duration is read again from whichever source the sound was built from.
            if (this.StreamFromFile)
                duration = GetDuration(file);
            else
                duration = GetDuration(data);
            isLooped = loop;
            // Volume has no effect on any output and is only stored.
            this.Volume = volume;
        }

        public void Play(double volume, bool loop = false)
        {
            // Stopping first unregisters and resets any earlier run, so replaying does not leave
            // stale timing behind.
            Stop();
            this.volume = volume;
            CreateStream(loop);
            timer.Start();
            // This needs an attached manager, so AttachToManager must come before Play.
            Manager.AddInstance(this);
            state = AudioState.Playing;
        }

        public void AttachToManager(IAudioManager manager)
        {
            this.manager = manager;
        }

        public TimeSpan Duration { get => duration; }
        public IAudioManager Manager { get => manager; }

        #region IDisposable Support
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            this.disposed = true;
        }

        ~DummyStreamedSound()
        {
            Dispose(false);
        }
        #endregion
        public void Play()
        {
            // Plays at full volume without looping.
            Play(1f);
        }

        public void Stop()
        {
            if (state == AudioState.Uninitialized)
                return;
            // This runs for a sound that is already stopped too, so the manager gets
            // RemoveInstance again.
            Manager.RemoveInstance(this);
            state = AudioState.Stopped;
            timer.Reset();
        }

        public void Pause()
        {
            if (state == AudioState.Uninitialized || state == AudioState.Paused)
                return;
            // Stopwatch.Stop keeps the elapsed time and Start continues from it, so a paused span
            // does not count toward the duration.
            timer.Stop();
            state = AudioState.Paused;
        }

        public void Resume()
        {
            if (state == AudioState.Playing || state == AudioState.Uninitialized)
                return;
            timer.Start();
            state = AudioState.Playing;
        }

        public double Volume {
            get { return volume; }
            set
            {
                volume = value;
            }
        }
        public AudioState State { get { return state; } }
        public TimeSpan LoopTo { get { return loopTo; } set { loopTo = value; } }
        /// <summary>
        /// Data is null only when the path constructor was used.
        /// </summary>
        internal bool StreamFromFile { get { return this.data == null; } }
        public bool Loops { get { return isLooped; } }
    }
}
