/*
 * Draws a sub-texture inside the widget's bounds according to an ImageFit mode. Layout can adopt
 * the texture's size, and rendering computes a target rectangle per mode and draws it in its own
 * sprite batch.
 */
using System;
using Brivizo.Gui.Documentation;

namespace Brivizo.Gui
{
    public enum ImageFit { Auto, None, Fit, Fill, Stretch }

    [WidgetAttribute]
    public class Image : Widget
    {
        private SubTexture texture;
        private string file;

        public Image(IWidget parent) : base(parent)
        { }

        public override void LayoutSelf(IGuiContext context)
        {
            base.LayoutSelf(context);
            // Auto only fills dimensions that are still zero. With a 64x32 texture and Height
            // already 50, Width becomes 64 and Height stays 50.
            if(texture != null && Fit.Value == ImageFit.Auto)
            {
                if(Width == 0)
                    Width = texture.Width;
                if(Height == 0)
                    Height = texture.Height;
            }
        }

        public override void RenderSelf(IGuiContext context)
        {
            base.RenderSelf(context);
            // Nothing is drawn until the base texture has loaded.
            if(texture != null && texture.BaseTexture.Loaded)
            {
                RectangleF renderTarget;
                switch (Fit.Value)
                {
                    // Auto has no case of its own and draws like None, at the texture's natural
                    // size from DrawPos.
                    default:
                    case ImageFit.None:
                        renderTarget = new RectangleF(DrawPos, new SizeF(texture.Width, texture.Height));
                        break;
                    case ImageFit.Stretch:
                        renderTarget = DrawBounds;
                        break;
                    case ImageFit.Fit:
                        {
                            // Scales to the width, then to the height if that overflows, and
                            // centres the result. For a 100x100 texture in a 200x100 box, scale 2
                            // gives height 200, so scale becomes 1, size 100x100 and x offset 50.
                            double scale = Width / texture.Width;
                            if(scale * texture.Height > Height)
                                scale = Height / texture.Height;
                            var size = new SizeF(scale * texture.Width, scale * texture.Height);
                            renderTarget = new RectangleF(new PointF(DrawX + System.Math.Floor(Width - size.Width) / 2, DrawY + System.Math.Floor(Height - size.Height) / 2), size);
                        }
                        break;
                    case ImageFit.Fill:
                        {
                            // Covers the whole box, so one axis overflows with a negative offset.
                            // The same 100x100 texture in 200x100 keeps scale 2, giving size
                            // 200x200 and y offset -50. The floor is taken before halving, so an
                            // odd gap gives a half-unit offset.
                            double scale = Width / texture.Width;
                            if(scale * texture.Height < Height)
                                scale = Height / texture.Height;
                            var size = new SizeF(scale * texture.Width, scale * texture.Height);
                            renderTarget = new RectangleF(new PointF(DrawX + System.Math.Floor(Width - size.Width) / 2, DrawY + System.Math.Floor(Height - size.Height) / 2), size);
                        }
                        break;
                }

                Manager.Batch.Begin(BatchSortMode.None, TextureFilter.Linear, TextureWrap.Repeat, null);
                Manager.Batch.Draw(texture, renderTarget, Color, SpriteEffects.None, 0);
                Manager.Batch.End();
            }
        }
        
        [GenerateDocs]
        public SubTexture Texture
        {
            get => this.texture;
            set {
                this.texture = value;
            }
        }

        [GenerateDocs]
        public string File
        {
            get => this.file;
            set {
                if(this.file != value)
                {
                    this.file = value;
                    // The texture is reloaded only when the path changes.
                    this.Texture = (SubTexture)Content.LoadTexture(value, true, false, true);
                }
            }
        }

        [GenerateDocs]
        public ImplicitEnum<ImageFit> Fit
        {
            get; set;
        }
    }
}
