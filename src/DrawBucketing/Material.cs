using Brivizo.Vertices;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Brivizo.DrawBucketing
{
	/// <summary>
	/// Describes a material state for rendering an object.
	/// This encapsulates the sampler state, an effect that has been initially created from an IO interface
	/// as well as a list of program names and uniform calls.
	///
	/// It also provides an ID property so you can sort by finer detail than "it's the same Material as the last draw"
	/// </summary>
	public class Material : IEquatable<Material>
	{
		#region Fields
		/// <summary>
		/// Each draw's data, apart from its sort key, is reached through these public lists.
		/// </summary>
		public List<SamplerState> Samplers;
		public Effect Effect;
		public List<string> Programs;
		public IncrementalID ID;
		public List<ProgramUniforms> Uniforms;
		public OpacityType Opacity;
		public StencilState StencilState;
		private static IDGenerator idGen = new IDGenerator();
		#endregion
		#region Constructors
		public Material(OpacityType opacity, params SamplerState[] samplers)
		{
			// Every material gets a fresh ID, copies included, so a copy never compares equal to
			// its source.
			ID = idGen.GetID();
			Samplers = new List<SamplerState>();
			samplers.AddTo(Samplers);
			Programs = new List<string>();
			Uniforms = new List<ProgramUniforms>();
			Opacity = opacity;
		}

		public Material(Material source, OpacityType opacity, params SamplerState[] samplers)
			: this(opacity, samplers)
		{
			this.Effect = source.Effect;
			this.StencilState = source.StencilState;
			// The program names are copied into a new list, while the uniform sets are rebuilt one
			// by one with ProgramUniforms' copy constructor.
			source.Programs.AddTo(Programs);

			for (int i = 0; i < source.Uniforms.Count; i++)
			{
				Uniforms.Add(new ProgramUniforms(source.Uniforms[i]));
			}

			// The samplers given here take the first slots, and the source fills any slots after
			// them.
			if (samplers.Length < source.Samplers.Count)
			{
				for (int i = samplers.Length; i < source.Samplers.Count; i++)
				{
					Samplers.Add(source.Samplers[i]);
				}
			}
		}

		public Material(Material source, OpacityType opacity, params Texture[] textures)
			: this(source, opacity, new SamplerState[0])
		{
			// Textures are swapped in slot by slot, keeping each slot's sampler, filter and wrap.
			// Extra textures beyond the sampler count are ignored.
			for (int i = 0; i < Math.Min(textures.Length, Samplers.Count); i++)
			{
				Samplers[i] = new SamplerState(Samplers[i].Sampler, textures[i], Samplers[i].Filter, Samplers[i].Wrap);
			}
		}
		#endregion
		#region Methods

		public static implicit operator uint(Material mat)
		{
			// The ID is cast to uint, so only its low 32 bits take part in key packing.
			return (uint)mat.ID.Value;
		}

		public override string ToString()
		{
			return $"{GetType().Name}({ID})";
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			Material other = obj as Material;
			// Equality uses only the ID, so two materials with the same settings but different IDs
			// are not equal.
			return (object)other != null && ID == other.ID;
		}

		public bool Equals(Material b)
		{
			if ((object)b == null)
			{
				return false;
			}

			return ID == b.ID;
		}

		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}

		/// <summary>
		/// Null-safe equality: two nulls are equal, and null never equals a material.
		/// </summary>
		public static bool operator ==(Material lhs, Material rhs)
		{
			if ((object)lhs == null)
			{
				return (object)rhs == null;
			}
			return lhs.Equals(rhs);
		}

		public static bool operator !=(Material lhs, Material rhs)
		{
			if ((object)lhs == null)
			{
				return (object)rhs != null;
			}
			return !lhs.Equals(rhs);
		}
		#endregion
	}
}
