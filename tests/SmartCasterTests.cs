/*
 * Checks the smart caster hotkeys. The spell's element comes from the target creature's weakness,
 * or else from the wielded wand's imbue. Caster sets up a character who can cast every spell used;
 * WriteDb sets creature weaknesses and is reset in finally so other tests do not inherit them. The
 * client's "cast" lines are the results. The file also checks the chat explanations when nothing
 * is cast, and that each spell id belongs to a single spell name.
 */
using System.Linq;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;
using static ACPlus.Tests.CreatureTests;

namespace ACPlus.Tests
{
    public class SmartCasterTests
    {
        /// <summary>
        /// Id of the wielded wand.
        /// </summary>
        const int Wand = 0x60000001;
        // Bolt VIII of each element, Slash..Lightning.
        static readonly int[] Bolts = { 4457, 4443, 4455, 4439, 4447, 4433, 4451 };

        /// <summary>A war and creature mage in magic mode with a wielded wand of the given imbue.</summary>
        static Game Caster(int imbue)
        {
            Game game = new Game().LoggedIn();
            ClientHost.SetSkill(34, TrainingType.Specialized, 500, 0);
            ClientHost.SetSkill(31, TrainingType.Specialized, 500, 0);
            ClientHost.SetVital(VitalType.CurrentMana, 500);
            ClientHost.LearnSpells(Bolts);
            ClientHost.LearnSpells(4423, 1785, 4481, 4440, 2075);
            // The wand sits in the character's own inventory, in equipped slot 0x1000000, with the
            // imbue flag the test passed in.
            ClientHost.AddObject(Wand, "Wand", ObjectClass.WandStaffOrb, "Container=" + Game.Me, "EquippedSlots=0x1000000", "Imbued=" + imbue);
            Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 1, 1);
            Game.Spawn(Mite, "Mite", ObjectClass.Monster, 2, 2);
            ClientHost.SetCombatMode(CombatState.Magic);
            return game;
        }

        /// <summary>
        /// Only the client's "cast" lines, in the order they were sent.
        /// </summary>
        static string[] Casts()
        {
            return ClientHost.Lines.Where(l => l.StartsWith("cast ")).ToArray();
        }

        [Fact]
        public void HotkeysCastTheWeaknessElseTheImbueOnTheSelectionOrASelectedPlayersTarget()
        {
            // The Drudge is weak to Fire, while the Mite has no entry and falls back to the wand's
            // imbue.
            WriteDb("<creatures><creature name=\"Drudge\" vuln=\"Fire\" /></creatures>");
            try
            {
                using (Caster(16))
                {
                    Game.Spawn(Friend, "Friend", ObjectClass.Player, 0, 1);
                    ClientHost.Receive(Targets(Friend, Mite));
                    ClientHost.Select(Drudge);
                    foreach (string hotkey in new[] { "Bolt", "Arc", "Ring", "Vuln", "Streak", "Imperil" })
                        Assert.True(ClientHost.Hotkey(hotkey));
                    ClientHost.Select(Friend);
                    ClientHost.Hotkey("Bolt");

                    string d = " " + Drudge;
                    // Fire is Bolts[3] = 4439 on the Drudge. The last cast goes to the Mite, the
                    // target of the selected player, using imbue 16 (Cold): Bolts[4] = 4447.
                    Assert.Equal(new[] { "cast 4439" + d, "cast 4423" + d, "cast 1785" + d, "cast 4481" + d, "cast 4440" + d, "cast 2075" + d,
                        "cast 4447 " + Mite }, Casts());
                }
            }
            finally
            {
                // The empty database is restored even if an assert fails.
                WriteDb("<creatures />");
            }
        }

        [Theory]
        [InlineData("Slash", 1, 0)]
        [InlineData("Pierce", 2, 1)]
        [InlineData("Bludgeon", 4, 2)]
        [InlineData("Fire", 8, 3)]
        [InlineData("Cold", 16, 4)]
        [InlineData("Acid", 32, 5)]
        [InlineData("Lightning", 64, 6)]
        public void EachWeaknessAndEachImbueChooseTheirElement(string weakness, int imbue, int element)
        {
            // Each row sets the weakness and the imbue to the same element, so both targets must
            // get the same bolt.
            WriteDb("<creatures><creature name=\"Drudge\" vuln=\"" + weakness + "\" /></creatures>");
            try
            {
                using (Caster(imbue))
                {
                    ClientHost.Select(Drudge);
                    ClientHost.Hotkey("Bolt");
                    ClientHost.Select(Mite);
                    ClientHost.Hotkey("Bolt");
                    // The Drudge gets its bolt from its weakness and the Mite from the imbue. For
                    // ("Cold", 16, 4), both casts are 4447.
                    Assert.Equal(new[] { "cast " + Bolts[element] + " " + Drudge, "cast " + Bolts[element] + " " + Mite }, Casts());
                }
            }
            finally
            {
                WriteDb("<creatures />");
            }
        }

        [Fact]
        public void ChatSaysWhyWhenNothingCanBeCast()
        {
            using (Caster(0))
            {
                ClientHost.Select(Mite);
                ClientHost.SetCombatMode(CombatState.Peace);
                // Outside magic mode the hotkey is refused.
                Assert.False(ClientHost.Hotkey("Bolt"));

                ClientHost.SetCombatMode(CombatState.Magic);
                ClientHost.Hotkey("Bolt");
                Assert.True(Game.Said("<AC+> Unable to identify creature vulnerability, or weapon imbue."));

                ClientHost.SetVital(VitalType.CurrentMana, 10);
                ClientHost.Hotkey("Imperil");
                // The character now has only 10 mana; the hotkey finds no spell it can use, says
                // so, and casts nothing.
                Assert.True(Game.Said("<AC+> No suitable spell to use."));
                Assert.Empty(Casts());

                // Clearing the lines means the repeated message below, and Casts, only see what
                // the next hotkey produces.
                ClientHost.Lines.Clear();
                // With EquippedSlots set to 0 the wand is no longer wielded, so there is no tool
                // and no imbue.
                ClientHost.ChangeObject(Wand, WorldChangeType.StorageChange, "EquippedSlots=0");
                ClientHost.Hotkey("Bolt");
                Assert.True(Game.Said("<AC+> Error- could not find wielded casting tool."));
                Assert.True(Game.Said("<AC+> Unable to identify creature vulnerability, or weapon imbue."));
                Assert.Empty(Casts());
            }
        }

        [Fact]
        public void EverySpellIdStandsInItsOwnRowOnly()
        {
            using (new Game().LoggedIn())
            {
                foreach (SpellName spell in System.Enum.GetValues(typeof(SpellName)))
                    foreach (int id in Spells.GetSpells(spell))
                        Assert.Equal(spell, Spells.Get(id));
            }
        }
    }
}
