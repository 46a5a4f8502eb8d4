/*
 * Tracks which items the character has equipped, which of them is the current weapon, and how much
 * mana each has left. Startup seeds the set from the character's inventory. After that, storage
 * changes reported by the world filter add or drop items and raise ItemEquipped, ItemUnequipped
 * and WeaponChanged. Each message 201 stamps the time for its object, and ManaRemaining subtracts
 * the drain expected since that stamp from the last known current mana. A chat line from a mana
 * stone triggers new ID requests for the equipped items it names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus {
    [FriendlyName("Equipment Manager")]
    public class Equipment : PluginComponent {
        /// <summary>
        /// Keyed by object Id. Startup fills it and WorldFilter_ChangeObject keeps it current, and
        /// every query in this class reads only this set.
        /// </summary>
        private Dictionary<int, WorldObject> _equippedItems = new Dictionary<int,WorldObject>();
        /// <summary>
        /// Id of the current weapon, or -1 when none is equipped; it is written only through the
        /// Weapon setter so that WeaponChanged fires.
        /// </summary>
        private int _weapon = -1;

        public event EventHandler WeaponChanged;
        public event EventHandler<WorldObjectEventArgs> ItemEquipped;
        public event EventHandler<WorldObjectEventArgs> ItemUnequipped;

        internal override void Startup() {
            // Rebuilding from empty means a repeated Startup keeps no items from before, but the
            // 201 time stamps are not cleared.
            _equippedItems.Clear();
            foreach (WorldObject wo in CoreManager.Current.WorldFilter.GetByContainer(CoreManager.Current.CharacterFilter.Id)) {
                // Only items in the character's own container whose worn-location value reads -1
                // are taken. When several weapons qualify, the last one enumerated becomes Weapon.
                if (wo.Values(LongValueKey.CurrentlyWornLocation) == -1) {
                    _equippedItems.Add(wo.Id, wo);
                    if (!wo.HasIdData) Core.Hooks.RequestId(wo.Id);
                    if (wo.ObjectClass == ObjectClass.MeleeWeapon || wo.ObjectClass == ObjectClass.WandStaffOrb ||
                        wo.ObjectClass == ObjectClass.MissileWeapon)
                        Weapon = wo.Id;
                }
            }
            CoreManager.Current.WorldFilter.ChangeObject += WorldFilter_ChangeObject;
            CoreManager.Current.ChatBoxMessage += Current_ChatBoxMessage;
            // Stamps the time for the object named in each message 201, and ManaRemaining measures
            // drain from this stamp.
            Core.AddEventHandler(message => _lastIDTime[message.Value<int>("object")] = DateTime.Now, 201);
        }

        internal override void Shutdown() {
            CoreManager.Current.WorldFilter.ChangeObject -= WorldFilter_ChangeObject;
            CoreManager.Current.ChatBoxMessage -= Current_ChatBoxMessage;
        }

        private Dictionary<int, DateTime> _lastIDTime = new Dictionary<int, DateTime>();
        /// <summary>
        /// Null means no message 201 for this object has been seen.
        /// </summary>
        internal DateTime? LastIDTime(int obj) {
            if (!_lastIDTime.ContainsKey(obj)) return null;
            return _lastIDTime[obj];
        }

        private void Current_ChatBoxMessage(object sender, ChatTextInterceptEventArgs e) {
            // The part of the line from its first colon on is matched against every equipped
            // item's name, and each item named gets a new ID request so its data, including
            // current mana, is asked for again.
            if (e.Text.StartsWith("The Mana Stone gives")) {
                foreach (WorldObject wo in _equippedItems.Values) {
                    if (e.Text.Remove(0, e.Text.IndexOf(':')).Contains(wo.Name)) Core.Hooks.RequestId(wo.Id);
                }
            }
        }

        private void WorldFilter_ChangeObject(object sender, ChangeObjectEventArgs e) {
            // An item is dropped when it is tracked and now reports zero equipped slots, and added
            // when it is untracked and reports any. Other cases change nothing and raise no event.
            if (e.Change == WorldChangeType.StorageChange) {
                // The event is chosen here and raised at the end, after the set and Weapon are
                // updated, so subscribers see the new state and WeaponChanged has already fired.
                EventHandler<WorldObjectEventArgs> handler = null;
                if (_equippedItems.ContainsValue(e.Changed) && e.Changed.Values(LongValueKey.EquippedSlots) == 0) {
                    _equippedItems.Remove(e.Changed.Id);
                    handler = ItemUnequipped;
                    if (_weapon == e.Changed.Id) Weapon = -1;
                } else if (!_equippedItems.ContainsValue(e.Changed) && e.Changed.Values(LongValueKey.EquippedSlots) > 0) {
                    _equippedItems.Add(e.Changed.Id, e.Changed);
                    handler = ItemEquipped;
                    if (e.Changed.ObjectClass == ObjectClass.MeleeWeapon || e.Changed.ObjectClass == ObjectClass.WandStaffOrb ||
                        e.Changed.ObjectClass == ObjectClass.MissileWeapon)
                        Weapon = e.Changed.Id;
                    if (!e.Changed.HasIdData) Core.Hooks.RequestId(e.Changed.Id);
                }
                if (handler != null) handler(this, new WorldObjectEventArgs(e.Changed));
            }
        }

        public ReadOnlyCollection<WorldObject> EquippedItems {
            // Copies the values, so a returned collection does not change with later equips.
            get { return new ReadOnlyCollection<WorldObject>(new List<WorldObject>(_equippedItems.Values)); }
        }

        /// <summary>
        /// Sum of ManaRemaining over every tracked item, so items without ID data add 0.
        /// </summary>
        public int TotalManaRemaining {
            get {
                int total = 0;
                foreach (int id in _equippedItems.Keys) {
                    total += ManaRemaining(id);
                }
                return total;
            }
        }

        public int ManaRemaining(int objectId) {
            // Untracked objects and items lacking ID data both estimate 0.
            if (!_equippedItems.ContainsKey(objectId)) return 0;
            WorldObject wo = _equippedItems[objectId];
            if (!wo.HasIdData) return 0;
            int currMana = wo.Values(LongValueKey.CurrentMana, 0);
            // Without a message 201 since startup no drain is estimated.
            TimeSpan since = LastIDTime(objectId).HasValue ? DateTime.Now - _lastIDTime[objectId] : TimeSpan.Zero;

            // Example: a rate of -0.5 gives ticksInterval ceil(0.4)*5 = 5 and cpm floor(2.5) = 2,
            // so 10 s after the stamp the drain is ceil(10*2/5) = 4.
            int ticksInterval = (int)Math.Ceiling(-0.2 / wo.Values(DoubleValueKey.ManaRateOfChange, 1.0)) * 5;
            int cpm = (int)Math.Floor(-5 * wo.Values(DoubleValueKey.ManaRateOfChange, 1.0));
            // cpm is held at 1 or more so that slow rates still drain.
            if (cpm < 1) cpm = 1;
            // A rate of 0 or more, or none (read as 1.0), gives ticksInterval 0: no drain.
            if (ticksInterval < 1) return currMana;

            // The estimated current mana. For example, with current 2500 and 100 s since the ID at
            // 1 per 20 s, it returns 2500-5 = 2495.
            return currMana - (int)Math.Ceiling(since.TotalSeconds * cpm / ticksInterval);
        }

        public int Weapon {
            get { return _weapon; }
            private set {
                // Setting the same value raises nothing, so WeaponChanged marks real changes only.
                if (_weapon == value) return;
                _weapon = value;
                if (WeaponChanged != null)
                    WeaponChanged(this, EventArgs.Empty);
            }
        }
    }
}
