/*
 * Pairs a shader sampler uniform name with the texture unit index it is bound to, and compares as
 * a value: two samplers are equal only when both the name and the index match, and the hash
 * combines both with XOR.
 */
using System;
using Brivizo.OpenGL.WebGL;

namespace Brivizo.DrawBucketing
{
	/*
	 * A sampler is just a string+int
	 */
	public readonly struct Sampler : IEquatable<Sampler>
	{
		public readonly string Name;
		public readonly int Index;

		public Sampler(string name, int index)
		{
			this.Name = name;
			this.Index = index;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			else if (obj is Sampler b)
			{
				return Name == b.Name && Index == b.Index;
			}

			return false;
		}

		public bool Equals(Sampler b)
		{
			return Name == b.Name && Index == b.Index;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode() ^ Index.GetHashCode();
		}

		public static bool operator ==(Sampler lhs, Sampler rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(Sampler lhs, Sampler rhs)
		{
			return !lhs.Equals(rhs);
		}
	}
}
