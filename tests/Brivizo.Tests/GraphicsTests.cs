/*
 * Tests the graphics layer on the live GL context shared through GLFixture: each test builds
 * render targets, textures, canvases, effects or stencil states, draws with them, and checks the
 * result by reading pixels or texels back. Each test instance owns a ContentManager and a
 * temporary folder under that manager's content root, and Dispose releases both. Asynchronous
 * loads go through gl.Pump with a readiness predicate before anything is read. Effect tests write
 * GLSL with a two-level include chain plus an Effect JSON into the folder, load it, and draw it
 * through DrawnWith. The Collection attribute puts the class with the other GL tests, so xUnit
 * does not run them in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brivizo.Collections;
using Brivizo.Gif;
using Brivizo.OpenGL.WebGL;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// The graphics device, render targets, textures, shaders, effects and stencil states, drawn
    /// for real on the game's GL context and read back with glReadPixels.
    /// </summary>
    [Collection("GL")]
    public class GraphicsTests : IDisposable
    {
        /// <summary>
        /// The shared fixture supplies the device, the game and the Pixel, Texel and Pump helpers
        /// that every test reads results through.
        /// </summary>
        readonly GLFixture gl;
        readonly ContentManager content;
        readonly TempFolder folder;

        public GraphicsTests(GLFixture gl)
        {
            this.gl = gl;
            // A manager of the test's own, so an asset that fails to load stays with it.
            content = new ContentManager(gl.Device, "Content");
            // Shader includes must lie under the content root, so the test's files go there.
            folder = TempFolder.UnderContentRoot(content);
        }

        /// <summary>
        /// The content manager is disposed before the folder holding its source files is deleted.
        /// </summary>
        public void Dispose()
        {
            content.Dispose();
            folder.Dispose();
        }

        [Fact]
        public void RenderTargetIsClearedWithItsAttachmentAndReadBack()
        {
            GraphicsDevice device = gl.Device;
            using (var target = new RenderTarget(16, 8, false))
            {
                // The extra texture has the target's 16x8 size and is attached as colour
                // attachment 1.
                var extra = new Texture(16, 8, false);
                target.SetAttachment(1, extra);

                // Restores the backbuffer even when an assertion fails.
                using (device.SetRenderTarget(target, true))
                {
                    // Binding a target sets the viewport to the target's full size at the origin.
                    Assert.Equal(new Rectangle(0, 0, 16, 8), device.Viewport);
                    device.Clear(new Color(10, 20, 30, 255));

                    // (0,0) and (15,7) are opposite corners of the 16x8 target, so the clear
                    // covered the whole surface.
                    AssertColor(new Color(10, 20, 30, 255), gl.Pixel(0, 0));
                    AssertColor(new Color(10, 20, 30, 255), gl.Pixel(15, 7));
                    // The extra colour attachment is a draw buffer too, so it is cleared as well.
                    AssertColor(new Color(10, 20, 30, 255), gl.Pixel(15, 7, attachment: 1));

                    // Unbinding inside the using block puts the viewport back to the window's
                    // size; the block's dispose still runs afterwards.
                    device.SetRenderTarget(null);
                    Assert.Equal(new Rectangle(0, 0, GLFixture.Width, GLFixture.Height), device.Viewport);
                }
            }
        }

        [Fact]
        public void RenderTargetStateRestoresTargetAndViewport()
        {
            GraphicsDevice device = gl.Device;
            using (var outer = new RenderTarget(8, 8, false))
            using (var inner = new RenderTarget(4, 4, false))
            using (device.SetRenderTarget(outer, true))
            {
                // The outer viewport is a sub-rectangle, so the check after the inner block shows
                // that the exact viewport is restored rather than reset to the full 8x8.
                device.Viewport = new Rectangle(2, 2, 4, 4);
                using (device.SetRenderTarget(inner, true))
                {
                    Assert.Same(inner, device.RenderTarget);
                    // The inner target gets a viewport of its own full 4x4 size, whatever the
                    // outer viewport was.
                    Assert.Equal(new Rectangle(0, 0, 4, 4), device.Viewport);
                }
                Assert.Same(outer, device.RenderTarget);
                Assert.Equal(new Rectangle(2, 2, 4, 4), device.Viewport);
            }
        }

        [Fact]
        public void PngAndTgaLoadThroughContentManager()
        {
            Texture png = content.LoadTexture(DataFile("content_image.png"), false, false, false);
            Texture tga = content.LoadTexture(DataFile("gfx_texture.tga"), true, false);
            // Both loads complete during pumping, and no size or texel is read until both report
            // Ready.
            gl.Pump(() => png.Ready && tga.Ready, content);

            Assert.Equal(2, png.Width);
            Assert.Equal(2, png.Height);
            AssertColor(Lime, gl.Texel(png, 1, 0), 0);
            AssertColor(Blue, gl.Texel(png, 0, 1), 0);
            // disposeCanvas false keeps the Canvas for reading.
            AssertColor(Lime, png.GetPixelData().GetPixel(1, 0), 0);

            // The 3x2 TGA holds red at (0,0), blue at (0,1) and a half-transparent pixel at (2,0).
            // Each colour channel of that pixel is scaled by 128/255 on upload, so 200 becomes
            // about 100, 100 about 50 and 50 about 25.
            Assert.Equal(3, tga.Width);
            Assert.Equal(2, tga.Height);
            AssertColor(Red, gl.Texel(tga, 0, 0), 0);
            AssertColor(Blue, gl.Texel(tga, 0, 1), 0);
            // Premultiplied on upload: 200, 100, 50 at alpha 128.
            AssertColor(new Color(100, 50, 25, 128), gl.Texel(tga, 2, 0), 1);
        }

        [Fact]
        public void TextureGifHasOneTexturePerFrameAndItsInstanceShowsTheCurrentOne()
        {
            TextureGif gif = content.LoadTextureGif(DataFile("content_anim.gif"), false, false, true);
            gl.Pump(() => gif.Ready, content);

            // One texture is kept for each of the GIF's three frames.
            Assert.Equal(3, gif.Textures.Count);
            // Frames are composited on the whole screen: frame 1 adds a lime 2x2 at (1,1) on red.
            AssertColor(Red, gl.Texel(gif.Textures[0], 1, 1), 0);
            AssertColor(Lime, gl.Texel(gif.Textures[1], 1, 1), 0);
            AssertColor(Red, gl.Texel(gif.Textures[1], 0, 0), 0);

            // The clock is a captured local, so assigning now moves the time that the instance
            // reads on Update.
            var now = TimeSpan.Zero;
            var instance = (TextureGifInstance)gif.CreateInstance(() => now);
            instance.Play();
            // 0.15 s after Play, Update has moved past the first frame, as the assertion on the
            // second texture shows.
            now = TimeSpan.FromSeconds(0.15);
            instance.Update();
            // Casting the instance to Texture yields the texture of its current frame.
            Assert.Same(gif.Textures[1], (Texture)instance);
        }

        [Fact]
        public void Base64TextureAndRegionUpdate()
        {
            // The data URI wraps the same 2x2 PNG that the file-based test uses.
            string b64 = "data:image/png;base64," + Convert.ToBase64String(System.IO.File.ReadAllBytes(DataFile("content_image.png")));
            // No Pump call comes before the assertions here; the texture is read straight after
            // loading.
            Texture texture = content.LoadBase64Texture("gfx-b64", b64, false, false);
            Assert.Equal(2, texture.Width);
            AssertColor(Red, gl.Texel(texture, 0, 0), 0);

            // A 1x1 patch written at (1,1) changes only that texel, which is why (0,0) is still
            // red afterwards.
            var patch = new CanvasPixelData(1, 1);
            patch.SetPixel(0, 0, new Color(1, 2, 3, 255));
            texture.UpdateRegion(patch, 1, 1);
            AssertColor(new Color(1, 2, 3, 255), gl.Texel(texture, 1, 1), 0);
            AssertColor(Red, gl.Texel(texture, 0, 0), 0);
        }

        [Fact]
        public void CanvasDrawnWithContextUploadsToTexture()
        {
            var stampPixels = new CanvasPixelData(2, 2);
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 2; x++)
                    stampPixels.SetPixel(x, y, Lime);

            using (var canvas = new Canvas(4, 4))
            using (var stamp = new Canvas(stampPixels))
            {
                using (ICanvasContext context = canvas.CreateContext())
                {
                    context.Clear();
                    // The 2x2 stamp at (2,1) covers x 2..3 and y 1..2, so (3,2) is lime while
                    // (1,1), outside it, stays transparent after Clear.
                    context.Draw(stamp, new PointF(2, 1));
                }

                CanvasPixelData pixels = canvas.GetPixelData();
                AssertColor(Lime, pixels.GetPixel(3, 2), 0);
                AssertColor(new Color(0, 0, 0, 0), pixels.GetPixel(1, 1), 0);
                // A region read starts at its own top-left.
                AssertColor(Lime, canvas.GetPixelData(new Rectangle(2, 1, 2, 2)).GetPixel(0, 0), 0);

                // A texture made from the canvas keeps the canvas's coordinates, so (2,1) is lime
                // and (0,3) is transparent.
                using (var texture = new Texture(canvas, false, false, false))
                {
                    AssertColor(Lime, gl.Texel(texture, 2, 1), 0);
                    AssertColor(new Color(0, 0, 0, 0), gl.Texel(texture, 0, 3), 0);
                }
            }
        }

        [Fact]
        public void CanvasDrawWithOpacityBlendsOverWhatIsThere()
        {
            var redPixels = new CanvasPixelData(2, 1);
            redPixels.SetPixel(0, 0, Red);
            redPixels.SetPixel(1, 0, Red);
            var whitePixels = new CanvasPixelData(1, 1);
            whitePixels.SetPixel(0, 0, White);

            using (var canvas = new Canvas(redPixels))
            using (var white = new Canvas(whitePixels))
            {
                using (var context = (Brivizo.FNAEXT.CanvasContext)canvas.CreateContext())
                {
                    // The first draw places the white pixel at a point; the second fits it into
                    // the rectangle (1,0,1,1). Both draws use 0.5 opacity.
                    context.Draw(white, new Point(0, 0), 0.5f);
                    context.Draw(white, new Rectangle(1, 0, 1, 1), 0.5f);
                }

                CanvasPixelData pixels = canvas.GetPixelData();
                // White at 0.5 over red gives R = 255, and G and B = 255 * 0.5 + 0 * 0.5 = 127.5,
                // stored as 127; alpha stays 255.
                AssertColor(new Color(255, 127, 127, 255), pixels.GetPixel(0, 0));
                AssertColor(new Color(255, 127, 127, 255), pixels.GetPixel(1, 0));
            }
        }

        /// <summary>
        /// The include pulls in a second include that declares the tint uniform, which makes a
        /// two-level include chain.
        /// </summary>
        const string TintInclude =
            "#include \"tintuniform.glsl\"\n" +
            "vec4 tinted(vec4 c) { return c * tint; }\n";

        /// <summary>
        /// With TINTED defined the shader outputs the vertex colour times tint; without it, it
        /// outputs a constant magenta.
        /// </summary>
        const string TintFragment =
            "#ifdef GL_ES\n" +
            "precision mediump float;\n" +
            "#endif\n" +
            "#include \"tint.glsl\"\n" +
            "varying lowp vec4 vColor;\n" +
            "void main() {\n" +
            "#ifdef TINTED\n" +
            "    gl_FragColor = tinted(vColor);\n" +
            "#else\n" +
            "    gl_FragColor = vec4(1.0, 0.0, 1.0, 1.0);\n" +
            "#endif\n" +
            "}\n";

        /// <summary>
        /// Writes tint.frag with its includes (tint.glsl includes tintuniform.glsl in turn) and
        /// an Effect JSON whose one program uses it; returns the JSON's content name.
        /// </summary>
        string WriteTintEffect(string name, string defines)
        {
            // Every call writes all three shader files again; only the JSON name and the defines
            // fragment differ between effects.
            folder.WriteContent("tintuniform.glsl", "uniform vec4 tint;\n");
            folder.WriteContent("tint.glsl", TintInclude);
            string frag = folder.WriteContent("tint.frag", TintFragment);
            // No vertex shader named: the built-in batch vertex shader is used.
            return folder.WriteContent(name + ".json",
                "{ \"Programs\": [ { \"Name\": \"" + name + "\", \"FragmentShader\": \"" + frag + "\"" + defines + " } ] }");
        }

        /// <summary>
        /// Draws a white 8x8 rectangle over black with the effect and returns the centre pixel.
        /// Because the vertex colour is white, a tinted result equals the tint itself.
        /// </summary>
        Color DrawnWith(Effect effect)
        {
            GraphicsDevice device = gl.Device;
            using (var target = new RenderTarget(8, 8, false))
            using (var batch = new SpriteBatch(device))
            using (device.SetRenderTarget(target, true))
            {
                device.Clear(Color.Black);
                batch.Begin(BatchSortMode.None, TextureFilter.Linear, TextureWrap.Repeat, effect);
                batch.DrawRectangle(new RectangleF(0, 0, 8, 8), White);
                batch.End();
                return gl.Pixel(4, 4);
            }
        }

        [Fact]
        public void EffectFromJsonCompilesIncludeLinksAndTakesUniform()
        {
            Effect effect = content.Load<Effect>(WriteTintEffect("tint", ", \"FragmentDefines\": [ \"TINTED\" ]"));
            gl.Pump(() => effect.Ready, content);
            Assert.True(effect.Programs.HasProgram("tint"));

            // A tint of (0,1,0,1) times white gives lime.
            effect["tint"].SetValue(new Vector4(0, 1, 0, 1));

            AssertColor(Lime, DrawnWith(effect));
        }

        [Fact]
        public void SecondEffectOnALoadedShaderWithIncludesRecompilesIt()
        {
            Effect tinted = content.Load<Effect>(WriteTintEffect("tint", ", \"FragmentDefines\": [ \"TINTED\" ]"));
            gl.Pump(() => tinted.Ready, content);

            // The shader file is cached now, so this Effect gets it through Recompile.
            Effect plain = content.Load<Effect>(WriteTintEffect("plain", ""));
            gl.Pump(() => plain.Ready, content);

            // Magenta shows that the second effect got a build without TINTED; a reused TINTED
            // build would give white times an unset tint instead.
            AssertColor(new Color(255, 0, 255, 255), DrawnWith(plain));
        }

        [Fact]
        public void ShaderCompileErrorNamesFileAndLine()
        {
            folder.WriteContent("broken.glsl", "float ok() { return 1.0; }\nfloat bad() { return 2.0 }\n");
            string frag = folder.WriteContent("broken.frag", "#include \"broken.glsl\"\nvoid main() { gl_FragColor = vec4(ok()); }\n");

            // The compile runs during pumping, so the ShaderException comes out of Pump.
            Shader shader = content.LoadShader(frag);
            var error = Assert.Throws<ShaderException>(() => gl.Pump(() => shader.Ready, content));

            Assert.True(error.Message.Contains("\"" + Path.Combine(folder.FullPath, "broken.glsl") + "\", line 2:"), error.Message);
        }

        /// <summary>
        /// An include whose full path is known, as ShaderInclude.FinalizeContent sets it.
        /// </summary>
        class PathInclude : ShaderInclude
        {
            /// <summary>
            /// Setting FullPath directly lets ReplaceIncludes match includes by path without any
            /// files on disk.
            /// </summary>
            public PathInclude(string fullPath, string code) : base(code)
            {
                FullPath = fullPath;
            }
        }

        [Fact]
        public void NestedShaderIncludesAreInlinedAndListedByFile()
        {
            // main.frag includes fx/common.glsl, which in turn includes lib/math.glsl relative to
            // fx.
            string main = "precision mediump float;\n#include \"fx/common.glsl\"\nvoid main() { gl_FragColor = vec4(common()); }\n";
            string common = "#include \"lib/math.glsl\"\nfloat common() { return sq(0.5); }\n";
            string math = "float sq(float x) { return x * x; }\n";

            // Names resolve from the including file's folder; nested includes are not listed.
            Assert.Equal(new[] { "/game/shaders/fx/common.glsl" }, Shader.GetIncludes(main, "/game/shaders/main.frag"));

            var includes = new List<ShaderInclude>
            {
                new PathInclude("/game/shaders/fx/common.glsl", common),
                new PathInclude("/game/shaders/fx/lib/math.glsl", math),
            };
            // The list of filenames starts with the main file and then names each include in the
            // order it was inlined.
            string source = Shader.ReplaceIncludes(null, main, "/game/shaders/main.frag", includes, out List<string> filenames);

            // #line markers appear only with a device's DebugShaderSource on.
            string code = string.Join("\n", source.Split('\n').Where(l => !l.StartsWith("#line")));
            // math is inlined where common's include line stood, and common is in turn inlined
            // where main's include line stood.
            Assert.Equal("precision mediump float;\n" + math + "float common() { return sq(0.5); }\nvoid main() { gl_FragColor = vec4(common()); }\n", code);
            Assert.Equal(new[] { "/game/shaders/main.frag", "/game/shaders/fx/common.glsl", "/game/shaders/fx/lib/math.glsl" }, filenames);
        }

        [Fact]
        public void StencilMaskLeavesMaskedPixelsAndDisabledTurnsItOff()
        {
            GraphicsDevice device = gl.Device;
            using (var target = new RenderTarget(16, 16, true, false))
            using (var batch = new SpriteBatch(device))
            using (device.SetRenderTarget(target, true))
            {
                device.Clear(Color.Black);

                // Left half red, writing 1 into the stencil buffer.
                StencilState.Write(1).Apply();
                batch.Begin();
                batch.DrawRectangle(new RectangleF(0, 0, 8, 16), Red);
                batch.End();

                // Everything blue except where the stencil holds 1.
                StencilState.MaskWhereStencil(StencilFunc.Equal, 1).Apply();
                batch.Begin();
                batch.DrawRectangle(new RectangleF(0, 0, 16, 16), Blue);
                batch.End();

                // Pixel (3,8) lies in the left, stencilled half and stays red; (12,8) lies in the
                // right half and turns blue.
                AssertColor(Red, gl.Pixel(3, 8));
                AssertColor(Blue, gl.Pixel(12, 8));

                // SetDefaultState turns the test off; the same mask applied again turns it back on.
                device.SetDefaultState(true);
                StencilState.MaskWhereStencil(StencilFunc.Equal, 1).Apply();
                batch.Begin();
                batch.DrawRectangle(new RectangleF(0, 0, 16, 16), Lime);
                batch.End();

                // Red at (3,8) shows that the lime draw was masked, so the stencil values written
                // earlier survived SetDefaultState.
                AssertColor(Red, gl.Pixel(3, 8));

                // With the stencil test off again the top row is drawn across both halves.
                StencilState.Disabled.Apply();
                batch.Begin();
                batch.DrawRectangle(new RectangleF(0, 0, 16, 1), Lime);
                batch.End();

                // A 1-pixel row is drawn across both halves, so pixels on both sides of the
                // stencil boundary are lime.
                AssertColor(Lime, gl.Pixel(3, 0));
                AssertColor(Lime, gl.Pixel(12, 0));
            }
        }

        [Fact]
        public void DebugOptionsCheckGLErrorsAtEndOfFrame()
        {
            GLFixture.TestGame game = gl.Game;
            // The debug flags are on the shared game, so the finally block turns both flags off
            // again for later tests.
            game.Debug.OpenGL.Debug = true;
            game.Debug.OpenGL.Frequency = OpenGLDebugFrequency.EveryFrame;
            try
            {
                // An invalid enum raises GL_INVALID_ENUM, which the end of the frame reports.
                GL.Enable(0x7FFF);
                var error = Assert.Throws<GLError>(() => game.EndFrame(TimeSpan.Zero, TimeSpan.Zero));
                // Exactly one error is collected, and it is the one raised by GL.Enable above.
                Assert.Equal(new[] { GL.INVALID_ENUM }, error.Errors);
                Assert.Equal("OpenGL errors have occurred: Invalid Enum", error.Message);
                // From then on every GL.ThrowErrors call checks.
                Assert.True(GL.Debug);

                // The flags were drained, so a clean frame passes.
                game.EndFrame(TimeSpan.Zero, TimeSpan.Zero);
            }
            finally
            {
                GL.Debug = false;
                game.Debug.OpenGL.Debug = false;
            }
        }
    }
}
