using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Audio;
using Brivizo.Audio;
using static Vorbisfile;

namespace Brivizo.FNAEXT
{
	internal class VorbisStream : IDisposable
	{
		public DynamicSoundEffectInstance Stream { get { return stream; } }
		public bool Stopped { get { return stream == null || stream.State == SoundState.Stopped; } }
		public SoundState State { get { return stream == null ? SoundState.Stopped : stream.State; } }
		public TimeSpan Duration { get; protected set; }
		public bool IsLooped = false;
		public TimeSpan LoopPoint = TimeSpan.Zero;
		public float Volume
		{
			get { return volume; }
			set
			{
				volume = value;
				if (stream != null)
				{
					stream.Volume = value;
				}
			}
		}
		/// <summary>
		/// Shared by every instance and pinned for the life of the process, so bufferPtr never
		/// moves. Decoding for one instance overwrites whatever another instance left here.
		/// </summary>
		private static byte[] vorbisBuffer = new byte[MAX_SAMPLES];
		private static GCHandle bufferHandle = GCHandle.Alloc(vorbisBuffer, GCHandleType.Pinned);
		private static IntPtr bufferPtr = bufferHandle.AddrOfPinnedObject();
		private DynamicSoundEffectInstance stream;
		private IntPtr vorbisFile;
		private int sampleRate;
		private int channels;
		private float volume;
		private const int MAX_SAMPLES = 192000;
		private bool disposed;

		public VorbisStream(string path)
		{
			IsLooped = false;
			LoopPoint = TimeSpan.Zero;
			ov_fopen(path, out vorbisFile);
			var info = ov_info(vorbisFile, 0);
			// Only the low 32 bits of the rate are kept, because the C long may be 64 bits wide.
			// For example, 44100 stays 44100.
			sampleRate = (int)(info.rate.ToInt64() & uint.MaxValue);
			channels = info.channels;
			Duration = TimeSpan.FromSeconds(ov_time_total(vorbisFile, 0));
		}

		public VorbisStream(BinaryData data)
		{
			IsLooped = false;
			LoopPoint = TimeSpan.Zero;
			vorbisFile = FNAAudio.OpenVorbisStream(data);
			var info = ov_info(vorbisFile, 0);
			sampleRate = (int)(info.rate.ToInt64() & uint.MaxValue);
			channels = info.channels;
			Duration = TimeSpan.FromSeconds(ov_time_total(vorbisFile, 0));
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
				Stop();
			}

			// Free unmanaged objects
			if (vorbisFile != IntPtr.Zero)
			{
				ov_clear(ref vorbisFile);
			}

			disposed = true;
		}

		~VorbisStream()
		{
			Dispose(false);
		}

		/// <summary>
		/// Builds the output stream starting from the current decode position. Stopping a stream
		/// that is still running also seeks the file back to 0.
		/// </summary>
		public void Prepare()
		{
			if (!Stopped)
			{
				Stop();
			}

			// Create the stream
			// This is kept separate from the constructor so that we
			//  can re-create it later if necessary.
			stream = new DynamicSoundEffectInstance(sampleRate, (AudioChannels)channels);
			(stream as SoundEffectInstance).Volume = volume;

			// Submit three buffers to get ahead in the queue
			stream.BufferNeeded += SubmitBuffer;
			SubmitBuffer(stream, EventArgs.Empty);
			SubmitBuffer(stream, EventArgs.Empty);
			// Three buffers are queued before Play so playback starts with data ahead. After that,
			// BufferNeeded requests each further buffer.
			SubmitBuffer(stream, EventArgs.Empty);
		}

		public void Play()
		{
			if (stream == null)
			{
				Prepare();
			}
			stream.Play();
		}

		public void Pause()
		{
			if (stream != null)
			{
				stream.Pause();
			}
		}

		public void Resume()
		{
			if (stream != null)
			{
				stream.Resume();
			}
		}

		public void Stop()
		{
			if (stream != null)
			{
				stream.BufferNeeded -= SubmitBuffer;
				// Once the stream is disposed, the file is rewound, so the next Prepare starts
				// from the beginning of the track.
				stream.Stop(true);
				stream.Dispose();
				stream = null;

				// Seek back to the start of the track
				ov_time_seek(vorbisFile, 0.0);
			}
		}

		/// <summary>
		/// Decodes in 4096-byte steps as little-endian signed 16-bit samples. It stops at end of
		/// file or once readLen reaches 187904 (192000 - 4096), so the last step always fits.
		/// </summary>
		private void SubmitBuffer(object sender, EventArgs e)
		{
			// The actual amount read to write into our buffer
			int actualLen;

			// The read amount if we're looping and need to split up the writes
			int partLen = 0;

			// The read amount to write into the buffer
			// (Say that 10 times fast.)
			int readLen = 0;

			// Call ov_read() until we have a valid buffer to write
			do
			{
				// Get the new read length
				partLen = (int)ov_read(
					vorbisFile,
					IntPtr.Add(bufferPtr, readLen),
					4096,
					0,
					2,
					1,
					out actualLen
				);

				// New read length
				readLen += partLen;
			} while (partLen > 0 && readLen < MAX_SAMPLES - 4096);

			// Reached the end of the file; no data read, loop or end the stream.
			if (readLen == 0)
			{
				// A looped track seeks back to LoopPoint and fills the buffer from there. A
				// non-looped track queues nothing more, and StreamedSound.CheckEnded notices the
				// empty queue.
				if (IsLooped)
				{
					// Seek back to the looping position
					ov_time_seek(vorbisFile, LoopPoint.TotalSeconds);

					// Recurse into SubmitBuffer to refill
					SubmitBuffer(sender, e);
					return;
				}
				else
				{
					// This doesn't need to do anything; the buffermap may call Stop().
					return;
				}
			}

			// We got data! Write it!
			stream.SubmitBuffer(vorbisBuffer, 0, readLen);
		}
	}
}
