namespace Brivizo.Audio
{
	/// <summary>
	/// Playback state of a sound instance; a voice that was never played is Uninitialized.
	/// </summary>
	public enum AudioState
	{
		/// <summary>Never played.</summary>
		Uninitialized,
		/// <summary>Stopped or finished.</summary>
		Stopped,
		/// <summary>Playing.</summary>
		Playing,
		/// <summary>Paused.</summary>
		Paused
	}
}
