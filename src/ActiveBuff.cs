using System;
using Decal.Adapter.Wrappers;
using Decal.Filters;
using Decal.Adapter;

namespace ACPlus
{
    /// <summary>
    /// WhenCast of -1 marks a buff whose cast time is unknown. Permanent and TimeRemaining both
    /// test for it.
    /// </summary>
    public struct ActiveBuff
    {
        internal SpellName Spell;
        internal int SpellID;
        internal int Target;
        internal int WhenCast;

        /// <summary>
        /// Initialize all of the vars
        /// </summary>
        internal ActiveBuff(SpellName spell, int spellId, int target, int when)
        {
            Spell = spell;
            SpellID = spellId;
            Target = target;
            WhenCast = when;
        }

        /// <summary>
        /// Used to build brand new ActiveBuffs from enchantments
        /// </summary>
        internal ActiveBuff(EnchantmentWrapper enchant, int target)
        {
            SpellID = enchant.SpellId;
            Target = target;
            Spell = Spells.Get(SpellID);
 

            // this is an internal spell.  this is the most we can know about these.
            if (enchant.Duration == -1d)
            {
                WhenCast = -1;
                return;
            }

            int ageNow = CoreManager.Current.CharacterFilter.Age;
            double usedTime = enchant.Duration - enchant.TimeRemaining;

            // The cast age is worked back from the enchantment's elapsed time, scaled by ageError.
            // TimeRemaining divides by ageError to undo this.
            double castAge = ageNow - Math.Round(usedTime * BuffManager.ageError, 0);

            WhenCast = (int)Math.Round(castAge, 0);
        }


        /// <summary>
        /// Get the amount of time remaining on an ActiveBuff
        /// </summary>
        internal int TimeRemaining
        {
            get
            {
                //if this is an internal buff, we don't know when it was cast.  return error.
                if (WhenCast == -1)
                    return -1;

                double totalTime = CoreManager.Current.Filter<FileService>().SpellTable.GetById(SpellID).Duration;
                totalTime *= BuffManager.durationModifier;
                int ageNow = CoreManager.Current.CharacterFilter.Age;

                //don't show the timer as larger than we know. account for the error.
                double timeUsed = ageNow - WhenCast;

                // The result is the table duration times durationModifier, minus the elapsed age.
                // It is not clamped, so it drops below zero once that age exceeds the duration.
                return (int)Math.Round(totalTime - (timeUsed / BuffManager.ageError), 0);
            }
        }

        internal int Difficulty
        {
            get
            {
                return CoreManager.Current.Filter<FileService>().SpellTable.GetById(SpellID).Difficulty;
            }
        }

        internal bool Permanent
        {
            get
            {
                return WhenCast == -1;
            }
        }


        internal bool ItemEnchant
        {
            get
            {
                // This is an exact, case-sensitive match on the school name.
                return CoreManager.Current.Filter<FileService>().SpellTable.GetById(SpellID).School.Name.Equals("Item Enchantment");
            }
        }

        public static ActiveBuff None
        {
            get
            {
                // None carries spell ID 0 and WhenCast -1, so it reports Permanent and a
                // TimeRemaining of -1.
                return new ActiveBuff(SpellName.None, 0, CoreManager.Current.CharacterFilter.Id, -1);
            }
        }
    }
}
