/*
 * Tests the creature list, the target hud and the creature weakness database using server messages
 * built by the helpers here. Identify gives full vitals, Targets gives a movement that names a
 * target, and Animation gives an animation with an optional target. Creatures are looked up by id
 * in the Creatures component and take their health, target and dying state from these messages.
 * Weaknesses are stored by creature name in Creatures.xml under the settings folder, so tests that
 * change them rewrite the file to an empty list in finally blocks.
 */
using System;
using System.IO;
using ACPlus.GUI;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

namespace ACPlus.Tests
{
    public class CreatureTests
    {
        /// <summary>
        /// These are internal so other test classes can use the ids and message helpers through a
        /// static import.
        /// </summary>
        internal const int Drudge = 0x70000001, Mite = 0x70000002, Friend = 0x50000002;

        internal static string DbPath
        {
            get { return Path.Combine(Game.Settings, "ACPlus", "Creatures.xml"); }
        }

        /// <summary>Writes the creature database the plugin loads at start; tests restore "&lt;creatures /&gt;".</summary>
        internal static void WriteDb(string xml)
        {
            File.WriteAllText(DbPath, xml);
        }

        internal static Message Identify(int id, int health, int healthMax)
        {
            // Event 201 carries absolute vitals: health and healthMax here become Health and
            // MaxHealth.
            return new Message(0xF7B0, "event=201", "object=" + id, "health=" + health, "healthMax=" + healthMax,
                "stamina=10", "staminaMax=10", "mana=0", "manaMax=0");
        }

        /// <summary>A movement message (type 6) turning attacker toward target; the target id is the int at offset 20.</summary>
        internal static Message Targets(int attacker, int target)
        {
            // The forty zero characters are the hex for the 20 bytes ahead of offset 20.
            // BitConverter then writes the id's bytes in machine order as dash-separated hex
            // pairs.
            return new Message(0xF74C, "object=" + attacker, "animation_type=6",
                "raw=" + new string('0', 40) + BitConverter.ToString(BitConverter.GetBytes(target)));
        }

        internal static Message Animation(int id, int animation, int target = 0)
        {
            return new Message(0xF74C, "object=" + id, "animation_type=0", "animation_1=" + animation, "targetid=" + target);
        }

        [Fact]
        public void HealthTargetAndDyingFollowServerMessages()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 1, 1);
                Game.Spawn(Friend, "Friend", ObjectClass.Player, 0, 1);
                Creatures creatures = game.Component<Creatures>("Creatures List");
                Creature drudge = creatures[Drudge];

                ClientHost.Receive(Identify(Drudge, 60, 80));
                Assert.Equal(60, drudge.Health);
                // Event 448 gives health as a fraction of the known maximum: 0.25 of 80 is 20, and
                // the maximum stays 80.
                ClientHost.Receive(new Message(0xF7B0, "event=448", "object=" + Drudge, "health=0.25"));
                Assert.Equal(20, drudge.Health);
                Assert.Equal(80, drudge.MaxHealth);

                ClientHost.Receive(Targets(Drudge, Friend));
                Assert.Same(creatures[Friend], drudge.Target);
                // A type 7 movement clears the target, and an animation message with a targetid
                // sets it again.
                ClientHost.Receive(new Message(0xF74C, "object=" + Drudge, "animation_type=7"));
                Assert.Null(drudge.Target);
                ClientHost.Receive(Animation(Drudge, 90, Friend));
                Assert.Same(creatures[Friend], drudge.Target);

                // Animation 17 with no target marks the creature as dying.
                ClientHost.Receive(Animation(Drudge, 17));
                Assert.True(drudge.Dying);
            }
        }

        [Fact]
        public void UnidentifiedHealthIsAPercentageAndReleasedCreaturesAreDropped()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Spawn(Mite, "Mite", ObjectClass.Monster, 1, 1);
                Creatures creatures = game.Component<Creatures>("Creatures List");
                // With no identify yet, the maximum is taken as 100, so a fraction of 0.5 reads as
                // 50 of 100.
                ClientHost.Receive(new Message(0xF7B0, "event=448", "object=" + Mite, "health=0.5"));
                Assert.Equal(50, creatures[Mite].Health);
                Assert.Equal(100, creatures[Mite].MaxHealth);

                // Once the object leaves the world, the indexer returns null rather than a stale
                // entry.
                ClientHost.RemoveObject(Mite);
                Assert.Null(creatures[Mite]);
            }
        }

        [Fact]
        public void TargetHudShowsHealthAndStoresTheWeaknessChosenFromItsMenu()
        {
            // Choosing a weakness writes the database, so the file is reset whatever the outcome.
            try
            {
                using (Game game = new Game().LoggedIn())
                {
                    Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 1, 1);
                    ClientHost.Receive(Identify(Drudge, 60, 80));
                    Game.Click(Game.Find<CheckBox>(game.Page("Target hud"), "chkEnabled"));
                    ClientHost.Select(Drudge);
                    Game.Wait(30);

                    Base hud = Game.Find<Base>(game.Plugin.GuiManager, "hudTarget");
                    Base menu = Game.Find<Base>(game.Plugin.GuiManager, "hudVulnMenu");
                    Picture icon = Game.Find<Picture>(hud, "imgVulnType");
                    Assert.True(hud.Visible);
                    Label health = Game.Find<Label>(hud, "lblCreatureHealth");
                    // Health is shown as current and maximum with two spaces on each side of the
                    // slash; icon 0 means no weakness is known.
                    Assert.Equal("60  /  80", health.Text);
                    Assert.Equal(0, icon.Image);
                    // A fraction update redraws the hud: half of 80 gives 40.
                    ClientHost.Receive(new Message(0xF7B0, "event=448", "object=" + Drudge, "health=0.5"));
                    Assert.Equal("40  /  80", health.Text);

                    // Clicking the weakness icon opens the menu. Picking a weakness closes it,
                    // changes the icon and stores the choice under the creature's name.
                    Game.Click(icon);
                    Assert.True(menu.Visible);
                    Game.Wait(30);
                    Game.Click(Game.Find<Picture>(menu, "imgFire"));
                    Assert.False(menu.Visible);
                    Assert.Equal(0x5B39, icon.Image);
                    Assert.Equal("Fire", game.Component<CreatureDB>("Creature Database").GetVuln("Drudge"));

                    // The menu closes when its creature leaves the world; a choice then changes nothing.
                    Game.Click(icon);
                    ClientHost.RemoveObject(Drudge);
                    Assert.False(menu.Visible);
                    Game.Click(icon);
                    Game.Wait(30);
                    Game.Click(Game.Find<Picture>(menu, "imgCold"));
                    Assert.False(menu.Visible);
                    Assert.Equal("Fire", game.Component<CreatureDB>("Creature Database").GetVuln("Drudge"));
                }
            }
            finally
            {
                WriteDb("<creatures />");
            }
        }

        [Fact]
        public void WeaknessesLoadAtStartAndAreSavedAtLogoff()
        {
            // The apostrophe in the name checks that names survive the XML round trip both when
            // read and when written.
            WriteDb("<creatures><creature name=\"Drudge's Pet\" vuln=\"Acid\" /></creatures>");
            try
            {
                using (Game game = new Game().LoggedIn())
                {
                    CreatureDB db = game.Component<CreatureDB>("Creature Database");
                    Assert.Equal("Acid", db.GetVuln("Drudge's Pet"));
                    db.SetVuln("Drudge's Pet", "Cold");
                    db.SetVuln("Mite", "Fire");
                    // A name with no entry reads as Unknown.
                    Assert.Equal("Unknown", db.GetVuln("Drudge"));
                    // Logoff saves the database, so the file is read after it, while the game is
                    // still open.
                    ClientHost.Logoff();

                    string saved = File.ReadAllText(DbPath);
                    Assert.Contains("<creature name=\"Drudge's Pet\" vuln=\"Cold\" />", saved);
                    Assert.Contains("<creature name=\"Mite\" vuln=\"Fire\" />", saved);
                }

                // With no file yet, the database still starts and knows no weakness.
                File.Delete(DbPath);
                using (Game game = new Game().LoggedIn())
                {
                    Assert.Equal("Unknown", game.Component<CreatureDB>("Creature Database").GetVuln("Mite"));
                    ClientHost.Logoff();
                }
            }
            finally
            {
                WriteDb("<creatures />");
            }
        }
    }
}
