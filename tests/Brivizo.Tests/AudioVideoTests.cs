using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Brivizo.Audio;
using Brivizo.Video;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// Sounds, streamed music, volume groups and the no-hardware path (on the FNA stand-in, which
    /// plays against the clock), and Theora video drawn for real. Data/tone.ogg is 1 s of mono
    /// 22050 Hz Vorbis; Data/testpattern.ogv is 64x48 at 5 fps for 1 s, with stereo Vorbis audio.
    /// In the GL collection because the content queues and the video need the game's context.
    /// </summary>
    [Collection("GL")]
    public class AudioVideoTests : IDisposable
    {
        readonly GLFixture gl;
        readonly AudioContext audio = new AudioContext();
        readonly ContentManager content;

        public AudioVideoTests(GLFixture gl)
        {
            this.gl = gl;
            content = new ContentManager(gl.Device, DataDir());
        }

        public void Dispose()
        {
            content.Dispose();
            audio.Dispose();
        }

        static readonly TimeSpan ToneLength = TimeSpan.FromSeconds(1);

        /// <summary>
        /// A private field of a framework object (the effective volumes live only there).
        /// </summary>
        static object Field(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        static void AssertNear(TimeSpan expected, TimeSpan actual)
        {
            Assert.True(Math.Abs((expected - actual).TotalMilliseconds) < 5, $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// What MainLoop and ProcessEvents do for audio each frame, until the time has passed. The
        /// last update comes after that time, however late the thread was woken.
        /// </summary>
        void RunAudio(Stopwatch clock, TimeSpan until)
        {
            while (true)
            {
                bool last = clock.Elapsed >= until;
                audio.Update();
                audio.CheckEnded();
                if (last)
                    return;
                Thread.Sleep(5);
            }
        }

        T Load<T>(Func<T> load) where T : IAsset
        {
            T asset = load();
            gl.Pump(() => asset.Loaded, content);
            return asset;
        }

        static List<ISoundInstance> Voices(IAudioManager manager)
        {
            var voices = new List<ISoundInstance>();
            manager.GetInstances(voices);
            return voices;
        }

        [Fact]
        public void SoundLoadsPlaysAndIsRemovedOnceItsLengthHasPassed()
        {
            var manager = new AudioManager(audio);
            Sound sound = Load(() => content.LoadSound("tone", manager));
            // The whole mono 16-bit stream was decoded: 22050 frames at 22050 Hz.
            AssertNear(ToneLength, sound.Duration);
            Assert.Same(manager, sound.Manager);

            var clock = Stopwatch.StartNew();
            ISoundInstance voice = sound.Play();
            Assert.Equal(AudioState.Playing, voice.State);

            RunAudio(clock, TimeSpan.FromSeconds(0.5));
            Assert.Equal(new[] { voice }, Voices(manager));

            RunAudio(clock, TimeSpan.FromSeconds(1.3));
            Assert.Empty(Voices(manager));
            Assert.Equal(AudioState.Stopped, voice.State);
        }

        [Fact]
        public void SoundAndMusicFromMemoryHaveTheirLengthAndALoopedVoicePlaysOn()
        {
            var manager = new AudioManager(audio);
            byte[] bytes = System.IO.File.ReadAllBytes(DataFile("tone.ogg"));
            Sound sound = AudioContext.LoadSound(manager, new BinaryData(bytes));
            Music music = AudioContext.LoadMusic(manager, new BinaryData(bytes));
            AssertNear(ToneLength, sound.Duration);
            AssertNear(ToneLength, music.Duration);

            var clock = Stopwatch.StartNew();
            ISoundInstance voice = sound.Play(1.0, loop: true);
            music.Play();
            RunAudio(clock, TimeSpan.FromSeconds(1.3));
            Assert.Equal(AudioState.Playing, voice.State);
            Assert.True(voice.Loops);
            Assert.Equal(AudioState.Stopped, music.State);

            voice.Stop();
            Assert.Empty(Voices(manager));
        }

        [Fact]
        public void MusicStreamsLoopsFromItsLoopPointAndStops()
        {
            var manager = new AudioManager(audio);
            Music music = content.LoadMusic("tone", manager);
            // Set before the stream exists: kept and handed on once it has loaded.
            music.LoopTo = TimeSpan.FromSeconds(0.8);
            gl.Pump(() => music.Loaded, content);
            AssertNear(ToneLength, music.Duration);
            Assert.Equal(TimeSpan.FromSeconds(0.8), music.LoopTo);

            // Without looping the stream runs dry at its end and CheckEnded stops it.
            var clock = Stopwatch.StartNew();
            music.Play(0.5);
            Assert.Equal(0.5, music.Volume);
            RunAudio(clock, TimeSpan.FromSeconds(0.5));
            Assert.Equal(AudioState.Playing, music.State);
            RunAudio(clock, TimeSpan.FromSeconds(1.3));
            Assert.Equal(AudioState.Stopped, music.State);
            Assert.Empty(Voices(manager));

            // Looping: the first pass queues the whole second, each later pass the 0.2 s from the
            // loop point. Three buffers are queued at the start, so with no further pumping the
            // queue runs dry after 1 + 0.2 + 0.2 s (3 s if the loop went back to the start).
            clock.Restart();
            music.Play(1.0, loop: true);
            Assert.True(music.Loops);
            var queue = (Microsoft.Xna.Framework.Audio.DynamicSoundEffectInstance)Field(Field(Field(music, "stream"), "stream"), "stream");
            while (queue.PendingBufferCount > 0)
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(2.5), "the loop did not start at LoopTo");
                Thread.Sleep(5);
            }
            Assert.True(clock.Elapsed > TimeSpan.FromSeconds(1.2), $"queue ran dry after {clock.Elapsed}");

            // Pumped, a looping stream plays on past its end.
            clock.Restart();
            RunAudio(clock, TimeSpan.FromSeconds(1.2));
            Assert.Equal(AudioState.Playing, music.State);

            music.Stop();
            Assert.Equal(AudioState.Stopped, music.State);
            Assert.Empty(Voices(manager));
        }

        [Fact]
        public void MusicWhoseDurationWasReadLoopsWhenPlayedLooping()
        {
            var manager = new AudioManager(audio);
            Music music = Load(() => content.LoadMusic("tone", manager));
            music.Play();
            music.Stop();
            // Read while stopped, Duration opens a stream that the next Play reuses.
            AssertNear(ToneLength, music.Duration);

            var clock = Stopwatch.StartNew();
            music.Play(1.0, loop: true);
            Assert.True(music.Loops);
            RunAudio(clock, TimeSpan.FromSeconds(1.3));
            Assert.Equal(AudioState.Playing, music.State);

            music.Stop();
        }

        [Fact]
        public void ManagerPastItsVoiceCapStopsTheOldestAndVolumesMultiply()
        {
            var manager = new AudioManager(audio, 2);
            Sound sound = Load(() => content.LoadSound("tone", manager));

            ISoundInstance first = sound.Play();
            ISoundInstance second = sound.Play();
            ISoundInstance third = sound.Play();
            Assert.Equal(AudioState.Stopped, first.State);
            Assert.Equal(new[] { second, third }, Voices(manager));

            // The voice's FNA volume is instance x manager x master, and follows later changes.
            Func<float> fnaVolume = () => ((Microsoft.Xna.Framework.Audio.SoundEffectInstance)Field(third, "instance")).Volume;
            audio.MasterVolume = 0.5;
            manager.Volume = 0.5;
            third.Volume = 0.8;
            Assert.Equal(0.2f, fnaVolume(), 4);
            manager.Volume = 1.0;
            Assert.Equal(0.4f, fnaVolume(), 4);
            audio.MasterVolume = 2.0;
            Assert.Equal(1.0, audio.MasterVolume);
            Assert.Equal(0.8f, fnaVolume(), 4);

            manager.StopAllInstances();
            Assert.Empty(Voices(manager));
            Assert.Equal(AudioState.Stopped, third.State);
        }

        [Fact]
        public void WithoutAudioHardwareDummiesKeepTheLengthAndEndOnTime()
        {
            // BRIVIZO_FORCE_DISABLE_AUDIO is read once at Init, where it sets this switch.
            PropertyInfo noHardware = typeof(BrivizoFramework).Assembly.GetType("Brivizo.FNAWindow")
                .GetProperty("NoAudioHardware", BindingFlags.Static | BindingFlags.NonPublic);
            noHardware.SetValue(null, true);
            try
            {
                var manager = new AudioManager(audio);
                Sound sound = Load(() => content.LoadSound("tone", manager));
                Music music = Load(() => content.LoadMusic("tone", manager));
                Assert.Equal("DummySound", Field(sound, "buffer").GetType().Name);
                Assert.Equal("DummyStreamedSound", Field(music, "stream").GetType().Name);
                AssertNear(ToneLength, sound.Duration);
                AssertNear(ToneLength, music.Duration);

                var clock = Stopwatch.StartNew();
                ISoundInstance voice = sound.Play();
                music.Play(0.5);
                Assert.Equal(0.5, music.Volume);
                RunAudio(clock, TimeSpan.FromSeconds(0.5));
                Assert.Equal(AudioState.Playing, voice.State);
                Assert.Equal(AudioState.Playing, music.State);
                Assert.Equal(2, Voices(manager).Count);

                RunAudio(clock, TimeSpan.FromSeconds(1.3));
                Assert.Equal(AudioState.Stopped, voice.State);
                Assert.Equal(AudioState.Stopped, music.State);
                Assert.Empty(Voices(manager));
            }
            finally
            {
                noHardware.SetValue(null, false);
            }
        }

        [Fact]
        public void VideoPlayerDecodesAdvancesDrawsAndPlaysAgainAfterItsEnd()
        {
            GraphicsDevice device = gl.Device;
            using (var context = new VideoContext(device))
            using (var video = new VideoPlayer(context, DataFile("testpattern")))
            using (var target = new RenderTarget(64, 48, false))
            using (device.SetRenderTarget(target, true))
            {
                Assert.Equal(64, video.Width);
                Assert.Equal(48, video.Height);
                Assert.Equal(VideoState.Stopped, video.State);

                Func<byte[]> draw = () =>
                {
                    device.Clear(Color.Black);
                    video.Draw(new Vector2(0, 0), Color.White);
                    return gl.ReadPixels(0, 0, 64, 48, 48);
                };
                byte[] first = draw();
                int lit = 0;
                for (int i = 0; i < first.Length; i += 4)
                    if (first[i] > 40 || first[i + 1] > 40 || first[i + 2] > 40)
                        lit++;
                Assert.True(lit > 64 * 48 / 2, $"only {lit} pixels are not black");

                var clock = Stopwatch.StartNew();
                video.Play();
                Assert.Equal(VideoState.Playing, video.State);
                // The video's sound plays at the player's volume times the context's master volume.
                var sound = (Microsoft.Xna.Framework.Audio.SoundEffectInstance)Field(Field(Field(video, "provider"), "player"), "audioStream");
                Assert.Equal(1f, sound.Volume);

                while (clock.Elapsed < TimeSpan.FromSeconds(0.5))
                {
                    context.Update();
                    audio.Update();
                    Thread.Sleep(5);
                }
                Assert.NotEqual(first, draw());

                // At its end an update stops it; played again it starts from its first frame.
                while (video.State == VideoState.Playing)
                {
                    Assert.True(clock.Elapsed < TimeSpan.FromSeconds(3), "the video did not end");
                    draw();
                    context.Update();
                    audio.Update();
                    Thread.Sleep(5);
                }
                Assert.True(clock.Elapsed > TimeSpan.FromSeconds(0.8), $"ended after {clock.Elapsed}");
                Assert.Equal(first, draw());
                video.Play();
                context.Update();
                Assert.Equal(VideoState.Playing, video.State);
                Assert.True(((Microsoft.Xna.Framework.Audio.DynamicSoundEffectInstance)sound).PendingBufferCount > 0, "no sound on the second play");
            }
        }
    }
}
