/*
 * Rewrites kill messages in chat. For each colour-0 line, it asks ExperienceTracker whether the
 * text is a recorded death message and receives it with kill XP appended. If a kill-task count has
 * been recorded, it adds " [count/max]" and replaces the original line. When the showkilltasks
 * option is on, it parses "You have killed" task messages to record the count and maximum, and
 * hides those messages.
 */
using System;
using System.Collections.Generic;
using Decal.Adapter.Wrappers;
using Decal.Adapter;
using ACPlus.GUI;

namespace ACPlus
{
    [FriendlyName("Kill Quest Manager")]
    public class KillQuestManager : PluginComponent
    {
        private int _critterCount, _critterMax;
        private Option<bool> _showkilltasks;
        private ExperienceTracker _experienceTracker;

        internal override void Startup()
        {
            _showkilltasks = Core.CharacterOptions.Add<bool>("showkilltasks", false);
            Core.OptionsWindow.AddGeneralOpt(new CheckBox("chkShowKillTasks", 4, 4, -4, 21, "Arial", 16, System.Drawing.Color.White, "Show kill tasks on kill message", _showkilltasks));

            CoreManager.Current.ChatBoxMessage += new EventHandler<ChatTextInterceptEventArgs>(Current_ChatBoxMessage);
            // Looked up by its friendly name at startup, so ExperienceTracker must already be
            // registered with the core.
            _experienceTracker = (ExperienceTracker)Core["Experience Tracker"];
        }

        void Current_ChatBoxMessage(object sender, ChatTextInterceptEventArgs e)
        {
            if (e.Color == 0)
            {
                string xp = _experienceTracker.CheckForKillXP(e.Text.Trim());
                if (xp.Length > 0) // if there is kill xp
                {
                    // The count is shown once. _critterMax is cleared afterwards, so later kills
                    // show no count until another task message is parsed.
                    string progress = (_critterMax > 0 ? " [" + _critterCount + "/" + _critterMax + "]" : "");
                    e.Eat = true;
                    Core.Hooks.AddChatText(xp + progress, e.Target);
                    _critterMax = 0;
                }
            }

            if (_showkilltasks && e.Color == 0 && e.Text.StartsWith("You have killed "))
            {
                if (e.Text.Contains("must kill ") || e.Text.Contains("Your task is complete!"))
                {
                    // "You have killed " is 16 characters. For example, "You have killed 12
                    // Drudges! You must kill 20 ..." gives a count of 12. The text after "must
                    // kill " (10 characters) then gives a maximum of 20.
                    string rest = e.Text.Remove(0, 16).Trim();
                    _critterCount = int.Parse(rest.Remove(rest.IndexOf(' ')));

                    if (e.Text.Contains("Your task is complete!"))
                        _critterMax = _critterCount;
                    else
                    {
                        rest = e.Text.Remove(0, e.Text.IndexOf("must kill ") + 10);
                        _critterMax = int.Parse(rest.Remove(rest.IndexOf(' ')));
                    }
                    e.Eat = true;
                }
            }
        }
    }
}
