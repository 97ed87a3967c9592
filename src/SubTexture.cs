using System;
using System.Runtime.CompilerServices;
using Brivizo.Gui.Documentation;

namespace Brivizo {
    /// <summary>
    /// A sub-texture is a <see cref="Brivizo.Texture"/> with a rectangle applied to it, making it useful for textures containing atlases.
    /// </summary>
    [GuiSupport]
    public class SubTexture {
        /// <summary>
        /// Is overwritten when the <see cref="SubTexture"/> is disposed.
        /// </summary>
        [PreserveName]
        private Texture baseTex;

        /// <summary>
        /// The portion of the base texture that this texture should use. A sub-texture without a specified source should use the full texture.
        /// </summary>
        public Rectangle Source;

        /// <summary>
        /// Without a specified source, this sub-texture will use the full texture.
        /// </summary>
        public SubTexture(Texture texture) {
            baseTex = texture;
            Source = new Rectangle(0, 0, texture.Width, texture.Height);

            if (!texture.Loaded) {
                // If the texture is not loaded yet then the texture width and height will be 0
                // To fix this we need to wait for it load and then set our source data
                texture.OnLoad += (IAsset asset) => {
                    // baseTex is read when the event fires, not when the handler is attached.
                    if (baseTex == texture)
                        Source = new Rectangle(0, 0, baseTex.Width, baseTex.Height);
                };
            }
        }

        [Obsolete("Use Rectangle, not RectangleF")]
        public SubTexture(Texture texture, RectangleF source)
            : this(texture, (Rectangle) source) {
        }
        [Obsolete("Use Rectangle, not RectangleF")]
        public SubTexture(SubTexture texture, RectangleF source)
            : this(texture, (Rectangle) source) {
        }

        /// <summary>
        /// Source is used as given, with no check against the texture bounds.
        /// </summary>
        public SubTexture(Texture texture, Rectangle source) {
            baseTex = texture;
            Source = source;
        }
        /// <summary>
        /// source is relative to the parent's Source, and both share one base texture. Example: a
        /// parent at (64, 32) with source (8, 8, 16, 16) gives (72, 40, 16, 16).
        /// </summary>
        public SubTexture(SubTexture texture, Rectangle source) {
            baseTex = texture.baseTex;
            Source = new Rectangle(texture.Source.Left + source.Left, texture.Source.Top + source.Top, source.Width, source.Height);
        }

        public void Replace(Texture texture, Rectangle source) {
            baseTex = texture;
            Source = source;
        }

        /// <summary>
        /// Uses the same offset rule as the SubTexture constructor.
        /// </summary>
        public void Replace(SubTexture texture, Rectangle source) {
            baseTex = texture.baseTex;
            Source = new Rectangle(texture.Source.Left + source.Left, texture.Source.Top + source.Top, source.Width, source.Height);
        }

        /// <summary>
        /// Gets a copy of the raw texture data for a section of the bound texture.
        /// </summary>
        /// <param name="rect">Area to be retrieved. Defaults to entire texture.</param>
        public CanvasPixelData GetPixelData(Rectangle? rect) {
            // A null rect reads the whole Source. Otherwise rect is relative to Source and is not
            // clipped to it.
            if (rect == null) {
                rect = Source;
            } else {
                Rectangle rect2 = rect.Value;
                rect = new Rectangle(rect2.Left + Source.Left, rect2.Top + Source.Top, rect2.Width, rect2.Height);
            }

            return BaseTexture.GetPixelData(rect.Value);
        }

        /// <summary>
        /// Wraps the whole texture, including the deferred size update for unloaded textures.
        /// </summary>
        public static implicit operator SubTexture(Texture texture) => new SubTexture(texture);

        public double Width {
            [InlineCode("{this}.source.size.width")]
            get {
                return Source.Width;
            }
        }
        public double Height {
            [InlineCode("{this}.source.size.height")]
            get {
                return Source.Height;
            }
        }

        public Texture BaseTexture {
            [InlineCode("{this}.baseTex")]
            get {
                return baseTex;
            }
        }

        /// <summary>
        /// This is false without a base texture and otherwise follows the base texture.
        /// </summary>
        public bool Ready {
            get {
                if (baseTex == null)
                    return false;

                return baseTex.Ready;
            }
        }

        public bool Loaded {
            get {
                if (baseTex == null)
                    return false;

                return baseTex.Loaded;
            }
        }
    }
}
