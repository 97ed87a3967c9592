/*
 * Simulates playback timing without audio: the inner Instance wraps a stopwatch that runs while
 * playing and resets on stop. Play and Stop keep the parent DummySound's manager in step by adding
 * and removing this instance. CheckEnded, polled by the provider, stops the instance once the
 * elapsed time reaches the duration.
 */
using System;
using Brivizo.Audio;

namespace Brivizo.FNAEXT
{
	/// <summary>
	/// A sound instance for the FNA backend which simulates the progress of a sound but only plays nothing.<br></br>
	/// Created for testing purposes.
	/// </summary>
	class DummySoundInstance : ISoundInstance, IFNAInstance
	{
		private TimeSpan duration;
		private bool loops;
		private AudioState state;
		private Instance instance;
		DummySound parent;
		private double volume, pitch, pan;

		public DummySoundInstance(DummySound parent, double volume, double pitch, double pan, bool loops)
		{
			this.loops = loops;
			this.volume = volume;
			this.pitch = pitch;
			this.pan = pan;
			duration = parent.Duration;
			instance = new Instance(duration, this.loops);
			this.parent = parent;
		}

		public void Play()
		{
			if (state == AudioState.Playing)
				return;
			// Calling Play from Paused resets the stopwatch first, so timing restarts from zero
			// rather than resuming.
			instance.Stop();
			instance.Play();
			parent.Manager.AddInstance(this);
			state = AudioState.Playing;
		}

		/// <summary>
		/// Stops the sound
		/// </summary>
		public void Stop()
		{
			if (state == AudioState.Stopped)
				return;

			// Removing from the manager here is what lets AudioManager.AddInstance's overflow
			// loop, which stops the oldest instance, shrink its list and finish.
			parent.Manager.RemoveInstance(this);
			state = AudioState.Stopped;
			if (instance != null)
				instance.Stop();
		}

		public void Pause()
		{
			if (state == AudioState.Stopped || state == AudioState.Paused)
				return;
			if (instance != null)
			{
				instance.Pause();
				state = AudioState.Paused;
			}
		}

		public void Resume()
		{
			if (state == AudioState.Playing || state == AudioState.Stopped)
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
				var ended = instance.Ended;
				// Looping instances never report Ended, so they stop only when stopped explicitly.
				if (state != AudioState.Stopped && ended)
					Stop();
			}
			else if (state != AudioState.Stopped)
				Stop();
		}

		public double Volume
		{
			get
			{
				return volume;
			}
			set
			{
				volume = value;
			}
		}

		public AudioState State
		{
			get
			{
				return state;
			}
		}

		public bool Loops
		{
			get
			{
				return loops;
			}
		}

		private class Instance
		{
			private TimeSpan duration;
			private System.Diagnostics.Stopwatch time;
			private bool loops;

			public Instance(TimeSpan duration, bool loops)
			{
				this.duration = duration;
				this.loops = loops;
				time = new System.Diagnostics.Stopwatch();
			}

			public void Play()
			{
				time.Start();
			}

			public void Resume()
			{
				time.Start();
			}

			public void Stop()
			{
				time.Reset();
			}

			public void Pause()
			{
				time.Stop();
			}

			/// <summary>
			/// With a 2 s duration and no looping, Ended becomes true after 2 s of accumulated play
			/// time; paused time is not counted because the stopwatch is stopped.
			/// </summary>
			public bool Ended { get { return time.Elapsed >= duration && !loops; } }

			public bool Loops { get { return loops; } }
		}
	}
}
