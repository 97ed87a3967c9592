/*
 * Keeps an ordered list of vertex elements. After each addition it recomputes the total padded
 * vertex size and its 4-byte slot count, then gives every element its running offset and uses that
 * total as the element's stride.
 */
using System.Collections.Generic;

namespace Brivizo.Vertices
{
	public abstract class VertexSpec
	{
		public readonly List<VertexElement> Elements;
		protected int size;
		protected int components;

		public int Size { get { return size; } }
		public int Components { get { return components; } }

		public VertexSpec()
		{
			Elements = new List<VertexElement>();
		}

		public void AddElement(VertexElement element)
		{
			Elements.Add(element);
			this.Update();
		}

		public void AddElements(params VertexElement[] elements)
		{
			elements.AddTo(Elements);
			Update();
		}

		protected virtual void Update()
		{
			ComputeSize();

			// For example, elements of sizes 12 and 4 give size 16, components 4, and offsets 0
			// and 12, each with stride 16.
			int s = 0;
			for (int i = 0; i < Elements.Count; i++)
			{
				Elements[i].Stride = size;
				Elements[i].Offset = s;
				s += Elements[i].Size;
			}
		}

		private void ComputeSize()
		{
			size = 0;
			for (int i = 0; i < Elements.Count; i++)
				size += Elements[i].Size;

			components = size / 4;
		}
	}
}
