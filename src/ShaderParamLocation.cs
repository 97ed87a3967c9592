/*
 * Wraps a location that is either a uniform or an attribute location, so one field type can hold
 * both. The constructor used decides which inner field is set, and the other stays unset. Implicit
 * conversions wrap a GL location and unwrap to either kind.
 */
using System;
using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
    public class ShaderParamLocation
    {
        private GLUniformLocation uLoc;
        private GLAttributeLocation aLoc;

        public ShaderParamLocation(GLUniformLocation location)
        {
            this.uLoc = location;
        }
        public ShaderParamLocation(GLAttributeLocation location)
        {
            this.aLoc = location;
        }

        public static implicit operator ShaderParamLocation(GLUniformLocation location)
        {
            return new ShaderParamLocation(location);
        }
        public static implicit operator ShaderParamLocation(GLAttributeLocation location)
        {
            return new ShaderParamLocation(location);
        }
        /// <summary>
        /// Unwrapping to the kind that was not stored returns the unset field rather than
        /// converting it.
        /// </summary>
        public static implicit operator GLUniformLocation(ShaderParamLocation location)
        {
            return location.uLoc;
        }
        public static implicit operator GLAttributeLocation(ShaderParamLocation location)
        {
            return location.aLoc;
        }

        public GLUniformLocation Uniform { get { return this.uLoc; } }
        public GLAttributeLocation Attribute { get { return this.aLoc; } }

        /// <summary>
        /// The uniform field is checked first; a wrapper with neither field set is invalid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (uLoc != null)
                    return uLoc.IsValid;
                else if (aLoc != null)
                    return aLoc.IsValid;
                else
                    return false;
            }
        }
    }
}
