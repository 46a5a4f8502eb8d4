/*
 * Records a spell cast on a target along with the time it was cast. The end time is the cast time
 * plus the spell's Duration from the FileService spell table, taken as seconds. Expired turns true
 * once the local clock passes that time.
 */
using System;

using Decal.Adapter;
using Decal.Filters;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    class Debuff
    {
        private int target;
        private int spellId;
        private DateTime cast;
        private DateTime expiry;

        private FileService fs = CoreManager.Current.Filter<FileService>();
        
        internal Debuff(int target, int spellId)
        {
            this.target = target;
            this.spellId = spellId;
            this.cast = DateTime.Now;

            this.expiry = cast.AddSeconds(fs.SpellTable.GetById(spellId).Duration);
        }

        internal int Target
        {
            get
            {
                return this.target;
            }
        }

        internal int SpellId
        {
            get
            {
                return this.spellId;
            }
        }

        internal bool Expired
        {
            get
            {
                return DateTime.Now > expiry;
            }
        }
    }
}
