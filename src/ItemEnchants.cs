/*
 * Records when each Item Enchantment spell was cast on each item and answers how much time it has
 * left. Startup hooks the Spellcaster component's SpellCastText event. Each matching cast is
 * stored in the character options: the target's id names a group holding an int list keyed by
 * spell id, whose value is the character's Age at cast time. ItemEnchantCast is then raised.
 * Enchants, EnchantedItems, GetCastTime and TimeRemaining read that store back, and TimeRemaining
 * scales the spell's duration by BuffManager's modifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;
using System.Timers;
using System.Collections.ObjectModel;

namespace ACPlus
{
    [FriendlyName("Item Enchantments")]
    public class ItemEnchants : PluginComponent
    {
        FileService fs = CoreManager.Current.Filter<FileService>();
        CharacterFilter cf = CoreManager.Current.CharacterFilter;
        WorldFilter wf = CoreManager.Current.WorldFilter;
        private SpellCaster _spellcaster;
        /// <summary>
        /// Read from the character options on each use, because the Buffs Manager starts before
        /// this component and already asks for the enchanted items.
        /// </summary>
        private OptionGroupList _items
        {
            get { return Core.CharacterOptions.AddGroupList("itemenchants"); }
        }

        internal override void Startup()
        {
            _spellcaster = PluginComponent.Core["Spellcaster"] as SpellCaster;
            _spellcaster.SpellCastText += new EventHandler<SpellCastTextEventArgs>(spellcaster_SpellCastText);
        }

        internal override void Shutdown()
        {
            // A new delegate removes the handler, because delegates to the same method and target
            // compare equal.
            _spellcaster.SpellCastText -= new EventHandler<SpellCastTextEventArgs>(spellcaster_SpellCastText);
        }

        void spellcaster_SpellCastText(object source, SpellCastTextEventArgs e)
        {
            // The filter is the spell school's name; every other cast returns before anything is
            // stored.
            if (!fs.SpellTable.GetById(e.SpellId).School.Name.Equals("Item Enchantment")) return; // not an item enchantment
            // Spell ids and item ids are used as string keys, since the option lists here are
            // indexed by text.
            string s = e.SpellId.ToString();

            OptionGroup itemOptions;
            if (_items.Contains(e.Target.ToString()))
                itemOptions = _items[e.Target.ToString()];
            else
            {
                itemOptions = _items.Add(e.Target.ToString());
                itemOptions.AddList<int>("spellid");

                // The group description is set only if the world filter knows the target at its
                // first recorded cast; it is not updated later.
                if (wf[e.Target] != null)
                    itemOptions.Description = wf[e.Target].Name;
            }

            OptionList<int> o = itemOptions["spellid"] as OptionList<int>;
            // Recasting a spell on the same item overwrites the stored Age, so that spell's timer
            // restarts from the latest cast.
            if (o.Contains(s))
                o[s].Value = cf.Age;
            else
            {
                o.Add(s, cf.Age);
                o[s].Description = e.Spell.ToString();
            }

            // This is raised for both new and repeated casts, after storing. Item is null when the
            // world filter does not know the target.
            if (ItemEnchantCast != null)
                ItemEnchantCast(this, new ItemEnchantEventArgs(wf[e.Target], fs.SpellTable.GetById(e.SpellId)));
        }

        public ReadOnlyCollection<Spell> Enchants(int id)
        {
            // An id the world filter does not know yields an empty list, even if enchantments are
            // stored under it.
            if (wf[id] == null)
                return new ReadOnlyCollection<Spell>(new List<Spell>());

            return Enchants(wf[id]);
        }

        public ReadOnlyCollection<Spell> Enchants(WorldObject obj)
        {
            if (!_items.Contains(obj.Id.ToString()))
                return new ReadOnlyCollection<Spell>(new List<Spell>());

            List<Spell> spells = new List<Spell>();
            // Spell ids are parsed back from the list's keys, so the result follows the key order.
            foreach (string s in (_items[obj.Id.ToString()]["spellid"] as OptionList<int>).Keys)
                spells.Add(fs.SpellTable.GetById(int.Parse(s)));

            return new ReadOnlyCollection<Spell>(spells);
        }

        public ReadOnlyCollection<WorldObject> EnchantedItems
        {
            get
            {
                List<WorldObject> items = new List<WorldObject>();

                // Stored items that the world filter no longer knows are skipped, but their
                // records stay in the options.
                foreach (string gstr in _items.Keys)
                {
                    if (wf[int.Parse(gstr)] != null)
                        items.Add(wf[int.Parse(gstr)]);
                }
                return new ReadOnlyCollection<WorldObject>(items);
            }
        }

        public int GetCastTime(WorldObject obj, Spell spell)
        {
            // A return of 0 means no record; TimeRemaining then reports zero.
            if (!_items.Contains(obj.Id.ToString()))
                return 0;
            if (!(_items[obj.Id.ToString()]["spellid"] as OptionList<int>).Contains(spell.Id.ToString()))
                return 0;

            return (_items[obj.Id.ToString()]["spellid"] as OptionList<int>)[spell.Id.ToString()].Value;
        }

        public TimeSpan TimeRemaining(WorldObject obj, Spell spell)
        {
            int castTime = GetCastTime(obj, spell);
            if (castTime == 0)
                return TimeSpan.Zero;

            // Example: a spell of 1800 s, with durationModifier 1 and ageError 1, cast at Age 1000
            // and read at Age 1600 gives 1800 - 600 = 1200 s. The result is not clamped, so it
            // goes negative after expiry.
            double duration = spell.Duration;
            duration *= BuffManager.durationModifier;

            // Elapsed time is measured on the same character Age clock that was stored at cast
            // time.
            int elapsed = Decal.Adapter.CoreManager.Current.CharacterFilter.Age - castTime;

            return TimeSpan.FromSeconds(duration - (elapsed / BuffManager.ageError));
        }

        /// <summary>
        /// Raised only after the cast is stored, so handlers already see it through Enchants and
        /// GetCastTime.
        /// </summary>
        public event EventHandler<ItemEnchantEventArgs> ItemEnchantCast;
    }
}
