/*
 * Adds hotkeys that cast war magic or vulnerability spells on the selected target, choosing the
 * damage type from what is known about that creature. The static arrays list each spell family in
 * one shared order, and Cast picks one index from the weakness stored in the Creature Database
 * component, falling back to the imbue on the wielded casting tool. The chosen family member is
 * turned into a concrete spell by Spells.GetBestSpell with minimumSpellSuccessChance and cast
 * through Core.CastSpell. Single-entry arrays such as imperil skip the type choice.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
	[FriendlyName("Smart Caster")]
	public class SmartCaster:PluginComponent
	{
	    /// <summary>
	    /// Index order here must match the other families and the switches in Cast: 0 slash, 1
	    /// pierce, 2 bludgeon, 3 fire, 4 cold, 5 acid, 6 lightning.
	    /// </summary>
	    private static SpellName[] bolts = new SpellName[] 
        { 
            SpellName.BladeBolt, SpellName.PierceBolt, SpellName.BludgeBolt, 
            SpellName.FlameBolt, SpellName.FrostBolt, SpellName.AcidBolt, 
            SpellName.LightningBolt 
        };

        private static SpellName[] arcs = new SpellName[] 
        { 
            SpellName.BladeArc, SpellName.PierceArc, SpellName.BludgeArc, 
            SpellName.FlameArc, SpellName.FrostArc, SpellName.AcidArc, 
            SpellName.LightningArc 
        };

        private static SpellName[] vulns = new SpellName[] 
        { 
            SpellName.BladeVuln, SpellName.PierceVuln, SpellName.BludgeVuln, 
            SpellName.FlameVuln, SpellName.FrostVuln, SpellName.AcidVuln, 
            SpellName.LightningVuln 
        };

        private static SpellName[] streaks = new SpellName[] 
        { 
            SpellName.BladeStreak, SpellName.PierceStreak, SpellName.BludgeStreak, 
            SpellName.FlameStreak, SpellName.FrostStreak, SpellName.AcidStreak, 
            SpellName.LightningStreak 
        };

        private static SpellName[] rings = new SpellName[] 
        { 
            SpellName.BladeRing, SpellName.PierceRing, SpellName.BludgeRing, 
            SpellName.FlameRing, SpellName.FrostRing, SpellName.AcidRing, 
            SpellName.LightningRing 
        };

        /// <summary>
        /// One entry, so Cast skips the damage-type choice and uses it directly.
        /// </summary>
        private static SpellName[] imperil = new SpellName[] { SpellName.Imperil };

        private Creatures _creatures;
        private CreatureDB _creatureDB;
        /// <summary>
        /// Percentage in 0 to 100, default 80, passed to Spells.GetBestSpell.
        /// </summary>
        private int minimumSpellSuccessChance = 80;

        internal override void Startup()
		{
            // Both components are looked up by name at startup; Cast uses them on every call.
            _creatures = Core["Creatures List"] as Creatures;
            _creatureDB = Core["Creature Database"] as CreatureDB;

            // Each hotkey delegate returns Cast's result.
            Core.AddHotkey("Bolt", "Cast appropriate war bolt spell", 
                delegate() 
                { 
                    return Cast(bolts); 
                } );

			Core.AddHotkey("Arc","Cast appropriate arc bolt spell", 
                delegate() 
                { 
                    return Cast(arcs); 
                } );

            Core.AddHotkey("Ring", "Cast appropriate ring spell", 
                delegate() 
                { 
                    return Cast(rings); 
                });

            Core.AddHotkey("Vuln", "Cast appropriate vuln spell", 
                delegate() 
                { 
                    return Cast(vulns); 
                });

            Core.AddHotkey("Streak", "Cast appropriate streak spell", 
                delegate() 
                { 
                    return Cast(streaks); 
                });

            Core.AddHotkey("Imperil", "Cast imperil on target", 
                delegate() 
                { 
                    return Cast(imperil); 
                });
		}

        public int MinimumSpellSuccessChance
        {
            get { return minimumSpellSuccessChance; }
            set
            {
                // Both bounds are inclusive; anything else throws and keeps the old value.
                if (value < 0 || value > 100)
                    throw new ArgumentOutOfRangeException("Chance of successfully casting a spell must be between 0 and 100");
                minimumSpellSuccessChance = value;
            }
        }

        private Boolean Cast(SpellName[] spells)
        {
            int spellId, targetGuid;

            int currentSelection = Core.Hooks.CurrentSelection;
            // False is returned only outside magic combat mode or when WorldFilter does not know
            // the selection; every later path returns true, even after printing an error.
            if (Core.Hooks.CombatMode != CombatState.Magic)
                return false;
            if (WorldFilter[currentSelection] == null)
                return false;

            //If a player is selected, then if that player is attacking a monster, then cast on the monster.

            targetGuid = currentSelection;
            // The selected player must be in the creature list. targetGuid then holds that
            // player's last known target, and the selection moves to it only if that target is
            // also tracked and CanAttack.
            if (WorldFilter[currentSelection].ObjectClass == ObjectClass.Player
                && _creatures[currentSelection] != null)
            {
                // Example: selecting a player who is attacking a tracked, attackable monster makes
                // that monster both the cast target and the source of the weakness lookup.
                targetGuid = _creatures[currentSelection].LastKnownTarget.Guid;

                if (_creatures[targetGuid] != null
                    && _creatures[targetGuid].CanAttack)
                    currentSelection = targetGuid;

            }

            // The first casting tool in the character's inventory with a nonzero equipped-slot
            // value counts as wielded.
            WorldObjectCollection wand = WorldFilter.GetByObjectClass(ObjectClass.WandStaffOrb);
            WorldObject activeWand = null;

            foreach (WorldObject wo in wand)
            {
                if (wo.Container == CharacterFilter.Id && wo.Values(LongValueKey.EquippedSlots) != 0)
                {
                    activeWand = wo;
                    break;
                }
            }
            // A missing tool is reported but casting continues; the weakness lookup may still
            // succeed without it.
            if (activeWand == null)
                Core.Hooks.AddChatText("<AC+> Error- could not find wielded casting tool.", 0);

            // Only multi-entry families need a damage-type choice.
            if (spells.Length != 1)
            {
                // The lookup uses the name of the final cast target; Unknown and any unlisted
                // weakness fall through to the imbue check.
                switch (_creatureDB.GetVuln(WorldFilter[currentSelection].Name))
                {
                    case "Slash":
                        spells = new SpellName[] { spells[0] };
                        break;
                    case "Pierce":
                        spells = new SpellName[] { spells[1] };
                        break;
                    case "Bludgeon":
                        spells = new SpellName[] { spells[2] };
                        break;
                    case "Fire":
                        spells = new SpellName[] { spells[3] };
                        break;
                    case "Cold":
                        spells = new SpellName[] { spells[4] };
                        break;
                    case "Acid":
                        spells = new SpellName[] { spells[5] };
                        break;
                    case "Lightning":
                        spells = new SpellName[] { spells[6] };
                        break;
                    default:
                        // The imbue value defaults to 0 when absent or when no caster is wielded,
                        // which matches none of these cases. The cases map to the same indexes as
                        // the weakness names, though listed in a different order.
                        switch (activeWand == null ? 0 : activeWand.Values(LongValueKey.Imbued, 0))
                        {
                            case (int)ImbueEffectType.SlashingVulnerability:
                                spells = new SpellName[] { spells[0] };
                                break;
                            case (int)ImbueEffectType.PiercingVulnerability:
                                spells = new SpellName[] { spells[1] };
                                break;
                            case (int)ImbueEffectType.BludgeoningVulnerability:
                                spells = new SpellName[] { spells[2] };
                                break;
                            case (int)ImbueEffectType.AcidVulnerability:
                                spells = new SpellName[] { spells[5] };
                                break;
                            case (int)ImbueEffectType.ColdVulnerability:
                                spells = new SpellName[] { spells[4] };
                                break;
                            case (int)ImbueEffectType.LightningVulnerability:
                                spells = new SpellName[] { spells[6] };
                                break;
                            case (int)ImbueEffectType.FireVulnerability:
                                spells = new SpellName[] { spells[3] };
                                break;
                            default:
                                Core.Hooks.AddChatText("<AC+> Unable to identify creature vulnerability, or weapon imbue.", 0);
                                // Returns without casting when neither source names a damage type.
                                return true;
                        }
                        break;
                }
            }

            // After the switch, spells holds exactly one family member, so spells[0] is the chosen
            // one.
            spellId = Spells.GetBestSpell(spells[0], minimumSpellSuccessChance);
            // A result of -1 is treated as no usable spell; the message is printed and nothing is
            // cast.
            if (spellId == -1)
            {
                Core.Hooks.AddChatText("<AC+> No suitable spell to use.", 0);
                return true;
            }

            // Casts on currentSelection, which may have been redirected to a player's target
            // above.
            Core.CastSpell(spellId, currentSelection);
            return true;
        }
		
	}
}
