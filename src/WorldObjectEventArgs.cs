/*
 * Carries a single WorldObject to event handlers; it is set by the internal constructor and
 * exposed read-only as Object.
 */
using System;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    public class WorldObjectEventArgs : EventArgs
    {
        WorldObject _obj;

        internal WorldObjectEventArgs(WorldObject obj)
        {
            _obj = obj;
        }

        public WorldObject Object
        {
            get
            {
                return _obj;
            }
        }
    }
}
