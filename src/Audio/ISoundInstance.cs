namespace Brivizo.Audio
{
	/// <summary>
	/// One playing voice of a sound.
	/// </summary>
	public interface ISoundInstance
	{
		/// <summary>Starts playing.</summary>
		void Play();
		/// <summary>Stops playing.</summary>
		void Stop();
		/// <summary>Pauses playing.</summary>
		void Pause();
		/// <summary>Resumes a paused voice.</summary>
		void Resume();
		/// <summary>Volume of this voice, before the manager and master volumes.</summary>
		double Volume { get; set; }
		/// <summary>Playback state.</summary>
		AudioState State { get; }
		/// <summary>Whether the voice loops.</summary>
		bool Loops { get; }
	}
}
