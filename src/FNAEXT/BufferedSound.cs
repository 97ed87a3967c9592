/*
 * Wraps an FNA SoundEffect so that each Play call creates a separate BufferedSoundInstance, starts
 * it at once and hands it back to the caller. The instance registers itself through the Manager
 * property when it starts, so AttachToManager has to be called before Play. Only an explicit
 * Dispose releases the SoundEffect; the finalizer path just marks the object as disposed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Brivizo.Audio;

namespace Brivizo.FNAEXT
{
    class BufferedSound : IBufferedSound
    {
        private SoundEffect sound;
        private IAudioManager manager;
        public BufferedSound(SoundEffect sound)
        {
            this.sound = sound;
        }

        public ISoundInstance Play(double volume, double pitch = 1, double pan = 0, bool loop = false)
        {
            BufferedSoundInstance instance = new BufferedSoundInstance(this, volume, pitch, pan, loop);
            instance.Play();
            return instance;
        }

        public void AttachToManager(IAudioManager manager)
        {
            this.manager = manager;
        }
        
        public TimeSpan Duration { get => sound.Duration; }
        public IAudioManager Manager { get => manager; }

        internal SoundEffect Sound { get => sound; }

        public static double PitchToFNA(double pitch)
        {
            // Turns a frequency ratio into octaves for FNA: 2 gives 1, 0.5 gives -1 and 1 gives 0.
            // A pitch of 0 yields negative infinity and a negative pitch yields NaN.
            return Math.Log(pitch, 2);
        }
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
            if (disposing)
            {
                // The IsDisposed check keeps a SoundEffect that was disposed elsewhere from being
                // disposed a second time.
                if (sound != null && !sound.IsDisposed)
                    sound.Dispose();
            }
            this.disposed = true;
        }

        ~BufferedSound()
        {
            Dispose(false);
        }
        #endregion
    }
}
