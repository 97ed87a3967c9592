// Stand-in for FNA (Microsoft.Xna.Framework): only the members the Brivizo framework calls.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Pumps the audio side of FNA: each call lets every playing DynamicSoundEffectInstance ask
    /// for more buffers through its BufferNeeded event, on the calling thread.
    /// </summary>
    public static class FrameworkDispatcher
    {
        private static readonly List<DynamicSoundEffectInstance> streams = new List<DynamicSoundEffectInstance>();

        /// <summary>
        /// Raises BufferNeeded on the playing streams that have fewer than three buffers queued.
        /// A stream is listed from Play until it stops.
        /// </summary>
        public static void Update()
        {
            DynamicSoundEffectInstance[] current;
            lock (streams)
            {
                current = streams.ToArray();
            }
            foreach (DynamicSoundEffectInstance stream in current)
            {
                stream.Update();
            }
        }

        internal static void Add(DynamicSoundEffectInstance stream)
        {
            lock (streams)
            {
                if (!streams.Contains(stream))
                {
                    streams.Add(stream);
                }
            }
        }

        internal static void Remove(DynamicSoundEffectInstance stream)
        {
            lock (streams)
            {
                streams.Remove(stream);
            }
        }
    }
}
