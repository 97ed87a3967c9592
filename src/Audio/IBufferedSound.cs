using System;

namespace Brivizo.Audio
{
	/// <summary>
	/// A fully decoded sound; each Play makes a new voice.
	/// </summary>
	public interface IBufferedSound : IDisposable
	{
		/// <summary>Plays a new voice.</summary>
		ISoundInstance Play(double volume, double pitch = 1.0, double pan = 0.0, bool loop = false);
		/// <summary>Sets the manager that new voices register with.</summary>
		void AttachToManager(IAudioManager manager);
		/// <summary>Length of the sound.</summary>
		TimeSpan Duration { get; }
		/// <summary>The manager the sound is attached to.</summary>
		IAudioManager Manager { get; }
	}
}
