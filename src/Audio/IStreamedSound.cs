using System;

namespace Brivizo.Audio
{
	/// <summary>
	/// A sound decoded while it plays; it is its own single voice.
	/// </summary>
	public interface IStreamedSound : ISoundInstance, IDisposable
	{
		/// <summary>Starts playing with the given volume.</summary>
		void Play(double volume, bool loop = false);
		/// <summary>Sets the manager the sound registers with while playing.</summary>
		void AttachToManager(IAudioManager manager);
		/// <summary>Where to loop to after reaching the end.</summary>
		TimeSpan LoopTo { get; set; }
		/// <summary>Length of the sound.</summary>
		TimeSpan Duration { get; }
		/// <summary>The manager the sound is attached to.</summary>
		IAudioManager Manager { get; }
	}
}
