/*
 * Tells handlers which creature name changed and whether highlighting is now on for it; both
 * values are fixed at construction and read-only afterwards.
 */
using System;

namespace ACPlus
{
    public class HighlightedCreatureEventArgs : EventArgs
    {
        private string _name;
        private bool _enabled;

        internal HighlightedCreatureEventArgs(string name, bool enabled)
        {
            _name = name;
            _enabled = enabled;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
        }
    }
}
