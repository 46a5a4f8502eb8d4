/*
 * Checks experience tracking: gains and skill-check messages are fed in, then the tracker's totals
 * and hourly rates are read. Backdate shifts the tracker's private timestamps by reflection, so
 * the five-minute rolling window can be tested without waiting. The fellowship test shows that a
 * skill check's unassigned share depends on the size of the fellowship.
 */
using System;
using System.Collections;
using System.Reflection;
using ACPlus.GUI;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

namespace ACPlus.Tests
{
    public class ExperienceTests
    {
        const int Friend = 0x50000002;

        static void SkillCheck(int xp)
        {
            // Message 733 reports skill 33's new experience with a difficulty of 150. The gain is
            // the rise over the skill's last known experience.
            ClientHost.Receive(new Message(733, "key=33", "value.xp=" + xp, "value.diff=150"));
        }

        [Fact]
        public void GainsAndSkillChecksAreShownAndCountedUntilReset()
        {
            using (Game game = new Game().LoggedIn())
            {
                ExperienceTracker tracker = game.Component<ExperienceTracker>("Experience Tracker");
                OptionsPane page = game.Page("Experience");
                Game.Click(Game.Find<CheckBox>(page, "chkShowAllXpGains"));
                Game.Click(Game.Find<CheckBox>(page, "chkShowSkillChecks"));
                ClientHost.SetSkill(33, TrainingType.Specialized, 200, 10000);

                ClientHost.Xp(1000);
                // The skill goes from 10,000 to 11,250, a gain of 1,250. A tenth of that, 125,
                // goes to unassigned, which gives the 1,375 in the message and in MyTotalXP.
                SkillCheck(11250);

                // Formatting with N0 matches the grouping the chat line uses under the current
                // culture.
                Assert.Contains("chat 0 <AC+> Gained " + 1000.ToString("N0") + " experience.", ClientHost.Lines);
                Assert.Contains("chat 0 <AC+> Passed skill check of 150 on Life Magic, 1375 XP gained, 125 to unassigned XP.", ClientHost.Lines);
                // Within five minutes of the reset both rates divide by the time since it.
                Game.Wait(50);
                double xph = tracker.XPH;
                // The rolling rate is read a moment after XPH while time moves on, so the check
                // uses a band rather than equality.
                Assert.InRange(tracker.RollingXPH, xph * 0.9, xph + 1);
                Assert.True(tracker.MyRollingXPH > 0);
                Assert.Equal(1375, tracker.MyTotalXP);

                ClientHost.Type("/ac+ reset");
                Assert.Equal(0, tracker.TotalXP);
                Assert.Equal(0, tracker.RollingXPH);
                Assert.Equal(0, tracker.MyRollingXPH);
            }
        }

        [Fact]
        public void RollingFiguresKeepOnlyTheLastFiveMinutes()
        {
            using (Game game = new Game().LoggedIn())
            {
                ExperienceTracker tracker = game.Component<ExperienceTracker>("Experience Tracker");
                ClientHost.Xp(6000);
                SkillCheck(1000);
                Backdate(tracker, TimeSpan.FromMinutes(6));
                ClientHost.Xp(4000);
                SkillCheck(100);

                // After backdating six minutes, only the new 4,000 falls within the five minutes,
                // and 4,000 per five minutes is 48,000 an hour. The second check's 100 plus its
                // tenth gives 110, also multiplied by 12.
                Assert.Equal(4000 * 12, tracker.RollingXPH, 3);
                Assert.Equal(110 * 12, tracker.MyRollingXPH, 3);
                // XPH still counts all 10,000 since the reset, which is now a little over six
                // minutes ago, so the rate is just under 100,000 an hour.
                Assert.InRange(tracker.XPH, 99000, 100000);
            }
        }

        [Fact]
        public void FellowshipTracksMembersLeaderAndXpShare()
        {
            using (Game game = new Game().LoggedIn())
            {
                Fellowship fellowship = game.Component<Fellowship>("Fellowship");
                Game.Spawn(Friend, "Friend", ObjectClass.Player, 1, 1);
                ClientHost.Fellowship(FellowshipEventType.Create, Game.Me);
                ClientHost.Fellowship(FellowshipEventType.Recruit, Friend);
                // The fellowship update names Friend as leader and lists both members.
                ClientHost.Receive(new Message(0x2BE, "leader=" + Friend, "fellows.0.0.fellow=" + Game.Me, "fellows.0.0.name=Tester",
                    "fellows.1.0.fellow=" + Friend, "fellows.1.0.name=Friend"));
                ClientHost.Type("/ac+ leader");
                Assert.Contains("chat 0 <AC+> Fellowship leader: Friend", ClientHost.Lines);
                Assert.True(fellowship.IsFellow("Friend"));

                // Two members share 0.75 of the unassigned tenth: 125 * 0.75 rounds to 94.
                SkillCheck(1250);
                Assert.Equal(1250 + 94, game.Component<ExperienceTracker>("Experience Tracker").MyTotalXP);

                ClientHost.Fellowship(FellowshipEventType.Quit, Friend);
                Assert.False(fellowship.IsFellow("Friend"));
                Assert.Equal(1, fellowship.Count);
                ClientHost.Fellowship(FellowshipEventType.Dismiss, Game.Me);
                Assert.Equal(0, fellowship.Count);
            }
        }

        /// <summary>Moves the last reset and every gain so far back in time.</summary>
        static void Backdate(ExperienceTracker tracker, TimeSpan age)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo reset = typeof(ExperienceTracker).GetField("_lastXPReset", flags);
            // The reset time moves back too, so XPH divides by the longer span.
            reset.SetValue(tracker, (DateTime)reset.GetValue(tracker) - age);
            foreach (string name in new[] { "_xpEvents", "_myXPEvents" })
            {
                object queue = typeof(ExperienceTracker).GetField(name, flags).GetValue(tracker);
                // The entries are copied out before Clear, then each is shifted and enqueued again
                // in the same order. This way the change holds even if the event type is a struct.
                ArrayList events = new ArrayList((ICollection)queue);
                queue.GetType().GetMethod("Clear").Invoke(queue, null);
                foreach (object xpEvent in events)
                {
                    FieldInfo when = xpEvent.GetType().GetField("When", flags);
                    when.SetValue(xpEvent, (DateTime)when.GetValue(xpEvent) - age);
                    queue.GetType().GetMethod("Enqueue").Invoke(queue, new[] { xpEvent });
                }
            }
        }
    }
}
