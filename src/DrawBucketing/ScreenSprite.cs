/*
 * Represents one textured quad in screen pixels, built by the static Draw and DrawRot overloads,
 * which all funnel into the last DrawRot. Each sprite records viewport, rectangles, corner colors,
 * rotation, depth and stencil state at creation; SetData later writes its six indices and four
 * vertices into shared buffers, and DrawElements applies the material's samplers, uniforms,
 * stencil and a pixel-space projection before drawing through a shared vertex array object.
 * Compare orders opaque sprites ahead of blended ones for sorting and batching. The base material
 * and vertex array object are static and created once, lazily or through Init.
 */
using Brivizo.OpenGL;
using Brivizo.OpenGL.WebGL;
using Brivizo.Vertices;
using System;


namespace Brivizo.DrawBucketing
{
	public class ScreenSprite : TexturedDrawCall
	{
		public static ScreenSpriteVertex SpriteVertexSpec = new ScreenSpriteVertex();


		/// <summary>
		/// Copied per instance from the shared vertex spec; VertexComponents reports it.
		/// </summary>
		private int vertexSize = SpriteVertexSpec.Size;


		public Rectangle Viewport;
		public RectangleF SourceRect, DestRect;
		public HdrColors Colors;
		public Vector2 Origin;
		public double Angle;
		public SpriteEffects Effects;
		public StencilState StencilState;

		private static Material baseMaterial;
		public static Material BaseMaterial
		{
			get
			{
				// Created on first access; CreateBaseMaterial needs GraphicsDevice.Current to be
				// set.
				if (baseMaterial == null)
				{
					CreateBaseMaterial();
				}
				return baseMaterial;
			}
		}

		private static VertexArrayObject vertexArrayObj;
		public static VertexArrayObject VertexArrayObj
		{
			get
			{
				if (vertexArrayObj == null)
				{
					CreateVertexArrayObject();
				}
				return vertexArrayObj;
			}
		}


		public override bool CanMergeWith(TexturedDrawCall next)
		{
			// Sprites with different stencil states never share a batch, since a batch is drawn
			// with its first call's state.
			if (next is ScreenSprite b && b.StencilState != StencilState)
			{
				return false;
			}
			return base.CanMergeWith(next);
		}


		public override int CompareTo(IDrawCall other)
		{
			// Only other screen sprites can be ordered against a sprite; any other call throws.
			if (!(other is ScreenSprite otherSprite))
			{
				throw new NotImplementedException($"Could not compare {this.GetType().Name} to {nameof(IDrawCall)}: was not of type {this.GetType().Name}");
			}
			return Compare(this.Opacity, this.StencilState, this.Material, this.Depth, otherSprite.Opacity, otherSprite.StencilState, otherSprite.Material, otherSprite.Depth);
		}

		public static int Compare(OpacityType lhsOpacity, StencilState lhsStencilState, Material lhsMaterial, double lhsDepth, OpacityType rhsOpacity, StencilState rhsStencilState, Material rhsMaterial, double rhsDepth)
		{
			// Opaque sprites always sort first; e.g. Opaque against AlphaBlend gives -1. Two
			// different non-opaque kinds, such as Add and Multiply, fall through to the depth
			// order below.
			if (lhsOpacity != rhsOpacity)
			{
				if (lhsOpacity == OpacityType.Opaque)
				{
					return -1;
				}
				if (rhsOpacity == OpacityType.Opaque)
				{
					return 1;
				}
			}
			// Opaque sprites group by stencil state, then material ID, then ascending depth, which
			// keeps equal materials adjacent for merging.
			if (lhsOpacity == OpacityType.Opaque)
			{
				int stencilCompare = lhsStencilState.CompareTo(rhsStencilState);
				if (stencilCompare != 0)
				{
					return stencilCompare;
				}
				long materialCompare = lhsMaterial.ID.Value - rhsMaterial.ID.Value;
				if (materialCompare != 0)
				{
					return (int)materialCompare;
				}
				if (lhsDepth < rhsDepth)
				{
					return -1;
				}
				if (lhsDepth > rhsDepth)
				{
					return 1;
				}
				return 0;
			}
			else
			{
				// Non-opaque sprites sort by descending depth first; e.g. depths 0.5 and 0.2 give
				// -1, so 0.5 is drawn before 0.2. Ties fall back to stencil, then material.
				if (lhsDepth < rhsDepth)
				{
					return 1;
				}
				if (lhsDepth > rhsDepth)
				{
					return -1;
				}
				int stencilCompare = lhsStencilState.CompareTo(rhsStencilState);
				if (stencilCompare != 0)
				{
					return stencilCompare;
				}
				long materialCompare = lhsMaterial.ID.Value - rhsMaterial.ID.Value;
				if (materialCompare != 0)
				{
					return (int)materialCompare;
				}
				return 0;
			}
		}


		public override void SetData(VertexBufferData vertex, IndexBufferData index, int vertexIndex)
		{
			// Two triangles over the corners in write order top-left 0, top-right 1, bottom-left
			// 2, bottom-right 3; vertexIndex offsets the indices, while vertices go to the
			// buffer's current offset.
			index.Write(vertexIndex, vertexIndex + 1, vertexIndex + 2, vertexIndex + 1, vertexIndex + 3, vertexIndex + 2);

			Texture texture = this.Material.Samplers[0].Texture;

			// Pixel coordinates become 0..1 texture coordinates; e.g. Left 32 on a 128-wide
			// texture gives 0.25.
			float left = (float)this.SourceRect.Left / texture.Width;
			float right = (float)this.SourceRect.Right / texture.Width;
			float top = (float)this.SourceRect.Top / texture.Height;
			float bottom = (float)this.SourceRect.Bottom / texture.Height;

			if (this.Effects != SpriteEffects.None)
			{
				if ((this.Effects & SpriteEffects.Mirror) != 0)
				{
					float temp = left;
					left = right;
					right = temp;
				}
				if ((this.Effects & SpriteEffects.Flip) != 0)
				{
					float temp = top;
					top = bottom;
					bottom = temp;
				}
			}

			// At this point, the render target has to be written with its texture coordinates flipped vertically
			if (texture.IsRenderTarget)
			{
				top = 1f - top;
				bottom = 1f - bottom;
			}

			// All four vertices carry the same pivot, the destination's top-left plus Origin, and
			// the angle passed through Calc.Wrap with bounds -π and π.
			float angle = (float)Calc.Wrap(this.Angle, -(float)Math.PI, (float)Math.PI);
			float originX = (float)(this.DestRect.Left + this.Origin.X);
			float originY = (float)(this.DestRect.Top + this.Origin.Y);
			Vector3 rot = new Vector3(originX, originY, angle);

			SpriteVertexSpec.WriteVertex(vertex, new Vector3(this.DestRect.Left, this.DestRect.Top, Depth), new Vector2(left, top), Colors.TopLeft, rot);
			SpriteVertexSpec.WriteVertex(vertex, new Vector3(this.DestRect.Right, this.DestRect.Top, Depth), new Vector2(right, top), Colors.TopRight, rot);
			SpriteVertexSpec.WriteVertex(vertex, new Vector3(this.DestRect.Left, this.DestRect.Bottom, Depth), new Vector2(left, bottom), Colors.BottomLeft, rot);
			SpriteVertexSpec.WriteVertex(vertex, new Vector3(this.DestRect.Right, this.DestRect.Bottom, Depth), new Vector2(right, bottom), Colors.BottomRight, rot);
		}

		public override void DrawElements(int elements, int indexOffsetBytes)
		{
			foreach (SamplerState sampler in this.Material.Samplers)
			{
				sampler.Set(this.Material.Effect);
			}
			// Default uniforms are set before custom ones, so a custom entry with the same name is
			// the value left set.
			foreach (ProgramUniform uniform in this.Material.Uniforms[0].DefaultUniforms.Values)
			{
				this.Material.Effect[uniform.Name].SetValue(uniform.Value);
			}
			foreach (ProgramUniform uniform in this.Material.Uniforms[0].CustomUniforms.Values)
			{
				this.Material.Effect[uniform.Name].SetValue(uniform.Value);
			}
			// DontCare leaves whatever stencil setup is already active.
			if (this.StencilState != Brivizo.StencilState.DontCare)
			{
				this.StencilState.Apply();
			}

			// With bottom set to Height and top to 0, y grows downward, so positions are viewport
			// pixels from the top-left.
			Matrix4 matrix = Matrix4.CreateOrthographicOffCenter(0, this.Viewport.Width, this.Viewport.Height, 0.0, 0.0, -1.0);
			Material.Effect["matrixTransform"].SetValue(matrix);
			Material.Effect.ApplyProgram(Material.Programs[0], true);

			VertexArrayObj.Bind();
			base.DrawElements(elements, indexOffsetBytes);
			VertexArrayObj.Unbind();
		}


		public override IndexBufferType IndexType { get => IndexBufferType.UInt16; }
		public override int VertexComponents { get => vertexSize; }
		public override int VertexCount { get => 4; }
		public override int IndexCount { get => 6; }
		public override VertexSpec VertexSpec { get => SpriteVertexSpec; }


		/// <summary>
		/// Creates both static resources up front; each creator returns early if its object exists,
		/// so repeat calls do nothing.
		/// </summary>
		public static void Init()
		{
			CreateVertexArrayObject();
			CreateBaseMaterial();
		}

		public static void CreateVertexArrayObject()
		{
			if (vertexArrayObj != null) return;

			vertexArrayObj = new VertexArrayObject();
			// The attribute layout is recorded into the vertex array object while it is bound.
			vertexArrayObj.Bind();
			vertexArrayObj.EnableVertexAttribArray(SpriteVertexSpec);
			vertexArrayObj.Unbind();
		}

		public static void CreateBaseMaterial()
		{
			if (baseMaterial != null) return;

			baseMaterial = new Material(OpacityType.Opaque, new SamplerState[1]
				{
					new SamplerState(new Sampler("texSampler", 0), Texture.None, TextureFilter.Linear, TextureWrap.Repeat),
				});
			BaseMaterial.Effect = GraphicsDevice.Current.BuiltinAssets.BasicEffect;
			BaseMaterial.Programs.Add("default");
			BaseMaterial.Uniforms.Add(new ProgramUniforms("default"));
			BaseMaterial.Uniforms[0].DefaultUniforms["testAlpha"] = new ProgramUniform("testAlpha", 0f);
		}


		public static ScreenSprite Draw(
			Material material, Vector2 position, HdrColor color,
			SpriteEffects effects = SpriteEffects.None, double depth = 0, StencilState? stencilState = null
			)
		{
			// Without a size, the sprite takes the texture's full size at position and samples the
			// whole texture.
			return Draw(material,
				new RectangleF(position.X, position.Y, material.Samplers[0].Texture.Width, material.Samplers[0].Texture.Height),
				new RectangleF(0, 0, material.Samplers[0].Texture.Width, material.Samplers[0].Texture.Height), color, effects, depth, stencilState);
		}

		public static ScreenSprite Draw(
			Material material, RectangleF dest, HdrColor color,
			SpriteEffects effects = SpriteEffects.None, double depth = 0, StencilState? stencilState = null
			)
		{
			return Draw(material, dest, new RectangleF(0, 0, material.Samplers[0].Texture.Width, material.Samplers[0].Texture.Height), color, effects, depth, stencilState);
		}

		public static ScreenSprite Draw(
			Material material, RectangleF dest, RectangleF source, HdrColor color,
			SpriteEffects effects = SpriteEffects.None, double depth = 0, StencilState? stencilState = null
			)
		{
			return DrawRot(
				material, dest, source, color, 0, Vector2.Zero,
				effects, depth, stencilState);
		}


		public static ScreenSprite DrawRot(
			Material material, Vector2 position, HdrColor color,
			double angle, Vector2 origin,
			SpriteEffects effects = SpriteEffects.None, double depth = 0, StencilState? stencilState = null
			)
		{
			return DrawRot(material,
				new RectangleF(position.X, position.Y, material.Samplers[0].Texture.Width, material.Samplers[0].Texture.Height),
				new RectangleF(0, 0, material.Samplers[0].Texture.Width, material.Samplers[0].Texture.Height), color, angle, origin, effects, depth, stencilState);
		}

		public static ScreenSprite DrawRot(
			Material material, RectangleF dest, HdrColor color,
			double angle, Vector2 origin,
			SpriteEffects effects = SpriteEffects.None, double depth = 0, StencilState? stencilState = null
			)
		{
			return DrawRot(material, dest, new RectangleF(0, 0, material.Samplers[0].Texture.Width, material.Samplers[0].Texture.Height), color, angle, origin, effects, depth, stencilState);
		}

		public static ScreenSprite DrawRot(
			Material material, RectangleF dest, RectangleF source, HdrColor color,
			double angle, Vector2 origin,
			SpriteEffects effects = SpriteEffects.None, double depth = 0, StencilState? stencilState = null
			)
		{
			return DrawRot(
				material, dest, source, new HdrColors(color), angle, origin,
				effects, depth, stencilState);
		}

		public static ScreenSprite DrawRot(
			Material material, RectangleF dest, RectangleF source, HdrColors colors,
			double angle, Vector2 origin,
			SpriteEffects effects = SpriteEffects.None, double depth = 0, StencilState? stencilState = null
			)
		{
			// Mirror and Flip are folded into the source rectangle by starting it at the opposite
			// edge with a negated width or height; the Effects field is not assigned here.
			if (effects != SpriteEffects.None)
			{
				if ((effects & SpriteEffects.Mirror) != 0)
				{
					source = new RectangleF(source.Right, source.Top, -source.Width, source.Height);
				}
				if ((effects & SpriteEffects.Flip) != 0)
				{
					source = new RectangleF(source.Left, source.Bottom, source.Width, -source.Height);
				}
			}

			// Any corner alpha below 1 turns an opaque material's sprite into AlphaBlend; e.g. a
			// top-left alpha of 0.5 with an opaque material yields AlphaBlend, while non-opaque
			// materials keep their own opacity.
			bool alpha = colors.TopLeft.A < 1 || colors.TopRight.A < 1 || colors.BottomLeft.A < 1 || colors.BottomRight.A < 1;

			// An explicit stencil state overrides the material's; the viewport is captured now, so
			// later viewport changes don't affect this sprite.
			return new ScreenSprite()
			{
				Viewport = GraphicsDevice.Current.Viewport,
				Material = material,
				SourceRect = source,
				DestRect = dest,
				Colors = colors,
				Angle = angle,
				Depth = depth,
				Origin = origin,
				StencilState = stencilState != null ? stencilState.Value : material.StencilState,
				Opacity = material.Opacity == OpacityType.Opaque ? (alpha ? OpacityType.AlphaBlend : material.Opacity) : material.Opacity,
			};
		}
	}
}
