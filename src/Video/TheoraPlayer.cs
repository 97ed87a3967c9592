/*
 * Plays an Ogg Theora video, with its audio if any, by decoding frames through the native
 * Theorafile handle into three OpenGL luminance textures, one per Y, U and V plane. A shader
 * converts these planes to RGB when the video is drawn. Open must run before any other call: it
 * appends ".ogv", checks that a video stream exists, sets up a DynamicSoundEffectInstance fed by
 * AudioBufferRequested, sizes the decode buffer and uploads the first frame. After Play starts the
 * stopwatch, each BeginDrawTexture works out which frame the elapsed time has reached, decodes up
 * to it and re-uploads the planes. Stop rewinds the file and the clock to frame zero, and Dispose
 * closes the native handle.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Audio;

using Brivizo.OpenGL.WebGL;
using Brivizo.DotNet;

namespace Brivizo.Video
{
    internal class TheoraPlayer : IDisposable
	{
        // THEORAFILE STUFF

        private FNAGLFunctions gl;
        private GraphicsDevice graphicsDevice;
        private string file;
        /// <summary>
        /// Native Theorafile handle. IntPtr.Zero means no file is open; Open refuses to run unless
        /// it is zero, and Ended, Stop and AudioBufferRequested test it before touching the file.
        /// </summary>
        private IntPtr video;
        /// <summary>
        /// Index 0 holds the full-size Y plane, and indexes 1 and 2 hold the half-size chroma
        /// planes; GetTexture hands out index 0.
        /// </summary>
        private Texture[] yuvTextures;
        
        private Stopwatch timer;
        private int width, height;
        private double fps;
        /// <summary>
        /// Index of the last frame the stopwatch was judged to have reached; UpdateTexture only
        /// decodes when time has moved past it.
        /// </summary>
        private int curFrame;

        private byte[] buffer;

        public double Volume { get; set; }

        // AUDIO STUFF

        private static readonly float[] audioData = new float[audioBufferSize];
        private DynamicSoundEffectInstance audioStream = null;
        private const int audioBufferSize = 8192;
        
		// PUBLIC METHODS

		public TheoraPlayer(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
			// The raw GL function table is needed for glTexImage2D and glTexSubImage2D, which
			// upload straight from the pinned decode buffer.
			gl = ((FNAGraphicsDevice)graphicsDevice.GraphicsDeviceProvider).GLFunctions;
            timer = new Stopwatch();

            // The video effect is stored on the device's BuiltinAssets, so it is built once per
            // device and any later players reuse it.
            if (graphicsDevice.BuiltinAssets.VideoEffect == null)
            {
				CreateVideoEffect(graphicsDevice);
            }

            Volume = 1.0;
        }

        /// <summary>
        /// Only the two chroma planes are bound here, to samp1 and samp2; the shader reads luma
        /// from texSampler, and GetTexture exposes plane 0 for the draw call.
        /// </summary>
        public void BeginDrawTexture(SpriteBatch batch, RectangleF rect, Color color)
        {
            UpdateTexture();

			Effect effect = batch.GraphicsDevice.BuiltinAssets.VideoEffect;
			effect.SetSampler(1, yuvTextures[1], "samp1", TextureWrap.Clamp, TextureFilter.Linear);
			effect.SetSampler(2, yuvTextures[2], "samp2", TextureWrap.Clamp, TextureFilter.Linear);
		}

        public Texture GetTexture()
        {
            return yuvTextures[0];
        }

        private bool disposed;

        ~TheoraPlayer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		// PRIVATE METHODS

		private void UpdateTexture()
        {
            // Volume is pushed to the audio stream on every frame update, so a change to Volume
            // takes effect on the next draw.
            UpdateVolume();

            TimeSpan curtime = timer.Elapsed;
            // Target frame from elapsed time, for example 2.5 s at 30 fps gives frame 75; with
            // curFrame at 70 the read below is asked to advance 5 frames.
            int f = (int)(curtime.TotalSeconds * fps);
            if (f > curFrame)
            {
                using (WrappedPointer buffer = new WrappedPointer(this.buffer))
                {
                    int r = Theorafile.tf_readvideo(video, buffer, f - curFrame);
                    // curFrame moves to the target even when the read returns 0, in which case the
                    // textures keep showing the previous frame.
                    curFrame = f;

                    int offset = 0;
                    if (r != 0)
                    {
                        // Planes lie back to back in the buffer; for 640x480 the offsets are 0,
                        // 307200 and 384000.
                        for (int i = 0; i < yuvTextures.Length; i += 1)
                        {
                            GL.BindTexture(GLenum.GL_TEXTURE_2D, yuvTextures[i]);
                            gl.glTexSubImage2D(
                                GLenum.GL_TEXTURE_2D,
                                0,
                                0,
                                0,
                                yuvTextures[i].Width,
                                yuvTextures[i].Height,
                                GLenum.GL_LUMINANCE,
                                GLenum.GL_UNSIGNED_BYTE,
                                buffer.Pointer + offset
                            );
                            GL.BindTexture(GLenum.GL_TEXTURE_2D, null);
                            offset += yuvTextures[i].Width * yuvTextures[i].Height;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fails if a file is already open; the name is stored before that check and then extended
        /// with ".ogv".
        /// </summary>
        public void Open(string file)
        {
            this.file = file;

            if (video != IntPtr.Zero)
            {
                throw new InvalidOperationException("Can't open video file '" + file + "': already open");
            }

            file += ".ogv";
            if (!File.Exists(file))
            {
                throw new FileLoadException(file, fileNotFound: true, "Can't open video file '" + file + "': file not found");
            }

            if (Theorafile.tf_fopen(file, out video) < 0)
            {
                throw new InvalidFormatException("Can't open video file '" + file + "': tf_open failed");
            }

            if (Theorafile.tf_hasvideo(video) == 0)
            {
                throw new InvalidFormatException("Can't open video file '" + file + "': no video stream found");
            }

            if (Theorafile.tf_hasaudio(video) != 0 && !FNAWindow.NoAudioHardware)
            {
                // Buffer audio
                Theorafile.tf_audioinfo(video, out int aChannels, out int aSampleRate);

                audioStream = new DynamicSoundEffectInstance(aSampleRate, (AudioChannels)aChannels);
                audioStream.BufferNeeded += AudioBufferRequested;
                UpdateVolume();

                // Account for overrun, Theora audio is... interesting.
                for (int i = 0; i < 4; i++)
                {
                    // Buffer audio data;
                    AudioBufferRequested(audioStream, EventArgs.Empty);
                    // Pending count still equal to i means the call just made queued no buffer, so
                    // prebuffering stops; otherwise up to four buffers are queued before playback.
                    if (audioStream.PendingBufferCount == i)
                    {
                        break;
                    }
                }
            }

            Theorafile.tf_videoinfo(video, out width, out height, out fps);

            // Y plus two quarter-size chroma planes need width*height*1.5 bytes, for example
            // 460800 of the 614400 allocated at 640x480.
            buffer = new byte[width * height * 2];

            // Must follow tf_videoinfo and the buffer allocation, since BufferFrame uses width,
            // height and buffer.
            BufferFrame();
        }

        private void BufferFrame()
        {
            // The read is repeated until it returns nonzero, so the textures are created from a
            // decoded frame rather than an empty buffer.
            using (WrappedPointer buffer = new WrappedPointer(this.buffer))
            {
                while (Theorafile.tf_readvideo(video, buffer, 1) == 0);

                yuvTextures = new Texture[3];
                int offset = 0;
                for (int i = 0; i < yuvTextures.Length; i += 1)
                {
                    // Chroma planes use integer halving, so an odd width of 641 gives 320 columns.
                    yuvTextures[i] = new Texture(
                        i == 0 ? width : width / 2,
                        i == 0 ? height : height / 2,
                        false
                    );
                    GL.BindTexture(GLenum.GL_TEXTURE_2D, yuvTextures[i]);
                    // glTexImage2D allocates each texture's storage at these sizes; UpdateTexture
                    // later overwrites it in place with glTexSubImage2D at the same sizes.
                    gl.glTexImage2D(
                        GLenum.GL_TEXTURE_2D,
                        0,
                        GLenum.GL_LUMINANCE,
                        yuvTextures[i].Width,
                        yuvTextures[i].Height,
                        0,
                        GLenum.GL_LUMINANCE,
                        GLenum.GL_UNSIGNED_BYTE,
                        buffer.Pointer + offset
                    );
                    GL.BindTexture(GLenum.GL_TEXTURE_2D, null);
                    offset += yuvTextures[i].Width * yuvTextures[i].Height;
                }
            }

            GL.ThrowErrors(false);
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }

        /// <summary>
        /// Also true once Dispose has zeroed the handle.
        /// </summary>
        public bool Ended { get { return video == IntPtr.Zero || Theorafile.tf_eos(video) != 0; } }

        public void Play()
        {
            // Stopwatch.Start continues from any time already elapsed; only Stop resets it to
            // zero.
            timer.Start();

            if (audioStream != null)
            {
                audioStream.Play();
            }
        }

        public void Stop()
        {
            // A closed video is left as it is; one that has reached its end is rewound too.
            if (video == IntPtr.Zero)
            {
                return;
            }

            timer.Stop();
            timer.Reset();

            if (audioStream != null)
            {
                audioStream.Stop();
            }

            // Clock and frame counter both return to zero, so the next UpdateTexture measures from
            // the start again.
            curFrame = 0;

            if (video != IntPtr.Zero)
            {
                Theorafile.tf_reset(video);
                // After tf_reset, the first frame is decoded again and a new set of plane textures
                // is created from it.
                BufferFrame();
            }
        }

        public void UpdateVolume()
        {
            if (audioStream == null)
            {
                return;
            }
            audioStream.Volume = (float)Volume;
        }

        private void AudioBufferRequested(object sender, EventArgs e)
        {
            // The stream can still raise BufferNeeded after the file is closed or the player
            // disposed, so requests at those times are ignored.
            if (disposed || audioStream == null || video == IntPtr.Zero)
            {
                return;
            }
            try
            {
                int r;
                using (WrappedPointer buf = new WrappedPointer(audioData))
                {
                    // Reads up to audioBufferSize floats; r is the count actually read, and only
                    // that many are submitted.
                    r = Theorafile.tf_readaudio(
                        video,
                        buf,
                        audioBufferSize
                    );
                }
                if (r > 0)
                {
                    audioStream.SubmitFloatBufferEXT(audioData, 0, r);
                }
                else if (Theorafile.tf_eos(video) == 1)
                {
                    // At end of stream the handler unsubscribes itself, so the stream stops asking
                    // this player for data.
                    audioStream.BufferNeeded -= AudioBufferRequested;
                }
            }
            catch (Exception ex)
            {
                // Errors are written to the console and not rethrown out of the event handler.
                Console.WriteLine($"Error in TheoraPlayer.AudioBufferRequested (disposed={disposed}): " + ex.Message);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // Even in a Finalize call, File still needs to be released
            Theorafile.tf_close(ref video);
            // The handle is closed in both the finalizer and Dispose paths because it is native
            // memory the GC cannot free.
            video = IntPtr.Zero;

            if (disposing)
            {
                // Managed objects only
                Stop();

                // The audio stream is managed, so it is released only on the Dispose path.
                if (audioStream != null && !audioStream.IsDisposed)
                {
                    audioStream.Dispose();
                }
            }

            // Set disposed regardless of disposing flag to prevent frivolous dispose calls
            disposed = true;
        }

        /// <summary>
        /// The fragment shader samples one channel from each plane, subtracts the offset vector and
        /// takes dot products for R, G and B; the result is tinted by vColor, and pixels whose
        /// alpha is at or below testAlpha are discarded.
        /// </summary>
        private static readonly List<string> fragLines = new List<string> {
            "#ifdef GL_ES",
            "precision mediump float;",
            "#endif",
            "",
            "uniform sampler2D texSampler;",
            "uniform float testAlpha;",
            "varying lowp vec4 vColor;",
            "varying vec2 vTexCoords;",
            "uniform sampler2D samp1;",
            "uniform sampler2D samp2;",
            "",
            "const vec3 offset = vec3(-0.0625, -0.5, -0.5);",
            "const vec3 Rcoeff = vec3(1.164,  0.000,  1.596);",
            "const vec3 Gcoeff = vec3(1.164, -0.391, -0.813);",
            "const vec3 Bcoeff = vec3(1.164,  2.018,  0.000);",
            "",
            "void main() {",
            "    vec2 tcoord;",
            "    vec3 yuv, rgb;",
            "    yuv.x = texture2D(texSampler, vTexCoords).r;",
            "    yuv.y = texture2D(samp1, vTexCoords).r;",
            "    yuv.z = texture2D(samp2, vTexCoords).r;",
            "    yuv += offset;",
            "    rgb.r = dot(yuv, Rcoeff);",
            "    rgb.g = dot(yuv, Gcoeff);",
            "    rgb.b = dot(yuv, Bcoeff);",
            "    vec4 color = vec4(rgb, 1.0) * vColor;",
            "    if (color.a <= testAlpha)",
            "        discard;",
            "    gl_FragColor = color;",
            "}"
        };
        /// <summary>
        /// Joined once during static initialisation; fragLines is declared above it, so the list
        /// already exists at that point.
        /// </summary>
        private static readonly string fragSource = string.Join("\n", fragLines);

		public static List<string> FragLines { get { return fragLines; } }
		public static string FragSource { get { return fragSource; } }

		private static void CreateVideoEffect(GraphicsDevice graphicsDevice)
		{
			Dictionary<BuiltinShader, Shader> shaders = graphicsDevice.BuiltinAssets.Shaders;
			Dictionary<BuiltinProgram, ShaderProgram> shaderPrograms = graphicsDevice.BuiltinAssets.ShaderPrograms;

			Shader c;

			BuiltinShader builtinShader = BuiltinShader.VideoBatchVertex;
			try
			{
				c = Shader.Compile(null, Shader.BatchVertexSource, ShaderType.Vertex, "Internal: Video player batch vertex", Array.Empty<string>());
				shaders[builtinShader] = c;
				GL.ThrowErrors(false);

				// builtinShader is updated before each compile, so a debug error message names the
				// shader that failed.
				builtinShader = BuiltinShader.VideoBatchFragment;
				c = Shader.Compile(null, fragSource, ShaderType.Fragment, "Internal: Video player batch fragment", Array.Empty<string>());
				shaders[builtinShader] = c;
				GL.ThrowErrors(true);
			}
			catch (Exception e)
			{
				string message = e is GLError ? ((GLError)e).GetMessage() : e.Message;
				if (GL.Debug)
				{
					throw new OpenGLException($"An OpenGL error occurred while loading built-in video shader {builtinShader.GetName()}: {message}");
				}
				else
				{
					throw new OpenGLException($"An OpenGL error occurred while loading built-in video shaders: {message}");
				}
			}

			BuiltinProgram builtinProgram = BuiltinProgram.VideoBatch;
			try
			{
				// The program links the two shaders just stored in the shared dictionary.
				ShaderProgram shaderProgram = new ShaderProgram(graphicsDevice, shaders[BuiltinShader.VideoBatchVertex], shaders[BuiltinShader.VideoBatchFragment]);
				shaderPrograms[builtinProgram] = shaderProgram;
				GL.ThrowErrors(true);
			}
			catch (Exception e)
			{
				string message = e is GLError ? ((GLError)e).GetMessage() : e.Message;
				if (GL.Debug)
				{
					throw new OpenGLException($"An OpenGL error occurred while loading built-in video shader program {builtinProgram.GetName()}: {message}");
				}
				else
				{
					throw new OpenGLException($"An OpenGL error occurred while loading built-in video shader programs: {message}");
				}
			}

			string builtinEffect = "videoEffect";
			Effect effect;
			try
			{
				effect = new Effect();
				effect.AddProgram("default", shaderPrograms[BuiltinProgram.VideoBatch]);
				GL.ThrowErrors(true);

				// VideoEffect is assigned only after every step has succeeded, so a failure leaves
				// it null and a later player will try to build it again.
				graphicsDevice.BuiltinAssets.VideoEffect = effect;
			}
			catch (Exception e)
			{
				string message = e is GLError ? ((GLError)e).GetMessage() : e.Message;
				if (GL.Debug)
				{
					throw new OpenGLException($"An OpenGL error occurred while loading built-in video effect {builtinEffect}: {message}");
				}
				else
				{
					throw new OpenGLException($"An OpenGL error occurred while loading built-in video effects: {message}");
				}
			}
		}
    }
}
