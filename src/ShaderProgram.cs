/*
 * Builds an OpenGL program from an optional vertex and fragment shader and hands out
 * ShaderParameter objects for its uniforms and attributes. The constructor creates, attaches and
 * links the program in Initialize; if any step fails it deletes the program and throws
 * OpenGLException. Parameters are looked up lazily by name and cached in per-kind dictionaries
 * plus a combined one, and UpdateUniforms flushes pending uniform values. The finalizer hands the
 * handle to the graphics device instead of calling GL.
 */
using System;
using Brivizo.OpenGL.WebGL;
using System.Collections.Generic;

namespace Brivizo
{
    public class ShaderProgram : IDisposable
    {
        private GraphicsDevice graphicsDevice;
        public GraphicsDevice GraphicsDevice { get { return this.graphicsDevice; } }

        private Shader vertexShader;
        private Shader fragmentShader;
        private GLProgram program;

        private Dictionary<string, ShaderParameter> attributes;
        private Dictionary<string, ShaderParameter> uniforms;
        /// <summary>
        /// Combined name map read by the indexer. A valid lookup of either kind replaces an invalid
        /// entry already stored under the same name.
        /// </summary>
        private Dictionary<string, ShaderParameter> parameters;

        /// <summary>
        /// Example for a name that exists only as an attribute: the first call misses here,
        /// GetUniform stores an invalid uniform, then GetAttribute overwrites that entry with the
        /// valid attribute. Later calls return the attribute straight from the map. If neither kind
        /// is found, the invalid attribute is returned.
        /// </summary>
        public ShaderParameter this[string name]
        {
            get
            {
                if (parameters.TryGetValue(name, out ShaderParameter param))
                    return param;

                param = GetUniform(name);
                if (param.IsValid)
                    return param;

                param = GetAttribute(name);
                return param;
            }
        }

        public Dictionary<string, ShaderParameter>.ValueCollection Uniforms { get { return uniforms.Values; } }
        public Dictionary<string, ShaderParameter>.ValueCollection Attributes { get { return attributes.Values; } }

        public GLProgram GLProgram { get { return this.program; } }
        public Shader VertexShader { get { return this.vertexShader; } }
        public Shader FragmentShader { get { return this.fragmentShader; } }

        /// <summary>
        /// The copy shares the GL handle and all three dictionaries with its source. Its finalizer
        /// is suppressed, so it never passes the handle to the graphics device.
        /// </summary>
        public ShaderProgram(ShaderProgram cloneSource)
        {
            this.graphicsDevice = cloneSource.graphicsDevice;
            this.vertexShader = cloneSource.vertexShader;
            this.fragmentShader = cloneSource.fragmentShader;
            this.program = cloneSource.program;

            this.attributes = cloneSource.attributes;
            this.uniforms = cloneSource.uniforms;
            this.parameters = cloneSource.parameters;
            GC.SuppressFinalize(this);
        }
        public ShaderProgram(GraphicsDevice graphicsDevice, Shader vertexShader = null, Shader fragmentShader = null)
        {
            this.graphicsDevice = graphicsDevice;
            this.vertexShader = vertexShader;
            this.fragmentShader = fragmentShader;

            this.Initialize(true);
        }

        /// <summary>
        /// Passing false skips all GL work and only creates the empty dictionaries, leaving program
        /// unset.
        /// </summary>
        protected virtual void Initialize(bool linkPrograms)
        {
            if (linkPrograms)
            {
                // Counts completed steps so the error can name the one that failed. With both
                // shaders present, a failure after both attachments leaves the count at 3 and
                // reports program linking.
                int prevTask = 0;

                try
                {
                    this.program = GL.CreateProgram();
                    prevTask++;

                    if (this.vertexShader != null)
                    {
                        GL.AttachShader(this.program, this.vertexShader);
                        prevTask++;
                    }

                    if (this.fragmentShader != null)
                    {
                        GL.AttachShader(this.program, this.fragmentShader);
                        prevTask++;
                    }

                    GL.LinkProgram(this.program);
                    if (!GL.GetProgramLinkStatus(this.program))
                    {
                        string overallLog = GL.GetProgramInfoLog(this.program);
                        throw new OpenGLException(overallLog.IsNullOrEmpty() ? "OpenGL program failed to link (no info available)"
                            : "OpenGL program failed to link: " + overallLog);
                    }

                    GL.ThrowErrors(false);
                }
                catch (OpenGLException) // Clean up and rethrow as is
                {
                    // The link failure thrown above also lands here, so its log message reaches
                    // the caller unchanged after the program is deleted.
                    GL.DeleteProgram(program);
                    // The half-built object is never returned, so its finalizer must not later
                    // hand the deleted handle to the graphics device.
                    GC.SuppressFinalize(this);
                    throw;
                }
                // Clean up in any other case and throw wrapped error
                catch (Exception ex)
                {
                    GL.DeleteProgram(program);
                    GC.SuppressFinalize(this);
                    string prevTaskName = null;
                    switch (prevTask)
                    {
                        case 0:
                        default:
                            prevTaskName = "program creation";
                            break;
                        case 1:
                            prevTaskName = "attachment of vertex shader";
                            break;
                        case 2:
                            prevTaskName = "attachment of fragment shader";
                            break;
                        case 3:
                            prevTaskName = "program linking";
                            break;
                    }

                    string errorString = (ex is GLError) ? ((GLError)ex).GetMessage(false) : ex.Message;

                    throw new OpenGLException(string.Format("Errors occurred during {0} of a shader program: {1}", prevTaskName, errorString));
                }
            }

            this.attributes = new Dictionary<string, ShaderParameter>();
            this.uniforms = new Dictionary<string, ShaderParameter>();
            this.parameters = new Dictionary<string, ShaderParameter>();
        }

        /// <summary>
        /// Only uniforms are flushed here, and each Update returns at once if nothing changed since
        /// the last flush.
        /// </summary>
        public void UpdateUniforms()
        {
            foreach (var shaderUniformParam in uniforms.Values)
            {
                if (shaderUniformParam.IsValid)
                {
                    shaderUniformParam.Update();
                }
            }
        }

        public ShaderParameter GetUniform(string name)
        {
            if (this.uniforms.TryGetValue(name, out ShaderParameter param))
                return param;

            // Every lookup is cached, including a failed one, so a missing name queries GL only
            // once per program.
            ShaderParamLocation location = new ShaderParamLocation(GL.GetUniformLocation(this.program, name));
            param = new ShaderParameter(name, ShaderParamType.Uniform) { Location = location };
            this.uniforms[name] = param;
            // A valid uniform always takes the combined slot; an invalid one fills it only when
            // nothing is stored there yet.
            if (param.IsValid || !parameters.ContainsKey(name))
            {
                parameters[name] = param;
            }
            return param;
        }

        public ShaderParameter GetAttribute(string name)
        {
            if (this.attributes.TryGetValue(name, out ShaderParameter param))
                return param;

            ShaderParamLocation location = new ShaderParamLocation(GL.GetAttribLocation(this.program, name));
            param = new ShaderParameter(name, ShaderParamType.Attribute) { Location = location };
            this.attributes[name] = param;
            if (param.IsValid || !parameters.ContainsKey(name))
            {
                parameters[name] = param;
            }
            return param;
        }
        
        public static implicit operator GLProgram(ShaderProgram effect)
        {
            return effect.program;
        }

        #region IDisposable
        private bool disposed;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call returns at once, so the handle is deleted only once per object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                GL.DetachShader(this.program, this.vertexShader);
                GL.DetachShader(this.program, this.fragmentShader);
                GL.DeleteProgram(this.program);
            }

            this.disposed = true;
        }

        /// <summary>
        /// Dispose(false) does no GL work; the program handle goes to the graphics device's
        /// Finalize instead.
        /// </summary>
        ~ShaderProgram()
        {
            this.Dispose(false);
            this.graphicsDevice.Finalize(this.program);
        }
        #endregion
    }
}
