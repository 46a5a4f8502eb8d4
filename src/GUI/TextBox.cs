/*
 * A single-line editable text box: a Label whose text is edited at a caret through HUD key events.
 * A left click focuses it and puts the caret at the end, and Enter unfocuses it. Char events
 * insert printable characters, and KeyDown handles Backspace, Delete and the arrow keys. Draw
 * inserts "|" at the caret while the box is focused.
 */
using System;
using Decal.Adapter.Wrappers;
using System.Drawing;

namespace ACPlus.GUI
{
    public class TextBox : Label
    {
        public event EventHandler TextChanged;

        /// <summary>
        /// Caret index into Text, kept by the key handlers between 0 and Text.Length.
        /// </summary>
        int _caretPos;
        /// <summary>
        /// Local flag that makes repeated Focus or Unfocus calls do nothing.
        /// </summary>
        bool focussed = false;

        public TextBox(string name, int left, int top, int right, int bottom, string font, int size, Color color, string text)
            : this(name, left, top, right, bottom, font, size, color, text, Decal.Adapter.Wrappers.WriteTextFormats.None)
        { }
        
        public TextBox(string name, int left, int top, int right, int bottom, string font, int size, Color color, string text, WriteTextFormats format)
            : base(name, left, top, right, bottom, font, size, color, text, format)
        {
            this.HudKeyEvent += new EventHandler<HudKeyEventArgs>(TextBox_HudKeyEvent);
            this.HudMouseEvent += new EventHandler<HudMouseEventArgs>(TextBox_HudMouseEvent);
        }

        public override void Focus()
        {
            if (focussed) return;
            base.Focus();
            focussed = true;
            // Focusing puts the caret after the last character.
            CaretPos = Text.Length;
            Invalid = true;
        }

        internal override void Unfocus()
        {
            if (!focussed) return;
            base.Unfocus();
            focussed = false;
            Invalid = true;
        }

        void TextBox_HudKeyEvent(object sender, HudKeyEventArgs e)
        {
            // Going off screen unfocuses the box, but the key below is still processed.
            if (!OnScreen) Unfocus();
            bool raiseTextChanged = true;

            if (e.Type == HudKeyEventType.Char)
            {
                // Control characters are skipped here; keys such as Backspace are handled in the
                // KeyDown branch.
                if (!Char.IsControl((char)e.Key))
                {
                    // Example: with Text "ab", the caret at 1 and the key 'x', Text becomes "axb"
                    // and the caret moves to 2.
                    Text = Text.Substring(0, _caretPos) + (char)e.Key + Text.Substring(_caretPos);
                    CaretPos += 1;
                }
                else raiseTextChanged = false;
            }
            else if (e.Type == HudKeyEventType.KeyDown)
            {
                switch ((Key)e.Key)
                { 
                    case Key.Backspace:
                        if (_caretPos <= 0) break;
                        // Example: with "abc" and the caret at 2, Text becomes "ac" and the caret
                        // moves to 1.
                        Text = Text.Substring(0, _caretPos - 1) + Text.Substring(_caretPos);
                        CaretPos -= 1;
                        break;
                    
                    case Key.Left:
                        if (_caretPos <= 0) break;
                        CaretPos -= 1;
                        break;

                    case Key.Right:
                        if (_caretPos >= Text.Length) break;
                        CaretPos += 1;
                        break;

                    case Key.Delete:
                        if (_caretPos >= Text.Length) break;
                        // Removes the character after the caret; the caret stays where it is.
                        Text = Text.Substring(0, _caretPos) + Text.Substring(_caretPos + 1);
                        break;

                    case Key.Enter:
                        Unfocus();
                        break;
                    
                    // Any other key leaves raiseTextChanged true, so TextChanged is raised and the
                    // event eaten, as it is for arrows and Enter.
                    default:
                        break;
                }
            }
            else raiseTextChanged = false;

            if (raiseTextChanged && TextChanged != null) TextChanged(this, EventArgs.Empty);

            // The event is eaten only when handled, so skipped control characters and other event
            // types pass on.
            e.Eat = raiseTextChanged;
        }

        void TextBox_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type == HudMouseEventType.LeftButtonDown)
            {
                Focus();
            }
        }

        public int CaretPos
        {
            get { return _caretPos; }
            private set
            {
                // The box is redrawn only when the caret actually moves.
                if (_caretPos == value) return;

                _caretPos = value;

                Invalid = true;
            }
        }

        internal override void Draw(Decal.Adapter.Wrappers.Hud hud, Rectangle toDrawIn, Point origin)
        {
            base.Draw();
            hud.BeginText(Font, Size);
            try
            {
                Rectangle rect = toDrawIn;
                rect.Intersect(hud.Constraint);
                // Example: "ab" with the caret at 1 while focused is drawn as "a|b".
                hud.WriteText(Text.Substring(0, _caretPos) + (focussed ? "|" : "") + Text.Substring(_caretPos), Color, Format, rect);
            }
            catch { }
            // Runs even if WriteText threw, because the empty catch swallows it.
            hud.EndText();
        }
    }
}
