/*
 * Follows the equipment manager as items are worn, wielded, identified and recharged, reading mana
 * figures from Equipment after each change.
 */
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

namespace ACPlus.Tests
{
    public class EquipmentTests
    {
        const int Coat = 0x7010, Sword = 0x7011;

        [Fact]
        public void WornItemsAreTrackedIdentifiedAndReidentifiedAfterAManaStone()
        {
            using (Game game = new Game())
            {
                // The coat is spawned before login, so it is already worn when the plugin starts.
                WorldObject coat = Game.Spawn(Coat, "Leather Coat", ObjectClass.Armor, 0, 0, "Container=" + Game.Me, "CurrentlyWornLocation=-1");
                game.LoggedIn();
                Equipment equipment = game.Component<Equipment>("Equipment Manager");
                Assert.Contains("identify " + Coat, ClientHost.Lines);
                // ID data with no identify reply since startup: its mana as it stands.
                coat.HasIdData = true;
                Assert.Equal(0, equipment.ManaRemaining(Coat));
                coat.SetValues("CurrentMana=700", "ManaRateOfChange=-0.05");
                Assert.Equal(700, equipment.ManaRemaining(Coat));

                Game.Spawn(Sword, "Sword", ObjectClass.MeleeWeapon, 0, 0, "Container=" + Game.Me);
                // A storage change that sets equipped slots makes the sword the weapon. Setting
                // them to zero later clears the weapon to -1.
                ClientHost.ChangeObject(Sword, WorldChangeType.StorageChange, "EquippedSlots=0x1000000");
                Assert.Equal(Sword, equipment.Weapon);
                Assert.Contains("identify " + Sword, ClientHost.Lines);
                ClientHost.Identify(Sword, "MaximumMana=3000", "CurrentMana=2500", "ManaRateOfChange=-0.05");
                // The range lets the sword lose one point through its negative rate between the
                // reply and the read.
                Assert.InRange(equipment.TotalManaRemaining, 700 + 2499, 700 + 2500);

                // Earlier identify requests are cleared so that only those caused by the mana
                // stone line count. The coat is not named in that line, so it is not asked for
                // again.
                ClientHost.Lines.Clear();
                ClientHost.Chat(0, "The Mana Stone gives 500 points of mana to the following items: Sword.");
                Assert.Contains("identify " + Sword, ClientHost.Lines);
                Assert.DoesNotContain("identify " + Coat, ClientHost.Lines);

                ClientHost.ChangeObject(Sword, WorldChangeType.StorageChange, "EquippedSlots=0");
                Assert.Equal(-1, equipment.Weapon);
            }
        }
    }
}
