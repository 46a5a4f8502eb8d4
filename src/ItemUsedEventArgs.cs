/*
 * Carries the item that was used and the object it was used on; both are set once by the internal
 * constructor and read-only outside.
 */
using System;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    public class ItemUsedEventArgs : EventArgs
    {
        internal ItemUsedEventArgs(WorldObject used, WorldObject on)
        {
            Used = used;
            UsedOn = on;
        }

        public WorldObject Used { get; private set; }
        public WorldObject UsedOn { get; private set; }
    }
}
