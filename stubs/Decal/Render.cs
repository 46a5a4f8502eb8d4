// Stand-in for the Decal framework's drawing services: huds (drawn into System.Drawing bitmaps) and 3-D object markers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Decal.Adapter.Wrappers
{
    public class RenderService
    {
        private readonly List<Hud> huds = new List<Hud>();

        internal RenderService()
        {
        }

        public Hud CreateHud(Rectangle region)
        {
            Hud hud = new Hud(region);
            huds.Add(hud);
            return hud;
        }

        public void RemoveHud(Hud hud)
        {
            huds.Remove(hud);
        }

        internal void Clear()
        {
            huds.Clear();
        }

        /// <summary>Every enabled hud, in creation order, drawn at its region with its alpha onto a bitmap of the given size.</summary>
        internal Bitmap Compose(Size size)
        {
            Bitmap result = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.Clear(Color.Transparent);
                foreach (Hud hud in huds)
                {
                    if (!hud.Enabled || hud.Alpha <= 0 || hud.Image == null)
                        continue;
                    Rectangle place = new Rectangle(hud.Region.Location, hud.Image.Size);
                    if (hud.Alpha >= 255)
                    {
                        g.DrawImage(hud.Image, place);
                        continue;
                    }
                    using (ImageAttributes attributes = new ImageAttributes())
                    {
                        ColorMatrix matrix = new ColorMatrix();
                        matrix.Matrix33 = hud.Alpha / 255f;
                        attributes.SetColorMatrix(matrix);
                        g.DrawImage(hud.Image, place, 0, 0, place.Width, place.Height, GraphicsUnit.Pixel, attributes);
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// A drawing surface on the game window: a bitmap the size of its Region, composed onto the window while Enabled.
    /// Game (portal) images have no art here and draw as plain grey boxes.
    /// </summary>
    public class Hud
    {
        private static readonly Color PortalImageColor = Color.Gray;
        private Rectangle region;
        private Font font;

        internal Hud(Rectangle region)
        {
            this.region = region;
            Image = NewSurface(region.Size);
            Alpha = 255;
        }

        /// <summary>Where the hud sits on the window. A new size gives a new, empty surface.</summary>
        public Rectangle Region
        {
            get { return region; }
            set
            {
                if (value.Size != region.Size && Image != null)
                {
                    Image.Dispose();
                    Image = NewSurface(value.Size);
                }
                region = value;
            }
        }

        /// <summary>The drawable area, in hud coordinates.</summary>
        public Rectangle Constraint
        {
            get { return new Rectangle(0, 0, region.Width, region.Height); }
        }

        public bool Enabled { get; set; }

        /// <summary>0 (invisible) to 255 (opaque).</summary>
        public int Alpha { get; set; }

        /// <summary>Host side: the hud's surface.</summary>
        public Bitmap Image { get; private set; }

        public void Clear()
        {
            Clear(Constraint);
        }

        public void Clear(Rectangle area)
        {
            Fill(area, Color.Transparent);
        }

        public void BeginRender()
        {
        }

        public void EndRender()
        {
        }

        public void BeginText(string fontName, int size)
        {
            EndText();
            font = new Font(fontName, size, GraphicsUnit.Pixel);
        }

        public void EndText()
        {
            if (font != null)
                font.Dispose();
            font = null;
        }

        /// <summary>Draws one line of text in the font of BeginText, aligned in area.</summary>
        public void WriteText(string text, Color color, WriteTextFormats format, Rectangle area)
        {
            if (area.Width <= 0 || area.Height <= 0)
                return;
            using (Graphics g = Graphics.FromImage(Image))
            using (StringFormat layout = new StringFormat(StringFormatFlags.NoWrap))
            using (SolidBrush brush = new SolidBrush(color))
            using (Font fallback = font == null ? new Font(FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel) : null)
            {
                layout.Alignment = (format & WriteTextFormats.HorizontalCenter) != 0 ? StringAlignment.Center : StringAlignment.Near;
                layout.LineAlignment = format == WriteTextFormats.Center ? StringAlignment.Center : StringAlignment.Near;
                g.DrawString(text, font ?? fallback, brush, area, layout);
            }
        }

        public void DrawPortalImage(int imageId, Rectangle destination)
        {
            Fill(destination, PortalImageColor);
        }

        public void DrawPortalImage(int imageId, Rectangle source, Rectangle destination)
        {
            Fill(destination, PortalImageColor);
        }

        public void TilePortalImage(int imageId, Rectangle destination)
        {
            Fill(destination, PortalImageColor);
        }

        public void DrawImage(Image image, Rectangle destination)
        {
            using (Graphics g = Graphics.FromImage(Image))
                g.DrawImage(image, destination);
        }

        /// <summary>Sets every pixel of area to color (no blending).</summary>
        public void Fill(Rectangle area, Color color)
        {
            using (Graphics g = Graphics.FromImage(Image))
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.FillRectangle(brush, area);
            }
        }

        /// <summary>Frees the surface; the hud cannot be drawn on after this.</summary>
        public void Dispose()
        {
            EndText();
            if (Image != null)
                Image.Dispose();
            Image = null;
        }

        private static Bitmap NewSurface(Size size)
        {
            return new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
        }
    }

    public enum WriteTextFormats
    {
        None = 0,
        HorizontalCenter = 1,
        Center = 3
    }

    public class D3DService
    {
        private readonly List<D3DObj> markers = new List<D3DObj>();

        internal D3DService()
        {
        }

        public D3DObj MarkObjectWithShape(int objectId, D3DShape shape, int color)
        {
            D3DObj marker = new D3DObj(objectId, shape, color);
            markers.Add(marker);
            return marker;
        }

        internal IList<D3DObj> Markers
        {
            get { return markers.AsReadOnly(); }
        }

        internal void Clear()
        {
            markers.Clear();
        }
    }

    /// <summary>A 3-D marker on an object; hidden until Visible is set.</summary>
    public class D3DObj
    {
        internal D3DObj(int objectId, D3DShape shape, int color)
        {
            ObjectId = objectId;
            Shape = shape;
            Color = color;
            AnchorOffsets = new float[4];
        }

        public int ObjectId { get; private set; }
        public D3DShape Shape { get; private set; }
        public int Color { get; set; }
        public float PSpin { get; set; }
        public bool Visible { get; set; }
        /// <summary>Host side: the object given to Anchor, and the four numbers given with it.</summary>
        public int AnchorId { get; private set; }
        public float[] AnchorOffsets { get; private set; }

        public void Anchor(int objectId, float a, float b, float c, float d)
        {
            AnchorId = objectId;
            AnchorOffsets = new float[] { a, b, c, d };
        }
    }

    public enum D3DShape
    {
        VerticalArrow = 1
    }
}
