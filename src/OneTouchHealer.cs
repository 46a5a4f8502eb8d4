/*
 * Heals the character with a healing kit from one hotkey, or casts heal or revitalize spells on a
 * chosen player. Heal picks a kit and saves the current selection and combat mode. A 100 ms timer
 * then takes one step per tick: it enters peace mode, selects the character and uses the kit,
 * until animation handler 270 marks the use or health is full. It then restores the saved combat
 * mode and selection and stops. HealTarget and RevitTarget redirect from a monster to the player
 * it targets through the creature list.
 */
using System;
using System.Windows.Forms;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus {
    [FriendlyName("One-touch Healer")]
    public class OneTouchHealer : PluginComponent {
        private Timer ticker;
        public OneTouchHealer() {
            ticker = new Timer();
            ticker.Interval = 100;
        }

        /// <summary>
        /// These four fields carry one heal sequence from Heal to OnTimer: Heal sets them and the
        /// timer reads them until it stops.
        /// </summary>
        private Decal.Adapter.Wrappers.CombatState prevCombatMode;
        private WorldObject kitUsing;
        private int previousSelection;
        /// <summary>
        /// Set by the animation handler; once it is true the timer stops trying to use the kit and
        /// starts restoring.
        /// </summary>
        private bool used = false;

        private Creatures _creatures;

        /// <summary>
        /// Captured when the component is constructed and used for its whole life.
        /// </summary>
        private WorldFilter wf = CoreManager.Current.WorldFilter;
        private CharacterFilter cf = CoreManager.Current.CharacterFilter;

        internal override void Startup() {
            _creatures = Core["Creatures List"] as Creatures;

            ticker.Tick += OnTimer;
            Core.AddAnimationHandler(OnHealingAnimation, 270);
            Core.AddHotkey("Heal", "One-touch healing", Heal);
            Core.AddHotkey("HealTarget", "Heals your target, or a creature's target", HealTarget);
            Core.AddHotkey("RevitTarget", "Revitalizes your target, or a creature's target", RevitTarget);
        }

        #region public functions
        public bool Heal() {
            if (Core.Hooks.Skill[SkillType.HealingSkill] == 0) return false;

            int bestRating = 0;

            kitUsing = null;
            foreach (WorldObject item in wf.GetByObjectClass(ObjectClass.HealingKit)) {
                // A kit counts when it is carried directly, when it sits in a container the
                // character holds, or when its container is 0.
                if (item.Container == cf.Id || item.Container == 0 || wf[item.Container].Container == cf.Id) {
                    // A kit's rating is its value, plus 1,000,000 when its uses remaining are
                    // below its structure remaining. For example, a 200-value kit with that bonus
                    // rates 1,000,200 and beats a 5,000-value kit without it. Only ratings above 0
                    // can win, and on a tie the first kit found stays.
                    int rating = item.Values(LongValueKey.Value);
                    if (item.Values(LongValueKey.UsesRemaining) < item.Values(LongValueKey.StructureRemaining))
                        rating += 1000000;
                    if (rating > bestRating) {
                        bestRating = rating;
                        kitUsing = item;
                    }
                }
            }

            if (kitUsing == null) return false;

            previousSelection = Core.Hooks.CurrentSelection;
            prevCombatMode = Core.Hooks.CombatMode;
            used = false;

            // Selecting self and starting the timer hands control to OnTimer, so Heal returns at
            // once.
            Core.Hooks.SelectItem(cf.Id);
            ticker.Start();
            return true;
        }

        public bool HealTarget() {
            if (!Core.Hooks.CombatMode.Equals(CombatState.Magic)) return false;

            int selection = Core.Hooks.CurrentSelection;
            // A selected monster is swapped for the creature it targets, so pressing the hotkey on
            // a monster heals the player it attacks.
            if (wf[selection] != null && wf[selection].ObjectClass == ObjectClass.Monster) selection = _creatures[selection].Target.Guid;
            if (wf[selection] == null) return false;
            // Only players pass. Self gets the self spell, anyone else the other-target spell, and
            // -1 means no spell was found.
            if (wf[selection].ObjectClass != ObjectClass.Player) return false;

            int spellId;
            if (selection == cf.Id)
                spellId = Spells.GetBestSpell(SpellName.HealSelf, 80);
            else
                spellId = Spells.GetBestSpell(SpellName.HealOther, 80);

            if (spellId == -1) return false;

            Core.CastSpell(spellId, selection);
            return true;
        }

        public bool RevitTarget() {
            // Same checks and redirection as HealTarget, using the revitalize spells.
            if (!Core.Hooks.CombatMode.Equals(CombatState.Magic)) return false;

            int selection = Core.Hooks.CurrentSelection;
            if (wf[selection] != null && wf[selection].ObjectClass == ObjectClass.Monster) selection = _creatures[selection].Target.Guid;
            if (wf[selection] == null) return false;
            if (wf[selection].ObjectClass != ObjectClass.Player) return false;

            int spellId;
            if (selection == cf.Id)
                spellId = Spells.GetBestSpell(SpellName.RevitalizeSelf, 80);
            else
                spellId = Spells.GetBestSpell(SpellName.RevitOther, 80);

            if (spellId == -1) return false;

            Core.CastSpell(spellId, selection);
            return true;
        }
        #endregion

        #region event handlers
        private void OnHealingAnimation(Decal.Adapter.Message message) {
            used = true;
        }

        private void OnTimer(object sender, EventArgs e) {
            // One action per tick, each giving the last one a tick to take effect: first leave
            // combat for peace mode, then select the character, then use the kit on it. Full
            // health ends the sequence without using the kit.
            if (!used && Core.Hooks.Vital[VitalType.CurrentHealth] != Core.Hooks.Vital[VitalType.MaximumHealth]) {
                if (Core.Hooks.CombatMode != CombatState.Peace)
                    Core.SetCombatMode(CombatState.Peace);
                else {
                    if (Core.Hooks.CurrentSelection != cf.Id)
                        Core.SelectItem(cf.Id);
                    else
                        Core.UseItemOn(kitUsing.Id);
                }
            } else {
                // Restores in reverse order: the saved combat mode first, then on a later tick the
                // saved selection, and only then does the timer stop.
                if (Core.Hooks.CombatMode != prevCombatMode)
                    Core.SetCombatMode(prevCombatMode);
                else {
                    Core.SelectItem(previousSelection);
                    ticker.Stop();
                }
            }
        }
        #endregion
    }
}
