/*
 * Carries one Corpse to handlers of corpse events; it is set by the internal constructor and
 * exposed read-only.
 */
using System;

namespace ACPlus
{
    public class CorpseEventArgs : EventArgs
    {
        private Corpse _corpse; 

        internal CorpseEventArgs(Corpse corpse)
        {
            _corpse = corpse;
        }

        public Corpse Corpse
        {
            get
            {
                return _corpse;
            }
        }
    }
}
