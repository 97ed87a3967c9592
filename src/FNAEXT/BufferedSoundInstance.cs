/*
 * Tracks one playback of a BufferedSound, keeping its own volume, pitch, pan and loop settings
 * along with an FNA SoundEffectInstance that is created on demand. Play builds the FNA instance if
 * there is none, starts it and registers this object with the parent's manager. Stop unregisters
 * it and disposes the FNA instance, so a later Play builds a fresh one. The manager polls
 * CheckEnded, which turns a finished FNA sound into a Stop. Pause and Resume only change state
 * while an FNA instance exists.
 */
using Brivizo.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Brivizo.FNAEXT
{
    internal class BufferedSoundInstance : ISoundInstance, IFNAInstance
    {
        private SoundEffectInstance instance;
        private BufferedSound parent;
        private double volume;
        private double pitch;
        private double pan;
        private bool loops;
        private AudioState state;

        public BufferedSoundInstance(BufferedSound parent, double volume, double pitch, double pan, bool loops)
        {
            this.volume = volume;
            this.pitch = pitch;
            this.pan = pan;
            this.loops = loops;
            this.parent = parent;
        }

        void CreateInstance()
        {
            if (instance != null)
            {
                instance.Stop();
                instance.Dispose();
            }
            instance = parent.Sound.CreateInstance();
            // The stored pitch is a frequency ratio, so it is converted to octaves before FNA sees
            // it.
            instance.Pitch = (float)BufferedSound.PitchToFNA(pitch);
            instance.Pan = (float)pan;
            instance.IsLooped = loops;
            // This goes through the property, not the field, so the combined and clamped volume is
            // applied now that the instance exists.
            this.Volume = volume;
        }

        public void Play()
        {
            // Without this guard a second Play would register the same object with the manager
            // twice.
            if (state == AudioState.Playing)
                return;
            if (instance == null)
            {
                this.CreateInstance();
            }
            instance.Play();
            parent.Manager.AddInstance(this);
            state = AudioState.Playing;
        }
        public void Stop()
        {
            if (state == AudioState.Uninitialized)
                return;
            parent.Manager.RemoveInstance(this);
                state = AudioState.Stopped;
            if (instance != null)
            {
                instance.Stop();
                instance.Dispose();
                instance = null;
            }
        }
        public void Pause()
        {
            if (state == AudioState.Uninitialized || state == AudioState.Paused)
                return;
            if (instance != null)
            {
                instance.Pause();
                state = AudioState.Paused;
            }
        }
        
        public void Resume()
        {
            if (state == AudioState.Playing || state == AudioState.Uninitialized)
                return;
            if (instance != null)
            {
                instance.Resume();
                state = AudioState.Playing;
            }
        }

        public void CheckEnded()
        {
            if (instance != null)
            {
                SoundState fnastate = instance.State;
                // FNA reports Stopped once a non-looping sound has finished or the FNA instance
                // has been stopped directly; both cases are settled through Stop.
                if (state != AudioState.Uninitialized && fnastate == SoundState.Stopped)
                {
                    Stop();
                    return;
                }
            }
            else
            {
                // When there is no FNA instance but the state is set, Stop brings the manager
                // registration and the state back into line.
                if (state != AudioState.Uninitialized)
                    Stop();
            }
        }
        
        
        public double Volume { get => volume;
            set
            {
                this.volume = value;
                // The effective volume is the product of this instance's volume, the manager
                // volume and the context master volume, clamped to 0..1. For example, 0.8 × 0.5 ×
                // 2 = 0.8, and 2 × 1 × 1 becomes 1. Before an instance exists the value is only
                // stored, and CreateInstance applies it later.
                if (instance != null)
                    this.instance.Volume = Brivizo.Calc.Clamp((float)(volume * parent.Manager.Volume * parent.Manager.Context.MasterVolume), 0, 1);
            }
        }
        public AudioState State { get => state; }
        public bool Loops { get => loops;  }
    }
}
