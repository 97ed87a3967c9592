/*
 * Defers the deletion of GL buffers, buffer arrays, textures, framebuffers, renderbuffers, shaders
 * and programs. Each Add call queues an object under that kind's lock, and GLFinalize later drains
 * every queue, issuing the matching GL delete for each entry. A separate lock per kind means
 * adding one kind never waits on another, while GLFinalize holds each lock while it drains that
 * queue. Every queued object stays alive in GL until the next GLFinalize call.
 */
using System.Collections.Generic;
using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
    internal class GraphicsFinalizers
    {
        // Helpers for certain objects that have to be deleted after GPU calls
        private Queue<GLBuffer> bufferFinalizers;
        private Queue<GLBuffer[]> bufferArrFinalizers;
        private Queue<GLTexture> textureFinalizers;
        private Queue<GLFramebuffer> framebufferFinalizers;
        private Queue<GLRenderbuffer> renderbufferFinalizers;
        private Queue<GLShader> shaderFinalizers;
        private Queue<GLProgram> programFinalizers;

        /// <summary>
        /// One lock per queue: Queue&lt;T&gt; is not thread-safe, so every Enqueue and Dequeue on a
        /// queue happens under its own lock.
        /// </summary>
        private object bufferLock = new object();
        private object bufferArrLock = new object();
        private object textureLock = new object();
        private object framebufferLock = new object();
        private object renderbufferLock = new object();
        private object shaderLock = new object();
        private object programLock = new object();

        internal GraphicsFinalizers()
        {
            bufferFinalizers = new Queue<GLBuffer>();
            bufferArrFinalizers = new Queue<GLBuffer[]>();
            textureFinalizers = new Queue<GLTexture>();
            framebufferFinalizers = new Queue<GLFramebuffer>();
            renderbufferFinalizers = new Queue<GLRenderbuffer>();
            shaderFinalizers = new Queue<GLShader>();
            programFinalizers = new Queue<GLProgram>();
        }

        /// <summary>
        /// Drains the queues in a fixed order: buffers, buffer arrays, textures, framebuffers,
        /// renderbuffers, shaders, programs. An Add for a kind being drained blocks until that
        /// drain ends, and its object waits for the next call. If a GL delete throws, the rest of
        /// that queue and all later queues stay pending.
        /// </summary>
        public void GLFinalize()
        {
            lock (bufferLock)
            {
                while (bufferFinalizers.Count > 0)
                {
                    GL.DeleteBuffer(bufferFinalizers.Dequeue());
                }
            }

            lock (bufferArrLock)
            {
                while (bufferArrFinalizers.Count > 0)
                {
                    // A whole array is deleted in one DeleteBuffers call.
                    GL.DeleteBuffers(bufferArrFinalizers.Dequeue());
                }
            }

            lock (textureLock)
            {
                while (textureFinalizers.Count > 0)
                {
                    GL.DeleteTexture(textureFinalizers.Dequeue());
                }
            }

            lock (framebufferLock)
            {
                while (framebufferFinalizers.Count > 0)
                {
                    GL.DeleteFramebuffer(framebufferFinalizers.Dequeue());
                }
            }

            lock (renderbufferLock)
            {
                while (renderbufferFinalizers.Count > 0)
                {
                    GL.DeleteRenderbuffer(renderbufferFinalizers.Dequeue());
                }
            }

            lock (shaderLock)
            {
                while (shaderFinalizers.Count > 0)
                {
                    GL.DeleteShader(shaderFinalizers.Dequeue());
                }
            }

            lock (programLock)
            {
                while (programFinalizers.Count > 0)
                {
                    GL.DeleteProgram(programFinalizers.Dequeue());
                }
            }
        }

        public void Add(GLBuffer buffer)
        {
            // Null is ignored here, as in every Add overload.
            if (buffer is null)
            {
                return;
            }

            lock (bufferLock)
            {
                bufferFinalizers.Enqueue(buffer);
            }
        }

        public void Add(GLBuffer[] buffers)
        {
            // Null and empty arrays are dropped, so GLFinalize never passes an empty array to
            // DeleteBuffers.
            if (buffers is null || buffers.Length == 0)
            {
                return;
            }

            lock (bufferArrLock)
            {
                bufferArrFinalizers.Enqueue(buffers);
            }
        }

        public void Add(GLTexture texture)
        {
            if (texture is null)
            {
                return;
            }

            lock (textureLock)
            {
                textureFinalizers.Enqueue(texture);
            }
        }

        public void Add(GLFramebuffer framebuffer)
        {
            if (framebuffer is null)
            {
                return;
            }

            lock (framebufferLock)
            {
                framebufferFinalizers.Enqueue(framebuffer);
            }
        }

        public void Add(GLRenderbuffer renderbuffer)
        {
            if (renderbuffer is null)
            {
                return;
            }

            lock (renderbufferLock)
            {
                renderbufferFinalizers.Enqueue(renderbuffer);
            }
        }

        public void Add(GLShader shader)
        {
            if (shader is null)
            {
                return;
            }

            lock (shaderLock)
            {
                shaderFinalizers.Enqueue(shader);
            }
        }

        public void Add(GLProgram program)
        {
            if (program is null)
            {
                return;
            }

            lock (programLock)
            {
                programFinalizers.Enqueue(program);
            }
        }
    }
}
