using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brivizo.OpenGL.WebGL;

namespace Brivizo
{
	/// <summary>
	/// High-dynamic-range sprite batch with support for post-rendering depth sorting.
	/// </summary>
	[DefaultMemberReflectability(MemberReflectability.PublicAndProtected)]
	public partial class SpriteBatch : IDisposable
	{
		/// <summary>
		/// The maximum number of individual depth values that can be stored in an array.
		/// </summary>
		public const int MaxDepthSwitches = 16384;

		/// <summary>
		/// The maximum number of vertices that can be drawn in one draw call.
		/// </summary>
		public const int MaxVertices = ushort.MaxValue / 3 * 2; // 43690

		/// <summary>
		/// The initial numebr of <see cref="SubTexture"/>s that can be stored in a texture atlas.
		/// </summary>
		public const int InitialItemCapacity = 4;

		#region Vertex Layout

		/// <summary>
		/// The number of floating point numbers used to represent a vertex' position (X, Y, Z).
		/// </summary>
		public const int VertexComponentCount = 3;

		/// <summary>
		/// The number of floating point numbers used to store information about all vertices in the vertex buffer.
		/// </summary>
		public const int VertexDataCapacity = MaxVertices * VertexComponentCount;

		/// <summary>
		/// The initial number of vertices the <see cref="SpriteBatch"/> can store information about.
		/// </summary>
		public const int InitialVertexCapacity = 12;

		#endregion

		#region UV Layout

		/// <summary>
		/// The number of floating point numbers used to represent texture UVs (X, Y).
		/// </summary>
		public const int UvComponentCount = 2;

		/// <summary>
		/// The number of floating point numbers used to store information about all texture UVs in the UV buffer.
		/// </summary>
		public const int UvDataCapacity = MaxVertices * UvComponentCount;

		/// <summary>
		/// The initial number of texture UVs the <see cref="SpriteBatch"/> can store information about.
		/// </summary>
		public const int InitialUvCapacity = InitialVertexCapacity / VertexComponentCount * UvComponentCount;

		#endregion

		#region Color Layout

		/// <summary>
		/// The number of floating point numbers used to represent a color corner (RGBA).
		/// </summary>
		public const int ColorComponentCount = 4;

		/// <summary>
		/// The number of floating point numbers used to store information about all color corners in the color buffer.
		/// </summary>
		public const int ColorDataCapacity = MaxVertices * ColorComponentCount;

		/// <summary>
		/// The initial number of color corners the <see cref="SpriteBatch"/> can store information about.
		/// </summary>
		public const int InitialColorCapacity = InitialVertexCapacity / VertexComponentCount * ColorComponentCount;

		#endregion

		#region Quad Rotation Layout

		/// <summary>
		/// The number of floating point numbers used to represent a quad's origin (X, Y) and angle (Z).
		/// </summary>
		public const int RotComponentCount = 3;

		/// <summary>
		/// The number of floating point numbers used to store information about all quad rotations in the quad rotation buffer.
		/// </summary>
		public const int RotDataCapacity = MaxVertices * RotComponentCount;

		/// <summary>
		/// The initial number of quad rotations the <see cref="SpriteBatch"/> can store information about.
		/// </summary>
		public const int InitialRotCapacity = InitialVertexCapacity / VertexComponentCount * RotComponentCount;

		#endregion

		/// <summary>
		/// The default alpha value used when comparing with the test alpha value.
		/// </summary>
		public const float DefaultTestAlpha = 0.0f;

		BatchSortMode sortMode;
		TextureFilter filter;
		TextureWrap wrap;

		TypedBuffer<float> vertexBuffer;
		TypedBuffer<float> colorBuffer;
		TypedBuffer<float> uvBuffer;
		TypedBuffer<float> rotBuffer;

		/// <summary>
		/// Counted in ushort. CheckFlush keeps vertexOffset + 4 at or below MaxVertices, so at most
		/// 10922 quads are buffered and indexOffset peaks at 65532, inside the ushort range. This
		/// is why MaxVertices is two thirds of ushort.MaxValue: six indices per four vertices is
		/// 1.5 times as many.
		/// </summary>
		protected ushort vertexOffset;
		protected ushort indexOffset;

		GraphicsDevice graphicsDevice;

		Effect basicEffect;
		Effect customEffect;

		Texture texture;
		Matrix4 matProj;

		List<BatchDrawCall> drawCalls;

		/// <summary>
		/// These mark how much of the written data is already covered by a recorded draw call.
		/// Flush records the span from here up to vertexOffset and indexOffset, then moves them
		/// forward. DrawAll sets all four offsets back to zero.
		/// </summary>
		protected int glVertexOffset;
		protected int glIndexOffset;

		List<ShaderProgram> programs;
		List<ShaderProgram> rectPrograms;
		List<ShaderProgram> texturePrograms;

		string currentProgram;

		List<SpriteBatch> batches;
		Dictionary<Texture, int> textureBatches;
		int batchIndex;

		List<ShaderProgram> batchPrograms;

		/// <summary>
		/// Built once and shared by every SpriteBatch, because the index pattern depends only on a
		/// quad's position in the buffer, never on its content.
		/// </summary>
		static TypedBuffer<ushort> indexBuffer;

		Rectangle lastViewport;
		Texture lastTexture;
		ShaderProgram lastProgram;

		bool disposed;

		/// <summary>
		/// Enable or disable the automatic removal of tiles that are outside of the view (see <c>Draw</c> functions).
		/// Do not disable this, unless you're sure you know what you're doing.
		/// </summary>
		public bool IntersectionOptimization;

		internal static void DestroyIndexBuffer()
		{
			if (indexBuffer != null)
			{
				indexBuffer.Dispose();
			}
		}

		internal static void InitializeIndexBuffer()
		{
			if (indexBuffer == null)
			{
				// Six indices per four-vertex quad: Ceiling(43690 / 4.0) is 10923 quads, so 65538
				// slots.
				int size = Calc.Ceiling(MaxVertices / 4.0) * 6;
				indexBuffer = new TypedBuffer<ushort>(size, size, BufferTarget.ElementArrayBuffer, BufferUsage.Static, 1);

				// split all vertices into triangles and add indices
				int i = 0;
				// Only quads whose four vertices all lie below MaxVertices are written. v runs
				// from 0 to 43684, giving 10922 quads and 65532 indices. Each quad splits along
				// its top-right/bottom-left diagonal into (v, v+1, v+2) and (v+1, v+3, v+2). This
				// matches the top-left, top-right, bottom-left, bottom-right order AddQuad writes,
				// so changing one order means changing the other.
				for (int v = 0; v + 3 < MaxVertices; v += 4, i += 6)
				{
					indexBuffer[i] = (ushort)(v);
					indexBuffer[i + 1] = (ushort)(v + 1);
					indexBuffer[i + 2] = (ushort)(v + 2);
					indexBuffer[i + 3] = (ushort)(v + 1);
					indexBuffer[i + 4] = (ushort)(v + 3);
					indexBuffer[i + 5] = (ushort)(v + 2);
				}

				// send it to the GPU
				indexBuffer.Bind(0, size);
			}
		}

		/// <summary>
		/// Creates a new high dynamic range sprite batch for independent drawing of depth sorted sprites.
		/// </summary>
		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
			drawCalls = new List<BatchDrawCall>();

            // load shaders
            basicEffect = graphicsDevice.BuiltinAssets.BasicEffect;
            programs = new List<ShaderProgram>();
            batchPrograms = new List<ShaderProgram>();

            // set up buffers
            vertexBuffer = new TypedBuffer<float>(InitialVertexCapacity, VertexDataCapacity, BufferTarget.ArrayBuffer, BufferUsage.Stream);
            // Each buffer is created with room for one quad (12 position floats) and a limit sized
            // for MaxVertices vertices.
            colorBuffer = new TypedBuffer<float>(InitialColorCapacity, ColorDataCapacity, BufferTarget.ArrayBuffer, BufferUsage.Stream);
            uvBuffer = new TypedBuffer<float>(InitialUvCapacity, UvDataCapacity, BufferTarget.ArrayBuffer, BufferUsage.Stream);
            rotBuffer = new TypedBuffer<float>(InitialRotCapacity, RotDataCapacity, BufferTarget.ArrayBuffer, BufferUsage.Stream);

            // set up batch programs
            rectPrograms = new List<ShaderProgram>
			{
				basicEffect.Programs["rectangle"]
			};
			rectPrograms[0].GetUniform("testAlpha").SetValue(DefaultTestAlpha);

			texturePrograms = new List<ShaderProgram>
			{
				basicEffect.Programs["default"]
			};
			texturePrograms[0].GetUniform("testAlpha").SetValue(DefaultTestAlpha);

			batches = new List<SpriteBatch>();
			textureBatches = new Dictionary<Texture, int>();

			// Off-view culling is on by default and applies to every Draw and DrawRectangle call.
			IntersectionOptimization = true;
		}

		/// <summary>
		/// Begins adding sprites to the sprite batch.
		/// </summary>
		/// <param name="sorting">The order in which sprites should be drawn: front-to-back or back-to-front</param>
		/// <param name="filter">The texture filter mode</param>
		/// <param name="wrapping">The texture wrapping mode</param>
		/// <param name="effect">Use a custom effect to draw all sprites, or null for the built-in effect</param>
		public virtual void Begin(BatchSortMode sorting = BatchSortMode.None, TextureFilter filter = TextureFilter.Linear, TextureWrap wrapping = TextureWrap.Repeat, Effect effect = null)
		{
			// apply settings
			sortMode = sorting;
			this.filter = filter;
			wrap = wrapping;
			customEffect = effect;

			// set up buffers
			vertexOffset = 0;
			indexOffset = 0;

			glVertexOffset = 0;
			glIndexOffset = 0;

			// set up custom effect
			if (customEffect != null)
			{
				// add all custom effect programs to a list to make drawing easier
				programs.AddRange(customEffect.Programs.Values);
				// Begin appends to programs and End clears it, so Begin and End must be paired or
				// the list keeps growing.
				foreach (ShaderProgram program in programs)
				{
					// disable the test alpha feature by default
					ShaderParameter parameter;
					// Not every custom program declares testAlpha; only those that do are reset.
					if ((parameter = program.GetUniform("testAlpha")).IsValid)
					{
						parameter.SetValue(DefaultTestAlpha);
					}
				}
			}
		}

		/// <summary>
		/// Completes sprite batching and draws all sprites that have been added so far.
		/// </summary>
		public virtual void End()
		{
			// flush the buffer if the sprites can't be sorted later on
			if (sortMode == BatchSortMode.None || sortMode == BatchSortMode.Texture)
			{
				Flush();
			}

			// draw all sprites
			DrawAll();

			// clear the effect
			customEffect = null;
			// This clears what Begin appended. Without it, the next custom effect's programs would
			// be added after these.
			programs.Clear();

			// check if sorted by textures
			if (sortMode == BatchSortMode.Texture)
			{
				// flush and draw all child batches
				foreach (int index in textureBatches.Values)
				{
					// Children are ended only after this batch has drawn, so their passes follow
					// the parent's.
					batches[index].End();
				}
				// The mapping and the counter reset each frame, while the child batches themselves
				// are kept for reuse.
				textureBatches.Clear();
				batchIndex = 0;
			}
		}

		/// <summary>
		/// Returns one of the shared lists. batchPrograms is cleared and refilled on every call
		/// with an effect, so the result holds only until the next call. An empty or null program
		/// name selects every program of the effect, in ProgramOrder.
		/// </summary>
		List<ShaderProgram> GetShaderPrograms(Effect effect, Texture texture, string program)
		{
			if (effect == null)
			{
				if (texture != null)
				{
					return texturePrograms;
				}
				else
				{
					return rectPrograms;
				}
			}
            else
			{
				batchPrograms.Clear();

				if (program.IsNullOrEmpty())
				{
					for (int i = 0; i < effect.ProgramOrder.Count; ++i)
					{
						batchPrograms.Add(effect.Programs[effect.ProgramOrder[i]]);
					}
				}
				else
				{
					batchPrograms.Add(effect.Programs[program]);
				}

				return batchPrograms;
			}
		}

		/// <summary>
		/// Buffers all accumulated geometry data for rendering.
		/// </summary>
		protected virtual void Flush()
		{
			// Nothing has been written since the last DrawAll.
			if (vertexOffset == 0)
			{
				return;
			}

			// get the new offset differences
			int vertexOffsetDiff = vertexOffset - glVertexOffset;
			int indexOffsetDiff = indexOffset - glIndexOffset;

			// check if there is anything new to buffer
			if (indexOffsetDiff == 0)
			{
				return;
			}

			// flush if at the point of causing an overflow
			if (glVertexOffset + vertexOffsetDiff > MaxVertices)
			{
				DrawAll();
			}

			// store a batch draw call
			BatchDrawCall call = new BatchDrawCall(
				texture,
				filter,
				wrap,
				graphicsDevice.Viewport,
				indexOffsetDiff,
				glIndexOffset,
				customEffect,
				currentProgram);

			// add the draw call to the list
			drawCalls.Add(call);

			// reset texture
			texture = null;

			// move the internal offsets
			glVertexOffset = vertexOffset;
			glIndexOffset = indexOffset;
		}

		/// <summary>
		/// Sends all drawcalls to the GPU.
		/// </summary>
		protected virtual void DrawAll()
		{
			if (glVertexOffset == 0)
			{
				return;
			}

			// bind vertex attribute buffers
			bool textured = drawCalls.Count > 0 && drawCalls[0].Texture != null;

			vertexBuffer.Bind(0, glVertexOffset * VertexComponentCount);
			// Rotation data is three floats per vertex, like positions, so VertexComponentCount
			// gives its length.
			rotBuffer.Bind(0, glVertexOffset * VertexComponentCount);
			colorBuffer.Bind(0, glVertexOffset * ColorComponentCount);
			if (textured)
			{
				uvBuffer.Bind(0, glVertexOffset * UvComponentCount);
			}

			// bind element buffer
			indexBuffer.Bind();

			// draw all
			foreach (BatchDrawCall call in drawCalls)
			{
				Draw(call);
			}

			// reset everything
			drawCalls.Clear();
			glVertexOffset = 0;
			glIndexOffset = 0;
			vertexOffset = 0;
			indexOffset = 0;
			lastTexture = null;
			lastProgram = null;
			// Cached state from this pass is cleared so the first call of the next pass does not
			// compare against it.
			lastViewport = new Rectangle(-1, -1, 0, 0);

			// switch buffers
			vertexBuffer.SwapBuffers();
			rotBuffer.SwapBuffers();
			colorBuffer.SwapBuffers();
			if (textured)
			{
				uvBuffer.SwapBuffers();
			}
		}

		/// <summary>
		/// Tells the shader program where to find the vertex attributes in the buffers.
		/// </summary>
		protected virtual void EnableVertexAttributes(ShaderProgram program, BatchDrawCall drawCall)
		{
			// get vertex attribute locations
			ShaderParameter inputPosition;
			ShaderParameter inputColor;
			ShaderParameter inputTexCoords;
			ShaderParameter inputRotation;

			ShaderParamLocation locationPosition = null;
			ShaderParamLocation locationColor = null;
			ShaderParamLocation locationTexCoords = null;
			ShaderParamLocation locationRotation = null;

			// check if the shader has this parameter
			if ((inputPosition = program.GetAttribute("inputPosition")).IsValid)
			{
				locationPosition = inputPosition.Location;
			}
			if ((inputColor = program.GetAttribute("inputColor")).IsValid)
			{
				locationColor = inputColor.Location;
			}
			if ((inputRotation = program.GetAttribute("inputRotation")).IsValid)
			{
				locationRotation = inputRotation.Location;
			}

			// bind vertex attribute arrays
			if (locationPosition != null)
			{
				vertexBuffer.EnableVertexAttribute((GLAttributeLocation)locationPosition, VertexComponentCount);
			}
			if (locationRotation != null)
			{
				rotBuffer.EnableVertexAttribute((GLAttributeLocation)locationRotation, RotComponentCount);
			}
			if (locationColor != null)
			{
				colorBuffer.EnableVertexAttribute((GLAttributeLocation)locationColor, ColorComponentCount);
			}

			// check if textured
			if (drawCall.Texture != null)
			{
				// UVs are bound only for textured calls. The sampler reads texture unit 0.
				if ((inputTexCoords = program.GetAttribute("inputTexCoords")).IsValid)
				{
					locationTexCoords = inputTexCoords.Location;
				}
				if (locationTexCoords != null)
				{
					uvBuffer.EnableVertexAttribute((GLAttributeLocation)locationTexCoords, UvComponentCount);
				}

				// set the texture
				program["texSampler"].SetSampler(0);
			}

			// everything is enabled, time to draw!
		}

		/// <summary>
		/// Makes sure the current texture fits into the buffer (i.e. buffer if the texture changes) and sets <paramref name="redirectBatch"/> if a child sprite batch handles it.
		/// </summary>
		[Reflectable(false)]
		protected void CheckFlush(Texture texture, out SpriteBatch redirectBatch)
		{
			// When this method returns with redirectBatch null, this.texture equals texture.
			// DrawTextured relies on that when it divides by this.texture's size.
			if (this.texture != texture)
			{
				// switching between textured and untextured drawing
				if (this.texture == null || texture == null)
				{
					Flush();
					DrawAll();

					this.texture = texture;
				}

				// sorted texture parent batch 
				else if (sortMode == BatchSortMode.Texture && this.texture != null)
				{
					// get texture slot
					int index;
					if (textureBatches.TryGetValue(texture, out index))
					{
						// redirect to child batch
						redirectBatch = batches[index];
						return;
					}
					else
					{
						// request a new child
						if (batchIndex == batches.Count)
						{
							batches.Add(new SpriteBatch(graphicsDevice));
						}
						redirectBatch = batches[batchIndex];

						// begin the new batch
						redirectBatch.Begin(sortMode, filter, wrap, customEffect);
						redirectBatch.CurrentProgram = CurrentProgram;
						textureBatches[texture] = batchIndex++;
						return;
					}
				}

				// unsorted batch
				else
				{
					Flush();

					this.texture = texture;
				}
			}

			redirectBatch = null;

			// make sure there is enough room for the quad
			if (vertexOffset + 4 > MaxVertices)
			{
				Flush();
				DrawAll();

				// Flush cleared this.texture, so it is restored for the quad about to be added.
				this.texture = texture;
			}
		}

		// Draw

		protected void DrawTextured(Texture texture, RectangleF src, RectangleF dest, HdrColors colors, SpriteEffects effects, Vector2 origin, float angle, float z)
		{
			// intersection check
			if (IntersectionOptimization)
			{
				// dest is tested unrotated, so the view is widened by one and a half times the
				// longer side to keep quads that rotation may swing into view. For a 40×10 quad
				// the margin is 60. The check runs before CheckFlush, so a culled quad never
				// causes a flush or a child batch.
				double extra = Math.Max(dest.Width, dest.Height) * 1.5f;

				if (!dest.Intersects(-extra, -extra, graphicsDevice.Viewport.Width + extra, graphicsDevice.Viewport.Height + extra))
				{
					return;
				}
			}

			// flush if the texture or buffer has changed
			SpriteBatch redirectBatch;
			CheckFlush(texture, out redirectBatch);

			// draw sprite in the child batch
			if (redirectBatch != null)
			{
				redirectBatch.DrawTextured(texture, src, dest, colors, effects, origin, angle, z);
				return;
			}

			// flip texture coordinates according to effects
			if (effects != SpriteEffects.None)
			{
				if ((effects & SpriteEffects.Mirror) != 0)
				{
					// A negative width swaps the horizontal edges. src (10, 0, 20, 16) becomes
					// Left 30, Right 10, so u runs right to left across the quad.
					src = new RectangleF(src.Right, src.Top, -src.Width, src.Height);
				}
				if ((effects & SpriteEffects.Flip) != 0)
				{
					// Same for the vertical edges with a negative height. With both flags set,
					// both swaps apply.
					src = new RectangleF(src.Left, src.Bottom, src.Width, -src.Height);
				}
			}

            // calculate texture coordinates
            float uLeft = (float)src.Left / this.texture.Width;
			float uRight = (float)src.Right / this.texture.Width;
			float vTop = (float)src.Top / this.texture.Height;
			float vBottom = (float)src.Bottom / this.texture.Height;
			// Render targets are sampled with v mirrored, so 0.25 becomes 0.75.
			if (texture.IsRenderTarget)
			{
				// flip y between 0 and 1
				vTop = 1 - vTop;
				vBottom = 1 - vBottom;

				// set texture coords
				uvBuffer.SetData(vertexOffset * UvComponentCount,
				uLeft, vTop,
				uRight, vTop,
				uLeft, vBottom,
				uRight, vBottom);
			}
			else
			{
				// set texture coords
				uvBuffer.SetData(vertexOffset * UvComponentCount,
				uLeft, vTop,
				uRight, vTop,
				uLeft, vBottom,
				uRight, vBottom);
			}

			// add quad
			AddQuad(dest, colors, z, origin, angle);
		}

		protected void DrawTextured(Texture texture, RectangleF src, RectangleF dest, HdrColors colors, SpriteEffects effects, Vector2 origin, float angle, float zTop, float zBottom)
		{
			// intersection check
			if (IntersectionOptimization)
			{
				// Same margin and ordering as the single-depth overload.
				double extra = Math.Max(dest.Width, dest.Height) * 1.5f;

				if (!dest.Intersects(-extra, -extra, graphicsDevice.Viewport.Width + extra, graphicsDevice.Viewport.Height + extra))
				{
					return;
				}
			}

			// flush if the texture or buffer has changed
			SpriteBatch redirectBatch;
			CheckFlush(texture, out redirectBatch);

			// draw sprite in the child batch
			if (redirectBatch != null)
			{
				redirectBatch.DrawTextured(texture, src, dest, colors, effects, origin, angle, zTop, zBottom);
				return;
			}

			// flip texture coordinates according to effects
			if (effects != SpriteEffects.None)
			{
				if ((effects & SpriteEffects.Mirror) != 0)
				{
					src = new RectangleF(src.Right, src.Top, -src.Width, src.Height);
				}
				if ((effects & SpriteEffects.Flip) != 0)
				{
					src = new RectangleF(src.Left, src.Bottom, src.Width, -src.Height);
				}
			}

            // calculate texture coordinates
            float uLeft = (float)src.Left / this.texture.Width;
			float uRight = (float)src.Right / this.texture.Width;
			float vTop = (float)src.Top / this.texture.Height;
			float vBottom = (float)src.Bottom / this.texture.Height;
			if (texture.IsRenderTarget)
			{
				// flip y between 0 and 1
				vTop = 1 - vTop;
				vBottom = 1 - vBottom;

				// set texture coords
				uvBuffer.SetData(vertexOffset * UvComponentCount,
				uLeft, vTop,
				uRight, vTop,
				uLeft, vBottom,
				uRight, vBottom);
			}
			else
			{
				// set texture coords
				uvBuffer.SetData(vertexOffset * UvComponentCount,
				uLeft, vTop,
				uRight, vTop,
				uLeft, vBottom,
				uRight, vBottom);
			}

			// add quad
			AddQuad(dest, colors, zTop, zBottom, origin, angle);
		}

		/// <summary>
		/// Adds a colored rectangle to the vertex buffer.
		/// </summary>
		public void DrawRectangle(RectangleF dest, HdrColors colors, float angle, Vector2 origin, float z = 0)
		{
			// intersection check
			if (IntersectionOptimization)
			{
				// Same margin as the textured overloads; culled rectangles never reach CheckFlush.
				double extra = Math.Max(dest.Width, dest.Height) * 1.5f;

				if (!dest.Intersects(-extra, -extra, graphicsDevice.Viewport.Width + extra, graphicsDevice.Viewport.Height + extra))
				{
					return;
				}
			}

			// flush if the texture or buffer has changed
			SpriteBatch redirectBatch;
			// With a null texture, CheckFlush never enters the child-batch branch, so
			// redirectBatch is always null here and can be ignored.
			CheckFlush(null, out redirectBatch);

			// add quad
			AddQuad(dest, colors, z, origin, angle);
		}

		protected void AddQuad(RectangleF rect, HdrColors colors, float z, Vector2 origin, float angle)
		{
			// The angle is brought into -π..π with Calc.Wrap before it is stored.
			angle = (float)Brivizo.Calc.Wrap(angle, -Math.PI, Math.PI);

			// vertex positions
			vertexBuffer.SetData(vertexOffset * VertexComponentCount,
				(float)rect.Left, (float)rect.Top, z,
				(float)rect.Right, (float)rect.Top, z,
				(float)rect.Left, (float)rect.Bottom, z,
				(float)rect.Right, (float)rect.Bottom, z
			);

			// Every vertex of the quad carries the same absolute pivot and angle. origin is
			// relative to dest's top-left, so dest at (100, 50) with origin (8, 8) pivots at (108,
			// 58).
			float offsetX = (float)(rect.Left + origin.X);
			float offsetY = (float)(rect.Top + origin.Y);
			// The offset uses VertexComponentCount because it equals RotComponentCount (both 3).
			// Keep them equal or change this offset and the bind length in DrawAll.
			rotBuffer.SetData(vertexOffset * VertexComponentCount,
				offsetX, offsetY, angle,
				offsetX, offsetY, angle,
				offsetX, offsetY, angle,
				offsetX, offsetY, angle
			);

			colorBuffer.SetData(vertexOffset * ColorComponentCount,
				colors.TopLeft.R, colors.TopLeft.G, colors.TopLeft.B, colors.TopLeft.A,
				colors.TopRight.R, colors.TopRight.G, colors.TopRight.B, colors.TopRight.A,
				colors.BottomLeft.R, colors.BottomLeft.G, colors.BottomLeft.B, colors.BottomLeft.A,
				colors.BottomRight.R, colors.BottomRight.G, colors.BottomRight.B, colors.BottomRight.A
			);

			// The offsets move only after all three buffers are written at the old position. One
			// quad is four vertices and six indices.
			vertexOffset += 4;
			indexOffset += 6;
		}

		protected void AddQuad(RectangleF rect, HdrColors colors, float zTop, float zBottom, Vector2 origin, float angle)
		{
			angle = (float)Brivizo.Calc.Wrap(angle, -Math.PI, Math.PI);

			// vertex positions
			vertexBuffer.SetData(vertexOffset * VertexComponentCount,
				(float)rect.Left, (float)rect.Top, zTop,
				(float)rect.Right, (float)rect.Top, zTop,
				(float)rect.Left, (float)rect.Bottom, zBottom,
				(float)rect.Right, (float)rect.Bottom, zBottom
			);

			float offsetX = (float)(rect.Left + origin.X);
			float offsetY = (float)(rect.Top + origin.Y);
			rotBuffer.SetData(vertexOffset * VertexComponentCount,
				offsetX, offsetY, angle,
				offsetX, offsetY, angle,
				offsetX, offsetY, angle,
				offsetX, offsetY, angle
			);

			colorBuffer.SetData(vertexOffset * ColorComponentCount,
				colors.TopLeft.R, colors.TopLeft.G, colors.TopLeft.B, colors.TopLeft.A,
				colors.TopRight.R, colors.TopRight.G, colors.TopRight.B, colors.TopRight.A,
				colors.BottomLeft.R, colors.BottomLeft.G, colors.BottomLeft.B, colors.BottomLeft.A,
				colors.BottomRight.R, colors.BottomRight.G, colors.BottomRight.B, colors.BottomRight.A
			);

			// Same advance as the single-depth AddQuad.
			vertexOffset += 4;
			indexOffset += 6;
		}

		public void Draw(Texture texture, Vector2 dest, HdrColors colors, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture,
				new RectangleF(0, 0, texture.Width, texture.Height),
				new RectangleF(dest.X, dest.Y, texture.Width, texture.Height),
				colors, effects, Vector2.Zero, 0, z);
		}

		public void Draw(Texture texture, RectangleF dest, HdrColors colors, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture,
				new RectangleF(0, 0, texture.Width, texture.Height),
				dest, colors, effects, Vector2.Zero, 0, z);
		}

		public void Draw(Texture texture, Vector2 dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture,
				new RectangleF(0, 0, texture.Width, texture.Height),
				new RectangleF(dest.X, dest.Y, texture.Width, texture.Height),
				colors, effects, origin, angle, z);
		}

		public void Draw(Texture texture, Vector2 dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects, float zTop, float zBottom)
		{
			DrawTextured(texture,
				new RectangleF(0, 0, texture.Width, texture.Height),
				new RectangleF(dest.X, dest.Y, texture.Width, texture.Height),
				colors, effects, origin, angle, zTop, zBottom);
		}

		public void Draw(Texture texture, RectangleF dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture,
				new RectangleF(0, 0, texture.Width, texture.Height),
				dest, colors, effects, origin, angle, z);
		}

		public void Draw(Texture texture, RectangleF dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects, float zTop, float zBottom)
		{
			DrawTextured(texture,
				new RectangleF(0, 0, texture.Width, texture.Height),
				dest, colors, effects, origin, angle, zTop, zBottom);
		}

		public void DrawSrc(Texture texture, RectangleF src, Vector2 dest, HdrColors colors, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture,
				src,
				new RectangleF(dest.X, dest.Y, src.Width, src.Height),
				colors, effects, Vector2.Zero, 0, z);
		}

		public void DrawSrc(Texture texture, RectangleF src, RectangleF dest, HdrColors colors, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture,
				src,
				dest, colors, effects, Vector2.Zero, 0, z);
		}

		public void DrawSrc(Texture texture, RectangleF src, Vector2 dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture,
				src,
				new RectangleF(dest.X, dest.Y, src.Width, src.Height),
				colors, effects, origin, angle, z);
		}

		public void DrawSrc(Texture texture, RectangleF src, Vector2 dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects, float zTop, float zBottom)
		{
			DrawTextured(texture,
				src,
				new RectangleF(dest.X, dest.Y, src.Width, src.Height),
				colors, effects, origin, angle, zTop, zBottom);
		}

		public void DrawSrc(Texture texture, RectangleF src, RectangleF dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture,
				src,
				dest, colors, effects, origin, angle, z);
		}

		public void DrawSrc(Texture texture, RectangleF src, RectangleF dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects, float zTop, float zBottom)
		{
			DrawTextured(texture,
				src,
				dest, colors, effects, origin, angle, zTop, zBottom);
		}

		public void DrawRectangle(RectangleF dest, HdrColors colors, float z = 0)
		{
			DrawRectangle(dest, colors, 0, Vector2.Zero, z);
		}

		#region SubTexture

		public void Draw(SubTexture texture, Vector2 dest, HdrColors colors, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture.BaseTexture, (RectangleF)texture.Source,
				new RectangleF(dest.X, dest.Y, texture.Width, texture.Height),
				colors, effects, Vector2.Zero, 0, z);
		}

		public void Draw(SubTexture texture, RectangleF dest, HdrColors colors, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture.BaseTexture, (RectangleF)texture.Source,
				dest, colors, effects, Vector2.Zero, 0, z);
		}

		public void Draw(SubTexture texture, Vector2 dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture.BaseTexture, (RectangleF)texture.Source,
				new RectangleF(dest.X, dest.Y, texture.Width, texture.Height),
				colors, effects, origin, angle, z);
		}

		public void Draw(SubTexture texture, Vector2 dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects, float zTop, float zBottom)
		{
			DrawTextured(texture.BaseTexture, (RectangleF)texture.Source,
				new RectangleF(dest.X, dest.Y, texture.Width, texture.Height),
				colors, effects, origin, angle, zTop, zBottom);
		}

		public void Draw(SubTexture texture, RectangleF dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture.BaseTexture, (RectangleF)texture.Source,
				dest, colors, effects, origin, angle, z);
		}

		public void Draw(SubTexture texture, RectangleF dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects, float zTop, float zBottom)
		{
			DrawTextured(texture.BaseTexture, (RectangleF)texture.Source,
				dest, colors, effects, origin, angle, zTop, zBottom);
		}

		public void DrawSrc(SubTexture texture, RectangleF src, Vector2 dest, HdrColors colors, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture.BaseTexture,
				new RectangleF(src.Left + texture.Source.Left, src.Top + texture.Source.Top, src.Width, src.Height),
				new RectangleF(dest.X, dest.Y, src.Width, src.Height),
				colors, effects, Vector2.Zero, 0, z);
		}

		public void DrawSrc(SubTexture texture, RectangleF src, RectangleF dest, HdrColors colors, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture.BaseTexture,
				new RectangleF(src.Left + texture.Source.Left, src.Top + texture.Source.Top, src.Width, src.Height),
				dest, colors, effects, Vector2.Zero, 0, z);
		}

		public void DrawSrc(SubTexture texture, RectangleF src, Vector2 dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture.BaseTexture,
				new RectangleF(src.Left + texture.Source.Left, src.Top + texture.Source.Top, src.Width, src.Height),
				new RectangleF(dest.X, dest.Y, src.Width, src.Height),
				colors, effects, origin, angle, z);
		}

		public void DrawSrc(SubTexture texture, RectangleF src, Vector2 dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects, float zTop, float zBottom)
		{
			DrawTextured(texture.BaseTexture,
				new RectangleF(src.Left + texture.Source.Left, src.Top + texture.Source.Top, src.Width, src.Height),
				new RectangleF(dest.X, dest.Y, src.Width, src.Height),
				colors, effects, origin, angle, zTop, zBottom);
		}

		public void DrawSrc(SubTexture texture, RectangleF src, RectangleF dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects = SpriteEffects.None, float z = 0)
		{
			DrawTextured(texture.BaseTexture,
				new RectangleF(src.Left + texture.Source.Left, src.Top + texture.Source.Top, src.Width, src.Height),
				dest, colors, effects, origin, angle, z);
		}

		public void DrawSrc(SubTexture texture, RectangleF src, RectangleF dest, HdrColors colors, float angle, Vector2 origin, SpriteEffects effects, float zTop, float zBottom)
		{
			DrawTextured(texture.BaseTexture,
				new RectangleF(src.Left + texture.Source.Left, src.Top + texture.Source.Top, src.Width, src.Height),
				dest, colors, effects, origin, angle, zTop, zBottom);
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					vertexBuffer.Dispose();
					colorBuffer.Dispose();
					uvBuffer.Dispose();
					rotBuffer.Dispose();

					// Child batches are owned by this batch and disposed with it; the shared
					// static index buffer is not.
					foreach (SpriteBatch batch in batches)
					{
						batch.Dispose();
					}
				}

				disposed = true;
			}
		}

		~SpriteBatch()
		{
			// Passing false skips all buffer and child disposal, so those are released only
			// through Dispose.
			Dispose(false);
		}

		#endregion

		#region Properties

		public GraphicsDevice GraphicsDevice
		{
			get { return graphicsDevice; }
		}

		public string CurrentProgram
		{
			get { return currentProgram; }
			// Changing the program flushes first, so quads already queued are recorded under the
			// old program. Setting the same value does nothing.
			set
			{
				if (currentProgram != value)
				{
					Flush();
					currentProgram = value;
				}
			}
		}

		#endregion
	}
}
