/*
 * Turns an animated GIF into one Texture per frame and exposes it as a loadable asset. The data
 * constructor builds the textures at once. Otherwise Load stores the texture options and starts a
 * file load, and FinalizeContent, called until the file has arrived, copies the decoded GIF into
 * this object, builds the textures and raises OnLoad. TextureGifInstance plays the GIF through its
 * base and returns the texture of its current frame.
 */
using System;
using System.Collections.Generic;

namespace Brivizo.Gif
{
    public class TextureGif : AnimatedGif, IAsset
	{
		#region Fields
		private bool premultiplyAlpha;
		private bool mipmap;
		private List<Texture> textures;
		private FileResult<AnimatedGif> fileRes;
		private bool disposeLoadedCanvas;
		private bool disposed;
		#endregion Fields

		#region Properties
		public bool Ready => Loaded;

		public bool Loaded { get; protected set; }

		public string Name { get; protected set; }

		public List<Texture> Textures
		{
			get { return textures; }
			protected set { textures = value; }
		}
		#endregion Properties

		#region Events
		public event AssetLoadedHandler OnLoad;
		#endregion Events

		#region Constructors
		public TextureGif()
		{
			textures = new List<Texture>();
		}

		/// <summary>
		/// Builds the textures at once and sets Loaded without raising OnLoad.
		/// </summary>
		public TextureGif(BinaryData data, bool premultiplyAlpha = true, bool mipmapped = true, bool disposeCanvas = true)
			: base(data)
		{
			textures = new List<Texture>();

			foreach (GifFrame frame in Frames)
			{
				Texture texture = new Texture(frame.Image, premultiplyAlpha, mipmapped, disposeCanvas);
				textures.Add(texture);
			}

			Loaded = true;
		}

		~TextureGif()
		{
			Dispose(false);
		}
		#endregion Constructors

		#region Methods
		public override GifInstance CreateInstance(Func<TimeSpan> time = null)
		{
			return new TextureGifInstance(this, time);
		}

		/// <summary>
		/// args must hold three bools in order: premultiply alpha, mipmapped and dispose canvas;
		/// the casts throw otherwise.
		/// </summary>
		public void Load(ContentManager content, string file, string name, params object[] args)
		{
			Load(file, name, (bool)args[0], (bool)args[1], (bool)args[2]);
		}

		private void Load(string file, string name, bool premultiplyAlpha, bool mipmapped, bool disposeCanvas)
		{
			this.premultiplyAlpha = premultiplyAlpha;
			mipmap = mipmapped;
			disposeLoadedCanvas = disposeCanvas;
			Name = name;

			fileRes = File.Load<AnimatedGif>(file, null, null);
		}

		public void FinalizeContent()
		{
			// Does nothing until the file result has loaded, and does nothing again once textures
			// exist.
			if (fileRes == null || !fileRes.Loaded || Loaded)
			{
				return;
			}

			AnimatedGif.Copy(fileRes.Value, this);

			textures = new List<Texture>();
			foreach (GifFrame frame in Frames)
			{
				textures.Add(new Texture(frame.Image, premultiplyAlpha, mipmap, disposeLoadedCanvas));
			}

			Loaded = true;
			fileRes = null;

			OnLoad?.Invoke(this);
		}

		/// <summary>
		/// Textures are disposed only on the Dispose path, not from the finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				foreach (Texture texture in Textures)
				{
					texture.Dispose();
				}
			}

			disposed = true;
			base.Dispose(disposing);
		}
		#endregion Methods
	}

    public class TextureGifInstance : GifInstance
    {
        TextureGif tg;

	    #region Properties
	    /// <summary>
	    /// FrameIndex comes from the base instance and indexes the per-frame texture list.
	    /// </summary>
	    public Texture Texture => tg.Textures[FrameIndex];
	    #endregion Properties

	    #region Methods
	    public TextureGifInstance(TextureGif gif, Func<TimeSpan> time = null)
			: base(gif, time)
		{
			this.tg = gif;
		}

		public static implicit operator Texture(TextureGifInstance gif)
		{
			return gif.Texture;
		}
		#endregion Methods
	}
}
