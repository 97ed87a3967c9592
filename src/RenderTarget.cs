using System;
using System.Runtime.CompilerServices;

using Brivizo.Collections;
using Brivizo.OpenGL.WebGL;
using Brivizo.Serialization.Streaming;
using static Brivizo.OpenGL.WebGL.GL;

namespace Brivizo
{
    /// <summary>
    /// A RenderTarget is a texture which your are able to render to, instead of rendering on top of it.
    /// These can act as materials for other textures, provide certain effect results or serve as a swap space before showing the final result on screen.
    /// Additionally they can be layered, in which case they represented a stack of layers, which can be individually written to.
    /// </summary>
    public class RenderTarget : Texture
    {

        /// <summary>
        /// The attachments to this RenderTarget.
        /// Use the SetAttachement() method to set off attached <see cref="Texture"/>s of this RenderTarget.
        /// </summary>
        public readonly RenderAttachments Attachments;

        /// <summary>
        /// Create a RenderTarget.
        /// </summary>
        /// <param name="width">The width of the render target.</param>
        /// <param name="height"> The height of the render target.</param>
        /// <param name="mipmapped"> Whether or not to use mipmaps.</param>
        public RenderTarget(int width, int height, bool mipmapped = true)
            : base(width, height, true, mipmapped)
        {
            renderTarget = true;
            // Each constructor creates its own attachment set; Dispose later walks it and skips
            // key 0.
            Attachments = new RenderAttachments(this);
        }

        /// <summary>
        /// Create a RenderTarget.
        /// </summary>
        /// <param name="width">The width of the render target.</param>
        /// <param name="height"> The height of the render target.</param>
        /// <param name="stencilBuffer">Whether or not to apply a buffer for depth/stencil values.</param>
        /// <param name="mipmapped"> Whether or not to use mipmaps.</param>
        public RenderTarget(int width, int height, bool stencilBuffer, bool mipmapped)
            : base(width, height, true, mipmapped, stencilBuffer: stencilBuffer)
        {
            renderTarget = true;
            Attachments = new RenderAttachments(this);
        }

        /// <summary>
        /// Create a RenderTarget of any data format, type and layer count.
        /// </summary>
        public RenderTarget(int width, int height, int dataFormat, int type, DepthPrecision depthBits, bool mipmapped = true) :
            base(width, height, true, mipmapped, dataFormat, type, depthBits)
        {
            Attachments = new RenderAttachments(this);
        }

        /// <summary>
        /// Create a RenderTarget of any data format, type and layer count.
        /// </summary>
        public RenderTarget(int width, int height, int dataFormat, FloatType type, DepthPrecision depthBits, bool mipmapped = true) :
            base(width, height, true, mipmapped, dataFormat, type, depthBits)
        {
            Attachments = new RenderAttachments(this);
        }

        /// <summary>
        /// Set an attachment to this RenderTarget.
        /// </summary>
        /// <param name="index">The index of the attachment to set.</param>
        /// <param name="texture">The texture to use as the attachment</param>
        public void SetAttachment(int index, Texture texture, TextureFilter filter = TextureFilter.Nearest)
        {
            // The index is added to COLOR_ATTACHMENT0 below, so 0 through 15 maps to
            // COLOR_ATTACHMENT0 through COLOR_ATTACHMENT15.
            if (index < 0 || index > 15)
                throw new ArgumentOutOfRangeException("RenderTarget attachment indices range from 0 through 15");

            // Set the attachment
            Attachments[index] = texture;

            // First bind this render target
            BindFramebuffer(FRAMEBUFFER, framebuffer);
            // The texture is bound so that the two filter settings below apply to the attached
            // texture, not to this target.
            BindTexture(TEXTURE_2D, texture);

            // Any filter other than Linear falls back to NEAREST.
            int filterGL = filter == TextureFilter.Linear ? LINEAR : NEAREST;
            TexParameter(TEXTURE_2D, TEXTURE_MIN_FILTER, filterGL);
            TexParameter(TEXTURE_2D, TEXTURE_MAG_FILTER, filterGL);

            // Bind the texture to this render target
            FramebufferTexture2D(FRAMEBUFFER, COLOR_ATTACHMENT0 + index, TEXTURE_2D, texture, 0);

            // Set the draw buffers to use
            DrawBuffers(Array.ConvertAll(Attachments.GetIndices(), i => COLOR_ATTACHMENT0 + i));
            
            ThrowErrors(false);

            // Then unbind this render target
            BindTexture(TEXTURE_2D, null);
            BindFramebuffer(FRAMEBUFFER, null);
        }

        private bool disposed;

        /// <summary>
        /// Dispose of any unmanaged resources relating to this RenderTarget.
        /// Also disposes any Textures linked with this RenderTarget.
        /// </summary>
        /// <param name="disposing">Whether or not this is being called from Dispose().</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls return here, so attachments and the base texture are released once.
            if (disposed)
                return;

            // Dispose the attachments
            if (disposing)
                foreach (var pair in Attachments)
                    if (pair.Key != 0) // 0 is this texture
                        pair.Value.Dispose();

            // Set before the base call, so a nested Dispose during base disposal returns at the
            // guard.
            disposed = true;

            base.Dispose(disposing);
        }
        
        /// <summary>
        /// The framebuffer this RenderTarget draws to.
        /// </summary>
        public GLFramebuffer Framebuffer { get { return framebuffer; } }
        /// <summary>
        /// The renderbuffer used by this RenderTarget.
        /// </summary>
        public GLRenderbuffer Renderbuffer { get { return renderbuffer; } }
        /// <summary>
        /// Whether or not this RenderTarget has a stencil buffer applied.
        /// </summary>
        public bool StencilBuffer { get { return stencilBuffer; } }
        /// <summary>
        /// The data type this RenderTarget as initialized with.
        /// </summary>
        public DepthPrecision DepthType {  get { return depthPrecision; } }
    }

    /// <summary>
    /// A RenderAttachmentTexture is a texture which can be used as an attachment ot a RenderTarget.
    /// </summary>
    public class RenderAttachmentTexture : Texture
    {
        /// <summary>
        /// Create an 8 bits per channel RenderTexture
        /// </summary>
        public RenderAttachmentTexture(int width, int height, ByteArray data, 
            int dataFormat = RGBA, bool mipmapped = true) 
            : base(width, height, data, dataFormat, mipmapped)
        {

            renderTarget = true;
        }
        
        /// <summary>
        /// Create a floating point RenderTexture
        /// When rendering to floating point textures, use of antialiasing is ignored
        /// </summary>
        /// <param name="srcDataFormat">The data format of the texture to pass. Defaults to the GL format</param>
        /// <param name="glDataFormat">The data format of the texture that gets pushed to the GPU.</param>
        public RenderAttachmentTexture(int width, int height, FloatArray data,
            int srcDataFormat = RGBA, int glDataFormat = RGBA, bool mipmapped = true)
            : base(width, height, data, srcDataFormat, glDataFormat, mipmapped)
        {
            renderTarget = true;
        }
    }

    /// <summary>
    /// Holds the state of a Brivizo.GraphicsDevice when pushed.
    /// Can be used to restore the state of a Brivizo.GraphicsDevice.
    /// Commonly used to save the state of a Brivizo.GraphicsDevice between drawing items to a Brivizo.RenderTarget.
    /// </summary>
    public struct RenderTargetState : IDisposable
    {
        /// <summary>
        /// The render target in use when this state was created.
        /// </summary>
        private RenderTarget renderTarget;
        /// <summary>
        /// The viewport in use when this state was created.
        /// </summary>
        private Rectangle viewport;
        /// <summary>
        /// The graphics device this state was created from.
        /// </summary>
        private GraphicsDevice graphicsDevice;
        /// <summary>
        /// Backing value of whether or not this state has been restored.
        /// </summary>
        private bool _b_restored;

        /// <summary>
        /// Create a new RenderTargetState object.
        /// </summary>
        /// <param name="graphicsDevice">The Brivizo.GraphicsDevice object to build the state of.</param>
        public RenderTargetState(GraphicsDevice graphicsDevice)
        {
            // The current target and viewport are captured here; later changes to the device do
            // not alter what Restore puts back.
            this.graphicsDevice = graphicsDevice;
            this.renderTarget = this.graphicsDevice.RenderTarget;
            this.viewport = this.graphicsDevice.Viewport;
            this._b_restored = false;
        }

        /// <summary>
        /// Restore a Brivizo.GraphicsDevice to the state when this RenderTargetState object was constructed.
        /// </summary>
        public void Restore()
        {
            // Restore works at most once per value. The struct is copied on assignment, so each
            // copy keeps its own flag and can restore again.
            if (restored)
                return;

            // Marked before the null check, so a default-constructed state with no device is also
            // consumed and does nothing.
            restored = true;
            
            if (graphicsDevice == null)
                return;
            
            graphicsDevice.SetRenderTarget(this.renderTarget);
            // Assigned after the render target, so the saved viewport is the one left in effect
            // whatever SetRenderTarget does to the viewport.
            graphicsDevice.Viewport = this.viewport;
        }

        /// <summary>
        /// Explicit, so it is reached through a using block or an IDisposable reference; both only
        /// call Restore.
        /// </summary>
        void IDisposable.Dispose()
        {
            Restore();
        }

        /// <summary>
        /// Whether or not this state has been restored.
        /// </summary>
        private bool restored
        {
            get { return _b_restored; }
            [InlineCode("{this}._b_restored = {value}")]
            set { _b_restored = value; }
        }

        /// <summary>
        /// The Brivizo.GraphicsDevice this RenderTargetState was created from.
        /// </summary>
        public GraphicsDevice Device { get { return graphicsDevice; } }
        /// <summary>
        /// The Brivizo.RenderTarget for the Brivizo.GraphicsDevice when this RenderTargetState was created.
        /// Will not restore a null RenderTarget. Indicates that the default RenderTarget was in use.
        /// </summary>
        public RenderTarget RenderTarget { get { return renderTarget; } }
        /// <summary>
        /// The Brivizo.Rectangle of the viewport of the Brivizo.GraphicsDevice when this RenderTargetState was created.
        /// </summary>
        public Rectangle Viewport { get { return viewport; } }
    }
}
