/*
 * Base for draw calls that render with a Material, holding their depth and an optional opacity
 * override. It decides merging from opacity, depth and material, and its DrawElements sets the
 * blend mode for the opacity before drawing indexed triangles; subclasses supply sorting, vertex
 * data and counts.
 */
using Brivizo.OpenGL.WebGL;
using Brivizo.Vertices;
using System;

namespace Brivizo.DrawBucketing
{
	/*
	 * TexturedDrawCall
	 * - Supplies the requisite routines for texturing the scene
	 * - Implements IComparable<IDrawCall>
	 * - Needs a concrete class to implement abstract members
	 */
	public abstract class TexturedDrawCall : IDrawCall
	{
		public Material Material;
		public double Depth;

		private OpacityType? opacity;


		public virtual bool CanMergeWith(IDrawCall next)
		{
			TexturedDrawCall nextDrawCall = next as TexturedDrawCall;
			if (nextDrawCall == null)
			{
				return false;
			}
			return this.CanMergeWith(nextDrawCall);
		}

		public virtual bool CanMergeWith(TexturedDrawCall next)
		{
			if (next.Opacity != this.Opacity)
			{
				return false;
			}
			// Blended calls merge only when this depth is not greater than the next; e.g. 0.5 then
			// 0.5 merges, 0.5 then 0.3 does not.
			if (this.Opacity == OpacityType.AlphaBlend && this.Depth > next.Depth)
			{
				return false;
			}
			return next.Material == this.Material;
		}


		public abstract int CompareTo(IDrawCall other);

		public virtual void DrawElements(int elements, int indexOffsetBytes)
		{
			switch (this.Opacity)
			{
				case OpacityType.Opaque:
				case OpacityType.AlphaBlend:
					// Opaque and AlphaBlend both add the source to the destination scaled by one
					// minus source alpha; opacity values not listed leave the blend state
					// unchanged.
					GL.BlendFunc(GL.ONE, GL.ONE_MINUS_SRC_ALPHA);
					GL.BlendEquation(GL.FUNC_ADD);
					break;

				case OpacityType.Add:
					GL.BlendFunc(GL.ONE, GL.ONE);
					GL.BlendEquation(GL.FUNC_ADD);
					break;

				case OpacityType.Multiply:
					GL.BlendFunc(GL.DST_COLOR, GL.ONE_MINUS_SRC_ALPHA);
					GL.BlendEquation(GL.FUNC_ADD);
					break;
			}

			int indexType = this.IndexType ==  IndexBufferType.UInt16 ? GL.UNSIGNED_SHORT : GL.UNSIGNED_INT;
			GL.DrawElements(GL.TRIANGLES, elements, indexType, indexOffsetBytes);
		}


		public abstract void SetData(VertexBufferData vertex, IndexBufferData index, int vertexIndex);


		public override string ToString()
		{
			return $"{this.GetType().Name}({this.Material}, {this.Opacity}, {this.Depth})";
		}


		public OpacityType Opacity
		{
			// Falls back to the material's opacity until a value is assigned.
			get => this.opacity == null ? this.Material.Opacity : this.opacity.Value;
			set => this.opacity = value;
		}

		public abstract int VertexComponents { get; }
		public abstract IndexBufferType IndexType { get; }
		public abstract int VertexCount { get; }
		public abstract int IndexCount { get; }
		public abstract VertexSpec VertexSpec { get; }
	}
}
