using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
    /// <summary>
    /// The platform side of a GraphicsDevice: presenting frames and deleting GL objects queued by
    /// finalizers on the thread that owns the context.
    /// </summary>
    internal interface IGraphicsDeviceProvider
    {
        bool AdaptiveVsyncSupported { get; }

        void SwapBuffers();

        void FinalizeGLCalls();

        void Finalize(GLBuffer buffer);
        void Finalize(GLBuffer[] buffers);
        void Finalize(GLTexture texture);
        void Finalize(GLFramebuffer framebuffer);
        void Finalize(GLRenderbuffer renderbuffer);
        void Finalize(GLShader shader);
        void Finalize(GLProgram program);
    }
}
