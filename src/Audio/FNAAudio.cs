using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Brivizo.FNAEXT;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Marshal = Brivizo.SafeMarshal.Marshal;

namespace Brivizo.Audio
{
	/// <summary>
	/// FNA implementation of IAudioProvider
	/// </summary>
	class FNAAudio : IAudioProvider
	{
		private const int oggBufferSize = 4096;

		private List<IAudioManager> managers;
		private List<ISoundInstance> sounds;

		HashSet<string> defaultFormats = new HashSet<string> { "ogg" };

		/// <summary>
		/// Formats such as MP3 or OGG
		/// </summary>
		public HashSet<string> DefaultAvailableAudioFormats
		{
			get { return defaultFormats; }
		}

		/// <summary>
		/// Creates any audio context needed for this platform
		/// </summary>
		public void CreateContext()
		{
			if (!FNAWindow.NoAudioHardware)
				FrameworkDispatcher.Update();
		}

		/// <summary>
		/// Gets the audio extension for this platform
		/// </summary>
		/// <param name="availableAudioFormats">Available formats for this platform on this audio context</param>
		/// <returns>The extension for this platform on this context</returns>
		public string SetAudioExtension(HashSet<string> availableAudioFormats)
		{
			if (availableAudioFormats.Contains("ogg"))
				return ".ogg";
			return null;
		}

		/// <summary>
		/// Disposes this audio provider
		/// </summary>
		public void Dispose()
		{ }

		/// <summary>
		/// Updates internals
		/// </summary>
		public void Update()
		{
			if (!FNAWindow.NoAudioHardware)
				FrameworkDispatcher.Update();
		}

		/// <summary>
		/// Shared by all providers. Ids key the listener map; ovFuncLock guards only the map, while
		/// each listener's own Lock guards its stream.
		/// </summary>
		static IDGenerator idGen = new IDGenerator();

		static Dictionary<IncrementalID, VorbisCallback> ovFuncListeners = new Dictionary<IncrementalID, VorbisCallback>();
		static object ovFuncLock = new object();

		/// <summary>
		/// Checks if instances in the sound context have ended
		/// </summary>
		/// <param name="context">The context to check</param>
		public void CheckEnded(AudioContext context)
		{
			// Both lists are reused across calls; GetManagers and GetInstances clear them before
			// filling.
			managers = managers ?? new List<IAudioManager>();
			context.GetManagers(managers);
			foreach (var manager in managers)
			{
				sounds = sounds ?? new List<ISoundInstance>();
				manager.GetInstances(sounds);
				// Iterates a copy, so an instance that ends and removes itself from its manager
				// doesn't disturb this loop.
				foreach (var sound in sounds)
				{
					if (sound is IFNAInstance)
						(sound as IFNAInstance).CheckEnded();
				}
			}
		}

		/// <summary>
		/// Loads a Sound from a file
		/// </summary>
		/// <param name="file">The file</param>
		/// <returns>A buffered sound</returns>
		public IBufferedSound LoadSound(string file)
		{
			// The handle is handed to the overload below, which clears it after decoding.
			IntPtr vorbisFile;
			Vorbisfile.ov_fopen(file, out vorbisFile);
			return LoadSound(vorbisFile, file);
		}

		/// <summary>
		/// Loads a Sound from a file
		/// </summary>
		/// <param name="vorbisFile">Vorbis File handle</param>
		/// <returns>A buffered sound</returns>
		IBufferedSound LoadSound(IntPtr vorbisFile, string fileName)
		{
			var info = Vorbisfile.ov_info(vorbisFile, 0);
			// Keeps the low 32 bits of the native rate; 44100 stays 44100.
			int sampleRate = (int)(info.rate.ToInt64() & 0xffffffff);
			int channels = info.channels;
			// Only mono and stereo map onto AudioChannels, whose values are 1 and 2.
			if (channels < 1 || channels > 2)
				throw new InvalidDataException("Cannot load sound effect " + (String.IsNullOrEmpty(fileName) ? "" : fileName + " ") +
					"because it has " + channels.ToStringInvariant() + " channels and only 1 and 2 are supported.");

			// Without audio hardware only the duration is read; the handle is cleared and a silent
			// sound of that length is returned.
			if (FNAWindow.NoAudioHardware)
			{
				TimeSpan duration = TimeSpan.FromSeconds(Vorbisfile.ov_time_total(vorbisFile, 0));
				if (vorbisFile != IntPtr.Zero)
					Vorbisfile.ov_clear(ref vorbisFile);
				return new DummySound(duration);
			}

			byte[] buffer = new byte[oggBufferSize];
			// Pinned so the native decoder can write into the managed buffer; freed once decoding
			// ends.
			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			IntPtr ptr = handle.AddrOfPinnedObject();
			int bitStream = 0;
			int result;
			byte[] data;
			using (MemoryStream vorbisStream = new MemoryStream(oggBufferSize))
			{
				// Decodes as little-endian, 16-bit, signed PCM (bigendianp 0, word 2, sgned 1).
				// Stops at 0 for end of stream or at a negative result; bytes decoded so far are
				// kept.
				while ((result = (int)Vorbisfile.ov_read(vorbisFile, ptr, oggBufferSize, 0, 2, 1, out bitStream)) > 0)
				{
					vorbisStream.Write(buffer, 0, result);
				}
				handle.Free();
				Vorbisfile.ov_clear(ref vorbisFile);
				data = vorbisStream.ToArray();
			}
			return new BufferedSound(new SoundEffect(data, sampleRate, (AudioChannels)channels));
		}

		/// <summary>
		/// Loads a music stream from a file
		/// </summary>
		/// <param name="file">The file to load</param>
		/// <returns>A streamed sound</returns>
		public IStreamedSound LoadMusic(string file)
		{
			if (FNAWindow.NoAudioHardware)
				return new DummyStreamedSound(file);

			return new StreamedSound(file);
		}

		/// <summary>
		/// Loads a Sound from a file but sets the manager
		/// </summary>
		/// <param name="manager">The Audiomanager to attach to</param>
		/// <param name="data">The sound data</param>
		/// <returns>A buffered sound</returns>
		public Sound LoadSound(AudioManager manager, BinaryData data)
		{
			// The MIME type is derived from a name ending in the current AudioExtension.
			return LoadSound(manager, data, File.MimeTypeFromFile("foobar" + AudioContext.AudioExtension));
		}

		/// <summary>
		/// Loads a Sound from a file but sets the manager
		/// </summary>
		/// <param name="manager">The Audiomanager to attach to</param>
		/// <param name="data">The sound data</param>
		/// <returns>A buffered sound</returns>
		public Sound LoadSound(AudioManager manager, BinaryData data, string mimeType)
		{
			IntPtr vorbisFile = OpenVorbisStream(data);
			var sound = LoadSound(vorbisFile, null);
			var asset = new Sound(sound);
			if (manager != null)
				asset.AttachToManager(manager);
			return asset;
		}

		/// <summary>
		/// Loads a Music Sound from a file but sets the manager
		/// </summary>
		/// <param name="manager">The Audiomanager to attach to</param>
		/// <param name="data">The sound data</param>
		/// <returns>A streamed sound</returns>
		public Music LoadMusic(AudioManager manager, BinaryData data)
		{
			return LoadMusic(manager, data, File.MimeTypeFromFile("foobar" + AudioContext.AudioExtension));
		}

		/// <summary>
		/// Loads a Music Sound from a file but sets the manager
		/// </summary>
		/// <param name="manager">The Audiomanager to attach to</param>
		/// <param name="data">The sound data</param>
		/// <returns>A streamed sound</returns>
		public Music LoadMusic(AudioManager manager, BinaryData data, string mimeType)
		{
			var dataCopy = new BinaryData((byte[])data);
			// Without audio hardware a dummy stream is used, which only simulates playback.
			var sound = !FNAWindow.NoAudioHardware
				? (IStreamedSound)new StreamedSound(dataCopy)
				: (IStreamedSound)new DummyStreamedSound(dataCopy);
			Music asset = new Music(sound);
			if (manager != null)
				asset.AttachToManager(manager);
			return asset;
		}


		/// <summary>
		/// Opens a vorbis stream and returns it's pointer
		/// </summary>
		/// <param name="data">The data stream</param>
		/// <returns>The pointer to the vorbis context</returns>
		internal static IntPtr OpenVorbisStream(BinaryData data)
		{
			Vorbisfile.ov_callbacks callbacks = new Vorbisfile.ov_callbacks();
			callbacks.close_func = CloseFunc;
			callbacks.read_func = ReadFunc;
			callbacks.seek_func = SeekFunc;
			callbacks.tell_func = TellFunc;

			VorbisCallback listener;
			// Native code gets a pointer to an unmanaged copy of the id instead of a managed
			// reference; the static callbacks read the id back and look up the listener.
			IncrementalID id = idGen.GetID();
			IntPtr handle = Marshal.AllocHGlobal(Marshal.SizeOf(id));
			Marshal.StructureToPtr(id, handle, false);
			BinaryStream stream;
			IntPtr src;
			stream = new BinaryStream(data);
			// Registered before ov_open_callbacks, since opening already calls read, seek and tell
			// to parse the headers.
			lock (ovFuncLock)
			{
				listener = new VorbisCallback(stream, callbacks, handle);
				ovFuncListeners[id] = listener;
			}
			Vorbisfile.ov_open_callbacks(handle, out src,
				IntPtr.Zero, IntPtr.Zero, callbacks);
			return src;
		}

		private unsafe static int CloseFunc(nint source)
		{
			IncrementalID id = *(IncrementalID*)(void*)source;
			VorbisCallback listener;
			bool removed;
			// Only the caller that removes the entry frees the stream and handle, so a repeated
			// close does nothing.
			lock (ovFuncLock)
			{
				ovFuncListeners.TryGetValue(id, out listener);
				removed = ovFuncListeners.Remove(id);
			}
			// The listener lock keeps a read, seek or tell on another thread from seeing a
			// half-closed stream.
			if (removed)
				lock (listener.Lock)
				{
					if (listener.Stream != null)
					{
						listener.Stream.Dispose();
						listener.Stream = null;
					}
					if (listener.Handle != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(listener.Handle);
						listener.Handle = IntPtr.Zero;
					}
				}
			return 0;
		}

		private unsafe static nint ReadFunc(nint ptr, nint size, nint nmemb, nint source)
		{
			IncrementalID id = *(IncrementalID*)(void*)source;
			VorbisCallback listener;
			lock (ovFuncLock)
			{
				// An unknown or closed source reads as 0 bytes, which vorbisfile treats as end of
				// file.
				if (!ovFuncListeners.TryGetValue(id, out listener))
					return IntPtr.Zero;
			}
			lock (listener.Lock)
			{
				if (!listener.Closed)
				{
					// Reads up to nmemb bytes. The read buffer grows to the largest request seen
					// and never shrinks.
					if (listener.ReadBuffer.Length < (int)nmemb)
						listener.ReadBuffer = new BinaryData((int)nmemb);
					var count = listener.Stream.ReadBinary(listener.ReadBuffer, 0, (int)nmemb);
					Marshal.Copy((byte[])listener.ReadBuffer, 0, ptr, count);
					return new IntPtr(count);
				}
			}
			return IntPtr.Zero;
		}

		private unsafe static int SeekFunc(nint source, long offset, Vorbisfile.SeekWhence whence)
		{
			IncrementalID id = *(IncrementalID*)(void*)source;
			VorbisCallback listener;
			lock (ovFuncLock)
			{
				if (!ovFuncListeners.TryGetValue(id, out listener))
					return 0;
			}
			lock (listener.Lock)
			{
				if (!listener.Closed)
				{
					switch (whence)
					{
						// Unknown whence values are treated as SEEK_SET.
						default:
						case Vorbisfile.SeekWhence.SEEK_SET:
							listener.Stream.SeekTo((int)offset, SeekOrigin.Begin);
							break;
						case Vorbisfile.SeekWhence.SEEK_CUR:
							listener.Stream.SeekTo((int)offset, SeekOrigin.Current);
							break;
						case Vorbisfile.SeekWhence.SEEK_END:
							listener.Stream.SeekTo((int)offset, SeekOrigin.End);
							break;
					}
				}
			}
			return 0;
		}

		private unsafe static IntPtr TellFunc(nint source)
		{
			IncrementalID id = *(IncrementalID*)(void*)source;
			VorbisCallback listener;
			// Reports position 0 once the source is closed or unregistered.
			lock (ovFuncLock)
			{
				if (!ovFuncListeners.TryGetValue(id, out listener))
					return IntPtr.Zero;
			}
			lock (listener.Lock)
			{
				if (!listener.Closed)
				{
					return new IntPtr(listener.Stream.Location);
				}
			}
			return IntPtr.Zero;
		}

		private class VorbisCallback
		{
			public IBinaryStream Stream;
			public IntPtr Handle;
			public readonly Vorbisfile.ov_callbacks Callbacks;

			public BinaryData ReadBuffer;
			public readonly object Lock = new object();

			public VorbisCallback(IBinaryStream stream, Vorbisfile.ov_callbacks callbacks, IntPtr handle)
			{
				this.Stream = stream;
				this.Callbacks = callbacks;
				this.Handle = handle;
				ReadBuffer = new BinaryData(512);
			}

			public bool Closed
			{
				get
				{
					// Counts as closed once either the stream or the handle is gone; CloseFunc
					// clears both.
					return Stream == null || Handle == IntPtr.Zero;
				}
			}

		}

	}
}
