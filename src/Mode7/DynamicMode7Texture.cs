/*
 * Holds a Mode7 texture whose pixels come from a render target that can be redrawn while it is in
 * use. The base class gets a SubTexture wrapping the target, and this class keeps the raw target
 * so it can hand it out and dispose it. Update passes the Mode7 instance to any OnUpdate
 * subscribers, who are expected to draw into RenderTarget.
 */
using System;
using Brivizo.Utility;

namespace Brivizo.Mode7
{
	public class DynamicMode7Texture : Mode7Texture, IDisposable
	{
		#region Members

		private RenderTarget renderTarget;

		public event DynamicMode7TextureUpdateHandler OnUpdate;

		#endregion

		#region Methods

		public DynamicMode7Texture(RenderTarget texture, float zOrder, bool repeats = false)
			: this(texture, zOrder, Vector2.Zero, repeats) { }

		public DynamicMode7Texture(RenderTarget texture, float zOrder, Vector2 offset, bool repeats = false)
			: base(new SubTexture(texture), zOrder, offset, repeats)
		{
			// Kept separately because the base only receives the SubTexture wrapper; this instance
			// takes ownership, so disposing it also disposes a target the caller passed in.
			renderTarget = texture;
		}

		public DynamicMode7Texture(int width, int height, bool mipmapped, float zOrder, bool repeats = false)
			: this(width, height, mipmapped, zOrder, Vector2.Zero, repeats) { }

		public DynamicMode7Texture(int width, int height, bool mipmapped, float zOrder, Vector2 offset, bool repeats = false)
			: this(new RenderTarget(width, height, mipmapped), zOrder, offset, repeats) { }

		public virtual void Update(Mode7 mode7)
		{
			// With no subscribers Update does nothing, so the texture keeps whatever was last
			// drawn.
			if (OnUpdate != null)
				OnUpdate(mode7);
		}

		#region IDisposable implementation

		// Flag: Has Dispose already been called?
		bool disposed = false;

		// Public implementation of Dispose pattern callable by consumers.
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// Protected implementation of Dispose pattern.
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;

			// Only an explicit Dispose frees the render target; the finalizer path (disposing
			// false) skips it because another finalizer may already have reclaimed it.
			if (disposing)
			{
				// Free any other managed objects here.
				if (renderTarget != null)
					try { renderTarget.Dispose(); }
					catch { } // Not much we can do about this
			}

			disposed = true;
		}

		~DynamicMode7Texture() {
			Dispose(false);
		}

		#endregion

		#endregion

		#region Properties

		public RenderTarget RenderTarget => renderTarget;

		#endregion
	}
}
