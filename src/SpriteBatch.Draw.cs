using System.Collections.Generic;
using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
	public partial class SpriteBatch
	{
		/// <summary>
		/// Draws one recorded call from the buffers DrawAll has bound: applies its viewport and the
		/// matching orthographic projection, binds its texture on unit 0 with its filter and wrap,
		/// then runs every program of the call over its span of the index buffer.
		/// </summary>
		protected virtual void Draw(BatchDrawCall call)
		{
			if (call.Viewport != lastViewport)
			{
				if (graphicsDevice.Viewport != call.Viewport)
				{
					graphicsDevice.Viewport = call.Viewport;
				}

				// Pixel space with y down: (0, 0) is the viewport's top-left corner, and z 0..1 maps
				// to the depth range.
				matProj = Matrix4.CreateOrthographicOffCenter(0, call.Viewport.Width, call.Viewport.Height, 0, 0, -1);
				lastViewport = call.Viewport;
			}

			if (call.Texture != null && call.Texture != lastTexture)
			{
				(call.CustomEffect ?? basicEffect).SetSampler(0, call.Texture, "texSampler", call.Wrap, call.Filter);
				lastTexture = call.Texture;
			}

			List<ShaderProgram> callPrograms = GetShaderPrograms(call.CustomEffect, call.Texture, call.Program);
			for (int i = 0; i < callPrograms.Count; i++)
			{
				ShaderProgram program = callPrograms[i];

				program["matrixTransform"].SetValue(matProj);
				EnableVertexAttributes(program, call);

				if (program != lastProgram)
				{
					GL.UseProgram(program);
					lastProgram = program;
				}
				program.UpdateUniforms();

				// Offset counts ushort indices, DrawElements takes bytes.
				GL.DrawElements(GL.TRIANGLES, call.Items, GL.UNSIGNED_SHORT, call.Offset * 2);
			}
		}
	}
}
