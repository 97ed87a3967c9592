/*
 * Fans one logical shader value out to a list of ShaderParameter objects and remembers the last
 * value set. Each SetValue or SetSampler stores the value with a type tag and then pushes it to
 * every parameter in the list. The typed getters return that value only when the tag matches, and
 * a default otherwise. The list behaves as an ordinary mutable collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brivizo.OpenGL.WebGL;
using Brivizo.DrawBucketing;

namespace Brivizo
{
    public class ShaderParamCollection : ICollection<ShaderParameter>
    {
        private string name;
        private List<ShaderParameter> parameters;

        /// <summary>
        /// Tag of the most recent set; only the cached field it names is meaningful at any time.
        /// </summary>
        private enum ValType
        {
            None,
            Mat4,
            Sampler,
            Float,
            Vec2,
            Vec3,
            Vec4,
            Bool
        }

        private Matrix4 cachedMat4;
        private int cachedSampler = 0;
        private float cachedFloat = 0f;
        private Vector2 cachedVec2 = Vector2.Zero;
        private Vector3 cachedVec3 = Vector3.Zero;
        private Vector4 cachedVec4 = Vector4.Zero;
        private bool cachedBool = false;
        /// <summary>
        /// Stays None until the first set, so before then every getter returns its default.
        /// </summary>
        private ValType cachedType = ValType.None;

        public ShaderParamCollection()
        {
            parameters = new List<ShaderParameter>();
        }
        public ShaderParamCollection(string name) : this()
        {
            this.name = name;
        }

        /// <summary>
        /// Unboxes by runtime type and forwards to the typed overload; a double is narrowed to
        /// float first, and any type not listed throws NotImplementedException.
        /// </summary>
        [Obsolete("Allocates")]
        public void SetValue(object obj)
        {
            if (obj is double)
                this.SetValue((float)((double)obj));
            else if (obj is float)
                this.SetValue((float)obj);
            else if (obj is Vector2)
                this.SetValue((Vector2)obj);
            else if (obj is Vector3)
                this.SetValue((Vector3)obj);
            else if (obj is Vector4)
                this.SetValue((Vector4)obj);
            else if (obj is Sampler)
                this.SetValue((Sampler)obj);
            else if (obj is Matrix4)
                this.SetValue((Matrix4)obj);
            else if (obj is bool)
                this.SetValue((bool)obj);
            else
                throw new NotImplementedException("Cannot determine SetValue call for object value of type " + obj.GetType());
        }
        
        // Matrix4
        [Obsolete("Use SetValue")]
        public void SetMatrix4(Matrix4 value)
        {
            this.cachedMat4 = value;
            this.cachedType = ValType.Mat4;
            foreach (ShaderParameter p in this.parameters)
                p.SetValue(value);
        }
        public void SetValue(Matrix4 value)
        {
            this.cachedMat4 = value;
            this.cachedType = ValType.Mat4;
            foreach (ShaderParameter p in this.parameters)
                p.SetValue(value);
        }
        /// <summary>
        /// Example: after SetValue(2.5f) the tag is Float, so this returns default(Matrix4) even
        /// though an earlier matrix still sits in cachedMat4.
        /// </summary>
        public Matrix4 GetMatrix4()
        {
            if (this.cachedType != ValType.Mat4)
            {
                return default(Matrix4);
            }

            return this.cachedMat4;
        }
        
        // Sampler
        public void SetSampler(int value)
        {
            this.cachedSampler = value;
            this.cachedType = ValType.Sampler;
            foreach (ShaderParameter p in this.parameters)
                p.SetSampler(value);
        }
        [Obsolete("Use GetSampler instead")]
        public int GetSampler2D()
        {
            if (this.cachedType != ValType.Sampler)
            {
                return 0;
            }

            return this.cachedSampler;
        }
        /// <summary>
        /// Returns 0 when the last set was not a sampler, which cannot be told apart from a real
        /// index of 0.
        /// </summary>
        public int GetSampler()
        {
            if (this.cachedType != ValType.Sampler)
            {
                return 0;
            }

            return this.cachedSampler;
        }

        // Floats
        public void SetValue(double value)
        {
            this.SetValue((float)value);
        }
        /// <summary>
        /// The cache and tag are updated before the loop, so the value is remembered even when the
        /// list is empty.
        /// </summary>
        public void SetValue(float value)
        {
            this.cachedFloat = value;
            this.cachedType = ValType.Float;
            foreach (ShaderParameter p in this.parameters)
                p.SetValue(value);
        }
        public float GetFloat()
        {
            if (this.cachedType != ValType.Float)
            {
                return 0.0f;
            }

            return this.cachedFloat;
        }
        
        // Vector2
        public void SetValue(Vector2 value)
        {
            this.cachedVec2 = value;
            this.cachedType = ValType.Vec2;
            foreach (ShaderParameter p in this.parameters)
                p.SetValue(value);
        }
        public Vector2 GetVector2()
        {
            if (this.cachedType != ValType.Vec2)
            {
                return default(Vector2);
            }

            return this.cachedVec2;
        }

        // Vector3
        public void SetValue(Vector3 value)
        {
            this.cachedVec3 = value;
            this.cachedType = ValType.Vec3;
            foreach (ShaderParameter p in this.parameters)
                p.SetValue(value);
        }
        public Vector3 GetVector3()
        {
            if (this.cachedType != ValType.Vec3)
            {
                return default(Vector3);
            }

            return this.cachedVec3;
        }

        // Vector4
        public void SetValue(Vector4 value)
        {
            this.cachedVec4 = value;
            this.cachedType = ValType.Vec4;
            foreach (ShaderParameter p in this.parameters)
                p.SetValue(value);
        }
        public Vector4 GetVector4()
        {
            if (this.cachedType != ValType.Vec4)
            {
                return default(Vector4);
            }

            return this.cachedVec4;
        }

        // Bool
        public void SetValue(bool value)
        {
            this.cachedBool = value;
            this.cachedType = ValType.Bool;
            foreach (ShaderParameter p in this.parameters)
                p.SetValue(value);
        }
        public bool GetBool()
        {
            if (this.cachedType != ValType.Bool)
            {
                return false;
            }

            return this.cachedBool;
        }

        // Sampler
        public void SetValue(Sampler sampler)
        {
            this.SetSampler(sampler.Index);
        }

        // IEnumerable
        public List<ShaderParameter>.Enumerator GetEnumerator()
        {
            return this.parameters.GetEnumerator();
        }
        IEnumerator<ShaderParameter> IEnumerable<ShaderParameter>.GetEnumerator()
        {
            return this.parameters.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // ICollection
        public void Add(ShaderParameter item)
        {
            this.parameters.Add(item);
        }

        public void Clear()
        {
            this.parameters.Clear();
        }

        public bool Contains(ShaderParameter item)
        {
            return this.parameters.Contains(item);
        }

        public void CopyTo(ShaderParameter[] array, int arrayIndex)
        {
            this.parameters.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return this.parameters.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removing stops future pushes but leaves the removed parameter holding whatever value it
        /// already has.
        /// </summary>
        public bool Remove(ShaderParameter item)
        {
            return this.parameters.Remove(item);
        }
        
        /// <summary>
        /// Name is a label only; nothing here uses it to match parameters.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
    }
}
