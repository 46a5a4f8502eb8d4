/*
 * Wraps one profile's option group: a "buffs" set of spell names cast on the player, and an
 * "items" list of groups keyed by object id as decimal text, each with its own "buffs" set. The
 * constructor always creates an entry for the player's own id, and GetOption(SpellName) depends on
 * it. The list properties build fresh Buff lists on each read: SelfBuffs starts from PreBuffs, and
 * Buffs starts from SelfBuffs and appends ItemBuffs, dropping entries equal in spell and target.
 * Name is the group's Index, and a change to it is passed on as NameChanged.
 */
using System;
using System.Collections.Generic;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    /// <summary>
    /// Represents a spells/objects set of spells to buff.
    /// </summary>
    public class BuffProfile
    {
        //options
        private OptionGroup _profile;
        private OptionSet _selfBuffs;
        private OptionGroupList _itemBuffs;

        //regular stuff
        private int _self;

        public event EventHandler NameChanged;

        internal BuffProfile(OptionGroup profile)
        {
            // The id must be read before AddItem below uses it.
            _self = CoreManager.Current.CharacterFilter.Id;

            _profile = profile;
            _profile.IndexChanged += new EventHandler(_profile_IndexChanged);
            _selfBuffs = _profile.AddSet("buffs");
            _itemBuffs = _profile.AddGroupList("items");
            AddItem(_self);
        }

        public void AddItem(int id)
        {
            // Adding an id that is already present does nothing, so repeated calls keep the
            // existing buffs set.
            if (!_itemBuffs.Contains(id.ToString()))
                _itemBuffs.Add(id.ToString()).AddSet("buffs");
        }

        void _profile_IndexChanged(object sender, EventArgs e)
        {
            if (NameChanged != null)
                NameChanged(this, EventArgs.Empty);
        }

        public string Name
        {
            get
            {
                return _profile.Index;
            }
            set
            {
                if (_profile.Index.Equals(value))
                    return;
                // A name already taken raises DuplicateNameException, which is swallowed. The
                // setter then returns without error, and Name reports whatever Index holds.
                try
                {
                    _profile.Index = value;
                }
                catch (DuplicateNameException)
                {
                }
            }
        }

        internal List<Buff> PreBuffs
        {
            get
            {
                var ret = new List<Buff>();
                // Walks Spells.preBuffs in table order, so the result keeps that order whatever
                // order the set stores names in.
                for (int i = 0; i < Spells.preBuffs.Length; i++)
                    if ((_profile["buffs"] as OptionSet).Contains(Spells.preBuffs[i].ToString()))
                        ret.Add(new Buff(Spells.preBuffs[i]));
                return ret;
            }
        }

        internal List<Buff> ItemBuffs
        {
            get
            {
                var ret = new List<Buff>();
                Buff buff;
                foreach (OptionGroup itemOptions in _itemBuffs)
                    foreach (string buffName in itemOptions["buffs"] as OptionSet)
                    {
                        // The group's Index is the id that AddItem wrote, parsed back. For the
                        // player's own entry the target equals the player's id, so such a Buff
                        // equals one built with Buff(spell) and is dropped as a duplicate in
                        // Buffs.
                        buff = new Buff(Spells.Get(buffName), int.Parse(itemOptions.Index));
                        if (!ret.Contains(buff))
                            ret.Add(buff);
                    }

                return ret;
            }
        }

        internal List<Buff> SelfBuffs
        {
            get
            {
                // PreBuffs returns a new list each time, so appending here changes nothing stored.
                // Pre-buffs come first, then the other self buffs.
                var ret = PreBuffs;
                Buff buff;
                foreach (string buffName in _selfBuffs)
                {
                    buff = new Buff(Spells.Get(buffName));
                    if (!ret.Contains(buff))
                        ret.Add(buff);
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns a full list of all the configured buffs.
        /// </summary>
        internal List<Buff> Buffs
        {
            get
            {
                var ret = SelfBuffs;
                foreach (var buff in ItemBuffs)
                    if (!ret.Contains(buff))
                        ret.Add(buff);

                return ret;
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> Items
        {
            get
            {
                List<int> items = new List<int>();
                foreach (String key in _itemBuffs.Keys)
                    if (_self != int.Parse(key))
                        items.Add(int.Parse(key));
                return new System.Collections.ObjectModel.ReadOnlyCollection<int>(items);
            }
        }

        public bool IsItemInProfile(int id)
        {
            return _itemBuffs.Contains(id.ToString());
        }

        public OptionGroup Option
        {
            get
            {
                return _profile;
            }
        }

        public OptionSetItem GetOption(SpellName buff)
        {
            // Item-buff spells are stored under the player's own item entry, which the constructor
            // guarantees exists. All other spells go in the self set.
            if(new List<SpellName>(Spells.itemBuffs).Contains(buff))
                return (_itemBuffs[_self.ToString()]["buffs"] as OptionSet)[buff.ToString()];
            else
                return _selfBuffs[buff.ToString()];
        }

        public OptionGroup GetOption(int obj)
        {
            // An object with no entry gives null; call AddItem first to create one.
            if (!_itemBuffs.Contains(obj.ToString()))
                return null;
            return _itemBuffs[obj.ToString()];
        }

        public OptionSetItem GetOption(int obj, SpellName buff)
        {
            if (!_itemBuffs.Contains(obj.ToString()))
                return null;
            return (_itemBuffs[obj.ToString()]["buffs"] as OptionSet)[buff.ToString()];
        }

        public override string ToString()
        {
            return "Buff profile '" + Name + "'";
        }
    }
}
