/*
 * Plays Vorbis audio from a file or a BinaryData buffer through a VorbisStream, tracking its own
 * AudioState and registering with the attached audio manager while it plays. Play adds the
 * instance to the manager. Stop removes it and disposes the stream, so a Play after a Stop builds
 * a fresh stream. CheckEnded turns a drained, non-looping stream into a Stop. AttachToManager must
 * come before Play, Stop, or setting Volume while a stream exists, since these dereference
 * Manager.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Brivizo.Audio;

namespace Brivizo.FNAEXT
{
	internal class StreamedSound : IStreamedSound, IFNAInstance
	{
		private VorbisStream stream;
		private IAudioManager manager;
		private AudioState state;
		private string file;
		private double volume = 1.0;
		private TimeSpan loopTo;
		private BinaryData data;
		private bool disposed;

		/// <summary>
		/// Fails early when the file is missing; the stream itself is not opened until playback or
		/// Duration needs it.
		/// </summary>
		public StreamedSound(string file)
		{
			if (!File.Exists(file))
			{
				throw new FileNotFoundException(String.Format("Streamed audio file {0} not found.", file));
			}

			this.file = file;
		}

		public StreamedSound(BinaryData data)
		{
			this.data = data;
		}

		public void CheckEnded()
		{
			if (stream != null)
			{
				SoundState wantState = stream.State;
				// A playing, non-looping stream with no queued buffers has run out of data,
				// because VorbisStream submits nothing at the end of the file, so it counts as
				// stopped.
				if (wantState == SoundState.Playing && stream.Stream.PendingBufferCount == 0 && !stream.IsLooped)
				{
					// If we're finished, set VorbisState to Stopped
					wantState = SoundState.Stopped;
				}

				if (state != AudioState.Stopped && wantState == SoundState.Stopped)
				{
					// The audio stopped!
					Stop();
					return;
				}
			}
			else if (state != AudioState.Stopped)
			{
				// The audio stopped!
				Stop();
			}
		}

		private void CreateStream(bool loop)
		{
			// Create the new stream
			if (stream != null)
			{
				stream.Stop();
				stream.Dispose();
			}

			if (StreamFromFile)
			{
				stream = new VorbisStream(file);
			}
			else
			{
				stream = new VorbisStream(data);
			}

			stream.IsLooped = loop;
			stream.LoopPoint = loopTo;
			// Reassigning through the property pushes the scaled, clamped volume onto the new
			// stream.
			Volume = volume;

			// Actually play it
			stream.Prepare();
		}

		public void Play(double volume, bool loop = false)
		{
			// Stop disposes and nulls any stream left from earlier playback, so the null branch
			// below runs for it; only a stream created by Duration while stopped is reused.
			Stop();
			Volume = volume;
			if (stream == null)
			{
				CreateStream(loop);
			}
			// Set again because a stream built by Duration was created non-looping.
			stream.IsLooped = loop;
			stream.LoopPoint = LoopTo;
			stream.Play();
			Manager.AddInstance(this);
			state = AudioState.Playing;
		}

		public void AttachToManager(IAudioManager manager)
		{
			this.manager = manager;
		}

		public TimeSpan Duration
		{
			get
			{
				if (stream == null)
				{
					// Opens the stream just to read its length; it stays open and the next Play
					// reuses it.
					CreateStream(false);
				}
				return stream.Duration;
			}
		}

		public IAudioManager Manager
		{
			get { return manager; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				if (stream != null)
				{
					stream.Stop();
					stream.Dispose();
				}
			}

			disposed = true;
		}

		~StreamedSound()
		{
			Dispose(false);
		}

		public void Play()
		{
			Play(1.0, false);
		}

		public void Stop()
		{
			if (state == AudioState.Stopped)
			{
				return;
			}

			Manager.RemoveInstance(this);
			state = AudioState.Stopped;
			if (stream != null)
			{
				stream.Stop();
				stream.Dispose();
				stream = null;
			}
		}

		public void Pause()
		{
			if (state == AudioState.Stopped || state == AudioState.Paused)
			{
				return;
			}
			// With no stream the state stays as it was, so Pause does nothing.
			if (stream != null)
			{
				stream.Pause();
				state = AudioState.Paused;
			}
		}

		public void Resume()
		{
			if (state == AudioState.Playing || state == AudioState.Stopped)
			{
				return;
			}
			if (stream != null)
			{
				stream.Resume();
				state = AudioState.Playing;
			}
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
				if (stream != null)
				{
					// Example: volume 0.5, manager volume 0.8 and master volume 1.0 give 0.4; any
					// product above 1 is clamped to 1.
					stream.Volume = Calc.Clamp((float)(volume * Manager.Volume * Manager.Context.MasterVolume), 0f, 1f);
				}
			}
		}

		public AudioState State
		{
			get { return state; }
		}

		public TimeSpan LoopTo
		{
			get
			{
				return loopTo;
			}
			set
			{
				loopTo = value;
				if (stream != null)
				{
					stream.LoopPoint = value;
				}
			}
		}

		internal bool StreamFromFile
		{
			get { return data == null; }
		}

		public bool Loops { get { return stream != null && stream.IsLooped; } }
	}
}
