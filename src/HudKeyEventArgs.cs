/*
 * Passes a HUD key event to handlers, taking the key from the window message's WParam and the
 * event type from its Msg.
 */
using System;

namespace ACPlus
{
    public class HudKeyEventArgs : EventArgs
    {
        private int _key;
        private Decal.Adapter.WindowMessageEventArgs e;

        internal HudKeyEventArgs(Decal.Adapter.WindowMessageEventArgs e)
        {
            _key = e.WParam;
            this.e = e;
        }

        public int Key
        {
            get
            {
                return _key;
            }
        }

        public bool Eat
        {
            get { return e.Eat; }
            set
            {
                // Eat writes through to the wrapped window message, so a handler that sets it
                // decides whether that message is swallowed.
                if (e != null)
                    e.Eat = value;
            }
        }

        public HudKeyEventType Type
        {
            get
            {
                return (HudKeyEventType)e.Msg;
            }
        }
    }
}
