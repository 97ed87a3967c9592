using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Brivizo.Tests
{
    /// <summary>
    /// A TrueType font through FreeType, and shader #include in-lining.
    /// </summary>
    public class FontAndShaderIncludeTests
    {
        // Debian's fonts-dejavu-core.
        const string DejaVuSans = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        [Fact]
        public void TrueTypeFontGivesMetricsKerningAndRendersAGlyph()
        {
            using (Font font = new Font(new BinaryData(System.IO.File.ReadAllBytes(DejaVuSans))))
            using (Canvas canvas = new Canvas(64, 64))
            {
                Assert.Equal(2048, font.UnitsPerEm);
                Assert.Contains("DejaVu Sans", font.Names);

                // At 32 px: ascender 1901 and descender -483 of 2048 units, hinted to whole pixels.
                FontMetrics metrics = font.GetFontMetrics(32);
                Assert.InRange(metrics.Ascent, 29, 31);
                Assert.InRange(metrics.Descent, -9, -7);
                Assert.InRange(font.GetGlyphMetrics('A', 32).AdvanceWidth, 21, 23);

                // "AV" is kerned closer.
                Assert.True(font.GetKerningValue('A', 'V') < 0);

                using (ICanvasContext context = canvas.CreateContext())
                {
                    context.Clear();
                    font.Draw(context, "A", Color.White, 32, new PointF(8, 40));
                }
                CanvasPixelData pixels = canvas.GetPixelData(new Rectangle(0, 0, 64, 64));
                int ink = 0;
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                        if (pixels[x, y, 3] > 128)
                            ink++;
                Assert.InRange(ink, 40, 400);
            }
        }

        /// <summary>
        /// An include whose full path is known, as ShaderInclude.FinalizeContent sets it.
        /// </summary>
        class PathInclude : ShaderInclude
        {
            public PathInclude(string fullPath, string code) : base(code)
            {
                FullPath = fullPath;
            }
        }

        [Fact]
        public void NestedShaderIncludesAreInlinedAndListedByFile()
        {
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
            string source = Shader.ReplaceIncludes(null, main, "/game/shaders/main.frag", includes, out List<string> filenames);

            // #line markers appear only with a device's DebugShaderSource on.
            string code = string.Join("\n", source.Split('\n').Where(l => !l.StartsWith("#line")));
            Assert.Equal("precision mediump float;\n" + math + "float common() { return sq(0.5); }\nvoid main() { gl_FragColor = vec4(common()); }\n", code);
            Assert.Equal(new[] { "/game/shaders/main.frag", "/game/shaders/fx/common.glsl", "/game/shaders/fx/lib/math.glsl" }, filenames);
        }
    }
}
