/*
 * Builds a clickable HUD button from nine image pieces and a centered text label. Pressing the
 * left mouse button swaps every piece to a second image, starts a drag and raises Clicked; the end
 * of the drag restores the first image. Text reads and writes the label.
 */
using System;
using System.Drawing;
using Decal.Adapter.Wrappers;

namespace ACPlus.GUI
{
    internal class Button : Container
    {
        public event EventHandler Clicked;

        private Picture[] picImage = new Picture[9];
        private Label txtButton;

        public Button(string name, int left, int top, int right, int bottom, string font, string text)
            : base(name, left, top, right, bottom)
        {
            // Sub Pics
            picImage[0] = Add(new Picture("picTL", 0, 0, 4, 4, 0x4c4c, new Rectangle(0, 0, 4, 4)));
            picImage[1] = Add(new Picture("picT", 4, 0, -4, 4, 0x4c4c, new Rectangle(4, 0, 56, 4)));
            picImage[2] = Add(new Picture("picTR", -4, 0, 0, 4, 0x4c4c, new Rectangle(60, 0, 4, 4)));
            picImage[3] = Add(new Picture("picL", 0, 4, 4, -4, 0x4c4c, new Rectangle(0, 4, 4, 14)));
            picImage[4] = Add(new Picture("picMid", 4, 4, -4, -4, 0x4c4c, new Rectangle(4, 4, 56, 14)));
            picImage[5] = Add(new Picture("picR", -4, 4, 0, -4, 0x4c4c, new Rectangle(60, 4, 4, 14)));
            picImage[6] = Add(new Picture("picBL", 0, -4, 4, 0, 0x4c4c, new Rectangle(0, 18, 4, 4)));
            picImage[7] = Add(new Picture("picB", 4, -4, -4, 0, 0x4c4c, new Rectangle(4, 18, 56, 4)));
            picImage[8] = Add(new Picture("picBR", -4, -4, 0, 0, 0x4c4c, new Rectangle(60, 18, 4, 4)));

            // Text
            txtButton = Add(new Label("txtButton", 3, 3, -3, -3, font, bottom - top - 6, Color.White, text, WriteTextFormats.Center));

            // Handlers
            HudMouseEvent += new EventHandler<HudMouseEventArgs>(Button_HudMouseEvent);
            HudDragEnd += new EventHandler<HudMouseDragEventArgs>(Button_HudDragEnd);
        }

        void Button_HudDragEnd(object sender, HudMouseDragEventArgs e)
        {
            for (int i = 0; i < 9; i++)
            {
                picImage[i].Image = 0x4c4c;
            }
        }

        void Button_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            // Click
            if (e.Type == HudMouseEventType.LeftButtonDown)
            {
                for (int i = 0; i < 9; i++)
                {
                    picImage[i].Image = 0x4c4e;
                }

                // The drag ties this press to the HudDragEnd handler, where all nine pieces go
                // back to image 0x4c4c.
                StartDrag();

                if (Clicked != null)
                {
                    Clicked(this, EventArgs.Empty);
                    // The mouse event is eaten only when some handler is subscribed to Clicked.
                    e.Eat = true;
                }
            }
        }

        public string Text
        {
            get { return txtButton.Text; }
            set { txtButton.Text = value; }
        }
    }
}
