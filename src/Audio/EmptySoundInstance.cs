/*
 * Stands in for a real sound instance: every control call does nothing, and it always reports
 * stopped and not looping.
 */
namespace Brivizo.Audio
{
	/// <summary>
	/// A dummy audio instance
	/// </summary>
	public class EmptySoundInstance : ISoundInstance
	{
		private float volume;

		public void Play() { }
		public void Stop() { }

		public void Pause() { }

		public void Resume() { }

		/// <summary>
		/// Volume is stored as a float, so a value read back may lose precision.
		/// </summary>
		public double Volume { get { return volume; } set { volume = (float)value; } }

		public AudioState State { get { return AudioState.Stopped; } }

		public bool Loops { get { return false; } }
	}
}
