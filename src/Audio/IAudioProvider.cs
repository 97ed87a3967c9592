using System;
using System.Collections.Generic;

namespace Brivizo.Audio
{
	/// <summary>
	/// The platform's audio backend, shared by all contexts.
	/// </summary>
	internal interface IAudioProvider : IDisposable
	{
		/// <summary>Formats the platform plays.</summary>
		HashSet<string> DefaultAvailableAudioFormats { get; }
		/// <summary>Starts the platform audio.</summary>
		void CreateContext();
		/// <summary>Picks the file extension for the given formats.</summary>
		string SetAudioExtension(HashSet<string> availableAudioFormats);
		/// <summary>Pumps the platform audio.</summary>
		void Update();
		/// <summary>Stops the finished voices of a context.</summary>
		void CheckEnded(AudioContext context);
		/// <summary>Decodes a sound file.</summary>
		IBufferedSound LoadSound(string file);
		/// <summary>Opens a music file for streaming.</summary>
		IStreamedSound LoadMusic(string file);
		/// <summary>Decodes a sound from memory.</summary>
		Sound LoadSound(AudioManager manager, BinaryData data);
		/// <summary>Decodes a sound from memory.</summary>
		Sound LoadSound(AudioManager manager, BinaryData data, string mimeType);
		/// <summary>Opens music from memory.</summary>
		Music LoadMusic(AudioManager manager, BinaryData data);
		/// <summary>Opens music from memory.</summary>
		Music LoadMusic(AudioManager manager, BinaryData data, string mimeType);
	}
}
