using System;

namespace Brivizo.Audio
{
	/// <summary>
	/// Contains a sound instance as a loadable asset
	/// </summary>
	[LoadableFrom(FileType.AudioSound)]
	public class Sound : IBufferedSound, IFileResult, IAsset
	{
		/// <summary>
		/// The sound
		/// </summary>
		protected IBufferedSound buffer;

		/// <summary>
		/// A shared no-op instance is returned when there is no buffer, so Play never returns null;
		/// all callers get the same object.
		/// </summary>
		private static EmptySoundInstance emptyInstance = new EmptySoundInstance();
		private FileResult<Sound> fileRes;
		private IAudioManager loadManager;
		private bool disposed = false;

		/// <summary>
		/// Creates a new <see cref="Sound"/> instance with a null object
		/// </summary>
		public Sound()
		{ }

		/// <summary>
		/// Creates a new <see cref="Sound"/> instance with the given object
		/// </summary>
		/// <param name="sound">The sound to copy</param>
		[System.Runtime.CompilerServices.Reflectable]
		public Sound(Sound sound)
		{
			Name = sound.Name;
			// Shares the buffer reference, so disposing either Sound disposes it.
			buffer = sound.buffer;
		}

		/// <summary>
		/// Creates a new <see cref="Sound"/> instance with the given <see cref="IBufferedSound"/>.
		/// </summary>
		/// <param name="buffer">The sound receive play's from</param>
		public Sound(IBufferedSound buffer)
		{
			this.buffer = buffer;
		}

		public void AttachToManager(IAudioManager manager)
		{
			if (buffer != null)
				buffer.AttachToManager(manager);
		}

		public ISoundInstance Play()
		{
			return Play(1.0, 1.0, 0.0, false);
		}

		public ISoundInstance Play(double volume, double pitch = 1.0, double pan = 0.0, bool loop = false)
		{
			if (buffer != null)
				return buffer.Play(volume, pitch, pan, loop);
			return emptyInstance;
		}

		public bool Ready { get { return Loaded; } }

		/// <summary>
		/// Whether this asset has been loaded
		/// </summary>
		public bool Loaded { get; protected set; }

		/// <summary>
		/// Name of the sound asset
		/// </summary>
		public string Name { get; protected set; }


		/// <summary>
		/// Event that fires when this asset is ready
		/// </summary>
		public event AssetLoadedHandler OnLoad;

		public void Load(ContentManager content, string file, string name, params object[] args)
		{
			// args[0] must be an IAudioManager; the cast throws otherwise.
			Load(file, name, (IAudioManager)args[0]);
		}

		private void Load(string file, string name, IAudioManager manager)
		{
			Name = name;
			loadManager = manager;
			fileRes = File.Load<Sound>(file);
		}

		public void FinalizeContent()
		{
			if (!Loaded && fileRes.Loaded)
			{
				// Must follow Load. The buffer is set before AttachToManager so the manager is
				// reached; loadManager is cleared afterwards, so Manager then reports the buffer's
				// manager.
				buffer = fileRes.Value.buffer;
				AttachToManager(loadManager);
				loadManager = null;
				Loaded = true;
				fileRes = null;
				var onLoad = OnLoad;
				if (onLoad != null)
					onLoad(this);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;
			// The buffer is disposed only on an explicit Dispose, never from the finalizer.
			if (disposing && buffer != null)
				buffer.Dispose();
			disposed = true;
		}

		~Sound()
		{
			Dispose(false);
		}

		/// <summary>
		/// Manager the sound is attached to
		/// </summary>
		public IAudioManager Manager
		{
			get
			{
				if (buffer == null)
				{
					if (loadManager == null)
						return null;
					return loadManager;
				}
				return buffer.Manager;
			}
		}

		/// <summary>
		/// Duration of the sound
		/// </summary>
		public TimeSpan Duration
		{
			get
			{
				return buffer != null ? buffer.Duration : TimeSpan.Zero;
			}
		}
	}
}
