using System;
using System.Collections.Generic;

namespace Brivizo.Audio
{
	/// <summary>
	/// Holds the audio managers of one context. The platform provider, the available formats and
	/// the extension are static and shared by all contexts.
	/// </summary>
	public class AudioContext : IAudioContext, IDisposable
	{
		private List<IAudioManager> managers;
		private double masterVolume = 1.0;
		private bool disposed = false;
		/// <summary>
		/// Null until InitPlatform runs; until then Update and CheckEnded do nothing and
		/// SetAudioExtension sets the extension to null.
		/// </summary>
		internal static IAudioProvider PlatformAudio;
		public static string AudioExtension;
		private static bool isInitialized = false;

		private object managersLock = new object();

		public AudioContext()
		{
			managers = new List<IAudioManager>();
		}


		/// <summary>
		/// Gets a copy of all candidate audio managers in the given list
		/// </summary>
		/// <param name="results">The list of managers</param>
		public void GetManagers(List<IAudioManager> results)
		{
			if (results == null)
				throw new ArgumentNullException("results");
			// Cleared before locking. The list is filled under the lock so AddManager and
			// RemoveManager can't change managers mid-copy, and callers can iterate the result
			// without holding it.
			results.Clear();
			lock (managersLock)
			{
				managers.AddTo(results);
			}
		}

		/// <summary>
		/// Adds an Audiomanager to the list of managers
		/// </summary>
		/// <param name="manager">The manager</param>
		public void AddManager(IAudioManager manager)
		{
			lock (managersLock)
			{
				// A manager added twice is kept once.
				if (!managers.Contains(manager))
					managers.Add(manager);
			}
		}

		/// <summary>
		/// Removes an audio manager from the list of managers
		/// </summary>
		/// <param name="manager">The manager</param>
		public void RemoveManager(IAudioManager manager)
		{
			lock (managersLock)
			{
				// Removing a manager that isn't in the list does nothing.
				managers.Remove(manager);
			}
		}

		/// <summary>
		/// Update internal resources
		/// </summary>
		public void Update()
		{
			if (PlatformAudio != null)
				PlatformAudio.Update();
		}

		/// <summary>
		/// Updates and sets information about audio instances
		/// </summary>
		public void CheckEnded()
		{
			if (PlatformAudio != null)
				PlatformAudio.CheckEnded(this);
		}

		/// <summary>
		/// Disposes this context and all related resources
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
			if (disposing)
			{
				// Runs from the end, so a manager that removes itself during Dispose leaves the
				// unvisited ones in place. Managers are touched only when disposing, never from
				// the finalizer.
				for (int i = managers.Count - 1; i >= 0; i--)
					managers[i].Dispose();
			}
			disposed = true;
		}

		~AudioContext()
		{
			Dispose(false);
		}

		/// <summary>
		/// Master volume in this context
		/// </summary>
		public double MasterVolume
		{
			get
			{
				return masterVolume;
			}
			set
			{
				// Clamped to [0, 1]; 1.5 becomes 1.0 and -0.2 becomes 0.0.
				masterVolume = Calc.Clamp(value, 0.0, 1.0);
				lock (managersLock)
				{
					for (int i = managers.Count - 1; i >= 0; i--)
					{
						var m = managers[i];
						// Reassigning a manager's volume to itself re-runs its setter, which
						// pushes the volume on to its instances.
						m.Volume = m.Volume;
					}
				}
			}

		}

		static HashSet<string> availableAudioFormats = new HashSet<string> { "mp3", "ogg" };

		/// <summary>
		/// Lists the available audio formats
		/// </summary>
		public static IEnumerable<string> AvailableAudioFormats
		{
			get
			{
				foreach (var format in availableAudioFormats)
				{
					yield return format;
				}
			}
		}

		/// <summary>
		/// Sets the available audio formats
		/// </summary>
		/// <param name="formats">Audio formats available, e.g. "ogg", "mp3"</param>
		public static void SetAvailableAudioFormats(params string[] formats)
		{
			// Replaces the whole set, then recomputes AudioExtension. With FNAAudio,
			// SetAvailableAudioFormats("mp3") leaves AudioExtension null, since only "ogg" maps to
			// ".ogg".
			availableAudioFormats = new HashSet<string>(formats);
			SetAudioExtension();
		}

		/// <summary>
		/// Sets <see cref="AudioExtension"/> according to available formats 
		/// and the audio provider.
		/// </summary>
		public static void SetAudioExtension()
		{
			if (PlatformAudio == null)
			{
				AudioExtension = null;
				return;
			}
			AudioExtension = PlatformAudio.SetAudioExtension(availableAudioFormats);
		}

		/// <summary>
		/// Creates a default audio context in the most appropriate way for the current platform
		/// </summary>
		public static void InitPlatform()
		{
			// Only the first call creates a provider; later calls keep the existing one.
			if (isInitialized)
				return;

			// The provider must exist before SetAudioExtension, which asks it to choose the
			// extension.
			PlatformAudio = new FNAAudio();
			availableAudioFormats = availableAudioFormats ?? new HashSet<string>(PlatformAudio.DefaultAvailableAudioFormats);
			PlatformAudio.CreateContext();
			SetAudioExtension();
			isInitialized = true;
		}

		/// <summary>
		/// Exits the AudioContext
		/// </summary>
		public static void Exit()
		{
			PlatformAudio.Dispose();
		}

		/// <summary>
		/// The same lock that guards the manager list; holding it blocks AddManager, RemoveManager,
		/// GetManagers and the MasterVolume update.
		/// </summary>
		public object SynchronizationObject
		{
			get { return managersLock; }
		}

		/// <summary>
		/// Loads a sound from the given data.<br></br>
		/// This method is provided for testing purposes (and maybe scripting), do not use it in games!
		/// </summary>
		/// <param name="manager">Audio manager to use</param>
		/// <param name="data">Data stream</param>
		/// <returns>The sound</returns>
		public static Sound LoadSound(AudioManager manager, BinaryData data)
		{
			return PlatformAudio.LoadSound(manager, data);
		}

		/// <summary>
		/// Loads a sound from the given data.<br></br>
		/// This method is provided for testing purposes (and maybe scripting), do not use it in games!
		/// </summary>
		/// <param name="manager">Audio manager to use</param>
		/// <param name="data">Data stream</param>
		/// <param name="mimeType">MIME Type of audio</param>
		/// <returns>The sound</returns>
		public static Sound LoadSound(AudioManager manager, BinaryData data, string mimeType)
		{
			return PlatformAudio.LoadSound(manager, data, mimeType);
		}

		/// <summary>
		/// Loads music from the given data.<br></br>
		/// This method is provided for testing purposes (and maybe scripting), do not use it in games!
		/// </summary>
		/// <param name="manager">Audio manager to use</param>
		/// <param name="data">Data stream</param>
		/// <returns>The music</returns>
		public static Music LoadMusic(AudioManager manager, BinaryData data)
		{
			return PlatformAudio.LoadMusic(manager, data);
		}

		/// <summary>
		/// Loads music from the given data.<br></br>
		/// This method is provided for testing purposes (and maybe scripting), do not use it in games!
		/// </summary>
		/// <param name="manager">Audio manager to use</param>
		/// <param name="data">Data stream</param>
		/// <param name="mimeType">MIME Type of audio</param>
		/// <returns>The music</returns>
		public static Music LoadMusic(AudioManager manager, BinaryData data, string mimeType)
		{
			return PlatformAudio.LoadMusic(manager, data, mimeType);
		}

		/// <summary>
		/// Loads a music stream from the given file and attaches it to the given <see cref="AudioManager"/>.
		/// This method is provided for testing purposes (and maybe scripting), do not use it in games!
		/// </summary>
		/// <param name="manager">Audio manager to use</param>
		/// <param name="file">The file to load</param>
		/// <returns>The music stream</returns>
		public static IStreamedSound LoadStreamed(AudioManager manager, string file)
		{
			var sound = PlatformAudio.LoadMusic(file);
			sound.AttachToManager(manager);
			return sound;
		}

	}
}
