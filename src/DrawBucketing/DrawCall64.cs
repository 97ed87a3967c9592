using System;
using Brivizo.OpenGL.WebGL;
using Brivizo.Vertices;
using Microsoft.Xna.Framework;

namespace Brivizo.DrawBucketing
{
	/// <summary>
	/// A drawcall. One of these encapsulates a single draw operation, containing information
	/// about its render bucket key, vertex information as well as data on how to write itself
	/// into an index/vertex array.
	/// </summary>
	public abstract class DrawCall64 : IDrawCall, IComparable<IDrawCall>
	{
		#region Fields
		/// <summary>
		/// Draws always use triangle lists with 16-bit indices unless a subclass overrides
		/// DrawElements.
		/// </summary>
		private const int triangles = GL.TRIANGLES;
		private const int unsignedShort = GL.UNSIGNED_SHORT;

		private DrawKey64 key;
		#endregion
		#region Constructors

		public DrawCall64()
		{
			key = new DrawKey64();
		}
		#endregion
		#region Properties
		public DrawKey64 Key
		{
			get { return key; }
		}
		#endregion
		#region Methods
		public int CompareTo(IDrawCall other)
		{
			// Only keys of this class can be compared. Sorting a bucket that mixes in another
			// IDrawCall type throws.
			DrawCall64 o = other as DrawCall64;
			if (o == null)
			{
				throw new InvalidOperationException("Cannot compare IDrawCall: was not a DrawCall64");
			}

			return key.CompareTo(o.key);
		}

		public abstract void SetData(VertexBufferData vertex, IndexBufferData index, int vertexIndex);
		public virtual void DrawElements(int elements, int indexOffsetBytes)
		{
			GL.DrawElements(
				triangles,
				elements,
				unsignedShort,
				indexOffsetBytes);
		}

		public abstract bool CanMergeWith(IDrawCall next);

		#endregion

		#region IDrawCall Props
		public abstract int VertexComponents { get; }

		public abstract IndexBufferType IndexType { get; }

		public abstract int VertexCount { get; }

		public abstract int IndexCount { get; }

		public abstract VertexSpec VertexSpec { get; }
		#endregion
	}
}
