/*
 * Wraps the GUI Element an event concerns so handlers can read it; unlike most sibling argument
 * types, its constructor is public.
 */
using System;
using ACPlus.GUI;

namespace ACPlus
{
    public class HudControlEventArgs : EventArgs
    {
        private Element _control;

        public HudControlEventArgs(Element control)
        {
            _control = control;
        }

        public Element Control
        {
            get
            {
                return _control;
            }
        }
    }
}
