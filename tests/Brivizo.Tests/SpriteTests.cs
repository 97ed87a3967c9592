using System;
using Brivizo.Collections;
using Brivizo.DrawBucketing;
using Brivizo.Mode7;
using Brivizo.OpenGL.WebGL;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// SpriteBatch, DrawBucket with ScreenSprites, and the Mode7 renderer, each drawing into a
    /// render target that is read back with glReadPixels.
    /// </summary>
    [Collection("GL")]
    public class SpriteTests
    {
        readonly GLFixture gl;

        public SpriteTests(GLFixture gl)
        {
            this.gl = gl;
        }

        /// <summary>
        /// 2x2: red, lime on top; blue, white below.
        /// </summary>
        static Texture Quadrants()
        {
            var data = new ByteArray(16);
            Color[] colors = { Red, Lime, Blue, White };
            for (int i = 0; i < 4; i++)
            {
                data[i * 4] = colors[i].R;
                data[i * 4 + 1] = colors[i].G;
                data[i * 4 + 2] = colors[i].B;
                data[i * 4 + 3] = colors[i].A;
            }
            return new Texture(2, 2, data, GL.RGBA, false);
        }

        static Texture Solid(Color color)
        {
            var data = new ByteArray(4);
            data[0] = color.R;
            data[1] = color.G;
            data[2] = color.B;
            data[3] = color.A;
            return new Texture(1, 1, data, GL.RGBA, false);
        }

        [Fact]
        public void SpriteBatchPlacesPlainRotatedAndFlippedQuads()
        {
            GraphicsDevice device = gl.Device;
            using (Texture texture = Quadrants())
            using (var target = new RenderTarget(64, 32, false))
            using (var batch = new SpriteBatch(device))
            using (device.SetRenderTarget(target, true))
            {
                device.Clear(Color.Black);

                batch.Begin(BatchSortMode.None, TextureFilter.Nearest, TextureWrap.Clamp);
                batch.Draw(texture, new RectangleF(0, 0, 8, 8), White);
                batch.Draw(texture, new RectangleF(16, 0, 8, 8), White, SpriteEffects.Mirror);
                batch.Draw(texture, new RectangleF(32, 0, 8, 8), White, SpriteEffects.Flip);
                // A quarter turn about the centre: with y down it turns clockwise.
                batch.Draw(texture, new RectangleF(48, 0, 8, 8), White, (float)(Math.PI / 2), new Vector2(4, 4));
                // Half off the bottom-right corner: still drawn.
                batch.Draw(texture, new RectangleF(60, 28, 8, 8), White);
                // A plain rectangle with per-corner colours.
                batch.DrawRectangle(new RectangleF(0, 16, 8, 8), new HdrColors(HdrColor.White, HdrColor.White, HdrColor.White, HdrColor.White));
                batch.End();

                AssertColor(Red, gl.Pixel(2, 2));
                AssertColor(Lime, gl.Pixel(6, 2));
                AssertColor(Blue, gl.Pixel(2, 6));
                AssertColor(White, gl.Pixel(6, 6));

                AssertColor(Lime, gl.Pixel(18, 2));
                AssertColor(Red, gl.Pixel(22, 2));

                AssertColor(Blue, gl.Pixel(34, 2));
                AssertColor(Red, gl.Pixel(34, 6));

                AssertColor(Blue, gl.Pixel(50, 2));
                AssertColor(Red, gl.Pixel(54, 2));
                AssertColor(Lime, gl.Pixel(54, 6));
                AssertColor(White, gl.Pixel(50, 6));

                AssertColor(Red, gl.Pixel(62, 30));

                AssertColor(White, gl.Pixel(4, 20));
                AssertColor(Black, gl.Pixel(12, 20));
            }
        }

        [Fact]
        public void TextureSortModeDrawsEachTextureTogether()
        {
            GraphicsDevice device = gl.Device;
            using (Texture a = Solid(Red))
            using (Texture b = Solid(Blue))
            using (var target = new RenderTarget(8, 8, false))
            using (var batch = new SpriteBatch(device))
            using (device.SetRenderTarget(target, true))
            {
                device.Clear(Color.Black);

                // a, b, a on the same spot: in call order a would end on top; sorted by texture,
                // b's child batch draws after all of a.
                batch.Begin(BatchSortMode.Texture, TextureFilter.Nearest, TextureWrap.Clamp);
                batch.Draw(a, new RectangleF(0, 0, 8, 8), White);
                batch.Draw(b, new RectangleF(0, 0, 8, 8), White);
                batch.Draw(a, new RectangleF(0, 0, 8, 8), White);
                batch.End();

                AssertColor(Blue, gl.Pixel(4, 4));
            }
        }

        [Fact]
        public void DrawBucketDrawsOpaqueAndBlendedSpritesInDepthOrder()
        {
            GraphicsDevice device = gl.Device;
            using (Texture white = Solid(White))
            using (var target = new RenderTarget(32, 8, false))
            using (var bucket = new DrawBucket())
            using (device.SetRenderTarget(target, true))
            {
                device.Clear(Color.Black, 1, 0, ClearOptions.Default);

                var material = new Material(ScreenSprite.BaseMaterial, OpacityType.Opaque, white);

                // Opaque: blue is nearer (smaller depth) than red, so it wins where they overlap,
                // whatever the order they were added in.
                bucket.Add(ScreenSprite.Draw(material, new RectangleF(0, 0, 8, 8), new HdrColor(255, 0, 0, 255), depth: 0.5));
                bucket.Add(ScreenSprite.Draw(material, new RectangleF(4, 0, 8, 8), new HdrColor(0, 0, 255, 255), depth: 0.2));

                // Blended over an opaque white square: half red at depth 0.3 and half blue at
                // depth 0.1, added front first. Back to front gives blue over (red over white).
                bucket.Add(ScreenSprite.Draw(material, new RectangleF(16, 0, 8, 8), new HdrColor(0, 0, 128, 128), depth: 0.1));
                bucket.Add(ScreenSprite.Draw(material, new RectangleF(16, 0, 8, 8), new HdrColor(128, 0, 0, 128), depth: 0.3));
                bucket.Add(ScreenSprite.Draw(material, new RectangleF(16, 0, 8, 8), new HdrColor(255, 255, 255, 255), depth: 0.9));

                bucket.Sort();
                bucket.Draw();

                AssertColor(Red, gl.Pixel(1, 4));
                AssertColor(Blue, gl.Pixel(6, 4));
                AssertColor(Blue, gl.Pixel(10, 4));
                AssertColor(new Color(127, 63, 191, 255), gl.Pixel(20, 4), 3);
            }
        }

        [Fact]
        public void DrawBucketDrawsTheMergedRunOfABatchThatEndsOnTheIndexRange()
        {
            GraphicsDevice device = gl.Device;
            using (Texture white = Solid(White))
            using (var target = new RenderTarget(16, 8, false))
            using (var bucket = new DrawBucket())
            using (device.SetRenderTarget(target, true))
            {
                device.Clear(Color.Black, 1, 0, ClearOptions.Default);

                // 16-bit indices reach 65536 vertices, 16384 sprites: the 16385th, farther back,
                // starts a second batch. All share one material, so they merge into one run.
                var material = new Material(ScreenSprite.BaseMaterial, OpacityType.Opaque, white);
                for (int i = 0; i < 16384; i++)
                    bucket.Add(ScreenSprite.Draw(material, new RectangleF(0, 0, 8, 8), new HdrColor(255, 0, 0, 255), depth: 0.2));
                bucket.Add(ScreenSprite.Draw(material, new RectangleF(8, 0, 8, 8), new HdrColor(0, 0, 255, 255), depth: 0.9));

                bucket.Sort();
                bucket.Draw();

                Assert.Equal(2, bucket.BatchCount);
                AssertColor(Red, gl.Pixel(4, 4));
                AssertColor(Blue, gl.Pixel(12, 4));
            }
        }

        /// <summary>
        /// An entity that draws a 4x4 red square centred on its projected position.
        /// </summary>
        class Marker : IMode7Entity
        {
            public Vector3 Position { get; set; }
            public bool Transparent => false;
            public Vector4 Drawn;
            public Texture Texture;

            public void RenderMode7(SpriteBatch batch, Vector3 cameraPosition, Vector3 cameraLookAt, Vector4 screenPosition, HdrColor fogColor)
            {
                Drawn = screenPosition;
                batch.Draw(Texture, new RectangleF(screenPosition.X - 2, screenPosition.Y - 2, 4, 4), White);
            }

            public void RenderMode7(DrawBucket bucket, Vector3 cameraPosition, Vector3 cameraLookAt, Vector4 screenPosition, HdrColor fogColor)
            {
                throw new NotSupportedException();
            }
        }

        // A floor seen in perspective: each screen row below the horizon maps to a ground
        // distance, each column to a sideways offset, turned by the camera angle.
        const string GroundFragment =
            "#ifdef GL_ES\n" +
            "precision mediump float;\n" +
            "#endif\n" +
            "uniform sampler2D texSampler;\n" +
            "uniform vec2 texSize;\n" +
            "uniform vec2 offset;\n" +
            "uniform vec3 camera;\n" +
            "uniform float aspectRatio;\n" +
            "uniform float cosAngle;\n" +
            "uniform float sinAngle;\n" +
            "varying lowp vec4 vColor;\n" +
            "varying vec2 vTexCoords;\n" +
            "void main() {\n" +
            "    float dist = camera.y / max(vTexCoords.y, 0.001);\n" +
            "    float side = (vTexCoords.x - 0.5) * aspectRatio * dist;\n" +
            "    vec2 ground = vec2(camera.x + side * cosAngle - dist * sinAngle, camera.z + side * sinAngle + dist * cosAngle);\n" +
            "    gl_FragColor = texture2D(texSampler, fract((ground + offset) / texSize)) * vColor;\n" +
            "}\n";

        const string QuadVertex =
            "uniform mat4 matrixTransform;\n" +
            "attribute vec3 inputPosition;\n" +
            "attribute vec2 inputTexCoords;\n" +
            "attribute vec4 inputTexSource;\n" +
            "attribute vec4 inputColor;\n" +
            "varying vec2 vTexCoords;\n" +
            "varying vec4 vTexSource;\n" +
            "varying vec4 vColor;\n" +
            "void main() {\n" +
            "    gl_Position = matrixTransform * vec4(inputPosition, 1.0);\n" +
            "    vTexCoords = inputTexCoords;\n" +
            "    vTexSource = inputTexSource;\n" +
            "    vColor = inputColor;\n" +
            "}\n";

        // Repeats inside the SubTexture's region of its base texture.
        const string QuadFragment =
            "#ifdef GL_ES\n" +
            "precision mediump float;\n" +
            "#endif\n" +
            "uniform sampler2D texSampler;\n" +
            "varying vec2 vTexCoords;\n" +
            "varying vec4 vTexSource;\n" +
            "varying vec4 vColor;\n" +
            "void main() {\n" +
            "    gl_FragColor = texture2D(texSampler, vTexSource.xy + fract(vTexCoords) * vTexSource.zw) * vColor;\n" +
            "}\n";

        /// <summary>
        /// Writes an effect's shaders and JSON into the folder under the content root and loads it.
        /// </summary>
        Effect LoadEffect(TempFolder folder, string file, string[] programs, string vertex, string fragment)
        {
            string frag = folder.WriteContent(file + ".frag", fragment);
            string vert = vertex != null ? folder.WriteContent(file + ".vert", vertex) : null;
            string entries = "";
            foreach (string program in programs)
            {
                entries += (entries.Length > 0 ? ", " : "") + "{ \"Name\": \"" + program + "\", \"FragmentShader\": \"" + frag + "\"" +
                    (vert != null ? ", \"VertexShader\": \"" + vert + "\"" : "") + " }";
            }
            string json = folder.WriteContent(file + ".json", "{ \"Programs\": [ " + entries + " ] }");

            Effect effect = gl.Game.Content.Load<Effect>(json);
            gl.Pump(() => effect.Ready);
            return effect;
        }

        /// <summary>
        /// The ground effect with the three programs Mode7 asks for.
        /// </summary>
        Effect LoadGround(TempFolder folder)
        {
            return LoadEffect(folder, "ground", new[] { "repeat", "repeat_npot", "norepeat" }, null, GroundFragment);
        }

        [Fact]
        public void Mode7DrawsAQuadWhereItsCornersProject()
        {
            GLFixture.TestGame game = gl.Game;
            GraphicsDevice device = game.GraphicsDevice;
            using (var folder = TempFolder.UnderContentRoot(game.Content))
            {
                Effect ground = LoadGround(folder);
                Effect quads = LoadEffect(folder, "quad", new[] { "default", "nofog" }, QuadVertex, QuadFragment);

                using (Texture atlas = Quadrants())
                using (var target = new RenderTarget(64, 64, false))
                using (device.SetRenderTarget(target, true))
                {
                    device.Clear(Color.Black);

                    var mode7 = new Brivizo.Mode7.Mode7(game, ground);
                    mode7.FogEnabled = false;
                    mode7.SetQuadEffect(quads);
                    // A flat quad on the ground ahead, textured with the atlas's blue quarter
                    // repeated twice each way.
                    mode7.AddQuad(new Mode7Quad
                    {
                        P0 = new Vector3(-20, 0, 80), P1 = new Vector3(20, 0, 80), P2 = new Vector3(20, 0, 120), P3 = new Vector3(-20, 0, 120),
                        UV0 = new Vector2(0, 0), UV1 = new Vector2(2, 0), UV2 = new Vector2(2, 2), UV3 = new Vector2(0, 2),
                        Texture = new SubTexture(atlas, new Rectangle(0, 1, 1, 1)),
                    });

                    mode7.SetCamera(new Vector3(0, 50, 0), new Vector3(0, 50, 100));
                    mode7.Draw();
                    // Drawing left no GL error behind.
                    GL.ThrowErrors(true);

                    Vector4 centre = mode7.TransformPosition(new Vector3(0, 0, 100));
                    AssertColor(Blue, gl.Pixel((int)centre.X, (int)centre.Y));
                    // Outside the quad the ground stays black (no ground layer was added).
                    Vector4 beyond = mode7.TransformPosition(new Vector3(0, 0, 60));
                    AssertColor(Black, gl.Pixel((int)beyond.X, (int)beyond.Y));

                    mode7.Dispose();
                }
            }
        }

        [Fact]
        public void Mode7DrawsGroundBelowHorizonAndEntityWhereProjected()
        {
            GLFixture.TestGame game = gl.Game;
            GraphicsDevice device = game.GraphicsDevice;
            using (var folder = TempFolder.UnderContentRoot(game.Content))
            {
                Effect effect = LoadGround(folder);

                using (Texture ground = Solid(Lime))
                using (Texture red = Solid(Red))
                using (var target = new RenderTarget(64, 64, false))
                using (device.SetRenderTarget(target, true))
                {
                    device.Clear(Color.Black);

                    var mode7 = new Brivizo.Mode7.Mode7(game, effect);
                    mode7.SkyColor = HdrColor.White;
                    mode7.FogEnabled = false;
                    mode7.AddTexture(new Mode7Texture(ground, 0, Vector2.Zero, true));
                    var marker = new Marker { Position = new Vector3(0, 0, 100), Texture = red };
                    mode7.AddEntity(marker);

                    // Looking level along +Z from 50 up: the horizon sits in the middle.
                    mode7.SetCamera(new Vector3(0, 50, 0), new Vector3(0, 50, 100));
                    mode7.Draw();

                    AssertColor(White, gl.Pixel(32, 8));
                    AssertColor(Lime, gl.Pixel(32, 60));

                    Vector4 projected = mode7.TransformPosition(marker.Position);
                    Assert.Equal(projected.X, marker.Drawn.X, 6);
                    Assert.Equal(projected.Y, marker.Drawn.Y, 6);
                    // Straight ahead on the ground: centred, below the horizon.
                    Assert.Equal(32, projected.X, 1);
                    Assert.InRange(projected.Y, 33, 63);
                    AssertColor(Red, gl.Pixel((int)projected.X, (int)projected.Y));

                    // With fog on, the ground fades into the fog colour at the horizon.
                    mode7.FogEnabled = true;
                    mode7.FogColor = Blue;
                    mode7.RemoveEntity(marker);
                    device.Clear(Color.Black);
                    mode7.Draw();
                    AssertColor(Blue, gl.Pixel(32, 33), 8);
                    AssertColor(Lime, gl.Pixel(32, 63), 40);

                    mode7.Dispose();
                }
            }
        }
    }
}
