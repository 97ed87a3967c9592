// Stand-in for FNA (Microsoft.Xna.Framework.Audio): only the members the Brivizo framework calls.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// Mono or stereo.
    /// </summary>
    public enum AudioChannels
    {
        Mono = 1,
        Stereo = 2
    }

    /// <summary>
    /// Play state of a sound instance.
    /// </summary>
    public enum SoundState
    {
        Playing,
        Paused,
        Stopped
    }

    /// <summary>
    /// Thrown by FNA when no audio device can be opened. This stand-in plays against the clock
    /// with no device, so it never throws it.
    /// </summary>
    public sealed class NoAudioHardwareException : Exception
    {
    }
}
