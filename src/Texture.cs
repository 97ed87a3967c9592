/*
 * Wraps a WebGL 2D texture, and optionally a framebuffer with a depth or depth-stencil
 * renderbuffer, built from raw typed arrays, float data, a Canvas, decoded pixel data or a file
 * loaded through the content system. Every construction path ends in LoadFromData or
 * LoadFromCanvas, which create and bind the GL objects, upload, generate mipmaps when asked and
 * unbind again. An optional Canvas copy of the pixels is kept so later region updates, pixel reads
 * and CanRead can work from it. File loads are two-phase: Load starts an asynchronous file request
 * and FinalizeContent, called afterwards, uploads once the file has arrived and raises OnLoad.
 */
using System;
using System.Runtime.CompilerServices;
using Brivizo;
using Brivizo.OpenGL;
using Brivizo.Collections;
using Brivizo.Targa;
using GL = Brivizo.OpenGL.WebGL.GL;
using OpenGLTexture = Brivizo.OpenGL.WebGL.GLTexture;

namespace Brivizo
{
	[DefaultMemberReflectability(MemberReflectability.Visible)]
	public class Texture : IAsset, IDisposable
	{
		private OpenGLTexture glTexture;
		
		/// <summary>
		/// Canvas mirror of the texture contents; it stays set only when disposal was declined, and
		/// UpdateRegion, GetPixelData and CanRead all depend on it being non-null.
		/// </summary>
		private Canvas canvas;
		private bool premultiplyAlpha, mipmap, isPowerOfTwo;
		
		protected bool renderTarget;
		protected DepthPrecision depthPrecision;
		
		protected bool stencilBuffer;
		protected Brivizo.OpenGL.WebGL.GLFramebuffer framebuffer;
		protected Brivizo.OpenGL.WebGL.GLRenderbuffer renderbuffer;
		
		private int width, height;

		private bool canRead;

		/// <summary>
		/// Device current at construction, kept so the finalizer can hand GL handles back to it.
		/// </summary>
		private GraphicsDevice graphicsDevice;
		
		#region Constructors
		public Texture()
		{
			graphicsDevice = GraphicsDevice.Current;
		}

		/// <summary>
		/// Render-target constructor: null data is passed to LoadFromData, so GL only allocates
		/// storage; dataFormat is used as both the source and the internal format.
		/// </summary>
		protected Texture (int width, int height, bool renderTarget, bool mipmapped,
			int dataFormat = GL.RGBA, int type = GL.UNSIGNED_BYTE, DepthPrecision depthBits = DepthPrecision.Bpp16, bool stencilBuffer = false)
		{
			if(depthBits == DepthPrecision.Bpp24NotSupported)
				throw new NotImplementedException("24 bit depth buffer on render targets is not supported on this platform");
			if(depthBits == DepthPrecision.Bpp32NotSupported)
				throw new NotImplementedException("32 bit depth buffer on render targets is not supported on this platform");
			
			// With a stencil buffer only the stencil flag is recorded, and depthPrecision keeps
			// whatever value the field already holds.
			if(stencilBuffer)
				this.stencilBuffer = stencilBuffer;
			else
				this.depthPrecision = depthBits;
			
			this.renderTarget = renderTarget;
			mipmap = mipmapped;
			
			LoadFromData(width, height, null, dataFormat, dataFormat, type);
			
			Loaded = true;
			
			graphicsDevice = GraphicsDevice.Current;
		}
		
		/// <summary>
		/// Float render-target variant: the requested format and FloatType are first mapped to an
		/// unclamped floating-point internal format and pixel type, and dataFormat stays as the
		/// source format.
		/// </summary>
		protected Texture (int width, int height, bool renderTarget, bool mipmapped, int dataFormat, FloatType type, DepthPrecision depthBits = DepthPrecision.Bpp16)
		{
			if(depthBits == DepthPrecision.Bpp24NotSupported)
				throw new NotImplementedException("24 bit depth buffer on render targets is not supported on this platform");
			if(depthBits == DepthPrecision.Bpp32NotSupported)
				throw new NotImplementedException("32 bit depth buffer on render targets is not supported on this platform");

			int format, pixelType;
			PrepFloatFormat(dataFormat, type, out format, out pixelType);
			
			this.depthPrecision = depthBits;
			
			this.renderTarget = renderTarget;
			mipmap = mipmapped;
			
			LoadFromData(width, height, null, dataFormat, format, pixelType);
			
			Loaded = true;
			
			graphicsDevice = GraphicsDevice.Current;
		}

		public Texture(int width, int height, bool mipmapped = true)
		{
			this.mipmap = mipmapped;
			
			// Allocates width * height * 4 bytes, one per RGBA channel, so a 256x128 texture
			// uploads a 131072-byte buffer.
			LoadFromData(width, height, new ByteArray(width * height * 4), GL.RGBA, GL.RGBA, GL.UNSIGNED_BYTE);

			Loaded = true;
			
			graphicsDevice = GraphicsDevice.Current;
		}

		public Texture(int width, int height, ByteArray data, int dataFormat = GL.RGBA, bool mipmapped = true)
		{
			this.mipmap = mipmapped;
			
			LoadFromData(width, height, data, dataFormat, GL.RGBA, GL.UNSIGNED_BYTE);

			Loaded = true;
			
			graphicsDevice = GraphicsDevice.Current;
		}

		public Texture(int width, int height, ByteArray data, int srcDataFormat, int glDataFormat, bool mipmapped = true)
		{
			this.mipmap = mipmapped;
			
			LoadFromData(width, height, data, srcDataFormat, glDataFormat, GL.UNSIGNED_BYTE);

			Loaded = true;
			
			graphicsDevice = GraphicsDevice.Current;
		}

		public Texture(Canvas image, bool premultiplyAlpha = true, bool mipmapped = true, bool disposeCanvas = true)
		{
			this.canvas = image;
			this.premultiplyAlpha = premultiplyAlpha;
			this.mipmap = mipmapped;

			LoadFromCanvas(disposeCanvas);

			Loaded = true;
			
			graphicsDevice = GraphicsDevice.Current;
		}

		public Texture(CanvasPixelData data, bool premultiplyAlpha = true, bool mipmapped = true)
		{
			this.premultiplyAlpha = premultiplyAlpha;
			this.mipmap = mipmapped;
			
			// Premultiplied data goes through a temporary Canvas, because only the canvas upload
			// takes the premultiply flag; that canvas is disposed afterwards, while
			// unpremultiplied data is uploaded directly as RGBA bytes.
			if (premultiplyAlpha)
			{
				canvas = new Canvas(data);
				LoadFromCanvas(true);
			}
			else
				LoadFromData(data.Width, data.Height, data.ToByteArray(), GL.RGBA, GL.RGBA, GL.UNSIGNED_BYTE);

			Loaded = true;
			
			graphicsDevice = GraphicsDevice.Current;
		}
		
		public Texture(int width, int height, FloatArray data, int srcDataFormat = GL.RGBA, int glDataFormat = GL.RGBA, bool mipmapped = true)
		{
			int format, pixelType;
			// Only glDataFormat is mapped to a single-precision float format; srcDataFormat is
			// passed to GL unchanged.
			PrepFloatFormat(glDataFormat, FloatType.Single, out format, out pixelType);
			
			this.mipmap = mipmapped;
			
			LoadFromData(width, height, data, srcDataFormat, format, pixelType);
			
			Loaded = true;
			
			graphicsDevice = GraphicsDevice.Current;
		}
		#endregion
		
		#region Formats
		/// <summary>
		/// Delegates to the GL wrapper, which picks the internal format and pixel type for
		/// unclamped float storage of the given base format and precision.
		/// </summary>
		private static void PrepFloatFormat(int inFormat, FloatType type, out int format, out int pixelType)
		{
			GL.GetUnclampedFloatingPointFormat(inFormat, type, out format, out pixelType);
		}

		/// <summary>
		/// Size in bytes of one channel of a GL component type, e.g. UNSIGNED_SHORT gives 2; any
		/// other constant throws ArgumentException.
		/// </summary>
		public static int GetBytesPerType(int type)
		{
			switch(type)
			{
				case GL.BYTE:
				case GL.UNSIGNED_BYTE:
					return 1;
				case GL.SHORT:
				case GL.UNSIGNED_SHORT:
					return 2;
				case GL.FLOAT:
				case GL.INT:
				case GL.UNSIGNED_INT:
					return 4;
				default:
					throw new ArgumentException("Unknown GL data type: " + type, "type");
			}
		}

		/// <summary>
		/// Channels per pixel for base and float formats, e.g. RGB16F gives 3 and DEPTH_STENCIL
		/// gives 2; combined with GetBytesPerType, an RGBA FLOAT texel is 4 * 4 = 16 bytes.
		/// </summary>
		public static int GetChannelsFromFormat(int format)
		{
			switch(format)
			{
				case GL.RGBA:
					return 4;
				case GL.RGB:
					return 3;
				case GL.ALPHA:
				case GL.LUMINANCE:
				case GL.DEPTH_COMPONENT:
					return 1;
				case GL.LUMINANCE_ALPHA:
				case GL.DEPTH_STENCIL:
					return 2;
				case GL.RGBA32F:
				case GL.RGBA16F:
					return 4;
				case GL.RGB32F:
				case GL.RGB16F:
					return 3;
				case GL.RG32F:
				case GL.RG16F:
					return 2;
				case GL.R32F:
				case GL.R16F:
					return 1;
				default:
					throw new ArgumentException("Unrecognized format: " + format, "format");
			}
		}
		#endregion
		
		#region Load From Data
		/// <summary>
		/// Shared upload path for array data and render targets. The framebuffer is created and
		/// bound first so the texture can be attached to it right after upload.
		/// </summary>
		protected virtual void LoadFromData(int width, int height, TypedArray data, int srcDataFormat = GL.RGBA, int glDataFormat = GL.RGBA, int type = GL.UNSIGNED_BYTE)
		{
			if(renderTarget)
			{
				framebuffer = GL.CreateFramebuffer();
				GL.BindFramebuffer(GL.FRAMEBUFFER, framebuffer);
			}
			
			this.width = width;
			this.height = height;
			// Both sides must be powers of two, e.g. 256x128 qualifies and 256x100 does not;
			// mipmapping the latter throws.
			this.isPowerOfTwo = Calc.IsPowerOfTwo(width) && Calc.IsPowerOfTwo(height);
			
			if (mipmap && !isPowerOfTwo)
				throw new ArgumentException("Cannot mipmap non-power of two textures.", "mipmapped");
			
			try
			{
				glTexture = GL.CreateTexture();
				
				// bind texture, upload data
				GL.BindTexture(GL.TEXTURE_2D, glTexture);
				
				// The array's runtime type picks the generic overload; null allocates
				// uninitialised storage, as render targets need, and any other TypedArray kind
				// throws.
				if(data is ByteArray)
					GL.TexImage2D<byte>(GL.TEXTURE_2D, 0, glDataFormat, width, height, srcDataFormat, type, data);
				else if(data is FloatArray)
					GL.TexImage2D<float>(GL.TEXTURE_2D, 0, glDataFormat, width, height, srcDataFormat, type, data);
				else if(data == null)
					GL.TexImage2D(GL.TEXTURE_2D, 0, glDataFormat, width, height, srcDataFormat, type);
				else
					throw new NotImplementedException();

				if(renderTarget)
				{
					// The texture's level 0 becomes colour attachment 0 of the bound framebuffer.
					GL.FramebufferTexture2D(GL.FRAMEBUFFER, GL.COLOR_ATTACHMENT0, GL.TEXTURE_2D, glTexture, 0);

					if(depthPrecision != DepthPrecision.None)
					{
						if(depthPrecision == DepthPrecision.Bpp24NotSupported)
							throw new ArgumentException("24 bit per pixel depth precision is not supported on the current platform.");
						else if(depthPrecision == DepthPrecision.Bpp32NotSupported)
							throw new ArgumentException("32 bit per pixel depth precision is not supported on the current platform.");
						
						renderbuffer = GL.CreateRenderbuffer();
						GL.BindRenderbuffer(GL.RENDERBUFFER, renderbuffer);

						// a combined depth/stencil buffer is attached to both attachment points
						if(stencilBuffer)
						{
							GL.RenderbufferStorage(GL.RENDERBUFFER, GL.DEPTH24_STENCIL8, width, height);
							GL.FramebufferRenderbuffer(GL.FRAMEBUFFER, GL.DEPTH_ATTACHMENT, GL.RENDERBUFFER, renderbuffer);
							GL.FramebufferRenderbuffer(GL.FRAMEBUFFER, GL.STENCIL_ATTACHMENT, GL.RENDERBUFFER, renderbuffer);
						}
						else
						{
							// The DepthPrecision value is cast straight to an int and used as the
							// renderbuffer internal format.
							GL.RenderbufferStorage(GL.RENDERBUFFER, (int)depthPrecision, width, height);
							GL.FramebufferRenderbuffer(GL.FRAMEBUFFER, GL.DEPTH_ATTACHMENT, GL.RENDERBUFFER, renderbuffer);
						}
					}

					int ret;
					// canRead becomes true only when the framebuffer is complete; any other status
					// throws with the status named, or its number for unknown values.
					if((ret = GL.CheckFramebufferStatus(GL.FRAMEBUFFER)) == GL.FRAMEBUFFER_COMPLETE)
						canRead = true;
					else
					{
						string resString;

						switch(ret)
						{
							case GL.FRAMEBUFFER_INCOMPLETE_ATTACHMENT:
								resString = "FRAMEBUFFER_INCOMPLETE_ATTACHMENT";
								break;
							case GL.FRAMEBUFFER_INCOMPLETE_DIMENSIONS:
								resString = "FRAMEBUFFER_INCOMPLETE_DIMENSIONS";
								break;
							case GL.FRAMEBUFFER_INCOMPLETE_MISSING_ATTACHMENT:
								resString = "FRAMEBUFFER_INCOMPLETE_MISSING_ATTACHMENT";
								break;
							case GL.FRAMEBUFFER_UNSUPPORTED:
								resString = "FRAMEBUFFER_UNSUPPORTED";
								break;
							default:
								resString = "an unknown constant (" + ret.ToStringInvariant() + ")";
								break;
						}

						throw new OpenGLException("CheckFramebufferStatus did not return FRAMEBUFFER_COMPLETE, instead returned " + resString);
					}
				}

				if (mipmap)
					GL.GenerateMipmap(GL.TEXTURE_2D);
				
				// If this throws, the catch below deletes the objects created so far.
				GL.ThrowErrors(false);
				GL.BindTexture(GL.TEXTURE_2D, null);
				
				if(renderTarget)
				{
					// Clears through the current device while the new framebuffer is still bound,
					// so a fresh target starts as transparent black before it is unbound.
					GraphicsDevice.Current.Clear(Color.TransparentBlack);
					
					GL.BindRenderbuffer(GL.RENDERBUFFER, null);
					GL.BindFramebuffer(GL.FRAMEBUFFER, null);
				}
			}
			catch
			{
				// Deletes the texture and, for render targets, the framebuffer and renderbuffer,
				// then rethrows the original exception.
				GL.DeleteTexture(glTexture);
				
				if(renderTarget)
				{
					GL.DeleteFramebuffer(framebuffer);
					GL.DeleteRenderbuffer(renderbuffer);
				}
				
				throw;
			}
		}
		#endregion
		
		#region Load From Canvas
		/// <summary>
		/// Uploads the Canvas already stored in the canvas field, so callers must set it first; a
		/// null field throws before any GL object is made.
		/// </summary>
		protected virtual void LoadFromCanvas(bool disposeCanvas)
		{
			if (canvas == null)
				throw new ArgumentNullException("image", "Cannot create a Texture from a null Canvas.");

			width = canvas.Width;
			height = canvas.Height;
			isPowerOfTwo = Calc.IsPowerOfTwo(width) && Calc.IsPowerOfTwo(height);

			if (mipmap && !isPowerOfTwo)
				throw new ArgumentException("Cannot mipmap non-power of two textures.", "mipmapped");

			try
			{
				glTexture = GL.CreateTexture();
				
				// bind texture, upload canvas
				GL.BindTexture(GL.TEXTURE_2D, glTexture);
				// Uploads the whole canvas as RGBA, letting GL premultiply alpha when the flag is
				// set.
				GL.TexImage2D(GL.TEXTURE_2D, 0, GL.RGBA, canvas, premultiplyAlpha);

				if (mipmap)
					GL.GenerateMipmap(GL.TEXTURE_2D);
				
				GL.ThrowErrors(false);
				GL.BindTexture(GL.TEXTURE_2D, null);
			}
			catch
			{
				GL.DeleteTexture(glTexture);
				throw;
			}

			// now try to dispose Canvas
			if (disposeCanvas)
			{
				canvas.Dispose();
				canvas = null;
			}
		}
		#endregion
		
		#region UpdateRegion
		/// <summary>
		/// Re-uploads the whole texture from the kept canvas; throws once that canvas has been
		/// disposed.
		/// </summary>
		public void UpdateRegion()
		{
			UpdateRegion(new Rectangle(0, 0, width, height));
		}

		public void UpdateRegion(Rectangle rect)
		{
			if(canvas == null)
				throw new InvalidOperationException("Cannot update region for textures that have a disposed internal Canvas without providing a canvas argument");

			// The source rectangle is copied to the same position in the texture.
			UpdateRegion(canvas, rect, rect.Left, rect.Top);
		}

		public void UpdateRegion(Rectangle srcRect, Point destLoc)
		{
			UpdateRegion(srcRect, destLoc.X, destLoc.Y);
		}

		public void UpdateRegion(Rectangle srcRect, int x, int y)
		{
			if(canvas == null)
				throw new InvalidOperationException("Cannot update region for textures that have a disposed internal Canvas without providing a canvas argument");
			
			UpdateRegion(canvas, srcRect, x, y);
		}

		public void UpdateRegion(Canvas canvas, Rectangle sourceRect, Point destLoc)
		{
			UpdateRegion(canvas, sourceRect, destLoc.X, destLoc.Y);
		}

		/// <summary>
		/// Copies a rectangle of any canvas into the texture at (x, y). Both bounds are checked: a
		/// source of (10,10,20,20) on a 64x64 canvas passes with Right = 30, but x = 50 on a
		/// 64-wide texture gives a destination Right of 70 and throws.
		/// </summary>
		public void UpdateRegion(Canvas canvas, Rectangle sourceRect, int x, int y)
		{
			if(IsRenderTarget)
				throw new NotImplementedException("Cannot call Texture.UpdateRegion on RenderTarget texture");
			
			if (canvas == null)
				throw new ArgumentNullException("canvas");

			if (sourceRect.Left < 0 || sourceRect.Top < 0 || sourceRect.Right > canvas.Width || sourceRect.Bottom > canvas.Height)
				throw new ArgumentException("Source rectangle passed to Texture.UpdateRegion extended beyond canvas bounds");

			var destRect = new Rectangle(x, y, sourceRect.Width, sourceRect.Height);

			if (destRect.Left < 0 || destRect.Top < 0 || destRect.Right > Width || destRect.Bottom > Height)
				throw new ArgumentException("Destination rectangle passed to Texture.UpdateRegion extended beyond texture bounds");
			
			bool dataMatchesContents = canvas == this.canvas;
			
			var data = canvas.GetPixelData(sourceRect);
			
			// When the source is a different canvas, the pixels are also written into the kept
			// canvas so it keeps matching the texture.
			if (this.canvas != null && !dataMatchesContents)
				data.SetPixelData(this.canvas, destRect.Location);

			try
			{
				GL.BindTexture(GL.TEXTURE_2D, glTexture);
				GL.TexSubImage2D(GL.TEXTURE_2D, 0, destRect.Left, destRect.Top, data, premultiplyAlpha);

				// Mipmaps are regenerated after every region update so the smaller levels reflect
				// the change.
				if (mipmap)
					GL.GenerateMipmap(GL.TEXTURE_2D);

				GL.ThrowErrors(false);
				GL.BindTexture(GL.TEXTURE_2D, null);
			}
			catch
			{
				// On any failure the texture object itself is deleted before rethrowing, leaving
				// the handle unusable.
				GL.DeleteTexture(glTexture);
				throw;
			}
		}
		
		/// <summary>
		/// Writes the pixel data at the texture's top-left corner.
		/// </summary>
		public void UpdateRegion(CanvasPixelData pixelData)
		{
			UpdateRegion(pixelData, 0, 0);
		}

		public void UpdateRegion(CanvasPixelData pixelData, Point destLoc)
		{
			UpdateRegion(pixelData, destLoc.X, destLoc.Y);
		}

		public void UpdateRegion(CanvasPixelData pixelData, int x, int y)
		{
			if(IsRenderTarget)
				throw new NotImplementedException("Cannot call Texture.UpdateRegion on RenderTarget texture");
			
			var destRect = new Rectangle(x, y, pixelData.Width, pixelData.Height);

			if (destRect.Left < 0 || destRect.Top < 0 || destRect.Right > Width || destRect.Bottom > Height)
				throw new ArgumentException("Destination rectangle passed to Texture.UpdateRegion extended beyond texture bounds");

			// Pixel data is mirrored into the kept canvas first, when one exists, so GetPixelData
			// keeps returning what was uploaded.
			if(canvas != null)
				pixelData.SetPixelData(canvas, destRect.Location);
			
			try
			{
				GL.BindTexture(GL.TEXTURE_2D, glTexture);
				GL.TexSubImage2D(GL.TEXTURE_2D, 0, destRect.Left, destRect.Top, pixelData, premultiplyAlpha);

				if (mipmap)
					GL.GenerateMipmap(GL.TEXTURE_2D);

				GL.ThrowErrors(false);
				GL.BindTexture(GL.TEXTURE_2D, null);
			}
			catch
			{
				GL.DeleteTexture(glTexture);
				throw;
			}
		}
		
		/// <summary>
		/// Uploads raw bytes into a width by height area at (x, y); the parameters shadow the
		/// texture's own size fields, which is why the bounds check uses the Width and Height
		/// properties.
		/// </summary>
		public void UpdateRegion(ByteArray pixelData, int x, int y, int width, int height)
		{
			if(IsRenderTarget)
				throw new NotImplementedException("Cannot call Texture.UpdateRegion on RenderTarget texture");
			
			var destRect = new Rectangle(x, y, width, height);

			if (destRect.Left < 0 || destRect.Top < 0 || destRect.Right > Width || destRect.Bottom > Height)
				throw new ArgumentException("Destination rectangle passed to Texture.UpdateRegion extended beyond texture bounds");

			// Raw bytes cannot be copied into the kept canvas, so this path is refused while one
			// exists.
			if(canvas != null)
				throw new NotImplementedException("Cannot UpdateRegion from TypedArray on a Texture that has an internal canvas");
			
			try
			{
				GL.BindTexture(GL.TEXTURE_2D, glTexture);
				GL.TexSubImage2D(GL.TEXTURE_2D, 0, destRect.Left, destRect.Top, width, height, pixelData, premultiplyAlpha);

				if (mipmap)
					GL.GenerateMipmap(GL.TEXTURE_2D);

				GL.ThrowErrors(false);
				GL.BindTexture(GL.TEXTURE_2D, null);
			}
			catch
			{
				GL.DeleteTexture(glTexture);
				throw;
			}
		}
		#endregion

		#region Get Pixel Data
		/// <summary>
		/// Reads from the kept canvas, not from GPU memory; a null rectangle means the whole
		/// texture.
		/// </summary>
		public CanvasPixelData GetPixelData(Rectangle? rect = null)
		{
			if(canvas == null)
			{
				if(IsRenderTarget)
					throw new NotImplementedException("GetPixelData is not implemented for render textures");
				
				throw new InvalidOperationException("Could not GetPixelData on Texture with null Canvas (did you forget to set disposeCanvas to false?)");
			}
			
			if(!rect.HasValue)
				rect = new Rectangle(0, 0, Width, Height);
			
			return canvas.GetPixelData(rect.Value);
		}
		#endregion
		
		#region Conversion Operators
		/// <summary>
		/// Lets a Texture be passed wherever a raw GL texture handle is expected.
		/// </summary>
		public static implicit operator OpenGLTexture(Texture texture)
		{
			return texture.glTexture;
		}
		#endregion
		
		#region IAsset
		public bool Ready { get { return Loaded; } }
		public bool Loaded { get; protected set; }
		
		public string Name { get; protected set; }
		
		public event AssetLoadedHandler OnLoad;
		
		#region Content Management
		#region stock
		private FileResult<Canvas> fileRes;
		private FileResult<BinaryData> binaryRes;
		
		private bool disposeLoadedCanvas;
		
		/// <summary>
		/// Expects args to hold three bools in order: premultiply alpha, mipmapped, dispose canvas;
		/// fewer items or other types make the cast or index throw.
		/// </summary>
		public void Load(ContentManager content, string file, string name, params object[] args)
		{
			Load(file, name, (bool)args[0], (bool)args[1], (bool)args[2]);
		}

		private void Load (string file, string name, bool premultiplyAlpha, bool mipmapped, bool disposeCanvas)
		{
			this.premultiplyAlpha = premultiplyAlpha;
			this.mipmap = mipmapped;
			this.disposeLoadedCanvas = disposeCanvas;
			
			Name = name;
			
			// The extension check ignores case; .tga files are fetched as binary data for decoding
			// here, while all others are loaded as a Canvas.
			if(file.ToLowerInvariant().EndsWith(".tga"))
				binaryRes = File.Load<BinaryData>(file);
			else
				fileRes = File.Load<Canvas>(file);
		}
		
		/// <summary>
		/// Meant to be called repeatedly: nothing happens until the pending file has loaded, and
		/// the !Loaded guard together with clearing the result makes the upload and OnLoad happen
		/// once.
		/// </summary>
		public void FinalizeContent()
		{
			if(fileRes != null)
			{
				if(fileRes.Loaded && !Loaded)
				{
					canvas = fileRes.Value;
					
					LoadFromCanvas(disposeLoadedCanvas);
					Loaded = true;
					
					fileRes = null;
					
					if(OnLoad != null)
						OnLoad(this);
				}
			}
			else if(binaryRes != null)
			{
				if(binaryRes.Loaded && !Loaded)
				{
					// The decoded TGA pixels follow the same split as the CanvasPixelData
					// constructor, and the premultiplied path always disposes its temporary canvas
					// whatever disposeCanvas requested.
					var canvasData = TargaImage.FromData(binaryRes.Value);
					
					if(premultiplyAlpha)
					{
						canvas = new Canvas(canvasData);

						LoadFromCanvas(true);
					}
					else
						LoadFromData(canvasData.Width, canvasData.Height, canvasData.ToByteArray(), GL.RGBA, GL.RGBA, GL.UNSIGNED_BYTE);

					Loaded = true;
					binaryRes = null;
					
					if(OnLoad != null)
						OnLoad(this);
				}
			}
		}
		#endregion
		
		#endregion
		#endregion
		#region IDisposable

		#region Fields
		private bool disposed;
		#endregion // Fields

		#region Methods
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed flag makes repeat calls no-ops; GL objects are deleted directly only on
		/// explicit disposal.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;

			if (disposing)
			{
				GL.DeleteTexture(glTexture);
				
				if(renderTarget)
				{
					GL.DeleteFramebuffer(framebuffer);
					GL.DeleteRenderbuffer(renderbuffer);
				}
			}

			disposed = true;
		}

		/// <summary>
		/// Finalizer path: instead of deleting objects here, the handles are passed to the device
		/// captured at construction.
		/// </summary>
		~Texture()
		{
			Dispose (false);
			
			graphicsDevice.Finalize(glTexture);
			
			if(renderTarget)
			{
				graphicsDevice.Finalize(framebuffer);
				graphicsDevice.Finalize(renderbuffer);
			}
		}
		#endregion // Methods

		#endregion // IDisposable
		#region Properties
		public Canvas Image 
		{
			get { return canvas; }
		}

		public bool PremultipliedAlpha 
		{
			get { return premultiplyAlpha; }
		}
		
		public bool Mipmapped 
		{
			get { return mipmap; }
		}
		
		public bool IsPowerOfTwo 
		{
			get { return isPowerOfTwo; }
		}

		public bool IsRenderTarget 
		{
			get { return renderTarget; }
		}
		
		public int Width 
		{ 
			get { return width; } 
		}

		public int Height 
		{ 
			get { return height; } 
		}

		/// <summary>
		/// For ordinary textures readability means a kept canvas exists; for render targets it
		/// means the framebuffer was complete when created.
		/// </summary>
		public bool CanRead 
		{
			get 
			{ 
				if(!IsRenderTarget)
					return canvas != null;
				
				return canRead;
			}
		}
		#endregion
		
		internal OpenGLTexture GLTexture
		{
			get { return glTexture; }
		}
		
		/// <summary>
		/// Shared built-in texture of the current device, so its value depends on which device is
		/// current when read.
		/// </summary>
		public static Texture None
		{
			get { return GraphicsDevice.Current.BuiltinAssets.NoneTexture; }
		}
		
		public static Texture White
		{
			get { return GraphicsDevice.Current.BuiltinAssets.WhiteTexture; }
		}
	}
}
