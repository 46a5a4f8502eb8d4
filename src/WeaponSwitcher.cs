/*
 * Switches to the weapon assigned against the selected monster, then returns to the monster. The
 * Switch hotkey picks the weapon from an entry for the creature's name or, failing that, from the
 * creature database's vulnerability, then records the weapon, target and combat mode and starts a
 * 100 ms timer. Each tick of OnTimer takes one step: leave combat mode if needed, equip the
 * weapon, restore the earlier combat mode, then reselect the target and stop. Weapon choices are
 * stored per character and edited through a WeaponsList options pane.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    [FriendlyName("Weapon Switcher")]
    public class WeaponSwitcher : PluginComponent
    {
        /// <summary>
        /// These three fields are set by Switch and read by OnTimer while the timer runs.
        /// </summary>
        private int _weaponToSwitchTo;
        private int _combatTarget;
        private CombatState _prevCombatMode;
        private Timer _ticker;

        /// <summary>
        /// Keys are creature names and vulnerability descriptions; a value of 0 means no weapon is
        /// assigned.
        /// </summary>
        private OptionList<int> _weapons;
        private CreatureDB _creatureDB;

        internal override void Startup()
        {
            OptionGroup options = Core.CharacterOptions.AddGroup("weaponswitcher");
            Core.AddHotkey("Switch", "Switch to appropriate rending weapon", Switch);

            if (!options.Contains("weapon"))
            {
                _weapons = options.AddList<int>("weapon");
                // On first use the list is seeded with one entry per vulnerability description,
                // each set to 0.
                foreach (string vuln in UsageIndex.Values)
                    _weapons.Add(vuln, 0);
            }
            else
                _weapons = options["weapon"] as OptionList<int>;

            _ticker = new Timer() {Interval = 100};
            _ticker.Tick +=new EventHandler(OnTimer);

            _creatureDB = Core["Creature Database"] as CreatureDB;

            Core.OptionsWindow.Add(new WeaponsList(options));
        }

        internal override void Shutdown()
        {
            // Stopping the timer ends any switch still in progress.
            _ticker.Stop();
        }

        /// <summary>
        /// Maps the vulnerability names returned by the creature database to the keys used in the
        /// weapon list.
        /// </summary>
        private static readonly Dictionary<string, string> UsageIndex = new Dictionary<string, string>()
                                                   {
                                                        { "Slash", "Vulnerable To Slashing" },
                                                        { "Pierce", "Vulnerable To Piercing" },
                                                        { "Bludgeon", "Vulnerable To Bludgeoning" },
                                                        { "Fire", "Vulnerable To Fire" },
                                                        { "Cold", "Vulnerable To Cold" },
                                                        { "Acid", "Vulnerable To Acid" },
                                                        { "Lightning", "Vulnerable To Lightning" },
                                                        { "Unknown", "Unknown Vulnerability" }
                                                   };

        private void OnTimer(object sender, EventArgs e)
        {
            // While the weapon is not yet equipped, a combat mode other than peace is dropped
            // first unless the weapon's EquipSkill is 13; otherwise the weapon is used, and this
            // repeats on later ticks until it shows as equipped.
            if (WorldFilter[_weaponToSwitchTo].Values(LongValueKey.EquippedSlots) == 0)
            {
                if (Core.Hooks.CombatMode != CombatState.Peace && WorldFilter[_weaponToSwitchTo].Values(LongValueKey.EquipSkill) != 13)
                    Core.SetCombatMode(CombatState.Peace);
                else
                    Core.UseItem(_weaponToSwitchTo);
            }
            else
            {
                // Once it is equipped, the earlier combat mode is restored if the switch passed
                // through peace; for example, starting in melee takes ticks to go to peace, equip,
                // return to melee, and finally reselect the target and stop.
                if (Core.Hooks.CombatMode == CombatState.Peace && _prevCombatMode != CombatState.Peace)
                    Core.SetCombatMode(_prevCombatMode);
                else
                {
                    Core.Hooks.SelectItem(_combatTarget);
                    _ticker.Stop();
                }
            }
        }

        public bool Switch()
        {
            if (WorldFilter[Core.Hooks.CurrentSelection] == null || WorldFilter[Core.Hooks.CurrentSelection].ObjectClass != ObjectClass.Monster)
            {
                Core.Hooks.AddChatText("<AC+> No monster selected- no idea which weapon to switch to.", 0);
                return false;
            }

            string name = WorldFilter[Core.Hooks.CurrentSelection].Name;

            WorldObject weapon;
            
            // A weapon set for this exact creature name takes precedence over the choice by
            // vulnerability.
            if (_weapons.Contains(name))
            {
                Option<int> weaponId = _weapons[name];
                if (weaponId == 0)
                {
                    Core.Hooks.AddChatText("<AC+> No weapon specified to use against '" + name + "'.", 0);
                    return false;
                }

                weapon = WorldFilter[weaponId];
                if (weapon == null)
                {
                    Core.Hooks.AddChatText("<AC+> Specified weapon to use against '" + name + "' was not found.", 0);
                    return false;
                }
            }
            else
            {
                string vuln = _creatureDB.GetVuln(name);

                Option<int> weaponId = _weapons[UsageIndex[vuln]];
                if (weaponId == 0)
                {
                    Core.Hooks.AddChatText("<AC+> No weapon specified to use against creatures " + (vuln.Equals("Unknown") ? " with unknown vulnerability" : "vulnerable to " + vuln) + ".", 0);
                    return false;
                }

                weapon = WorldFilter[weaponId];
                if (weapon == null)
                {
                    Core.Hooks.AddChatText("<AC+> Specified weapon to use against creatures " + (vuln.Equals("Unknown") ? " with unknown vulnerability" : "vulnerable to " + vuln) + " was not found.", 0);
                    return false;
                }
            }

            // An already equipped weapon ends the switch with no message and no timer started.
            if (weapon.Values(LongValueKey.EquippedSlots) != 0)
                return false;

            _weaponToSwitchTo = weapon.Id;
            // The target is remembered because selecting the weapon replaces the current
            // selection; OnTimer puts it back at the end.
            _combatTarget = Core.Hooks.CurrentSelection;
            _prevCombatMode = Core.Hooks.CombatMode;
            Core.Hooks.SelectItem(weapon.Id);
            _ticker.Start();

            return true;
        }
    }

}
