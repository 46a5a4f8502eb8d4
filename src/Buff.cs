/*
 * Pairs a spell with the id of the object to cast it on, where the player's own id means a self
 * buff. As a struct with default equality, two Buffs with the same spell and target compare equal,
 * which lets the profile lists drop duplicates.
 */
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    public struct Buff
    {
        public static Buff None = new Buff(SpellName.None, CoreManager.Current.CharacterFilter.Id);

        public Buff(SpellName spell)
        {
            _spell = spell;
            _target = CoreManager.Current.CharacterFilter.Id;
        }

        public Buff(SpellName spell, int target)
        {
            _spell = spell;
            _target = target;
        }

        private SpellName _spell;
        public SpellName Spell
        {
            get
            {
                return _spell;
            }
        }

        private int _target;
        public int Target
        {
            get
            {
                return _target;
            }
        }

        public override string ToString()
        {
            // A self buff prints only the spell. Any other adds " on " and the object's name, or
            // its id as eight lowercase hex digits (such as 0x0012abcd) when the world filter has
            // no such object.
            return _spell.ToString() +
                   (_target != CoreManager.Current.CharacterFilter.Id ? " on " + ((CoreManager.Current.WorldFilter[_target] != null) ? CoreManager.Current.WorldFilter[_target].Name : "0x" + _target.ToString("x8")) : "");
        }
    }
}
