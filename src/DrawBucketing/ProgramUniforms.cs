/*
 * Names a shader program together with two uniform tables, default and custom, and defines when
 * two such sets count as equal. Equality compares the program name and the dictionary instances,
 * not their contents, except that two empty custom tables always match. Cloning shares the default
 * table and starts an empty custom table, so a fresh clone equals its source until custom uniforms
 * are added.
 */
using Brivizo.OpenGL;
using Brivizo.OpenGL.WebGL;
using System;
using System.Collections.Generic;

namespace Brivizo.DrawBucketing
{
	public class ProgramUniforms : ICloneable, IEquatable<ProgramUniforms>
	{
		public string Program;
		public Dictionary<string, ProgramUniform> DefaultUniforms;
		public Dictionary<string, ProgramUniform> CustomUniforms;

		public ProgramUniforms(string program)
		{
			this.Program = program;
			this.DefaultUniforms = new Dictionary<string, ProgramUniform>();
			this.CustomUniforms = new Dictionary<string, ProgramUniform>();
		}

		public ProgramUniforms(ProgramUniforms source)
		{
			this.Program = source.Program;
			// Both instances now hold the same default dictionary, so a change made through either
			// is seen by both.
			this.DefaultUniforms = source.DefaultUniforms;
			this.CustomUniforms = new Dictionary<string, ProgramUniform>();
		}

		public ProgramUniforms Clone()
		{
			return new ProgramUniforms(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			else if (obj is ProgramUniforms b)
			{
				// != on the dictionaries compares references, so two separate dictionaries with
				// identical entries fail here.
				if (this.Program != b.Program || this.DefaultUniforms != b.DefaultUniforms)
				{
					return false;
				}
				// Two empty custom tables match even when they are different instances.
				if (this.CustomUniforms.Count == 0 && b.CustomUniforms.Count == 0)
				{
					return true;
				}
				if (this.CustomUniforms == b.CustomUniforms)
				{
					return true;
				}
			}
			return false;
		}

		public bool Equals(ProgramUniforms b)
		{
			if ((object)b == null)
			{
				return false;
			}

			if (this.Program != b.Program || this.DefaultUniforms != b.DefaultUniforms)
			{
				return false;
			}

			if (this.CustomUniforms.Count == 0 && b.CustomUniforms.Count == 0)
			{
				return true;
			}
			if (this.CustomUniforms == b.CustomUniforms)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Hashes the dictionary references, not their contents. An empty custom table adds nothing,
		/// so instances that are equal because both custom tables are empty hash the same.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Program.GetHashCode()
				^ ((this.DefaultUniforms != null) ? this.DefaultUniforms.GetHashCode() : 0)
				^ ((this.CustomUniforms != null && this.CustomUniforms.Count > 0) ? this.CustomUniforms.GetHashCode() : 0);
		}

		public static bool operator ==(ProgramUniforms lhs, ProgramUniforms rhs)
		{
			// Null is equal only to null; otherwise the typed Equals decides.
			if ((object)lhs == null)
			{
				return (object)rhs == null;
			}

			return lhs.Equals(rhs);
		}

		public static bool operator !=(ProgramUniforms lhs, ProgramUniforms rhs)
		{
			if ((object)lhs == null)
			{
				return (object)rhs != null;
			}

			return !lhs.Equals(rhs);
		}
	}
}
