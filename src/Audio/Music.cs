using System;

namespace Brivizo.Audio
{
	/// <summary>
	/// Contains a streamed sound instance as a loadable asset
	/// </summary>
	[LoadableFrom(FileType.AudioMusic)]
	public class Music : IStreamedSound, IFileResult, IAsset
	{

		/// <summary>
		/// The sound stream
		/// </summary>
		protected IStreamedSound stream;
		/// <summary>
		/// Holds a LoopTo set while no stream exists; SetLoopPoint moves it onto the stream before
		/// play, resume or attach.
		/// </summary>
		private TimeSpan? bufferedLoopTo;
		private bool disposed = false;
		private FileResult<Music> fileRes;
		private IAudioManager loadManager;

		/// <summary>
		/// Creates a new <see cref="Music"/> instance with a null object
		/// </summary>
		public Music()
		{ }

		/// <summary>
		/// Creates a new instance of <see cref="Music"/>
		/// </summary>
		/// <param name="music">The base instance</param>
		[System.Runtime.CompilerServices.Reflectable]
		public Music(Music music)
		{
			Name = music.Name;
			// Shares the stream reference, so both objects control the same stream and disposing
			// either disposes it.
			stream = music.stream;
		}

		/// <summary>
		/// Creates a new <see cref="Music"/> with the given <see cref="IStreamedSound"/>
		/// </summary>
		/// <param name="stream">The sound instance</param>
		public Music(IStreamedSound stream)
		{
			this.stream = stream;
		}

		/// <summary>
		/// Starts playing with the given volume
		/// </summary>
		public void Play(double volume, bool loop = false)
		{
			SetLoopPoint();
			if (stream != null)
				stream.Play(volume, loop);
			else
				Console.WriteLine("Attempted to play Music with null stream " + ToString());
		}

		/// <summary>
		/// Starts playing with the 1.0 volume
		/// </summary>
		public void Play()
		{
			Play(1.0, false);
		}

		/// <summary>
		/// Stops the music
		/// </summary>
		public void Stop()
		{
			if (stream != null)
				stream.Stop();
		}

		/// <summary>
		/// Pauses the music
		/// </summary>
		public void Pause()
		{
			if (stream != null)
				stream.Pause();
		}

		/// <summary>
		/// Resumes the music
		/// </summary>
		public void Resume()
		{
			SetLoopPoint();
			if (stream != null)
				stream.Resume();
		}

		/// <summary>
		/// Attaches this sound to the given <see cref="AudioManager"/>
		/// </summary>
		/// <param name="manager">The manager</param>
		public void AttachToManager(IAudioManager manager)
		{
			SetLoopPoint();
			if (stream != null)
				stream.AttachToManager(manager);
		}

		private void SetLoopPoint()
		{
			if (stream == null)
				return;
			if (bufferedLoopTo != null)
			{
				stream.LoopTo = (TimeSpan)bufferedLoopTo;
				bufferedLoopTo = null;
			}
		}

		/// <summary>
		/// Disposes this sound instance
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;
			// The stream is disposed only on an explicit Dispose, never from the finalizer.
			if (disposing && stream != null)
				stream.Dispose();
			disposed = true;
		}

		~Music()
		{
			Dispose(false);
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
			fileRes = File.Load<Music>(file);
		}

		public void FinalizeContent()
		{
			// Must follow Load. Applies the loaded stream once; Loaded then stays true.
			if (!Loaded && fileRes.Loaded)
			{
				// The stream is set before AttachToManager, so a buffered loop point is applied
				// and the manager is reached. loadManager is cleared afterwards, so Manager then
				// reports the stream's manager.
				stream = fileRes.Value.stream;
				AttachToManager(loadManager);
				loadManager = null;
				Loaded = true;
				fileRes = null;
				// Copied to a local, so a handler that unsubscribes between the check and the call
				// can't null it.
				var onLoad = OnLoad;
				if (onLoad != null)
					onLoad(this);
			}
		}

		/// <summary>
		/// Volume of the stream
		/// </summary>
		public double Volume
		{
			get
			{
				return stream != null ? stream.Volume : 1.0;
			}
			set
			{
				if (stream != null)
					stream.Volume = value;
			}
		}

		/// <summary>
		/// Where to loop to after reaching the end
		/// </summary>
		public TimeSpan LoopTo
		{
			get
			{
				// The stream's value wins; a buffered value is reported only while there is no
				// stream, and zero if none was set.
				if (stream != null)
					return stream.LoopTo;
				else if (bufferedLoopTo == null)
					return TimeSpan.Zero;
				return (TimeSpan)bufferedLoopTo;
			}
			set
			{
				if (stream != null)
				{
					stream.LoopTo = value;
					bufferedLoopTo = null;
				}
				else
					bufferedLoopTo = value;
			}
		}

		/// <summary>
		/// The state of the sound instance
		/// </summary>
		public AudioState State
		{
			get
			{
				return stream != null ? stream.State : AudioState.Stopped;
			}
		}

		/// <summary>
		/// Duration of the sound
		/// </summary>
		public TimeSpan Duration
		{
			get
			{
				return stream != null ? stream.Duration : TimeSpan.Zero;
			}
		}

		/// <summary>
		/// Whether this sound loops
		/// </summary>
		public bool Loops
		{
			get
			{
				return stream != null ? stream.Loops : false;
			}
		}

		/// <summary>
		/// The manager this stream is attached to
		/// </summary>
		public IAudioManager Manager
		{
			get
			{
				if (stream == null)
				{
					// Before the stream is loaded, reports the manager passed to Load.
					if (loadManager == null)
						return null;
					return loadManager;
				}
				return stream.Manager;
			}
		}
	}
}
