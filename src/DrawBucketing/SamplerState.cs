/*
 * Describes one texture binding for a material: which sampler and unit, which texture, and how it
 * is filtered and wrapped. Set pushes it to GL in order, pointing the effect's sampler uniform at
 * the unit, binding the texture there, then setting filter and wrap on that bound texture.
 * Equality covers all four fields, while the hash uses only sampler and texture, which still gives
 * equal states equal hashes.
 */
using System;
using Brivizo.OpenGL.WebGL;

namespace Brivizo.DrawBucketing
{
	public readonly struct SamplerState : IEquatable<SamplerState>
	{
		public readonly Sampler Sampler;
		public readonly Texture Texture;
		public readonly TextureFilter Filter;
		public readonly TextureWrap Wrap;

		public SamplerState(Sampler sampler, Texture texture, TextureFilter filter, TextureWrap wrap)
		{
			this.Sampler = sampler;
			this.Texture = texture;
			this.Filter = filter;
			this.Wrap = wrap;
		}

		public void Set(Effect effect)
		{
			effect[Sampler.Name].SetSampler(Sampler.Index);
			// E.g. Index 2 selects TEXTURE2, the unit the uniform was just pointed at; the
			// TexParameter calls below affect whatever is bound here.
			GL.ActiveTexture(GL.TEXTURE0 + Sampler.Index);
			GL.BindTexture(GL.TEXTURE_2D, (GLTexture)Texture);

			int minFilter, magFilter, wrapS, wrapT;
			// Mipmapped textures get mipmap minification filters; magnification never uses
			// mipmaps.
			int min_mipped = Texture.Mipmapped ? GL.LINEAR_MIPMAP_LINEAR : GL.LINEAR;
			int min_mipped_point = Texture.Mipmapped ? GL.NEAREST_MIPMAP_NEAREST : GL.NEAREST;

			if (Filter == TextureFilter.Nearest)
			{
				magFilter = GL.NEAREST;
				minFilter = min_mipped_point;
			}
			else if (Filter == TextureFilter.Linear)
			{
				magFilter = GL.LINEAR;
				minFilter = min_mipped;
			}
			else
			{
				// Filter values other than exactly Nearest or Linear are read as flags; e.g.
				// MinLinear alone gives a linear minify filter and a NEAREST magnify filter.
				if ((Filter & TextureFilter.MinLinear) != 0)
				{
					minFilter = min_mipped;
				}
				else
				{
					minFilter = min_mipped_point;
				}

				if ((Filter & TextureFilter.MagLinear) != 0)
				{
					magFilter = GL.LINEAR;
				}
				else
				{
					magFilter = GL.NEAREST;
				}
			}

			// Textures whose size is not a power of two always clamp, whatever Wrap asks for.
			if (!Texture.IsPowerOfTwo)
			{
				wrapT = wrapS = GL.CLAMP_TO_EDGE;
			}
			else if (this.Wrap == TextureWrap.Repeat)
			{
				wrapT = wrapS = GL.REPEAT;
			}
			else if (this.Wrap == TextureWrap.Clamp)
			{
				wrapT = wrapS = GL.CLAMP_TO_EDGE;
			}
			else
			{
				if ((this.Wrap & TextureWrap.ClampS) != 0)
				{
					wrapS = GL.CLAMP_TO_EDGE;
				}
				else
				{
					wrapS = GL.REPEAT;
				}

				if ((this.Wrap & TextureWrap.ClampT) != 0)
				{
					wrapT = GL.CLAMP_TO_EDGE;
				}
				else
				{
					wrapT = GL.REPEAT;
				}
			}

			GL.TexParameter(GL.TEXTURE_2D, GL.TEXTURE_MAG_FILTER, magFilter);
			GL.TexParameter(GL.TEXTURE_2D, GL.TEXTURE_MIN_FILTER, minFilter);
			GL.TexParameter(GL.TEXTURE_2D, GL.TEXTURE_WRAP_S, wrapS);
			GL.TexParameter(GL.TEXTURE_2D, GL.TEXTURE_WRAP_T, wrapT);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			else if (obj is SamplerState b)
			{
				return Sampler == b.Sampler && Texture == b.Texture && Filter == b.Filter && Wrap == b.Wrap;
			}

			return false;
		}

		public bool Equals(SamplerState b)
		{
			return Sampler == b.Sampler && Texture == b.Texture && Filter == b.Filter && Wrap == b.Wrap;
		}

		public override int GetHashCode()
		{
			return Sampler.GetHashCode() ^ Texture.GetHashCode();
		}

		public static bool operator ==(SamplerState lhs, SamplerState rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(SamplerState lhs, SamplerState rhs)
		{
			return !lhs.Equals(rhs);
		}
	}
}
