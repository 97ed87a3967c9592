/*
 * Holds one pending value for a named uniform or attribute and writes it to OpenGL later. Each
 * setter records the value, its kind and a dirty flag, but only while the location is valid.
 * Update then issues the matching GL.Uniform call once and clears the flag and the kind, so
 * repeated Update calls send nothing until a new value is set.
 */
using System;
using Brivizo.OpenGL.WebGL;
using Brivizo.DrawBucketing;

namespace Brivizo
{
    public class ShaderParameter
    {
        private string name;
        private ShaderParamType type;

        public ShaderParamLocation Location { get; set; }

        public string Name { get { return this.name; } }
        public ShaderParamType Type { get { return this.type; } }

        public bool Dirty { get { return this.dirty; } }

        /// <summary>
        /// Update checks this first, so a parameter with no new value costs no GL call.
        /// </summary>
        private bool dirty;
        private Matrix4 mat4Value;
        private int samplerValue;
        private float floatValue;
        private Vector2 vec2Value;
        private Vector3 vec3Value;
        private Vector4 vec4Value;

        public ShaderParameter(string name, ShaderParamType type)
        {
            this.name = name;
            this.type = type;
        }

        private enum ValType
        {
            None,
            Mat4,
            Sampler,
            Float,
            Vec2,
            Vec3,
            Vec4
        }
        /// <summary>
        /// Selects which stored field Update sends, and only one is sent per Update. Example:
        /// setting a float and then a Vector2 before Update uploads just the Vector2.
        /// </summary>
        private ValType valType = ValType.None;

        public bool IsValid
        {
            get
            {
                if (Location == null)
                    return false;
                return Location.IsValid;
            }
        }

        [Obsolete("Use SetValue")]
        public void SetMatrix4(Matrix4 value)
        {
            // Values set on an invalid location are dropped, not kept for later, so a parameter
            // whose lookup failed never becomes dirty.
            if (!this.IsValid)
                return;

            this.valType = ValType.Mat4;
            this.mat4Value = value;
            this.dirty = true;
        }
        public void SetValue(Matrix4 value)
        {
            if (!this.IsValid)
                return;

            this.valType = ValType.Mat4;
            this.mat4Value = value;
            this.dirty = true;
        }
        public void SetSampler(int value)
        {
            if (!this.IsValid)
                return;

            this.valType = ValType.Sampler;
            this.samplerValue = value;
            this.dirty = true;
        }
        public void SetValue(float value)
        {
            if (!this.IsValid)
                return;

            this.valType = ValType.Float;
            this.floatValue = value;
            this.dirty = true;
        }
        public void SetValue(Vector2 value)
        {
            if (!this.IsValid)
                return;

            this.valType = ValType.Vec2;
            this.vec2Value = value;
            this.dirty = true;
        }
        public void SetValue(Vector3 value)
        {
            if (!this.IsValid)
                return;

            this.valType = ValType.Vec3;
            this.vec3Value = value;
            this.dirty = true;
        }
        public void SetValue(Vector4 value)
        {
            if (!this.IsValid)
                return;

            this.valType = ValType.Vec4;
            this.vec4Value = value;
            this.dirty = true;
        }
        /// <summary>
        /// Bools are sent through the float setter: true becomes 1 and false becomes 0.
        /// </summary>
        public void SetValue(bool value)
        {
            if (!this.IsValid)
                return;

            this.SetValue(value ? 1f : 0f);
        }
        /// <summary>
        /// Only the sampler's Index is stored, as an integer sampler value.
        /// </summary>
        public void SetValue(Sampler sampler)
        {
            if (!this.IsValid)
                return;

            this.SetSampler(sampler.Index);
        }
        /// <summary>
        /// GL.Uniform calls apply to the program currently in use, so this must run while the
        /// owning program is bound.
        /// </summary>
        public void Update()
        {
            if (!this.dirty)
                return;
            if (!this.IsValid)
                return;

            this.dirty = false;
            if (this.valType != ValType.None && Location != null && Location.IsValid)
            {
                switch (this.valType)
                {
                    case ValType.Mat4:
                        GL.UniformMatrix4(Location, false, this.mat4Value);
                        break;
                    case ValType.Sampler:
                        // Sampler indices go out as an integer uniform, while floats and bools go
                        // out as float uniforms.
                        GL.Uniform1(Location, this.samplerValue);
                        break;
                    case ValType.Float:
                        GL.Uniform1(Location, this.floatValue);
                        break;
                    case ValType.Vec2:
                        // Vector components are cast to float for the GL call.
                        GL.Uniform2(Location, (float)this.vec2Value.X, (float)this.vec2Value.Y);
                        break;
                    case ValType.Vec3:
                        GL.Uniform3(Location, (float)this.vec3Value.X, (float)this.vec3Value.Y, (float)this.vec3Value.Z);
                        break;
                    case ValType.Vec4:
                        GL.Uniform4(Location, (float)this.vec4Value.X, (float)this.vec4Value.Y, (float)this.vec4Value.Z, (float)this.vec4Value.W);
                        break;
                }
                this.valType = ValType.None;
            }
        }
    }
}
