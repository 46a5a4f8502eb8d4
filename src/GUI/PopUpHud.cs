/*
 * A HUD that hides itself three seconds after it is shown unless the mouse is used on it. Showing
 * it starts a timer, each HudMouseEvent restarts the countdown, and a tick sets Visible to false.
 */
using System;
using System.Windows.Forms;

namespace ACPlus.GUI
{
    public class PopUpHud : Base
    {
        private Timer timeOut;

        public PopUpHud(string name, int left, int top, int right, int bottom, bool in3dWindow)
            : base(name, left, top, right, bottom, in3dWindow)
        {
            timeOut = new Timer();
            timeOut.Interval = 3 * 1000;

            HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnHudMouseEvent);
            VisibleChanged += new EventHandler(PopUpHud_VisibleChanged);
        }

        void PopUpHud_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                timeOut.Start();
                // The tick handler is attached only while the HUD is visible, and is detached on
                // hide and on the first tick. Removing a handler that is not attached does
                // nothing.
                timeOut.Tick += new EventHandler(OnTick);
            }
            else
            {
                timeOut.Stop();
                timeOut.Tick -= new EventHandler(OnTick);
            }
        }

        void OnTick(object sender, EventArgs e)
        {
            timeOut.Tick -= new EventHandler(OnTick);
            Visible = false;
        }

        void OnHudMouseEvent(object sender, HudMouseEventArgs e)
        {
            timeOut.Stop();
            timeOut.Start();
        }

    }
}
