/*
 * Describes a HUD mouse event by type and position, built from a window message, from coordinates
 * plus a type, or from a type alone. Only the first constructor keeps the message, so only those
 * events can be eaten.
 */
using System;

namespace ACPlus
{
    public class HudMouseEventArgs : EventArgs
    {
        private HudMouseEventType type;
        private Decal.Adapter.WindowMessageEventArgs e;
        private int x, y;

        internal HudMouseEventArgs(int x, int y, Decal.Adapter.WindowMessageEventArgs e)
        {
            this.x = x;
            this.y = y;
            this.e = e;
            // The message id is cast straight to the event type, so HudMouseEventType values must
            // equal the window message ids.
            type = (HudMouseEventType)e.Msg;
        }

        /// <summary>
        /// No window message is kept here either, so Eat reads false and setting it does nothing.
        /// </summary>
        internal HudMouseEventArgs(int x, int y, HudMouseEventType type)
        {
            this.x = x;
            this.y = y;
            this.type = type;
        }

        /// <summary>
        /// For events with no position X and Y are -1, and with no window message attached, setting
        /// Eat does nothing and Eat reads false.
        /// </summary>
        internal HudMouseEventArgs(HudMouseEventType type)
        {
            this.x = -1;
            this.y = -1;
            this.type = type;
        }

        public HudMouseEventType Type
        {
            get { return type; }
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }

        public bool Eat
        {
            get { return e != null && e.Eat; }
            set
            {
                if (e != null)
                    e.Eat = value;
            }
        }
    }
}
