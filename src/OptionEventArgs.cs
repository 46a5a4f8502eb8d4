/*
 * Carries the option reported by a group or list's Added or Removed event; the option cannot be
 * changed later.
 */
using System;

namespace ACPlus
{
    public sealed class OptionEventArgs : EventArgs
    {
        private Option _option;

        internal OptionEventArgs(Option option)
        {
            _option = option;
        }

        public Option Option
        {
            get
            {
                return _option;
            }
        }
    }
}
