/*
 * A HUD text element drawn with a given font, size, colour and format. Its text is either a fixed
 * string or an Option<string>. When bound, reads and writes go through the option, and the
 * option's Changed event marks the label for redraw. Draw clips the text to the HUD's constraint
 * before writing it.
 */
using System;
using Decal.Adapter.Wrappers;
using System.Drawing;

namespace ACPlus.GUI
{
    public class Label : Element
    {
        string font;
        int size;
        Color color;
        string text;
        WriteTextFormats format;
        /// <summary>
        /// Null means the plain text field is the source; when set, the text field is ignored.
        /// </summary>
        Option<string> option;

        /// <summary>
        /// Sets only the styling; the public constructors choose between the text and the option
        /// source.
        /// </summary>
        private Label(string name, int left, int top, int right, int bottom, string font, int size, Color color) : base(name, left, top, right, bottom)
        {
            this.font = font;
            this.size = size;
            this.color = color;
        }

        public Label(string name, int left, int top, int right, int bottom, string font, int size, Color color, string text) : this(name, left, top, right, bottom, font, size, color, text, WriteTextFormats.None) { }
        public Label(string name, int left, int top, int right, int bottom, string font, int size, Color color, string text, WriteTextFormats format)
            : this(name, left, top, right, bottom, font, size, color)
        {
            this.text = text;
            this.format = format;
        }

        public Label(string name, int left, int top, int right, int bottom, string font, int size, Color color, Option<string> option) : this(name, left, top, right, bottom, font, size, color, option, WriteTextFormats.None) { }
        public Label(string name, int left, int top, int right, int bottom, string font, int size, Color color, Option<string> option, WriteTextFormats format)
            : this(name, left, top, right, bottom, font, size, color)
        {
            this.option = option;
            this.format = format;
            // Subscribed for the label's lifetime; this class never unsubscribes.
            option.Changed += new EventHandler(option_Changed);
        }

        void option_Changed(object sender, EventArgs e)
        {
            Invalid = true;
        }

        public string Font
        {
            get { return font; }
            // Unlike Text, the Font, Size and Color setters do not mark the label invalid.
            set{ font = value; }
        }

        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        public Color Color
        {
            get { return color; }
            set{ color = value; }
        }

        public string Text
        {
            get
            {
                if (option == null) return text;
                return option.Value;
            }
            set
            {
                if (option == null)
                {
                    // String.Compare gives 0 for equal strings and also when both are null, so an
                    // unchanged value causes no redraw.
                    if (String.Compare(text, value) == 0) return;
                    text = value;

                    Invalid = true;
                    return;
                }
                // In the bound case the redraw comes from option_Changed when the option raises
                // Changed.
                option.Value = value;
            }
        }

        public WriteTextFormats Format
        {
            get { return format; }
        }

        internal override void Draw(Decal.Adapter.Wrappers.Hud hud, Rectangle toDrawIn, Point origin)
        {
            base.Draw();
            hud.BeginText(font, size);
            try
            {
                Rectangle rect = toDrawIn;
                // Intersect keeps only the part the HUD allows, and gives an empty rectangle if
                // the two do not overlap.
                rect.Intersect(hud.Constraint);
                hud.WriteText(option == null ? text : option.Value, color, format, rect);
            }
            catch { }
            // Runs even if WriteText threw, because the empty catch above swallows any exception
            // from the try.
            hud.EndText();
        }
    }
}
