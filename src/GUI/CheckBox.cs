/*
 * A check-box control: a picture showing one of two image IDs, with an optional text label to its
 * right. Its state can be bound to an OptionSetItem or an Option<bool>. Setting Checked writes the
 * option, and the option's Changed event feeds back into Checked. An unbound box raises its own
 * Changed instead. A left click toggles the box or, inside a RadioGroup, checks it and unchecks
 * the rest of the group.
 */
using System;
using System.Collections.Generic;
using Decal.Adapter.Wrappers;
using System.Drawing;
using Decal.Adapter;

namespace ACPlus.GUI
{
    public class CheckBox : Container
    {
        public event EventHandler Changed;

        bool check;
        /// <summary>
        /// Holds either an OptionSetItem or an Option&lt;bool&gt;; the Checked setter casts to one
        /// of these two.
        /// </summary>
        Option _option;
        RadioGroup _group;
        Label hudText;
        Picture hudImage;

        internal CheckBox(string name, int left, int top, int right, int bottom, string font, int size, Color color, string text)
            : base(name, left, top, right, bottom)
        {
            // The label is always created, but it is only added while there is text; the left
            // offset of 19 leaves room for the 17-wide image.
            hudText = new Label("lblText", 19, 0, 0, 0, font, size, color, text);
            if (text.Length > 0)
            {
                Add<Label>(hudText);
                // With text, the image stops at x 17 beside the label; without text its right edge
                // is 0, as in the Text setter below.
                hudImage = Add<Picture>(new Picture("imgCheck", 0, 0, 17, 0, 6431));
            }
            else
            {
                hudImage = Add<Picture>(new Picture("imgCheck", 0, 0, 0, 0, 6431));
            }
        }

        internal CheckBox(string name, int left, int top, int right, int bottom, string font, int size, Color color, string text, OptionSetItem option)
            : this(name, left, top, right, bottom, font, size, color, text)
        {
            _option = option;
            _option.Changed += new EventHandler(OnOptionChanged);
            // Checked is false here, so a false option changes nothing. For true, check is set
            // before the option is written, so the option's Changed feedback hits the early
            // return.
            Checked = option.Value;
        }

        internal CheckBox(string name, int left, int top, int right, int bottom, string font, int size, Color color, string text, Option<bool> option)
            : this(name, left, top, right, bottom, font, size, color, text)
        {
            _option = option;
            _option.Changed += new EventHandler(OnOptionChanged);
            Checked = option.Value;
        }

        void OnOptionChanged(object sender, EventArgs e)
        {
            // Either bound type may be the sender, so both casts are tried.
            OptionSetItem optItem = sender as OptionSetItem;
            if (optItem != null)
            {
                Checked = optItem.Value;
            }

            Option<bool> opt = sender as Option<bool>;
            if(opt != null) Checked = opt.Value;
        }

        public string Font
        {
            get { return hudText.Font; }
            set { hudText.Font = value; }
        }

        public int Size
        {
            get { return hudText.Size; }
            set { hudText.Size = value; }
        }

        public Color Color
        {
            get { return hudText.Color; }
            set { hudText.Color = value; }
        }

        public string Text
        {
            get { return hudText.Text; }
            set
            {
                if (hudText.Text.Equals(value)) return;

                // Three cases: text appearing adds the label and narrows the image, text vanishing
                // removes it and widens the image, and any other change only redraws.
                if(value.Length > 0 && hudText.Text.Length == 0)
                {
                    hudText.Text = value;
                    Add<Label>(hudText);
                    hudImage.Right = 17;
                }
                else if(value.Length == 0 && hudText.Text.Length > 0)
                {
                    hudText.Text = value;
                    Remove(hudText);
                    hudImage.Right = 0;
                }
                else{
                    hudText.Text = value;
                    Invalid = true;
                }
            }
        }

        public bool Checked
        {
            get { return check; }
            set
            {
                // This early return also ends the loop of option write, option Changed and
                // Checked.
                if (check == value) return;
                check = value;
                // A bound box does not raise its own Changed; listeners should watch the option
                // instead.
                if (_option != null)
                {
                    if (_option is OptionSetItem) (_option as OptionSetItem).Value = value;
                    else (_option as Option<bool>).Value = value;
                }
                else if (Changed != null)
                    Changed(this, EventArgs.Empty);

                // The image is updated whether or not an option is bound.
                hudImage.Image = check ? 6426 : 6431;
                Invalid = true;
            }
        }

        public RadioGroup Group
        {
            get { return _group; }
            set { _group = value; }
        }

        internal override void OnMouseEvent(int x, int y, WindowMessageEventArgs e)
        {
            // Only left-button-down is handled, and it is eaten so it goes no further.
            if (e.Msg != (int)HudMouseEventType.LeftButtonDown) return;
            e.Eat = true;
            if (Group == null)
            {
                Checked = !check;
                return;
            }

            // Each member is set to whether it is this box, so clicking the checked one keeps it
            // checked and one box always ends up checked.
            foreach (CheckBox c in Group.List)
            {
                c.Checked = c == this;
            }
        }
    }
}
