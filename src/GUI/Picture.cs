/*
 * Draws one portal image for a GUI element, either tiled over its drawing rectangle or as one
 * source rectangle clipped to the HUD's constraint. An image of zero draws nothing, and the stored
 * number gets 0x06000000 added only at draw time. Only the Image setter sets Invalid, and only
 * when the value actually changes.
 */
using System.Drawing;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus.GUI
{
    public class Picture : Element
    {
        private int portalImage;
        private bool tiled;
        /// <summary>
        /// Source rectangle within the image; Rectangle.Empty, the default, means start at (0,0)
        /// and use the element's own size.
        /// </summary>
        private Rectangle imageArea;

        internal Picture(string name, int left, int top, int right,
            int bottom, int image)
            : base(name, left, top, right, bottom)
        {
            this.portalImage = image;
        }

        internal Picture(string name, int left, int top, int right,
            int bottom, int image, bool tiled)
            : this(name, left, top, right, bottom, image)
        {
            this.tiled = tiled;
            this.imageArea = Rectangle.Empty;
        }

        internal Picture(string name, int left, int top, int right,
            int bottom, int image, Rectangle imageArea)
            : this(name, left, top, right, bottom, image)
        {
            this.imageArea = imageArea;
        }

        internal override void Draw(Hud hud, Rectangle toDrawIn, Point origin)
        {
            base.Draw();

            if (this.portalImage == 0)
                return;

            // Tiling covers all of toDrawIn and ignores imageArea and the HUD constraint.
            if (this.tiled)
            { hud.TilePortalImage(0x06000000 + this.portalImage, toDrawIn); return; }

            Rectangle sourceRect;
            if (this.imageArea.IsEmpty)
                sourceRect = new Rectangle(new Point(0, 0), this.Position.Size);
            else sourceRect = this.imageArea;

            // Rectangle is a struct, so clipping this copy leaves toDrawIn untouched; if there is
            // no overlap, Intersect leaves an empty rectangle.
            Rectangle drawBounds = toDrawIn;
            drawBounds.Intersect(hud.Constraint);
            hud.DrawPortalImage(0x06000000 + this.portalImage, sourceRect, drawBounds);
        }

        public bool Tiled { get { return this.tiled; } set { this.tiled = value; } }
        public int Image
        {
            get { return this.portalImage; }
            set
            {
                if (this.portalImage == value)
                    return;
                this.portalImage = value;
                this.Invalid = true;
            }
        }

        public Rectangle ImageArea
        {
            get { return this.imageArea; }
            set { this.imageArea = value; }
        }
    }
}
