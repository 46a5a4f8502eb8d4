/*
 * Checks the corpse tracker's list against corpses spawned in the world. Each corpse is identified
 * through ClientHost, and only those whose description names Tester as killer become rows in the
 * lstCorpses list box and count in the CorpseCount label. The test then toggles arrow markers,
 * opens one corpse with a server message, and removes the other with its row's remove picture.
 * Rows and count are checked after each step.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

namespace ACPlus.Tests
{
    /// <summary>
    /// Job 18: the Corpse Tracker lists the corpses of the character's kills in Unlooted Corpses.
    /// </summary>
    public class CorpseTests
    {
        const int Kill = 0x60000001, OtherKill = 0x60000002, StrangersKill = 0x60000003;

        static GUI.ListBox Rows(Game game)
        {
            // The list lives in the tracker's own ListWindow, not in an options page.
            return Game.Find<GUI.ListBox>(game.Component<CorpseTracker>("Corpse Tracker").ListWindow, "lstCorpses");
        }

        static int Count(GUI.ListBox rows)
        {
            return Game.All<CorpseListItem>(rows).Count;
        }

        /// <summary>
        /// Spawns the corpse and requires that the plugin asked to identify it. It then answers
        /// with a description whose killer name decides whether the corpse is listed.
        /// </summary>
        static void Corpse(int id, string of, string killer)
        {
            Game.Spawn(id, "Corpse of " + of, ObjectClass.Corpse, 0.001, 0);
            Assert.Contains("identify " + id, ClientHost.Lines);
            ClientHost.Identify(id, "FullDescription=Killed by " + killer + ".");
        }

        [Fact]
        public void OwnKillsAreListedUntilOpenedOrRemovedAndStrangersKillsAreNot()
        {
            using (Game game = new Game().LoggedIn())
            {
                Corpse(Kill, "Drudge", "Tester");
                Corpse(OtherKill, "Mite", "Tester");
                Corpse(StrangersKill, "Rat", "Someone");
                Game.Wait(30);

                GUI.ListBox rows = Rows(game);
                Assert.Equal(2, Count(rows));
                Assert.Equal("Drudge", Game.Find<GUI.Label>(rows, "lblName").Text);
                // The time column reads minutes and seconds, from 4:00 to 5:59 just after the
                // spawn.
                Assert.Matches(new Regex("^[45]:[0-5][0-9]$"), Game.Find<GUI.Label>(rows, "lblTime").Text);
                Assert.Equal("2", Game.Find<GUI.Label>(game.Plugin.GuiManager, "CorpseCount").Text);

                // Arrows mark the highlighted corpses only while they are ticked.
                Assert.Empty(ClientHost.Markers);
                GUI.CheckBox arrows = Game.Find<GUI.CheckBox>(game.Page("Corpse Tracking"), "chkArrows");
                Game.Click(arrows);
                // There is one marker per listed corpse, and the stranger's corpse gets none.
                Assert.Equal(2, ClientHost.Markers.Count);
                // They take a new arrow colour at once.
                ((Option<int>)game.Plugin.CharacterOptions.AddGroup("corpsetracker").AddGroup("corpsearrow")["red"]).Value = 0;
                Assert.All(ClientHost.Markers, marker => Assert.Equal(unchecked((int)0xFF00C000), marker.Color));
                Game.Click(arrows);
                Assert.Empty(ClientHost.Markers);

                // Opening a corpse shows its contents (game event 0x196). Its row is no longer kept up to date.
                GUI.Label opened = Game.Find<GUI.Label>(rows, "lblName");
                ClientHost.Receive(new Message(0xF7B0, "event=0x196", "container=" + Kill));
                // The opened corpse drops out, so the first row is now the Mite.
                Assert.Equal("Mite", Game.Find<GUI.Label>(rows, "lblName").Text);
                // Blanking the old label and waiting over a second shows that nothing writes to it
                // any more.
                opened.Text = "";
                Game.Wait(1100);
                Assert.Equal("", opened.Text);

                // The window is shown first so the press reaches the remove picture; the press
                // alone, with no release, removes the row.
                game.Component<CorpseTracker>("Corpse Tracker").ListWindow.Visible = true;
                Game.Wait(30);
                Game.Mouse(Game.WM_LBUTTONDOWN, Game.Middle(Game.Find<GUI.Picture>(rows, "imgRemove")).X, Game.Middle(Game.Find<GUI.Picture>(rows, "imgRemove")).Y);
                Assert.Equal(0, Count(rows));
                Assert.Equal("0", Game.Find<GUI.Label>(game.Plugin.GuiManager, "CorpseCount").Text);
            }
        }
    }
}
