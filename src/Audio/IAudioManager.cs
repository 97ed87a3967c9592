using System;
using System.Collections.Generic;

namespace Brivizo.Audio
{
	/// <summary>
	/// A volume group of playing voices.
	/// </summary>
	public interface IAudioManager : IDisposable
	{
		/// <summary>Registers a playing voice.</summary>
		void AddInstance(ISoundInstance instance);
		/// <summary>Unregisters a voice.</summary>
		void RemoveInstance(ISoundInstance instance);
		/// <summary>Copies the registered voices into results.</summary>
		void GetInstances(List<ISoundInstance> results);
		/// <summary>Stops every registered voice.</summary>
		void StopAllInstances();
		/// <summary>Volume of the group.</summary>
		double Volume { get; set; }
		/// <summary>The context the group belongs to.</summary>
		IAudioContext Context { get; }
	}
}
