/*
 * Runs the one-time framework setup that must finish before any GameContainer can run. The static
 * constructor forces the invariant culture on the current thread and as the default for new
 * threads, and it records a fixed set of supported features. Init forwards to DoInit. When given a
 * non-null callback, DoInit decides whether audio is usable, records the entry assembly, and sets
 * IsInitialized. It then starts GL, the clipboard and the platform providers, and calls the
 * callback last. IsSupported answers from the feature set, and GameContainer.Run refuses to start
 * until IsInitialized is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Brivizo.OpenGL.WebGL;

namespace Brivizo {
    public static class BrivizoFramework {
        public static bool IsInitialized { get; private set; }
        public static Assembly EntryAssembly { get; private set; }
        private static HashSet<Features> supportedFeatures;
        public static bool SuppressOpenALWarning;
        
        static BrivizoFramework() {
            supportedFeatures = new HashSet<Features>();

            // With the invariant culture, number and date formatting and parsing do not depend on
            // the user's locale, so 1.5 is always written and read as "1.5" and never as "1,5".
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

            // This set does not change after the static constructor, so IsSupported returns true
            // for these four features and false for any other value.
            supportedFeatures.Add(Features.WebWorkers);
            supportedFeatures.Add(Features.WebAudio);
            supportedFeatures.Add(Features.LocalStorage);
            supportedFeatures.Add(Features.Gamepad);
        }

        [InlineCode("{$Brivizo.BrivizoFramework}.setEntryAssembly(this); {$Brivizo.BrivizoFramework}.doInit({onLoad}, {requiredFeatures})")]
        public static void Init(LoadedDelegate onLoad, params Features[] requiredFeatures) {
            DoInit(onLoad, requiredFeatures);
        }

        [PreserveName]
        static void DoInit(LoadedDelegate onLoad, params Features[] requiredFeatures) {
            // When onLoad is null, nothing runs and IsInitialized stays false, so a later
            // GameContainer.Run throws InvalidOperationException.
            if (onLoad != null) {
                // Any non-empty value of BRIVIZO_FORCE_DISABLE_AUDIO skips the hardware probe and
                // forces the dummy SDL audio driver.
                if (!Environment.GetEnvironmentVariable("BRIVIZO_FORCE_DISABLE_AUDIO").IsNullOrEmpty(false)) {
                    Console.WriteLine("BRIVIZO_FORCE_DISABLE_AUDIO environment variable was set, disabling audio");
                    SDL2.SDL.SDL_SetHint("SDL_AUDIODRIVER", "dummy");
                    FNAWindow.NoAudioHardware = true;
                } else {
                    try {
                        // The assignment leaves the volume unchanged. Its only purpose is to touch
                        // the audio system so that the catch below can detect a machine with no
                        // audio device.
                        Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume = Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume;
                    } catch (Microsoft.Xna.Framework.Audio.NoAudioHardwareException) {
                        Console.WriteLine("NoAudioHardwareException caught, setting SDL_AUDIODRIVER to 'dummy'");
                        SDL2.SDL.SDL_SetHint("SDL_AUDIODRIVER", "dummy");
                        FNAWindow.NoAudioHardware = true;
                    }
                }

                // Only the first delegate in the invocation list is read. For a multicast onLoad,
                // the assemblies of the later targets are ignored.
                foreach (LoadedDelegate action in onLoad.GetInvocationList()) {
                    EntryAssembly = action.Method.DeclaringType.Assembly;
                    break;
                }

                // IsInitialized is set before GL, the clipboard and onLoad are set up, so a
                // GameContainer.Run called from inside onLoad passes its initialization check.
                IsInitialized = true;

                GL.Init();

                Clipboard.Init();

                CheckSupportedFeatures(requiredFeatures);
                InitPlatformProviders();

                // The callback runs only after GL, the clipboard and the platform providers are
                // ready, so game code started from it can use all of them.
                onLoad();
            }
        }

        public static void InitPlatformProviders() {
            Audio.AudioContext.InitPlatform();
        }

        static void CheckSupportedFeatures(params Features[] requiredFeatures) { }
        
        /// <summary>
        /// Reads the set filled in by the static constructor.
        /// </summary>
        public static bool IsSupported(Features feature) => supportedFeatures.Contains(feature);
    }
}
