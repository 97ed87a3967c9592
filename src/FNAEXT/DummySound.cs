/*
 * Buffered sound that only keeps its duration and manager; Play creates a DummySoundInstance that
 * times that duration with a stopwatch instead of producing audio.
 */
using System;
using Brivizo.Audio;

namespace Brivizo.FNAEXT
{
	/// <summary>
	/// An FNA audio buffer that never plays.<br></br>
	/// For testing purposes.
	/// </summary>
	class DummySound : IBufferedSound
	{
		private IAudioManager manager;
		private TimeSpan duration;
		private bool disposed = false;

		public DummySound(TimeSpan duration)
		{
			this.duration = duration;
		}

		/// <summary>
		/// A manager must already be attached, because starting the new instance registers it
		/// through Manager before it is returned.
		/// </summary>
		public ISoundInstance Play(double volume, double pitch = 1.0, double pan = 0.0, bool loop = false)
		{
			var sound = new DummySoundInstance(this, volume, pitch, pan, loop);
			sound.Play();
			return sound;
		}


		public void AttachToManager(IAudioManager manager)
		{
			this.manager = manager;
		}

		public TimeSpan Duration { get { return duration; } }

		public IAudioManager Manager { get { return manager; } }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;
			disposed = true;
		}

		~DummySound()
		{
			Dispose(false);
		}
	}
}
