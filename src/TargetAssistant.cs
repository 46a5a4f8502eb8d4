/*
 * Watches for the selected creature dying and, when the stored "smarttarget" option is on, moves
 * the selection to the creature list's best target. Startup must run before the handlers, since it
 * fills the option, creature list and hud fields they read. Both message handlers end in
 * SelectNewTarget: one keys on the dying animation's object id, the other on death chat text
 * naming the current creature. A hotkey selects the current target's target, and the "target"
 * command selects the nearest world object whose name matches a regular expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ACPlus.GUI;
using System.Drawing;
using Decal.Adapter;

namespace ACPlus {
    /// <summary>
    /// Handles lock ons to creatures and creature automatic switching on death
    /// </summary>
    [FriendlyName("Targetting Assistant")]
    public class TargetAssistant : PluginComponent {
        Option<bool> _smartTarget;
        Creatures _creatures;
        TargetHud _targetHud;

        internal override void Startup() {
            // Defaults to off; the checkbox added below is bound to this same option object.
            _smartTarget = Core.CharacterOptions.Add<bool>("smarttarget", false);
            _creatures = Core["Creatures List"] as Creatures;

            Core.OptionsWindow.AddGeneralOpt(new CheckBox("chkSmartTarget", 4, 4, -4, 21, "Arial", 16, Color.White,
                "Switch targets on kill", _smartTarget));
            Core.AddAnimationHandler(DyingAnimation, 17);
            Core.AddEventHandler(DeathMessage, 429);

            Core.AddHotkey("TargetsTarget", "Select the target of your current target",
                () => _creatures.SelectTargetsTarget());

            _targetHud = Core.GuiManager.Add<TargetHud>(new TargetHud());

            Core.AddCommandHandler("target", "Targets a named object (uses regexp)", Target);
        }

        /// <summary>
        /// Handler for chat messages for a death
        /// </summary>
        /// <param name="message"></param>
        void DeathMessage(Decal.Adapter.Message message) {
            // Hook smart targetting here 
            if (_smartTarget) {
                string text = message.Value<string>("text");
                Creature current = _creatures[Core.Hooks.CurrentSelection];
                // Both checks keep chat about some other kill from switching targets: the
                // selection must be a known creature already marked dying, and its name must
                // appear in the text.
                if (current != null && current.Dying && text.Contains(current.Name)) {
                    SelectNewTarget();
                }
            }
        }
        /// <summary>
        /// Handler for dying animation messages
        /// </summary>
        /// <param name="message"></param>
        void DyingAnimation(Decal.Adapter.Message message) {
            // Hook smart targetting here 
            if (_smartTarget) {
                int id = message.Value<int>("object");
                if (Core.Hooks.CurrentSelection == id) {
                    SelectNewTarget();
                }
            }
        }
        void SelectNewTarget() {
            int best = _creatures.BestTarget();
            // -1 means there is no candidate, so the current selection is left as it is.
            if (best != -1) {
                Core.Hooks.SelectItem(best);
            }
        }

        /// <summary>
        /// Command to target an object by name
        /// </summary>
        /// <param name="args"></param>
        private void Target(string args) {
            double closest = double.MaxValue;
            Decal.Adapter.Wrappers.WorldObject closestCreature = null;

            // Scans every world object; the strict less-than keeps the earlier object on equal
            // distances, and an empty pattern matches any name.
            foreach (Decal.Adapter.Wrappers.WorldObject wo in WorldFilter.GetAll()) {
                double dist = WorldFilter.Distance(CharacterFilter.Id, wo.Id);
                
                // args is used as a regular expression, so an invalid pattern makes Regex.IsMatch
                // throw.
                if (Regex.IsMatch(wo.Name, args) && dist < closest) {
                    closestCreature = wo;
                    closest = dist;
                }
            }

            if (closestCreature != null) {
                Core.SelectItem(closestCreature.Id);
            }
        }
    }
}
