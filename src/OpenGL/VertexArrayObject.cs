using System.Collections.Generic;
using Brivizo.OpenGL.WebGL;
using Brivizo.Vertices;

namespace Brivizo.OpenGL
{
	/// <summary>
	/// A vertex array object kept on the CPU side: the GL entry points loaded here have no VAOs, so
	/// this records the buffers and vertex layout given to it and issues them again on Bind. The
	/// layout's attribute names are looked up in the program in use at that moment.
	/// </summary>
	public class VertexArrayObject
	{
		/// <summary>
		/// The program last made current through GL.UseProgram.
		/// </summary>
		public static ShaderProgram CurrentProgram;

		private GLBuffer arrayBuffer;
		private GLBuffer elementBuffer;
		private VertexSpec spec;
		private List<GLAttributeLocation> enabled = new List<GLAttributeLocation>();
		private bool bound;

		/// <summary>
		/// Binds the recorded buffers (a VAO without buffers uses the array buffer bound now) and
		/// points the layout's attributes at the array buffer.
		/// </summary>
		public void Bind()
		{
			bound = true;

			if (elementBuffer != null)
				GL.BindBuffer(GL.ELEMENT_ARRAY_BUFFER, elementBuffer);
			if (arrayBuffer != null)
				GL.BindBuffer(GL.ARRAY_BUFFER, arrayBuffer);

			EnableAttributes();
		}

		/// <summary>
		/// Disables the attribute arrays Bind enabled.
		/// </summary>
		public void Unbind()
		{
			bound = false;

			foreach (GLAttributeLocation location in enabled)
				GL.DisableVertexAttribArray(location);
			enabled.Clear();
		}

		/// <summary>
		/// Binds a buffer and records it, so Bind binds it again.
		/// </summary>
		public void BindBuffer(BufferTarget target, GLBuffer buffer)
		{
			if (target == BufferTarget.ElementArrayBuffer)
				elementBuffer = buffer;
			else
				arrayBuffer = buffer;

			GL.BindBuffer((int)target, buffer);
		}

		/// <summary>
		/// Records the vertex layout; while bound it takes effect at once.
		/// </summary>
		public void EnableVertexAttribArray(VertexSpec spec)
		{
			this.spec = spec;

			if (bound)
				EnableAttributes();
		}

		private void EnableAttributes()
		{
			if (spec == null || CurrentProgram == null)
				return;

			foreach (VertexElement element in spec.Elements)
			{
				ShaderParameter attribute = CurrentProgram.GetAttribute(element.Attribute);
				// Attributes the program does not use are skipped.
				if (!attribute.IsValid)
					continue;

				GLAttributeLocation location = attribute.Location;
				GL.EnableVertexAttribArray(location);
				GL.VertexAttribPointer(location, element.ComponentCount, (int)element.Type, element.IsNormalized, element.Stride, element.Offset);
				enabled.Add(location);
			}
		}
	}
}
