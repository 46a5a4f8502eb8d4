/*
 * Carries the enchanted item's WorldObject and the Spell cast on it to handlers of item
 * enchantment events.
 */
using System;

using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace ACPlus
{
    public class ItemEnchantEventArgs : EventArgs
    {
        private WorldObject _obj;
        private Spell _spell;

        /// <summary>
        /// Either value may be null; ItemEnchants passes its world filter lookup, which it itself
        /// checks for null when the target is unknown.
        /// </summary>
        internal ItemEnchantEventArgs(WorldObject obj, Spell spell)
        {
            _obj = obj;
            _spell = spell;
        }

        /// <summary>
        /// WorldObject of the enchanted item
        /// </summary>
        public WorldObject Item
        {
            get
            {
                return _obj;
            }
        }

        /// <summary>
        /// Spell enchanted
        /// </summary>
        public Spell Spell
        {
            get
            {
                return _spell;
            }
        }
    }
}
