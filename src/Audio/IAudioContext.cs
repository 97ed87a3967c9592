using System.Collections.Generic;

namespace Brivizo.Audio
{
	/// <summary>
	/// Holds the audio managers of one game.
	/// </summary>
	public interface IAudioContext
	{
		/// <summary>Registers a manager.</summary>
		void AddManager(IAudioManager manager);
		/// <summary>Copies the managers into results.</summary>
		void GetManagers(List<IAudioManager> results);
		/// <summary>Volume applied to every manager.</summary>
		double MasterVolume { get; set; }
		/// <summary>Pumps the platform audio.</summary>
		void Update();
		/// <summary>Stops the voices that have finished.</summary>
		void CheckEnded();
	}
}
