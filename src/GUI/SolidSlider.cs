/*
 * Draws a horizontal bar showing an integer value within the inclusive range [start, end]. The bar
 * is filled in proportion to the value, in a colour blended from startColor toward endColor, with
 * centred text on top. The slider can be bound to an Option<int>: option changes update Value, and
 * left clicks write the clicked value back to the option. Without an option, clicks raise Changed.
 * Draw renders everything into a temporary bitmap and hands it to the hud.
 */
using System;
using Decal.Adapter.Wrappers;
using System.Drawing;

namespace ACPlus.GUI
{
    public class SolidSlider : Element
    {
        private int start, end, value;
        private Color startColor, endColor, borderColor, bgColor;
        private string text;
        private bool border;
        private Option<int> option;

        public event EventHandler Changed;

        public SolidSlider(string name, int left, int top, int right, int bottom)
            : this(name, left, top, right, bottom, 0, 100, Color.Transparent, Color.White, Color.White, Color.Transparent, "", null)
        { }

        public SolidSlider(string name, int left, int top, int right, int bottom, int start, int end,
            Color backgroundColor, Color startColor, Color endColor, Color borderColor, string text, Option<int> option)
            : base(name, left, top, right, bottom)
        {
            this.start = start;
            this.end = end;
            this.bgColor = backgroundColor;
            this.startColor = startColor;
            this.endColor = endColor;
            this.borderColor = borderColor;
            // A transparent border colour means no border. A visible border takes one pixel on
            // each side away from the fill area.
            border = !borderColor.Equals(Color.Transparent);
            this.text = text;
            this.option = option;

            if (option != null)
            {
                option.Changed += new EventHandler(OnOptionChanged);
                // Takes the option's current value through its conversion to int. Unlike the Value
                // setter, it does not check the value against start and end.
                value = option;
            }
            else
                value = start;
        }

        private void OnOptionChanged(object sender, EventArgs e)
        {
            // Rejects out-of-range option values before touching the slider, so the displayed
            // value stays within bounds.
            if (option.Value < start || option.Value > end)
                throw new ArgumentException("Option set to invalid value. Cannot update slider.");

            Value = option;
        }

        public Color StartColor
        {
            get { return startColor; }
            set { startColor = value; }
        }

        public Color EndColor
        {
            get { return endColor; }
            set { endColor = value; }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                border = !borderColor.Equals(Color.Transparent);
            }
        }

        public int Value
        {
            get { return value; }
            set
            {
                // Both bounds are inclusive. Setting Invalid marks the element for a redraw.
                if (value < start || value > end)
                    throw new ArgumentException("Value of " + text + " must be between " + start + " and " + end); 

                this.value = value;
                Invalid = true;
            }
        }

        internal override void Draw(Hud hud, Rectangle toDrawIn, Point origin)
        {
            base.Draw();

            Bitmap bmp = new Bitmap(Position.Width, Position.Height);
            // Integer arithmetic truncates. With width 100 and a border, there are 98 inner
            // pixels. With a range of 0 to 100 and a value of 25, the fill is 98 * 25 / 100 = 24
            // pixels.
            int fill = (Position.Width - (border ? 2 : 0)) * (value - start) / (end - start);
            Graphics g = Graphics.FromImage(bmp);
            if (!bgColor.Equals(Color.Transparent))
                g.Clear(bgColor);

            int totalfill = Position.Width - (border ? 2 : 0);
            g.DrawRectangle(new Pen(borderColor), 0, 0, Position.Width - 1, Position.Height - 1);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            // Perceived brightness is weighted R*2 + G*4 + B, which ranges from 0 to 1785.
            // Backgrounds at or above 896 get black text, others white. For example, white scores
            // 1785 and gets black text.
            g.DrawString(text, new Font("Arial", Position.Height - 4, FontStyle.Regular, GraphicsUnit.Pixel), new SolidBrush((bgColor.R * 2 + bgColor.G * 4 + bgColor.B) >= 896 ? Color.Black : Color.White), new RectangleF(0, 0, Position.Width, Position.Height), sf);
            // Each channel moves from startColor toward endColor by fill/totalfill. An empty bar
            // uses startColor and a full bar uses endColor.
            Color fillColor = Color.FromArgb(startColor.A + fill * (endColor.A - startColor.A) / totalfill, startColor.R + fill * (endColor.R - startColor.R) / totalfill, startColor.G + fill * (endColor.G - startColor.G) / totalfill, startColor.B + fill * (endColor.B - startColor.B) / totalfill);
            Rectangle fillRect = border ? new Rectangle(1, 1, fill, Position.Height - 2) : new Rectangle(0, 0, fill, Position.Height);
            g.FillRectangle(new SolidBrush(fillColor), fillRect);
            // Clipping to the filled area and drawing the text again lets the part of the text
            // over the fill use a colour chosen against the fill.
            g.Clip = new Region(fillRect);
            g.DrawString(text, new Font("Arial", Position.Height - 4, FontStyle.Regular, GraphicsUnit.Pixel), new SolidBrush((fillColor.R * 2 + fillColor.G * 4 + fillColor.B) >= 896 ? Color.Black : Color.White), new RectangleF(0, 0, Position.Width, Position.Height), sf);

            hud.DrawImage(bmp, toDrawIn);
            // The graphics context and bitmap are disposed only after the hud has drawn the image.
            g.Dispose();
            bmp.Dispose();
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        internal override void OnMouseEvent(int x, int y, Decal.Adapter.WindowMessageEventArgs e)
        {
            if (e.Msg == (int)HudMouseEventType.LeftButtonDown)
            {
                e.Eat = true;

                // Clicks on the border columns are eaten but do not change the value.
                if (border && (x < 1 || x >= Position.Width - 1))
                    return;

                // Maps the click position linearly onto the range. With a border and width 100, x
                // = 1 gives start and x = 98 gives start + 97 * range / 97 = end. Without a
                // border, x = 0 gives start and x = width - 1 gives end. The field is written
                // directly, bypassing the range check.
                value = start + (x - (border ? 1 : 0))* (end - start) / (Position.Width - (border ? 3 : 1));
                Invalid = true;
                if (option != null)
                    option.Value = Value;
                else if (Changed != null)
                    Changed(this, EventArgs.Empty);
            }
        }
    }
}
