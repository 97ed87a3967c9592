/*
 * Renders a pseudo-3D ground-plane scene into the current viewport. It draws a sky fill and
 * scrolling horizon strips above a horizon line, shader-drawn terrain layers below it, a vertical
 * fog band, textured quads, and screen-projected entities. A SetCamera overload stores the yaw,
 * the scaled camera position and (for the look-at form) the horizon fraction. Draw then clamps
 * that fraction, splits the viewport into sky and terrain rectangles, and builds projection
 * matrices. It draws each layer in a fixed order and restores the device viewport and depth-write
 * flag at the end. Entities get a fog tint read from the cached fog canvas pixels at the screen
 * row of their ground point. They are drawn through the sprite batch or through a draw bucket,
 * depending on DrawMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivizo.Vertices;
using Brivizo.OpenGL;
using Brivizo.OpenGL.WebGL;
using Brivizo.Collections;
using Brivizo.DrawBucketing;
using Brivizo.Easing;

namespace Brivizo.Mode7 {
	public class Mode7 : IDisposable {
		public bool FogEnabled { get { return this.fogEnabled; } set { this.fogEnabled = value; } }
		public bool SkyEnabled { get { return this.skyEnabled; } set { this.skyEnabled = value; } }
		public double TerrainScale { get { return this.terrainScale; } set { this.terrainScale = value; } }
		public double EntityScale { get { return this.entityScale; } set { this.entityScale = value; } }
		public double HorizonSize { get { return this.horizonSize; } set { this.horizonSize = value; } }
		public double MaxHorizonSize { get { return this.maxHorizonSize; } set { this.maxHorizonSize = value; } }
		public double MinHorizonSize { get { return this.minHorizonSize; } set { this.minHorizonSize = value; } }
		public double MinFogSize { get { return this.minFogSize; } set { this.minFogSize = value; } }
		public List<Mode7Texture> Textures { get { return this.textures; } }
		public List<HorizonTexture> Horizons { get { return this.horizons; } }
		public HdrColor? SkyColor { get { return this.skyColor; } set { this.skyColor = value; } }
		public TextureFilter Filter { get { return this.filter; } set { this.filter = value; } }
		public HashSet<IMode7Entity> Entities { get { return this.entities; } }
		public double ZNear { get { return this.zNear; } set { this.zNear = value; } }
		public double ZFar { get { return this.zFar; } set { this.zFar = value; } }
		public Vector3 CameraPosition { get { return this.cameraPosition; } }
		public Vector3 CameraLookAt { get { return this.cameraLookAt; } }
		public int FieldOfView { get { return this.fov; } set { this.fov = value; } }
		public Rectangle Viewport { get { return this.vpMode7; } }
		public Rectangle TerrainViewport { get { return this.vpTerrain; } }
		public double FogSpeed { get { return this.fogSpeed; } set { this.fogSpeed = value; } }
		public Canvas DefaultFogTexture { get { return this.defaultFogCanvas; } }
		/// <summary>
		/// Setting this goes through SetFogCanvas, so null falls back to the default gradient, and
		/// the GPU texture and cached pixel data are rebuilt on each assignment.
		/// </summary>
		public Canvas FogTexture { get { return this.fogCanvas; } set { this.SetFogCanvas(value); } }
		public Color FogColor { get { return this.fogColor; } set { this.fogColor = value; } }
		public Effect Effect { get { return this.effect; } set { this.effect = value; } }
		public bool FogWalls { get { return this.fogWalls; } set { this.fogWalls = value; } }
		public bool FogEntities { get { return this.fogEntities; } set { this.fogEntities = value; } }
		public EntityDrawMode DrawMode { get { return this.drawMode; } set { this.drawMode = value; } }

		/// <summary>
		/// Per-frame snapshot used in Transparency mode. Position is the PositionToScreen result (X
		/// and Y in viewport pixels, Z depth, W size factor), and FogColor is the tint chosen in
		/// Draw.
		/// </summary>
		public readonly struct TransformedEntity {
			public readonly IMode7Entity Entity;
			public readonly Vector4 Position;
			public readonly HdrColor FogColor;
			public TransformedEntity(IMode7Entity entity, Vector4 position, HdrColor fogColor) { this.Entity = entity; this.Position = position; this.FogColor = fogColor; }
		}

		/// <summary>
		/// Throws ShaderException at once if the effect is already loaded and lacks any of the
		/// three terrain programs. Otherwise the same check runs, and can throw, when the effect
		/// finishes loading.
		/// </summary>
		public Mode7(GameContainer container, Effect effect) {
			this.container = container;
			this.effect = effect;
			if (effect.Ready) {
				if (!effect.Programs.HasProgram("repeat") || !effect.Programs.HasProgram("norepeat") || !effect.Programs.HasProgram("repeat_npot")) {
					throw new ShaderException("Mode7 effect did not have one or more of 'repeat', 'repeat_npot', and 'norepeat' programs.");
				}
			} else {
				effect.OnLoad += asset => {
					if (!effect.Programs.HasProgram("repeat") || !effect.Programs.HasProgram("norepeat") || !effect.Programs.HasProgram("repeat_npot")) {
						throw new ShaderException("Mode7 effect did not have one or more of 'repeat', 'repeat_npot', and 'norepeat' programs.");
					}
				};
			}

			this.entities = new HashSet<IMode7Entity>();
			this.spriteBatch = new SpriteBatch(container.GraphicsDevice);
			this.horizons = new List<HorizonTexture>();
			this.textures = new List<Mode7Texture>();
			// Must run before the fog canvas is set up, because it creates defaultFogCanvas, which
			// the following lines rely on.
			this.CreateTextures();

			this.fogCanvas = this.defaultFogCanvas;

			this.transparentEntities = new List<TransformedEntity>();
			this.opaqueEntities = new List<TransformedEntity>();
			this.quads = new List<Mode7Quad>();
			// Builds fogTexture and fogData from the default canvas; Draw and the entity fog
			// lookup need both.
			this.SetFogCanvas(null);

			this.bucket = new DrawBucket();
		}

		private bool disposed = false;
		private GameContainer container;

		private Canvas defaultFogCanvas, fogCanvas;
		private Texture fogTexture;
		private CanvasPixelData fogData;

		private List<Mode7Texture> textures;
		private List<HorizonTexture> horizons;
		private Texture clearTex;
		private Effect effect;

		private Vector3 cameraPosition = new Vector3(0, 50, 0);
		private Vector3 cameraLookAt;
		/// <summary>
		/// Yaw in radians, kept wrapped to [-π, π]. It drives the view rotation, the horizon strip
		/// scroll and the sin/cos shader parameters.
		/// </summary>
		private double angle;
		private HdrColor? skyColor;
		private double zNear = 1, zFar = 1000000;
		private double aspectRatio;
		private double fogSpeed = 1;
		/// <summary>
		/// Fraction of the viewport height above the horizon line. SetCamera with a look-at point
		/// recomputes it, and Draw clamps it to [minHorizonSize, maxHorizonSize] before use.
		/// </summary>
		private double horizonSize = 1d/2;
		private double minFogSize = 1d/20;
		private double terrainScale = 1;
		private double entityScale = 1;
		private TextureFilter filter = TextureFilter.Nearest;
		private bool fogEnabled = true;
		private bool skyEnabled = true;
		private int fov = 90;
		private double maxHorizonSize = 9d / 10, minHorizonSize = -5;
		/// <summary>
		/// Unscaled look direction remembered from the last call whose look target had a horizontal
		/// component. It stands in when the camera looks straight up or down, so the yaw stays
		/// defined.
		/// </summary>
		private Vector3 lastValidDirection = Vector3.UnitZ;
		private Color fogColor = Color.White;
		private bool fogWalls = true, fogEntities = true;
		private EntityDrawMode drawMode;

		protected SpriteBatch spriteBatch;

		protected HashSet<IMode7Entity> entities;
		protected Rectangle vpTerrain;
		protected Rectangle vpMode7;
		/// <summary>
		/// Terrain matrix built with terrainScale and a doubled Y scale; the quad shader receives
		/// it unchanged.
		/// </summary>
		private Matrix4 matTerrain;
		/// <summary>
		/// These hold transposes of the matrices above; TransformPosition multiplies the entity one
		/// against column vectors in PositionToScreen.
		/// </summary>
		private Matrix4 invMatTerrain;
		private Matrix4 matEntity;
		private Matrix4 invMatEntity;

		// Entity rendering
		private List<TransformedEntity> transparentEntities;
		private List<TransformedEntity> opaqueEntities;

		// Quads rendering
		private List<Mode7Quad> quads;
		private VertexBufferData quadVertices;
		private IndexBufferData quadIndices;
		private Mode7QuadVertexSpec quadVertSpec;
		private GLBuffer quadVertBuffer, quadIndexBuffer;
		private VertexArrayObject quadVao;
		private Effect quadEffect;

		// Entity rendering (bucketed)
		private DrawBucket bucket;

		public void SetCamera(Vector3 cameraPos, Vector3 lookAt, Rectangle? rect = null) {
			if (!rect.HasValue) {
				rect = container.GraphicsDevice.Viewport;
			}

			// Only the XZ part of the look direction sets the yaw, so height differences do not
			// affect the angle.
			Vector2 lookDir = new Vector2(lookAt.X - cameraPos.X, lookAt.Z - cameraPos.Z);
			// Treats a horizontal length of at most 1e-6 (after terrain scaling) as straight up or
			// down, where GetRotation would have no usable direction.
			bool horiz = lookDir.Length() * this.terrainScale <= 1e-6;
			if (horiz) {
				lookAt = cameraPos + this.lastValidDirection;
				lookDir = new Vector2(lookAt.X - cameraPos.X, lookAt.Z - cameraPos.Z);
			}
			this.angle = (lookDir.GetRotation()).Wrap(-Math.PI, Math.PI);
			
			Vector3 realLookAt = lookAt;
			// Steep downward looks are softened: pitch below -0.55 rad is remapped with a circular
			// ease into the narrow range -0.55 to -0.65. For example, a pitch of about -1.06 gives
			// t ≈ 0.5. Only lookAt's height is then rewritten from tan(pitch) times the horizontal
			// distance.
			if (lookAt.Y < cameraPos.Y) {
				Vector3 direction = lookAt - cameraPos;
				double dist = direction.Length();
				double pitch = Math.Asin(direction.Y / dist);
				if (pitch < -0.55) {
					double t = Calc.Clamp((pitch - -0.55) / (-Math.PI / 2 - -0.55), 0, 1);
					pitch = Calc.Lerp(-0.55, -0.65, CircleEase.Out.Ease(t));
					double fixedHoriz = Math.Tan(pitch) * new Vector2(direction.X, direction.Z).Length();
					lookAt = new Vector3(cameraPos.X + direction.X, cameraPos.Y + fixedHoriz, cameraPos.Z + direction.Z);
				}
			}

			// Both points are stored pre-multiplied by terrainScale; Draw and
			// CreateProjectionMatrix read them in that scaled space.
			this.cameraLookAt = lookAt * this.terrainScale;
			this.cameraPosition = cameraPos * this.terrainScale;
	
			// project onto XZ plane moving toward cameraLookAt from cameraPosition (multiply unit vector on cameraPosition XZ by a multiplier to be at Y=0)
			double diffX = cameraLookAt.X - cameraPosition.X; double diffZ = (cameraLookAt.Z - cameraPosition.Z);
			double ourZ = (-diffX) * Math.Sin(angle) + (diffZ) * Math.Cos(angle);
			// a is the height dropped per unit of forward distance along the facing axis. This
			// maps it to the horizon fraction: level (a = 0) gives 0.5, a = 0.5 gives 0, and a =
			// -1 gives 0.75. Values near a = 1 blow up, and only Draw's clamp bounds them.
			double a = (cameraPosition.Y - cameraLookAt.Y) / ourZ;
			double zScaled = -0.5 / (a - 1);
			this.horizonSize = 1 - zScaled;

			if (!horiz) {
				// Stores the target before pitch softening, but after any fallback substitution,
				// so a later vertical look reuses this real heading.
				this.lastValidDirection = realLookAt - cameraPos;
			}
		}

		/// <summary>
		/// lookAt.Y here is a world Z coordinate. The camera ends up looking level along that
		/// heading.
		/// </summary>
		public void SetCamera(Vector3 cameraPos, Vector2 lookAt) {
			Vector2 lookDir = new Vector2(lookAt.X - cameraPos.X, lookAt.Y - cameraPos.Z);
			this.SetCamera(cameraPos, lookDir.GetRotation());
		}

		/// <summary>
		/// Points the camera level along the given yaw. horizonSize is left as the last look-at
		/// call or caller set it.
		/// </summary>
		public void SetCamera(Vector3 cameraPos, double angle) {
			this.angle = (angle).Wrap(-Math.PI, Math.PI);
			this.cameraPosition = cameraPos * this.terrainScale;
			Vector2 dir = new Vector2(0, 1).Rotate(angle);
			this.cameraLookAt = new Vector3(this.cameraPosition.X + dir.X, this.cameraPosition.Y, this.cameraPosition.Z + dir.Y);
			if (dir.Length() > 1e-6) {
				this.lastValidDirection = new Vector3(dir.X, 0, dir.Y);
			}
		}

		/// <summary>
		/// rect contributes only its size. Its origin is taken from the device viewport, and the
		/// intersection keeps the result inside that viewport.
		/// </summary>
		public void Draw(Rectangle? rect = null) {
			Rectangle vp = this.container.GraphicsDevice.Viewport;
			bool depthWrite = this.container.GraphicsDevice.DepthWrite;
			// Sky, terrain and fog are drawn without depth writes; depth writing is switched on
			// later for quads and entities and restored to the caller's setting at the end.
			this.container.GraphicsDevice.DepthWrite = false;
			this.aspectRatio = (double) vp.Width / vp.Height;
			// At the default 90° field of view the factor is 1; 120 widens the ratio by 4/3.
			this.aspectRatio *= this.fov / 90.0;

			if (rect.HasValue) {
				Rectangle viewport = vp;
				Rectangle customVp = new Rectangle(viewport.Location, rect.Value.Size);
				this.vpMode7 = Rectangle.Intersect(viewport, customVp);
			} else {
				this.vpMode7 = vp;
			}

			this.horizonSize = Calc.Clamp(this.horizonSize, this.minHorizonSize, this.maxHorizonSize);

			// For example, a 480-pixel viewport with horizonSize 0.5 gives 240, so the terrain
			// rectangle is the lower 240 pixels. A negative horizonSize moves the terrain
			// rectangle's top above the viewport and makes it taller.
			int horizonHeight = (int) (this.horizonSize * this.vpMode7.Height);
			this.vpTerrain = new Rectangle(
				this.vpMode7.Left,
				this.vpMode7.Top + horizonHeight,
				this.vpMode7.Width,
				this.vpMode7.Height - horizonHeight
			);

			this.container.GraphicsDevice.Viewport = this.vpMode7;

			this.matTerrain = CreateProjectionMatrix(Matrix4.Scale(this.terrainScale, this.terrainScale * 2, this.terrainScale));
			this.invMatTerrain = Matrix4.Transpose(this.matTerrain);
			this.matEntity = CreateProjectionMatrix(Matrix4.Scale(1));
			this.invMatEntity = Matrix4.Transpose(this.matEntity);

			this.spriteBatch.Begin(BatchSortMode.None, TextureFilter.Nearest, TextureWrap.RepeatS, null);
			if (this.skyColor.HasValue) {
				// clearTex is a 1×1 white pixel, so the batch tint alone gives the sky band its
				// color.
				this.spriteBatch.Draw(this.clearTex, new RectangleF(0f, 0f, this.vpMode7.Width, horizonHeight), this.skyColor.Value);
			}
			if (this.skyEnabled) {
				foreach (HorizonTexture texture in this.horizons.OrderBy(h => h.ZOrder)) {
					if (!texture.Texture.Ready) continue;

					SubTexture srcSky = texture.Texture;
					if (srcSky == null) continue;
	
					// Repeats the strip enough times to reach at least 3200 pixels. A 256-pixel
					// strip gives ceil(12.5) = 13 copies, or 3328 pixels.
					int timesBig = Calc.Ceiling(32.00 * 100 / srcSky.Width);
					int horizWidth = (int) (srcSky.Width * timesBig);
					// Maps yaw linearly onto the strip: -π gives offset 0 and 0 gives half the
					// strip width, so turning scrolls the horizon.
					int offset = Calc.Round((this.angle + Math.PI) / (Math.PI * 2) * horizWidth);
					// Uses the unscaled camera height so the parallax does not change with
					// terrainScale.
					int vertOffset = Calc.Round(this.cameraPosition.Y / this.terrainScale * texture.ParallaxSpeed);
					
					// The source rectangle is twice the tiled width and the batch uses RepeatS, so
					// the strip wraps horizontally and still covers the viewport at any offset.
					this.spriteBatch.DrawSrc(srcSky, new RectangleF(0f, 0f, horizWidth * 2, srcSky.Height), new Vector2(
						this.vpMode7.Width - horizWidth - offset,
						horizonHeight - srcSky.Height - vertOffset + texture.VerticalOffset
					), Color.White);
				}
			}
			this.spriteBatch.End();

			this.container.GraphicsDevice.Viewport = this.vpTerrain;
			this.SetParameters(vp);

			// Draw opaque terrain
			if (this.effect.Ready) {
				// Each layer is drawn as one rectangle covering the terrain viewport; the chosen
				// shader program does the per-pixel ground mapping using the uniforms from
				// SetParameters.
				foreach (Mode7Texture texture in this.textures.OrderBy(tex => tex.ZOrder)) {
					if (!texture.Texture.Ready) continue;
					texture._BeginRender(this.container.GraphicsDevice, this);

					SubTexture costume = texture.Texture;

					// Non-repeating layers use "norepeat". Repeating layers use "repeat" only when
					// the base texture is a power of two, otherwise "repeat_npot".
					string programName = texture.Repeats ? texture.Texture.BaseTexture.IsPowerOfTwo ? "repeat" : "repeat_npot" : "norepeat";
					var program = this.effect.Programs[programName];
					program["texSize"].SetValue(new Vector2(costume.Width, costume.Height));
					program["offset"].SetValue(texture.Offset);

					this.spriteBatch.CurrentProgram = programName;
					this.spriteBatch.Begin(BatchSortMode.None, this.filter, TextureWrap.Repeat, this.effect);
					this.spriteBatch.Draw(costume, new RectangleF(0f, 0f, this.vpTerrain.Width, this.vpTerrain.Height), Color.White);
					this.spriteBatch.End();

					texture._EndRender(this.container.GraphicsDevice, this);
				}
			}


			// Cleared so later batches do not keep using the terrain shader program.
			this.spriteBatch.CurrentProgram = null;
			this.container.GraphicsDevice.Viewport = this.vpMode7;

			int minFogHeight = (int) (this.vpMode7.Height * this.minFogSize);
			// The fog band may not extend past the terrain area, but it never shrinks below the
			// minimum even when the terrain area is smaller.
			int maxFogHeight = Math.Max(minFogHeight, this.vpMode7.Height - horizonHeight);
			
			// Fog deepens as the camera rises. With a 480-pixel viewport, horizon at 240, camera Y
			// 50 and default settings, min is 24, max is 240 and the band is 50 pixels.
			int fogHeight = Calc.Clamp(Calc.Floor(this.cameraPosition.Y * this.fogSpeed * this.terrainScale), minFogHeight, maxFogHeight);

			if (this.fogEnabled && this.fogTexture != null) if (this.fogTexture.Ready) {
				this.spriteBatch.Begin(BatchSortMode.None, TextureFilter.Nearest, TextureWrap.Repeat);
				// The band starts at the horizon line. With the default canvas it is opaque at the
				// top and fades to transparent at the bottom.
				this.spriteBatch.Draw(this.fogTexture, new RectangleF(0, horizonHeight, this.vpMode7.Width, fogHeight), this.fogColor);
				this.spriteBatch.End();
			}

			// Fog texture is ready! Draw transparent entities over it.
			this.container.GraphicsDevice.DepthWrite = true;

			// Quads: tethers, lasers, beams, etc.
			if (this.quads.Count > 0) {
				// Culling is turned off so quads show whichever way their vertices wind.
				GL.Disable(GL.CULL_FACE);
				// Fog bounds go to the shader as fractions of viewport height. The example above
				// gives a start of 0.5 and an end of about 0.604.
				this.quadEffect["fogStart"].SetValue((float) horizonHeight / (float) this.vpMode7.Height);
				this.quadEffect["fogEnd"].SetValue((float) (horizonHeight + fogHeight) / (float) this.vpMode7.Height);
				this.quadEffect["fogSize"].SetValue((float) fogHeight / (float) this.vpMode7.Height);
				this.quadEffect["fogColor"].SetValue(this.fogColor.ToVector4());
				this.quadEffect["screenSize"].SetValue(new Vector2(this.vpMode7.Width, this.vpMode7.Height));
				// 4x4 Bayer matrix
				this.quadEffect["stippleMatrix"].SetValue(new Matrix4(
					 1d/17,  9d/17,  3d/17, 11d/17,
					13d/17,  5d/17, 15d/17,  7d/17,
					 4d/17, 12d/17,  2d/17, 10d/17,
					16d/17,  8d/17, 14d/17,  6d/17
				));
				// Quads use the terrain matrix, so their points share the terrain's scaled world
				// space.
				this.quadEffect["matrixTransform"].SetValue(this.matTerrain);
				this.quadEffect.SetSampler(1, this.fogTexture, "fogSampler", TextureWrap.Clamp, TextureFilter.Nearest);
				foreach (Mode7Quad quad in this.quads) {
					// The GPU objects are created lazily on the first quad drawn and then reused.
					// The VAO records the index buffer binding, so later binds only need the
					// vertex data uploaded.
					if (this.quadVertices == null) {
						this.quadVertSpec = new Mode7QuadVertexSpec(); // pos3v, uv2v, texi, hdr4c
						this.quadVertices = new VertexBufferData(4 * this.quadVertSpec.Components);
						this.quadIndices = new QuadIndexBufferData(IndexBufferType.UInt16, 16);
						
						this.quadVertBuffer = GL.CreateBuffer();
						this.quadIndexBuffer = GL.CreateBuffer();
						this.quadVao = new VertexArrayObject();
						this.quadVao.Bind();

						this.quadVao.BindBuffer(BufferTarget.ElementArrayBuffer, this.quadIndexBuffer);
						GL.BufferData(GL.ELEMENT_ARRAY_BUFFER, (UShortArray) this.quadIndices.Data, GL.DYNAMIC_DRAW);
						this.quadVao.BindBuffer(BufferTarget.ArrayBuffer, this.quadVertBuffer);

						this.quadVao.EnableVertexAttribArray(this.quadVertSpec);

						this.quadVao.Unbind();
					}

					// Each quad overwrites the same four-vertex buffer from the start and is drawn
					// with its own call of 6 indices, forming two triangles.
					this.quadVertices.Offset = 0;
					this.quadVertSpec.WriteVertex(this.quadVertices, quad.P0, quad.UV0, quad.Texture, Color.White);
					this.quadVertSpec.WriteVertex(this.quadVertices, quad.P1, quad.UV1, quad.Texture, Color.White);
					this.quadVertSpec.WriteVertex(this.quadVertices, quad.P2, quad.UV2, quad.Texture, Color.White);
					this.quadVertSpec.WriteVertex(this.quadVertices, quad.P3, quad.UV3, quad.Texture, Color.White);

					// Quads skip fog when fog is off globally or when FogWalls is false.
					string stage = this.fogEnabled && this.fogWalls ? "default" : "nofog";

					this.quadEffect.SetSampler(0, quad.Texture.BaseTexture, "texSampler", TextureWrap.Repeat, TextureFilter.Nearest);

					this.quadEffect.ApplyProgram(stage, true);
					this.quadVao.Bind();
					GL.BufferData(GL.ARRAY_BUFFER, this.quadVertices.GetData(), GL.DYNAMIC_DRAW);
					GL.DrawElements(GL.TRIANGLES, 6, GL.UNSIGNED_SHORT, 0);
					this.quadVao.Unbind();
				}
			}

			if (this.entities.Count > 0) {
				if (this.drawMode == EntityDrawMode.Transparency) {
					this.transparentEntities.Clear();
					this.opaqueEntities.Clear();

					foreach (IMode7Entity entity in this.entities) {
						Vector4 pos = this.TransformPosition(entity.Position * this.terrainScale);
	
						HdrColor fogColor;
						if (this.fogEnabled && this.fogEntities) {
							// Fog is looked up at the entity's ground point (Y = 0), so a raised
							// entity is fogged by its ground distance rather than its height.
							Vector4 zFor2d = this.TransformPosition(new Vector3(entity.Position.X, 0, entity.Position.Z) * this.terrainScale);
							// At or below the bottom of the fog band means no fog. This also keeps
							// the row index below the texture height.
							if (zFor2d.Y >= horizonHeight + fogHeight) {
								fogColor = Color.Transparent;
							} else {
								// Maps the screen row into the fog canvas. For example, Y 265 with
								// horizon 240 and a 50-pixel band gives 0.5 × 32 = row 16. Rows
								// above the horizon clamp to row 0. Only column 0 is read.
								int fogPixelY = Calc.Floor(Calc.Clamp((zFor2d.Y - horizonHeight) / fogHeight, 0, 1) * this.fogTexture.Height);
								fogColor = fogData.GetPixelHdr(0, fogPixelY) * this.fogColor;
							}
						} else {
							fogColor = Color.Transparent;
						}

						TransformedEntity tx = new TransformedEntity(entity, pos, fogColor);
						if (entity.Transparent) {
							this.transparentEntities.Add(tx);
						} else {
							this.opaqueEntities.Add(tx);
						}
					}

					// Opaque entities are drawn before transparent ones, so transparent entities
					// are blended over them.
					this.DrawEntities(this.opaqueEntities, false);
					this.DrawEntities(this.transparentEntities, true);
				} else {
					// effectively bucketing
					this.bucket.Clear();

					// Same projection and fog tint as above, but each entity records its own draw
					// commands into the bucket, which sorts them all before drawing.
					foreach (IMode7Entity entity in this.entities) {
						Vector4 pos = this.TransformPosition(entity.Position * this.terrainScale);
	
						HdrColor fogColor;
						if (this.fogEnabled && this.fogEntities) {
							Vector4 zFor2d = this.TransformPosition(new Vector3(entity.Position.X, 0, entity.Position.Z) * this.terrainScale);
							if (zFor2d.Y >= horizonHeight + fogHeight) {
								fogColor = Color.Transparent;
							} else {
								int fogPixelY = Calc.Floor(Calc.Clamp((zFor2d.Y - horizonHeight) / fogHeight, 0, 1) * this.fogTexture.Height);
								fogColor = this.fogData.GetPixelHdr(0, fogPixelY) * this.fogColor;
							}
						} else {
							fogColor = Color.Transparent;
						}

						entity.RenderMode7(this.bucket, this.cameraPosition, this.cameraLookAt, pos, fogColor);
					}

					// Then sort it all and draw it
					this.bucket.Sort();
					this.bucket.Draw();
				}
			}

			this.container.GraphicsDevice.Viewport = vp;
			this.container.GraphicsDevice.DepthWrite = depthWrite;
		}

		/// <summary>
		/// If the fog is fully transparent, the base color comes back unchanged. If the fog is
		/// fully opaque, it replaces the base color, scaled by the base alpha. Otherwise both
		/// colors are unmultiplied, interpolated by the fog alpha and re-scaled by the base alpha.
		/// </summary>
		public static HdrColor MixFogColor(HdrColor baseColor, HdrColor fogColor) {
			if (fogColor.A == 0) return baseColor;
			if (fogColor.A == 1) return fogColor * baseColor.A;
			if (baseColor.A == 0) return baseColor;
			
			HdrColor unmulbaseColor = ColorHelper.Unmultiply(baseColor);
			HdrColor unmulfogColor = ColorHelper.Unmultiply(fogColor);
			
			// Notice: final alpha is MA, so set alpha to A*M and Lerp (keeping the same RGB as baseColor)
			return HdrColor.Lerp(unmulbaseColor, unmulfogColor, fogColor.A) * baseColor.A;
		}

		/// <summary>
		/// The transform chain scales, moves the camera to the origin, and turns by yaw plus π
		/// about the Y axis. It then shifts vertically by the horizon offset times camera height
		/// and applies an off-center perspective whose half-width is aspect × (fov/90) × zNear.
		/// </summary>
		protected Matrix4 CreateProjectionMatrix(Matrix4 matScale) {
			Matrix4 matPosition = Matrix4.CreateTranslation(-this.cameraPosition);

			Matrix4 matRotation = Matrix4.CreateFromAxisAngle(new Vector3(0, 1, 0), this.angle + (float) Math.PI);

			Matrix4 matHorizon = Matrix4.CreateTranslation(0, (this.horizonSize - 0.5) * 2 * this.cameraPosition.Y, 0);
			Matrix4 matProjection = Matrix4.CreatePerspectiveOffCenter(-this.vpMode7.Width / (double) this.vpMode7.Height / 2 * (this.fov / 90.0) / (1 / this.zNear), this.vpMode7.Width / (double) this.vpMode7.Height / 2 * (this.fov / 90.0) / (1 / this.zNear), -1 / (1 / this.zNear), 1 / (1 / this.zNear), this.zNear, this.zFar);

			// Offsets the projection vertically to match the horizon fraction. At horizonSize 0.5
			// both this and the translation above are zero; at 0.75 this term is 0.5.
			matProjection.M32 = (this.horizonSize - 0.5) * 2;

			return matScale * matPosition * matRotation * matHorizon * matProjection;
		}

		/// <summary>
		/// Draw sets this effect's parameters every frame that has quads, so it must be set before
		/// the first Draw with quads.
		/// It needs the default and nofog programs.
		/// </summary>
		public void SetQuadEffect(Effect effect) {
			// The program check runs at once if the effect is loaded, or later from OnLoad, and
			// throws ShaderException if either program is missing.
			this.quadEffect = effect;
			if (effect.Ready) {
				if (!effect.Programs.HasProgram("default") || !effect.Programs.HasProgram("nofog")) {
					throw new ShaderException("Mode7 quad effect did not have one or more of 'default', and 'nofog' programs.");
				}
			} else {
				effect.OnLoad += asset => {
					if (!effect.Programs.HasProgram("default") || !effect.Programs.HasProgram("nofog")) {
						throw new ShaderException("Mode7 effect did not have one or more of 'default', and 'nofog' programs.");
					}
				};
			}
		}

		public void AddQuad(Mode7Quad quad) {
			// Draw renders every quad in this list on each frame.
			this.quads.Add(quad);
		}

		protected virtual void DrawEntities(IEnumerable<TransformedEntity> entities, bool transparent) {
			this.BeginDrawEntities(transparent);
			// Transparent entities are drawn in descending Z (the depth value from
			// PositionToScreen), so those with smaller Z are drawn last.
			this.DrawEntities(transparent ? entities.OrderByDescending(e => e.Position.Z): entities);
			this.EndDrawEntities();
		}

		protected virtual void BeginDrawEntities(bool transparent) {
			if (transparent) {
				this.spriteBatch.Begin(BatchSortMode.None, TextureFilter.Nearest, TextureWrap.Clamp);
			} else {
				// sorting by texture reduces texture binding which is pretty slow
				this.spriteBatch.Begin(BatchSortMode.Texture, TextureFilter.Nearest, TextureWrap.Clamp);
			}
		}

		/// <summary>
		/// Each entity gets the shared batch, the camera points and its precomputed screen position
		/// and fog tint.
		/// </summary>
		protected virtual void DrawEntities(IEnumerable<TransformedEntity> entities) {
			foreach (TransformedEntity entity in entities) {
				entity.Entity.RenderMode7(this.spriteBatch, this.cameraPosition, cameraLookAt, entity.Position, entity.FogColor);
			}
		}

		protected virtual void EndDrawEntities() {
			this.spriteBatch.End();
		}

		protected virtual Vector4 PositionToScreen(Matrix4 matrix, double scale, Vector3 position, Rectangle? viewport = null) {
			if (!viewport.HasValue) {
				viewport = this.vpMode7;
			}
			Rectangle vp = viewport.Value;

			Vector4 raw = matrix * new Vector4(position, 1);
			// Perspective divide into normalized device coordinates.
			Vector3 result = new Vector3(raw.X, raw.Y, raw.Z) / raw.W;

			// Depth is remapped so raw Z equal to ZNear gives 0 and ZFar gives 1.
			double z = (1 / (raw.Z) - 1 / this.ZNear) / (1 / this.ZFar - 1 / this.ZNear);
			// X and Y become pixels inside the viewport with Y flipped, so NDC (0,0) in a 640×480
			// viewport is (320,240). W is a size factor that grows as NDC Z falls, scaled by the
			// given scale.
			return new Vector4((result.X + 1) / 2 * vp.Width, (1 - (result.Y + 1) / 2) * vp.Height, z, (1 - result.Z) * vp.Height / 2 * (1 / this.zNear) * scale);
		}

		public virtual Vector4 TransformPosition(Vector3 position) {
			// Callers pass positions already multiplied by terrainScale, since the entity matrix
			// has no scale of its own.
			return this.PositionToScreen(this.invMatEntity, this.EntityScale, position);
		}

		protected virtual void SetParameters(Rectangle vp) {
			// aspectRatio already includes the field-of-view factor applied in Draw.
			this.effect["aspectRatio"].SetValue(this.aspectRatio);
			this.effect["camera"].SetValue(this.cameraPosition / this.terrainScale); // Adjusted by scale for texel positioning, scale-independent camera height
			this.effect["cosAngle"].SetValue(Math.Cos(this.angle));
			this.effect["sinAngle"].SetValue(Math.Sin(this.angle));
		}

		/// <summary>
		/// Safe to call again: existing textures are disposed first, and disposal errors are
		/// ignored.
		/// </summary>
		protected virtual void CreateTextures() {
			// Dispose of the texture if it exists
			try {
				if (this.clearTex != null) this.clearTex.Dispose();
			} catch { }

			ByteArray clearData = new ByteArray(4);
			clearData[0] = clearData[1] = clearData[2] = clearData[3] = 255;
			// Opaque white texel, used as a solid fill that the batch tint colors.
			this.clearTex = new Texture(1, 1, clearData);

			// Dispose of the texture if it exists
			try {
				if (this.defaultFogCanvas != null) this.defaultFogCanvas.Dispose();
			} catch { }
			PowerEase ease = new PowerEase(2f, EaseMode.InOut);
			// Builds a 32×32 vertical gradient in which every channel, alpha included, has the
			// same value. Row 0 eases from input 1 (255, full fog) and row 31 from input 0 (zero).
			// Every column is identical, which is why the fog lookup only reads column 0.
			CanvasPixelData data = new CanvasPixelData(32, 32, 0);
			for (int y = 0; y < data.Height; y++) {
				byte shade = (byte) (ease.Ease((double) (data.Height - 1 - y) / (double) (data.Height - 1)) * 255d);
				for (int x = 0; x < data.Width; x++) {
					data.SetPixel(x, y, shade, shade, shade, shade);
				}
			}
			this.defaultFogCanvas = new Canvas(data);
		}

		public void AddTexture(Mode7Texture texture) {
			this.textures.Add(texture);
		}

		public void AddHorizon(HorizonTexture texture) {
			this.horizons.Add(texture);
		}

		public bool RemoveTexture(Mode7Texture texture) {
			return this.textures.Remove(texture);
		}

		public bool RemoveHorizon(HorizonTexture texture) {
			return this.horizons.Remove(texture);
		}

		public void AddEntity(IMode7Entity entity) {
			this.entities.Add(entity);
		}

		public void RemoveEntity(IMode7Entity entity) {
			this.entities.Remove(entity);
		}

		protected void SetFogCanvas(Canvas value) {
			// The passed canvas stays owned by the caller: the texture is built with disposeCanvas
			// false, and Dispose releases only the default canvas.
			this.fogCanvas = value ?? this.defaultFogCanvas;
			if (this.fogTexture != null) {
				try {
					this.fogTexture.Dispose();
				} catch {}
			}
			this.fogTexture = new Texture(this.fogCanvas, false, disposeCanvas: false);
			// Cached CPU-side pixels for the per-entity fog lookup in Draw, so no GPU read-back is
			// needed.
			this.fogData = this.fogCanvas.GetPixelData();
		}

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Managed resources are released only on the disposing path, each in its own try so one
		/// failure does not skip the rest. The finalizer path only marks the object disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (this.disposed) return;
			if (disposing) {
				// Dispose of our resources
				try {
					if (this.clearTex != null) this.clearTex.Dispose();
				} catch {}
				try {
					if (this.defaultFogCanvas != null) this.defaultFogCanvas.Dispose();
				} catch {}
				try {
					if (this.fogTexture != null) this.fogTexture.Dispose();
				} catch {}
				try {
					if (this.spriteBatch != null) this.spriteBatch.Dispose();
				} catch {}
				this.bucket.Dispose();
			}
			this.disposed = true;
		}

		~Mode7() {
			this.Dispose(false);
		}
	}
}
