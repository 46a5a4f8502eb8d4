/*
 * Checks the weapons list and the Switch hotkey. A weapon is assigned to a creature's row, or to a
 * weakness row, and Switch then equips that weapon against the selected monster. The tests check
 * the commands in the order the client sends them, the combat mode, and the chat reasons when no
 * switch is possible.
 */
using System.Linq;
using ACPlus.GUI;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;
using static ACPlus.Tests.CreatureTests;

namespace ACPlus.Tests
{
    public class WeaponTests
    {
        const int Sword = 0x60000020;

        /// <summary>Clicks the weapon cell of a row with the item selected.</summary>
        static void Assign(Container page, string row, int item)
        {
            ClientHost.Select(item);
            // The row is a split named "spl_" plus the row's text, and its weapon cell is the
            // "lblWeapon" label.
            Game.Click(Game.Find<Label>(Game.Find<HorizontalSplit>(page, "spl_" + row), "lblWeapon"));
        }

        [Fact]
        public void ClickingARowAssignsTheSelectedWeaponAndSwitchEquipsItInSteps()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 1, 1);
                ClientHost.AddObject(Sword, "Sword", ObjectClass.MeleeWeapon, "Container=" + Game.Me);
                OptionsPane page = game.Page("WeaponsList");
                ClientHost.Select(Drudge);
                Game.Click(Game.Find<Button>(page, "btnAdd"));
                Game.Wait(30);
                // Adding a creature also shows the weakness rows, such as the Fire row.
                Assert.NotNull(Game.Find<HorizontalSplit>(page, "spl_Vulnerable To Fire"));
                Assign(page, "Drudge", Sword);
                Assert.Equal("Sword", Game.Find<Label>(Game.Find<HorizontalSplit>(page, "spl_Drudge"), "lblWeapon").Text);

                ClientHost.SetCombatMode(CombatState.Melee);
                ClientHost.Select(Drudge);
                int from = ClientHost.Lines.Count;
                // Switch starts with the Drudge selected and the character in melee mode.
                Assert.True(ClientHost.Hotkey("Switch"));
                Game.Wait(350);
                // The switch waits until the sword reports it is equipped before it goes on.
                ClientHost.ChangeObject(Sword, WorldChangeType.StorageChange, "EquippedSlots=1");
                Game.Wait(350);

                // Identify lines are skipped and repeats dropped, leaving the steps in order:
                // select the sword, leave combat, use it, go back to melee, select the Drudge
                // again.
                Assert.Equal(new[] { "select " + Sword, "combat Peace", "use " + Sword, "combat Melee", "select " + Drudge },
                    ClientHost.Lines.Skip(from).Where(l => !l.StartsWith("identify")).Distinct());
                Assert.Equal(CombatState.Melee, ClientHost.Actions.CombatMode);
            }
        }

        [Fact]
        public void SwitchUsesTheWeaknessRowOfCreaturesWithoutARowOrSaysWhyItCannot()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Spawn(Mite, "Mite", ObjectClass.Monster, 1, 1);
                ClientHost.AddObject(Sword, "Sword", ObjectClass.MeleeWeapon, "Container=" + Game.Me);
                // With nothing selected the hotkey refuses and says why.
                Assert.False(ClientHost.Hotkey("Switch"));
                Assert.True(Game.Said("<AC+> No monster selected- no idea which weapon to switch to."));
                ClientHost.Select(Mite);
                Assert.False(ClientHost.Hotkey("Switch"));
                // The Mite has no row of its own, and the unknown-weakness row has no weapon yet.
                Assert.True(Game.Said("<AC+> No weapon specified to use against creatures  with unknown vulnerability."));

                // Assign leaves the sword selected, so the Mite has to be selected again before
                // switching.
                Assign(game.Page("WeaponsList"), "Unknown Vulnerability", Sword);
                ClientHost.Select(Mite);
                Assert.True(ClientHost.Hotkey("Switch"));
                ClientHost.ChangeObject(Sword, WorldChangeType.StorageChange, "EquippedSlots=1");
                Game.Wait(250);
                // After the switch the selection goes back to the Mite.
                Assert.Equal(Mite, ClientHost.Actions.CurrentSelection);
                Assert.Contains("select " + Sword, ClientHost.Lines);
            }
        }
    }
}
