/*
 * Measures experience earned since the last reset in two ways. The first counts every total gain
 * reported by the character filter. The second counts the share credited to the player's own
 * actions: skill-check gains from message 733, and kill XP credited when KillQuestManager passes a
 * chat line to CheckForKillXP that matches a death message recorded from event 429. Each gain is
 * also queued with its timestamp. ClearQueues drops entries older than five minutes and subtracts
 * them from the rolling sums, so most rate properties call it first. Reset stamps a new start time
 * and zeroes the counters, and Startup calls it once.
 */
using System;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using System.Collections.Generic;
using Decal.Filters;
using ACPlus.GUI;

namespace ACPlus
{
    [FriendlyName("Experience Tracker")]
    public class ExperienceTracker : PluginComponent
    {
        // Xp / Hr
        private List<string> _deathMessages = new List<string>();
        /// <summary>
        /// Events are enqueued as they happen, so the oldest is always at the front. ClearQueues
        /// depends on this to stop at the first event still inside the window.
        /// </summary>
        private Queue<XPEvent> _xpEvents = new Queue<XPEvent>();
        private Queue<XPEvent> _myXPEvents = new Queue<XPEvent>();
        private DateTime _lastXPReset;
        /// <summary>
        /// _lastXP is the most recent total gain. _lastSkillGain sums skill-check XP received since
        /// a total gain at least that large. CheckForKillXP subtracts it from _lastXP to leave the
        /// kill's share.
        /// </summary>
        private int _totalXP, _lastXP, _rollingXP, _myXP, _myRollingXP, _lastSkillGain;
        private TimeSpan _sinceReset;
        private Option<bool> _optShowXp, _optShowSkillCheck, _optShowKillXp;

        private CharacterFilter _cf = CoreManager.Current.CharacterFilter;

        internal override void Startup()
        {
            OptionGroup charopts = Core.CharacterOptions.AddGroup("xptracking");
            _optShowXp = charopts.Add<bool>("showxp", false);
            _optShowSkillCheck = charopts.Add<bool>("showskillcheck", false);
            _optShowKillXp = charopts.Add<bool>("showkillxp", false);

            // build gui
            OptionsPane xppane = Core.OptionsWindow.Add(new OptionsPane("Experience", new System.Drawing.Size(100, 100)));
            xppane.Add(new CheckBox("chkShowAllXpGains", 4, 4, -4, 21, "Arial", 16, System.Drawing.Color.White, "Show all experience gains", _optShowXp));
            xppane.Add(new CheckBox("chkShowSkillChecks", 4, 25, -4, 42, "Arial", 16, System.Drawing.Color.White, "Show skill checks", _optShowSkillCheck));
            xppane.Add(new CheckBox("chkShowKillXp", 4, 46, -4, 63, "Arial", 16, System.Drawing.Color.White, "Show kill experience", _optShowKillXp));

            _cf.ChangeExperience += new EventHandler<ChangeExperienceEventArgs>(OnChangeExperience);
            Core.AddMessageHandler(OnSkillInfo, 733);
            Core.AddEventHandler(OnDeathMessage, 429);

            Core.AddCommandHandler("reset", "Resets xp meters.", (e) =>
            {
                Reset();
            });

            Reset();
        }

        internal override void Shutdown()
        {
            // Removing a delegate matches on target and method, so the newly created handler
            // detaches the one attached in Startup.
            _cf.ChangeExperience -= new EventHandler<ChangeExperienceEventArgs>(OnChangeExperience);
        }

        public double XPH
        {
            get
            {
                ClearQueues();

                // Whole-session average, floored. For example, 120,000 XP over 0.5 hours gives
                // 240,000. Elapsed time is zero only when no time has passed since the reset.
                if (_sinceReset.TotalHours != 0)
                    return Math.Floor(_totalXP / _sinceReset.TotalHours);
                else return 0;
            }
        }

        public double RollingXPH
        {
            get
            {
                ClearQueues();

                if (_sinceReset.TotalHours != 0)
                {
                    // Once the session is older than five minutes, the rolling sum covers a full
                    // five-minute window and is divided by 5/60 hour. Before that it is divided by
                    // the elapsed time. For example, 10,000 XP in the window gives 120,000 per
                    // hour. Unlike XPH, the result is not floored.
                    return _rollingXP / (_lastXPReset < DateTime.Now.AddMinutes(-5) ? 5.0 / 60.0 : _sinceReset.TotalHours);
                }
                else
                    return 0;
            }
        }

        public double MyXPH
        {
            get
            {
                // Does not call ClearQueues, so it divides by the elapsed time stored by the last
                // Reset or ClearQueues call.
                if (_sinceReset.TotalHours != 0)
                    return Math.Floor(_myXP / _sinceReset.TotalHours);
                else return 0;
            }
        }

        public double MyRollingXPH
        {
            get
            {
                ClearQueues();

                if (_sinceReset.TotalHours != 0)
                    return _myRollingXP / (_lastXPReset < DateTime.Now.AddMinutes(-5) ? 5.0 / 60.0 : _sinceReset.TotalHours);
                else return 0;
            }
        }

        public double MyPercentage
        {
            get
            {
                // Returns a fraction rather than a percent: 30,000 of 120,000 gives 0.25.
                if (_totalXP != 0)
                    return _myXP / (double)_totalXP;
                else return 0;
            }
        }

        public double MyRollingPercentage
        {
            get
            {
                ClearQueues();

                if (_rollingXP != 0)
                    return _myRollingXP / (double)_rollingXP;
                else return 0;
            }
        }

        public int TotalXP
        {
            get { return _totalXP; }
        }

        public int MyTotalXP
        {
            get { return _myXP; }
        }

        private void ClearQueues()
        {
            _sinceReset = DateTime.Now - _lastXPReset;

            // Each expired entry is subtracted from the running sum as it is dropped, which keeps
            // _rollingXP equal to the sum of the amounts still queued.
            while (_xpEvents.Count > 0 && _xpEvents.Peek().When < DateTime.Now.AddMinutes(-5))
                _rollingXP -= _xpEvents.Dequeue().Amount;

            while (_myXPEvents.Count > 0 && _myXPEvents.Peek().When < DateTime.Now.AddMinutes(-5))
                _myRollingXP -= _myXPEvents.Dequeue().Amount;
        }

        public void Reset()
        {
            _xpEvents.Clear();
            _myXPEvents.Clear();
            _lastXPReset = DateTime.Now;
            _sinceReset = DateTime.Now - _lastXPReset;
            _totalXP = 0;
            _rollingXP = 0;
            _myXP = 0;
            _myRollingXP = 0;
            _lastXP = 0;
        }

        private void OnChangeExperience(object sender, ChangeExperienceEventArgs e)
        {
            // Only total-type changes are counted, so other experience event types never reach the
            // counters.
            if (e.Type.Equals(PlayerXPEventType.Total))
            {
                if (_optShowXp)
                    Core.Hooks.AddChatText("<AC+> Gained " + e.Amount.ToString("N0") + " experience.", 0);

                _lastXP = e.Amount;
                _totalXP += e.Amount;
                _xpEvents.Enqueue(new XPEvent(e.Amount));
                _rollingXP += e.Amount;

                // A total gain at least as large as the accumulated skill XP clears it. For
                // example, 500 skill XP followed by a total gain of 2,000 resets _lastSkillGain to
                // 0.
                if (e.Type == PlayerXPEventType.Total && e.Amount >= _lastSkillGain)
                    _lastSkillGain = 0;
            }
        }

        private void OnSkillInfo(Message message)
        {
            int key = message.Value<int>("key");
            int newXP = message.Value<MessageStruct>("value").Value<int>("xp");
            // The message key is offset by 50 to form a SkillType. The chat output later subtracts
            // 50 again to look up the skill table.
            SkillType skill = (SkillType)(key + 50);
            // The gain is the new XP figure minus the stored total for that skill, read before the
            // stored total is updated.
            int diffXP = newXP - Core.Hooks.SkillTotalXP[skill];
            int rate = message.Value<MessageStruct>("value").Value<int>("diff");
            // Adds 10% of the gain, then scales it by the fellowship XPMod. The tiny addend makes
            // exact halves round up under Math.Round's default banker's rounding: a gain of 25
            // gives 2.5, which rounds to 3 rather than 2. For example, a gain of 1,000 with XPMod
            // 0.5 gives 100, then 50, for a total of 1,050.
            int unassigned = (int)Math.Round(diffXP * 0.10 + 0.000001);
            unassigned = (int)Math.Round(unassigned * ((Fellowship)Core["Fellowship"]).XPMod + 0.000001);
            int totalgain = diffXP + unassigned;
            _myRollingXP += totalgain;
            _myXP += totalgain;
            _myXPEvents.Enqueue(new XPEvent(totalgain));

            // A skill gain equal to the last total gain is not added to _lastSkillGain.
            if (_lastXP != totalgain)
                _lastSkillGain += totalgain;

            if (_optShowSkillCheck)
                Core.Hooks.AddChatText("<AC+> Passed skill check of " + rate + " on " +
                    ((IdNameTable<Skill>)CoreManager.Current.Filter<FileService>().SkillTable).GetById((int)skill - 50).Name + ", " +
                    totalgain + " XP gained, " + unassigned + " to unassigned XP.", 0);
        }

        private void OnDeathMessage(Message message)
        {
            _deathMessages.Add(message.Value<string>("text"));
        }

        internal string CheckForKillXP(string deathMsg)
        {
            // Returns "" for text that is not a recorded death message; the caller treats that as
            // no kill. If the option is off or no total gain is pending, it returns the text
            // unchanged and keeps it in the list.
            if (_deathMessages.Contains(deathMsg))
            {
                if (!_optShowKillXp || _lastXP == 0)
                    return deathMsg;

                // For example, _lastXP of 5,000 minus _lastSkillGain of 1,200 appends " <3,800
                // xp>". The N0 format uses the culture's group separator.
                _lastXP -= _lastSkillGain;
                string xp = deathMsg + " <" + _lastXP.ToString("N0") + " xp>";
                _deathMessages.Remove(deathMsg);
                _myXPEvents.Enqueue(new XPEvent(_lastXP));
                _myXP += _lastXP;
                _myRollingXP += _lastXP;
                _lastXP = 0;
                _lastSkillGain = 0;
                return xp;
            }
            else
                return "";
        }

        private struct XPEvent
        {
            internal DateTime When;
            internal int Amount;

            internal XPEvent(int amount)
            {
                // The timestamp is taken at construction, so an event's age runs from when the
                // gain was processed.
                When = DateTime.Now;
                Amount = amount;
            }
        }
    }
}
