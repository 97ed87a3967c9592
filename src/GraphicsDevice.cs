/*
 * Wraps a GL context for the engine. It keeps cached copies of the clear values, depth write and
 * stencil settings, so the setters and ApplyStencilState call GL only when a value changes. It
 * also tracks the bound render target and the backbuffer size, which together give the current
 * surface size and the height used to flip the viewport. LoadContent builds the built-in assets in
 * dependency order: shaders, then programs from those shaders, then effects from the programs,
 * then two 1x1 textures and the SpriteBatch index buffer. Dispose releases them. Deleting GL
 * objects and finalizing content are passed to a platform device created from the container's
 * window, and assigning Current runs that finalization.
 */
using System;
using System.Collections.Generic;
using Brivizo.Collections;
using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
    [System.Runtime.CompilerServices.DefaultMemberReflectability(System.Runtime.CompilerServices.MemberReflectability.PublicAndProtected)]
    public class GraphicsDevice : IDisposable
    {
        // Helpers for GraphicsDevice Defaults State.
        private HdrColor lastClearColor;
        /// <summary>
        /// These cached fields start at the GL context's initial values (clear depth 1, clear
        /// stencil 0, all-ones masks, ALWAYS, KEEP, depth writes on). Every setter compares against
        /// them before calling GL, so a GL state change made outside this class leaves them out of
        /// step, and a later request matching the stale cache is skipped.
        /// </summary>
        private float lastClearDepth = 1.0f;
        private int lastClearStencil = 0;
        private bool depthWrite = true;
        private UInt32 stencilMask = UInt32.MaxValue;
        private Int32 stencilFunc = GLConsts.ALWAYS;
        private UInt32 stencilFuncMask = UInt32.MaxValue;
        private Int32 stencilOpFail = GLConsts.KEEP;
        private Int32 stencilOpZFail = GLConsts.KEEP;
        private Int32 stencilOpZPass = GLConsts.KEEP;

        /// <summary>
        /// Holds the viewport in top-left-origin coordinates exactly as assigned; only the GL call
        /// in the Viewport setter sees the flipped rectangle.
        /// </summary>
        private Rectangle viewport;

        private List<ContentManager> contentManagers;
        private BuiltinAssets builtinAssets;
        private SpriteFontManager defaultFontManager;

        /// <summary>
        /// Null means the backbuffer is bound; CurrentWidth, CurrentHeight, SetRenderTarget and the
        /// Viewport setter all branch on this.
        /// </summary>
        private RenderTarget renderTarget;

        // Backbuffer state
        private int backbufferWidth;
        private int backbufferHeight;

        private GameContainer container;
        /// <summary>
        /// Stays null when the device is built without a container, and the members that forward to
        /// it then throw NullReferenceException.
        /// </summary>
        private IGraphicsDeviceProvider platformDevice;

        /// <summary>
        /// Zero until LoadContent reads MAX_TEXTURE_SIZE from GL.
        /// </summary>
        private int maxTextureSize;

        /// <summary>
        /// Mirrors whether STENCIL_TEST is enabled, so ApplyStencilState and SetDefaultState toggle
        /// it only on an actual change.
        /// </summary>
        private bool stencilEnabled;
        private int stencilRef;
        /// <summary>
        /// Last state handed to ApplyStencilState; null until the first call and after
        /// SetDefaultState, so the next real state is always applied.
        /// </summary>
        private StencilState? lastStencilState = null;

        /// <summary>
        /// Set by the first Dispose(bool) call whether or not disposing is true; every later call
        /// returns at once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Process-wide slots: Default is a plain settable reference, while assigning Current also
        /// runs FinalizeContent on the new device.
        /// </summary>
        private static GraphicsDevice defaultDevice;
        private static GraphicsDevice current;

        /// <summary>
        /// Stores the backbuffer size used by CurrentWidth, CurrentHeight and the backbuffer
        /// viewport while no render target is bound; no GL call is made here, so GL setup waits for
        /// LoadContent.
        /// </summary>
        public GraphicsDevice(GameContainer container, int width, int height)
        {
            DebugShaderSource = true;

            this.container = container;

            this.contentManagers = new List<ContentManager>();

            this.backbufferWidth = width;
            this.backbufferHeight = height;

            CreateDevice();
        }

        private void CreateDevice()
        {
            if (container is object)
            {
                // The cast requires the container's window to be an FNAWindow; any other window
                // type throws InvalidCastException here.
                platformDevice = new FNAGraphicsDevice((FNAWindow)container.Window);
            }
        }

        /// <summary>
        /// Returns early when the state equals the last one applied; for an Enabled state it issues
        /// only the GL calls whose cached values differ, and any other mode except DontCare
        /// disables the stencil test if it was on.
        /// </summary>
        public void ApplyStencilState(StencilState state)
        {
            // A DontCare state returns before anything is touched: it leaves the stencil test as it
            // is and does not update lastStencilState.
            if (state.Mode == StencilMode.DontCare)
            {
                return;
            }

            // Equality uses the struct's == on the whole state; while lastStencilState is null
            // (first call, or after SetDefaultState) this check never returns early.
            if (lastStencilState.HasValue &&
                lastStencilState.Value == state)
            {
                return;
            }

            if (state.Mode == StencilMode.Enabled)
            {
                if (!stencilEnabled)
                {
                    GL.Enable(GLConsts.STENCIL_TEST);
                    stencilEnabled = true;
                }

                // GL.StencilMask sets the write mask, which is separate from the FuncMask used in
                // the comparison below.
                if (stencilMask != state.Mask)
                {
                    GL.StencilMask(state.Mask);
                    stencilMask = state.Mask;
                }

                // Func, reference value and compare mask go to GL in one StencilFunc call, so a
                // change in any one of the three resends all three.
                if (
                    stencilFunc != (Int32)state.Func ||
                    stencilRef != state.ReferenceValue ||
                    stencilFuncMask != state.FuncMask
                )
                {
                    GL.StencilFunc(
                        (Int32)state.Func,
                        state.ReferenceValue,
                        state.FuncMask
                    );
                    stencilFunc = (Int32)state.Func;
                    stencilRef = state.ReferenceValue;
                    stencilFuncMask = state.FuncMask;
                }

                // StencilOp takes the actions for stencil fail, depth fail and both passing, in
                // that order, matching the three cached fields.
                if (
                    stencilOpFail != (Int32)state.StencilFail ||
                    stencilOpZFail != (Int32)state.DepthFail ||
                    stencilOpZPass != (Int32)state.Success
                )
                {
                    GL.StencilOp(
                        (Int32)state.StencilFail,
                        (Int32)state.DepthFail,
                        (Int32)state.Success
                    );
                    stencilOpFail = (Int32)state.StencilFail;
                    stencilOpZFail = (Int32)state.DepthFail;
                    stencilOpZPass = (Int32)state.Success;
                }
            }
            else if (stencilEnabled)
            {
                // Disabling keeps the cached func, mask and op values, so a later Enabled state
                // resends only those that differ.
                GL.Disable(GLConsts.STENCIL_TEST);
                stencilEnabled = false;
            }

            // Recorded after GL is updated; a disabled state is stored too, so repeating it
            // returns at the equality check.
            lastStencilState = state;
        }

        public void SwapBuffers()
        {
            platformDevice.SwapBuffers();
        }

        /// <summary>
        /// Only the stored size changes and no GL call is made. Viewport keeps its old value until
        /// something assigns it, for example SetRenderTarget switching from a target back to the
        /// backbuffer, while CurrentWidth and CurrentHeight report the new size at once.
        /// </summary>
        public void SetResolution(int width, int height)
        {
            this.backbufferWidth = width;
            this.backbufferHeight = height;
        }

        /// <summary>
        /// With restorePrevious false it switches and returns default, so the caller gets no state
        /// to restore from.
        /// </summary>
        public RenderTargetState SetRenderTarget(RenderTarget target, bool restorePrevious)
        {
            if (!restorePrevious)
            {
                SetRenderTarget(target);
                return default;
            }

            // Storing the previous target to restore it later
            RenderTargetState state = new RenderTargetState(this);
            // Switching only after the RenderTargetState was built leaves that state holding the
            // target bound until now.
            SetRenderTarget(target);
            return state;
        }

        public void SetRenderTarget(RenderTarget target)
        {
            // Reference comparison: setting the already bound target again does nothing, and the
            // viewport is left unchanged.
            if (renderTarget == target)
            {
                return;
            }

            // Assigned before Viewport is set below, because the Viewport setter reads
            // renderTarget to choose the height for the y flip.
            renderTarget = target;

            // A null framebuffer binds the default framebuffer, that is, the backbuffer.
            GL.BindFramebuffer(GLConsts.FRAMEBUFFER, target != null ? target.Framebuffer : null);

            if (target != null)
            {
                // Detaching the stencil slot first drops any stencil attachment left from a
                // previous target, so a target without StencilBuffer ends up with only its depth
                // attachment.
                GL.FramebufferRenderbuffer(GLConsts.FRAMEBUFFER, GLConsts.STENCIL_ATTACHMENT, GLConsts.RENDERBUFFER, null);
                GL.FramebufferRenderbuffer(GLConsts.FRAMEBUFFER, GLConsts.DEPTH_ATTACHMENT, GLConsts.RENDERBUFFER, target.Renderbuffer);

                if (target.StencilBuffer)
                {
                    // The same renderbuffer serves as both the depth and the stencil attachment
                    // when the target has a stencil buffer.
                    GL.FramebufferRenderbuffer(GLConsts.FRAMEBUFFER, GLConsts.STENCIL_ATTACHMENT, GLConsts.RENDERBUFFER, target.Renderbuffer);
                }
            }

            // The viewport is reset to cover the whole new surface, e.g. a 256x128 target gives
            // (0, 0, 256, 128); with no target it uses the backbuffer size.
            if (target != null)
            {
                Viewport = new Rectangle(0, 0, target.Width, target.Height);
            }
            else
            {
                Viewport = new Rectangle(0, 0, backbufferWidth, backbufferHeight);
            }
        }

        internal void RegisterContentManager(ContentManager manager)
        {
            // Duplicates are ignored, so each manager appears once and is finalized and disposed
            // once per pass.
            if (!contentManagers.Contains(manager))
            {
                contentManagers.Add(manager);
            }
        }

        internal void RemoveContentManager(ContentManager manager)
        {
            // A manager that was never registered is ignored.
            if (contentManagers.Contains(manager))
            {
                contentManagers.Remove(manager);
            }
        }

        internal void FinalizeContent()
        {
            // The platform device finalizes first, then each registered manager in registration
            // order.
            platformDevice.FinalizeGLCalls();

            foreach (var mgr in contentManagers)
            {
                mgr.FinalizeContent();
            }
        }

        /// <summary>
        /// Each Finalize overload only hands the GL object to the platform device; this class never
        /// issues a GL delete itself.
        /// </summary>
        public void Finalize(GLBuffer buffer)
        {
            platformDevice.Finalize(buffer);
        }

        public void Finalize(GLBuffer[] buffers)
        {
            platformDevice.Finalize(buffers);
        }

        public void Finalize(GLTexture texture)
        {
            platformDevice.Finalize(texture);
        }

        public void Finalize(GLFramebuffer framebuffer)
        {
            platformDevice.Finalize(framebuffer);
        }

        public void Finalize(GLRenderbuffer renderbuffer)
        {
            platformDevice.Finalize(renderbuffer);
        }

        public void Finalize(GLShader shader)
        {
            platformDevice.Finalize(shader);
        }

        public void Finalize(GLProgram program)
        {
            platformDevice.Finalize(program);
        }

        /* Clear() calls use the current clears */

        public void Clear()
        {
            Clear(ClearOptions.Default);
        }

        public void Clear(Color color)
        {
            Clear(color, ClearOptions.Default);
        }

        public void Clear(HdrColor color)
        {
            Clear(color, ClearOptions.Default);
        }

        /// <summary>
        /// Clears with whatever clear color, depth and stencil were last set; the enum's numeric
        /// value goes straight to GL as the clear mask.
        /// </summary>
        public void Clear(ClearOptions options)
        {
            GL.Clear((int)options);
        }

        public void Clear(Color color, ClearOptions options)
        {
            // Goes through the ClearColor setter, which calls GL.ClearColor only when the value
            // differs from the cached one.
            ClearColor = (HdrColor)color;
            GL.Clear((int)options);
        }

        public void Clear(HdrColor color, ClearOptions options)
        {
            ClearColor = color;
            GL.Clear((int)options);
        }

        /// <summary>
        /// Depth and stencil clear values change only when options has the matching flag; e.g.
        /// options with just Depth stores the depth and leaves ClearStencil as it was. The color is
        /// stored whatever the flags are.
        /// </summary>
        public void Clear(Color color, float depth, int stencil, ClearOptions options)
        {
            if ((options & ClearOptions.Depth) != 0)
            {
                ClearDepth = depth;
            }

            if ((options & ClearOptions.Stencil) != 0)
            {
                ClearStencil = stencil;
            }

            ClearColor = (HdrColor)color;
            GL.Clear((int)options);
        }

        /// <summary>
        /// Same flag-gated update as the Color overload, without the color conversion.
        /// </summary>
        public void Clear(HdrColor color, float depth, int stencil, ClearOptions options)
        {
            if ((options & ClearOptions.Depth) != 0)
            {
                ClearDepth = depth;
            }

            if ((options & ClearOptions.Stencil) != 0)
            {
                ClearStencil = stencil;
            }

            ClearColor = color;
            GL.Clear((int)options);
        }

        /// <summary>
        /// Needs a usable GL context and must run before anything reads BuiltinAssets. Each stage
        /// uses the results of the one before, and any failure is rethrown as OpenGLException, so a
        /// later stage never runs with missing dictionary entries.
        /// </summary>
        internal void LoadContent()
        {
            maxTextureSize = GL.GetParameter(GLGetParameterInt.MAX_TEXTURE_SIZE);

            // Create base shaders
            var shaders = new Dictionary<BuiltinShader, Shader>();
            // builtinType is advanced before each compile so the catch block can name the shader
            // that failed.
            BuiltinShader builtinType = BuiltinShader.BatchVertex;

            try
            {
                var shader = Shader.Compile(null, Shader.BatchVertexSource, ShaderType.Vertex, "Internal: SpriteBatch vertex");
                shaders[BuiltinShader.BatchVertex] = shader;
                GL.ThrowErrors(false);

                builtinType = BuiltinShader.BatchFragment;
                shader = Shader.Compile(null, Shader.BatchFragSource, ShaderType.Fragment, "Internal: SpriteBatch fragment");
                shaders[BuiltinShader.BatchFragment] = shader;
                GL.ThrowErrors(false);

                builtinType = BuiltinShader.BatchRectangle;
                shader = Shader.Compile(null, Shader.BatchRectSource, ShaderType.Fragment, "Internal: SpriteBatch rect fragment");
                shaders[BuiltinShader.BatchRectangle] = shader;
                GL.ThrowErrors(false);

                builtinType = BuiltinShader.CompressedFontVertex;
                shader = Shader.Compile(null, SpriteFontBatch.CompressedGlyphVertexSource, ShaderType.Vertex, "Internal: Compressed glyph vertex");
                shaders[BuiltinShader.CompressedFontVertex] = shader;
                GL.ThrowErrors(false);

                builtinType = BuiltinShader.CompressedFontFragment;
                shader = Shader.Compile(null, SpriteFontBatch.CompressedGlyphFragSource, ShaderType.Fragment, "Internal: Compressed glyph fragment");
                shaders[BuiltinShader.CompressedFontFragment] = shader;
                GL.ThrowErrors(false);

                builtinType = BuiltinShader.UncompressedFontVertex;
                shader = Shader.Compile(null, SpriteFontBatch.UncompressedGlyphVertexSource, ShaderType.Vertex, "Internal: Uncompressed glyph vertex");
                shaders[BuiltinShader.UncompressedFontVertex] = shader;
                GL.ThrowErrors(false);

                builtinType = BuiltinShader.UncompressedFontFragment;
                shader = Shader.Compile(null, SpriteFontBatch.UncompressedGlyphFragSource, ShaderType.Fragment, "Internal: Uncompressed glyph vertex");
                shaders[BuiltinShader.UncompressedFontFragment] = shader;
                GL.ThrowErrors(true);
            }
            catch (Exception ex)
            {
                // A GLError supplies its text through GetMessage(false); any other exception
                // contributes its Message.
                var msg = ex is GLError glex ? glex.GetMessage(false) : ex.Message;

                // The name of the failing shader appears in the message only when GL.Debug is set.
                if (GL.Debug)
                {
                    throw new OpenGLException(string.Format("An OpenGL error occurred while loading built-in shader {0}: {1}", builtinType.GetName<BuiltinShader>(), msg));
                }
                else
                {
                    throw new OpenGLException(string.Format("An OpenGL error occurred while loading built-in shaders: {0}", msg));
                }
            }

            // Create base programs
            BuiltinProgram type = BuiltinProgram.Batch;
            var programs = new Dictionary<BuiltinProgram, ShaderProgram>();
            try
            {
                // BatchVertex is shared by the Batch and BatchRectangle programs, which differ
                // only in their fragment shader.
                var program = new ShaderProgram(this, shaders[BuiltinShader.BatchVertex], shaders[BuiltinShader.BatchFragment]);
                programs[BuiltinProgram.Batch] = program;
                GL.ThrowErrors(false);

                type = BuiltinProgram.BatchRectangle;
                program = new ShaderProgram(this, shaders[BuiltinShader.BatchVertex], shaders[BuiltinShader.BatchRectangle]);
                programs[BuiltinProgram.BatchRectangle] = program;
                GL.ThrowErrors(false);

                type = BuiltinProgram.CompressedFont;
                program = new ShaderProgram(this, shaders[BuiltinShader.CompressedFontVertex], shaders[BuiltinShader.CompressedFontFragment]);
                programs[BuiltinProgram.CompressedFont] = program;
                GL.ThrowErrors(false);

                type = BuiltinProgram.UncompressedFont;
                program = new ShaderProgram(this, shaders[BuiltinShader.UncompressedFontVertex], shaders[BuiltinShader.UncompressedFontFragment]);
                programs[BuiltinProgram.UncompressedFont] = program;
                GL.ThrowErrors(true);
            }
            catch (Exception ex)
            {
                var msg = ex is GLError glex ? glex.GetMessage(false) : ex.Message;

                if (GL.Debug)
                {
                    throw new OpenGLException(string.Format("An OpenGL error occurred while loading built-in shader program {0}: {1}", type.GetName<BuiltinProgram>(), msg));
                }
                else
                {
                    throw new OpenGLException(string.Format("An OpenGL error occurred while loading built-in shader programs: {0}", msg));
                }
            }

            // Create built-in Effects
            var effectName = "basicEffect";
            Effect basicEffect;
            Effect fontEffect;

            try
            {
                // effectName is updated only before the font effect, so a failure while building
                // the basic effect is reported as basicEffect.
                basicEffect = new Effect();
                basicEffect.AddProgram("default", programs[BuiltinProgram.Batch]);
                basicEffect.AddProgram("rectangle", programs[BuiltinProgram.BatchRectangle]);

                effectName = "fontEffect";
                fontEffect = new Effect();
                fontEffect.AddProgram("compressed", programs[BuiltinProgram.CompressedFont]);
                fontEffect.AddProgram("uncompressed", programs[BuiltinProgram.UncompressedFont]);
                GL.ThrowErrors(true);
            }
            catch (Exception ex)
            {
                var msg = ex is GLError glex ? glex.GetMessage(false) : ex.Message;

                if (GL.Debug)
                {
                    throw new OpenGLException(string.Format("An OpenGL error occurred while loading built-in effect {0}: {1}", effectName, msg));
                }
                else
                {
                    throw new OpenGLException(string.Format("An OpenGL error occurred while loading built-in effects: {0}", msg));
                }
            }

            Texture noneTexture;
            Texture whiteTexture;

            // Create "none" and "white" texture
            try
            {
                // A 1x1 RGBA texture built from a fresh four-byte ByteArray with no pixel values
                // written.
                noneTexture = new Texture(1, 1, new ByteArray(4), GLConsts.RGBA, false);
            }
            catch (Exception ex)
            {
                var msg = ex is GLError glex ? glex.GetMessage(false) : ex.Message;
                throw new OpenGLException(string.Format("An OpenGL error occurred while loading built-in null texture: {0}", msg));
            }

            try
            {
                // Four bytes of 255 give one opaque white RGBA pixel.
                var whitePixel = new ByteArray(4);
                whitePixel[0] = 255;
                whitePixel[1] = 255;
                whitePixel[2] = 255;
                whitePixel[3] = 255;
                whiteTexture = new Texture(1, 1, whitePixel, GLConsts.RGBA, false);
            }
            catch (Exception ex)
            {
                var msg = ex is GLError glex ? glex.GetMessage(false) : ex.Message;
                throw new OpenGLException(string.Format("An OpenGL error occurred while loading built-in white texture: {0}", msg));
            }

            // Create built-in assets table
            builtinAssets = new BuiltinAssets(
                shaders,
                programs,
                basicEffect,
                fontEffect,
                noneTexture,
                whiteTexture
            );

            // Create index buffer
            try
            {
                // Created last, after builtinAssets is stored; Dispose(true) destroys it through
                // SpriteBatch.DestroyIndexBuffer.
                SpriteBatch.InitializeIndexBuffer();
            }
            catch (Exception ex)
            {
                var msg = ex is GLError glex ? glex.GetMessage(false) : ex.Message;
                throw new OpenGLException(string.Format("An OpenGL error occurred while initializing SpriteBatch index buffer: {0}", msg));
            }
        }

        /// <summary>
        /// Sets the GL state the renderer expects and resyncs depthWrite, stencilEnabled and
        /// lastStencilState with it; other shadow fields are not reset.
        /// </summary>
        public void SetDefaultState(bool premultipliedAlpha)
        {
            try
            {
                // Depth writes and the stencil test are set in GL and in the cached fields
                // together, so later DepthWrite and ApplyStencilState comparisons start from the
                // real GL state.
                GL.DepthMask(true);
                depthWrite = true;

                GL.Enable(GLConsts.DEPTH_TEST);
                GL.Disable(GLConsts.STENCIL_TEST);
                stencilEnabled = false;
                lastStencilState = null;

                GL.BlendEquation(GLConsts.FUNC_ADD);

                GL.DepthFunc(GLConsts.LEQUAL);

                // Premultiplied colors already carry their alpha, so the source factor is ONE;
                // straight alpha scales the source by SRC_ALPHA. Both scale the destination by one
                // minus source alpha.
                if (premultipliedAlpha)
                {
                    GL.BlendFunc(GLConsts.ONE, GLConsts.ONE_MINUS_SRC_ALPHA);
                }
                else
                {
                    GL.BlendFunc(GLConsts.SRC_ALPHA, GLConsts.ONE_MINUS_SRC_ALPHA);
                }

                GL.Enable(GLConsts.BLEND);

                GL.Disable(GLConsts.CULL_FACE);
                GL.ThrowErrors(false);
            }
            catch (Exception ex)
            {
                // Any exception from these calls, GL error or not, is rethrown as OpenGLException
                // carrying only its Message.
                throw new OpenGLException(string.Format("An OpenGL error occurred while setting the GraphicsDevice's default state: {0}", ex.Message));
            }
        }

        /* Represents public-facing resources that can be explicitly disposed of */
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Counting down from the end keeps the loop valid even if disposing a manager
                // removes it from contentManagers.
                for (int i = contentManagers.Count - 1; i >= 0; i--)
                {
                    contentManagers[i].Dispose();
                }

                // Shaders are disposed before the programs built from them.
                foreach (var shader in this.BuiltinAssets.Shaders.Values)
                {
                    shader.Dispose();
                }

                foreach (var program in this.BuiltinAssets.ShaderPrograms.Values)
                {
                    program.Dispose();
                }

                builtinAssets.BasicEffect.Dispose();

                if (defaultFontManager is not null)
                {
                    defaultFontManager.Dispose();
                }

                builtinAssets.NoneTexture.Dispose();

                // LoadContent does not create VideoEffect, so it may be null here.
                if (builtinAssets.VideoEffect is not null)
                {
                    builtinAssets.VideoEffect.Dispose();
                }

                // Dispose of the pipeline objects
                SpriteBatch.DestroyIndexBuffer();
            }

            disposed = true;
        }

        public GameContainer Container => container;

        // Some properties, surfaced for engine users

        public bool DepthWrite
        {
            get => depthWrite;

            set
            {
                // GL.DepthMask is called only on a change, which relies on depthWrite matching GL;
                // SetDefaultState resyncs both.
                if (depthWrite != value)
                {
                    depthWrite = value;
                    GL.DepthMask(depthWrite);
                }
            }
        }

        public Rectangle Viewport
        {
            get => viewport;

            set
            {
                viewport = value;
                // The flip uses the height of the surface being drawn to: the bound target's
                // height, or the backbuffer height. E.g. backbuffer height 600 and Viewport (0,
                // 100, 800, 200) send y = 600 - 100 - 200 = 300 to GL.
                int h = renderTarget != null ? renderTarget.Height : backbufferHeight;
                // XNA uses a backward viewport where top is at height of window rather
                // than 0. This is fixed here by flipping y coordinate of the top
                GL.Viewport(
                    new Rectangle(viewport.Left,
                        h - viewport.Top - viewport.Height,
                        viewport.Width,
                        viewport.Height
                    )
                );
            }
        }

        public HdrColor ClearColor
        {
            get => lastClearColor;

            set
            {
                // The GL call is skipped when the new color equals the cached one, which starts as
                // default(HdrColor).
                if (lastClearColor != value)
                {
                    lastClearColor= value;
                    GL.ClearColor(lastClearColor);
                }
            }
        }

        public float ClearDepth
        {
            get => lastClearDepth;

            set
            {
                // Same compare-then-set pattern as ClearColor, using exact float equality.
                if (lastClearDepth != value)
                {
                    lastClearDepth = value;
                    GL.ClearDepth(lastClearDepth);
                }
            }
        }

        public int ClearStencil
        {
            get => lastClearStencil;

            set
            {
                if (lastClearStencil != value)
                {
                    lastClearStencil = value;
                    GL.ClearStencil(lastClearStencil);
                }
            }
        }

        public BuiltinAssets BuiltinAssets => builtinAssets;

        /// <summary>
        /// Created on first read with a 2048x2048 size. The setter replaces the stored manager
        /// without disposing the old one, and Dispose(true) disposes whichever manager is stored at
        /// that time.
        /// </summary>
        public SpriteFontManager DefaultFontManager
        {
            get
            {
                if (defaultFontManager is not null)
                {
                    return defaultFontManager;
                }

                defaultFontManager = new SpriteFontManager(this, 2048, 2048, false, 0);
                return defaultFontManager;
            }

            set
            {
                defaultFontManager = value;
            }
        }

        public bool AdaptiveVsyncSupported => GraphicsDeviceProvider.AdaptiveVsyncSupported;

        /// <summary>
        /// Size of the current drawing surface: the bound render target if any, otherwise the
        /// backbuffer size from the constructor or SetResolution.
        /// </summary>
        public int CurrentWidth
        {
            get
            {
                if (renderTarget != null)
                {
                    return renderTarget.Width;
                }

                return backbufferWidth;
            }
        }

        public int CurrentHeight
        {
            get
            {
                if (renderTarget != null)
                {
                    return renderTarget.Height;
                }

                return backbufferHeight;
            }
        }

        public int BackbufferWidth => backbufferWidth;

        public int BackbufferHeight => backbufferHeight;

        public RenderTarget RenderTarget => renderTarget;

        public int MaxTextureSize => maxTextureSize;

        public bool DebugShaderSource { get; set; }

        /* Lets the engine abstract the device contexts */
        internal IGraphicsDeviceProvider GraphicsDeviceProvider => platformDevice;

        public static GraphicsDevice Default
        {
            get => defaultDevice;

            set
            {
                defaultDevice = value;
            }
        }

        public static GraphicsDevice Current
        {
            get => current;

            internal set
            {
                // Assigning a non-null device runs its FinalizeContent right away, so the platform
                // device's finalization and each registered content manager run on the switch;
                // assigning null only clears the slot.
                current = value;
                if (current != null)
                {
                    current.FinalizeContent();
                }
            }
        }
    }
}
