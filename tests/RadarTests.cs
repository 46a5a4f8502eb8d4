/*
 * Checks which radar blips the plugin adds and removes. Creatures are spawned, messages are fed to
 * the client, and options are ticked; Blips then reads the radar's current blips by type. The
 * blips covered are monsters attacking the character, tracked creature names, the selected
 * monster's target, and corpses of the character's kills.
 */
using System.Linq;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

using Xunit;

namespace ACPlus.Tests
{
    /// <summary>
    /// Jobs 19 and 20, and the corpse radar of job 18, on the radar stand-in.
    /// </summary>
    public class RadarTests
    {
        /// <summary>
        /// Object ids for the creatures and the corpse; each test makes its own Game.
        /// </summary>
        const int Drudge = 0x70000001, OtherDrudge = 0x70000002, Mite = 0x70000003, LateDrudge = 0x70000004, Kill = 0x60000001;

        static string[] Blips(string type)
        {
            // Only blips of an enabled type count. The result is their objects' names, in the
            // radar's order.
            return RadarService.Radar.Instance.Blips.Where(b => b.Type.Name == type && b.Type.Enabled).Select(b => b.Object.Name).ToArray();
        }

        [Fact]
        public void MonsterTargetingCharacterIsOnAttackersRadarUntilItStops()
        {
            using (Game game = new Game())
            {
                // The creatures are spawned before login, so the plugin already sees them when it
                // starts.
                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 0.01, 0);
                game.LoggedIn();
                // Opening the General page comes before the checkbox is looked up in the options
                // window.
                game.Page("General");
                Game.Click(Game.Find<GUI.CheckBox>(game.Plugin.OptionsWindow, "chkShowAttackers"));

                // The target's id stands at offset 20 of the raw message.
                ClientHost.Receive(new Message(0xF74C, "object=" + Drudge, "animation_type=6", "raw=" + new string('0', 40) + "01000050"));
                Assert.Equal(new[] { "Drudge" }, Blips("Attacker"));

                // Another message for the same object with a different animation type takes it off
                // the attackers.
                ClientHost.Receive(new Message(0xF74C, "object=" + Drudge, "animation_type=7"));
                Assert.Empty(Blips("Attacker"));
            }
        }

        [Fact]
        public void AddCreatureHighlightsEveryMonsterOfThatNameAndCountsThem()
        {
            using (Game game = new Game())
            {
                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 0.01, 0);
                Game.Spawn(OtherDrudge, "Drudge", ObjectClass.Monster, 0.02, 0);
                Game.Spawn(Mite, "Mite", ObjectClass.Monster, 0.03, 0);
                game.LoggedIn();
                OptionsPane page = game.Page("Creature Tracking");
                Game.Click(Game.Find<GUI.CheckBox>(page, "chkEnable"));
                ClientHost.Select(Drudge);
                Game.Click(Game.Find<GUI.Button>(page, "btnAddNew"));

                // Both monsters named Drudge are highlighted, not just the selected one, and the
                // Mite is not.
                Assert.Equal(new[] { "Drudge", "Drudge" }, Blips("Highlighted"));
                Assert.Equal("2", Game.Find<GUI.Label>(game.Plugin.GuiManager, "HighlightCount").Text);

                // A Drudge that came while its name was unticked goes with the name's removal.
                GUI.Container row = Game.Find<GUI.Container>(page, "conDrudge");
                Game.Click(Game.Find<GUI.CheckBox>(row, "chkEnable"));
                Game.Spawn(LateDrudge, "Drudge", ObjectClass.Monster, 0.04, 0);
                Game.Click(Game.Find<GUI.Picture>(row, "imgRemove"));
                Assert.Null(Game.Find<GUI.Container>(page, "conDrudge"));
                // The Drudge spawned while its name was unticked is dropped too, so the count
                // falls to 0, not 1.
                Assert.Equal("0", Game.Find<GUI.Label>(game.Plugin.GuiManager, "HighlightCount").Text);
            }
        }

        [Fact]
        public void SelectedMonstersTargetIsOnRadarWhenTargetsTargetIsShown()
        {
            using (Game game = new Game())
            {
                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 0.01, 0);
                Game.Spawn(Mite, "Friend", ObjectClass.Player, 0.02, 0);
                game.LoggedIn();
                Game.Click(Game.Find<GUI.CheckBox>(game.Page("Target hud"), "chkShowTarget"));
                // The Drudge's message names the player as its target before the Drudge is
                // selected.
                ClientHost.Receive(new Message(0xF74C, "object=" + Drudge, "animation_type=0", "animation_1=88", "targetid=" + Mite));

                ClientHost.Select(Drudge);
                Assert.Equal(new[] { "Friend" }, Blips("Target of Target (Player)"));
                // Selecting what is no creature takes the blip away.
                ClientHost.Select(0);
                // Clearing the selection empties the radar entirely, not just the target-of-target
                // type.
                Assert.Empty(RadarService.Radar.Instance.Blips);
            }
        }

        [Fact]
        public void HighlightedCorpseIsOnRadarWhenCorpsesAreShown()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Click(Game.Find<GUI.CheckBox>(game.Page("Corpse Tracking"), "chkBlips"));
                Game.Spawn(Kill, "Corpse of Drudge", ObjectClass.Corpse, 0.001, 0);
                // An unidentified corpse gets no blip; only after being identified as the
                // character's kill does it show.
                Assert.Empty(Blips("Corpse"));

                ClientHost.Identify(Kill, "FullDescription=Killed by Tester.");
                Assert.Equal(new[] { "Corpse of Drudge" }, Blips("Corpse"));
            }
        }
    }
}
