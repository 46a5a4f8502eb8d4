/*
 * Tests the healing hotkeys against a staged character. Skills, vitals, inventory, combat mode and
 * selection are set through ClientHost, the hotkey is fired, and the action lines the plugin sends
 * are compared in order. CreatureTests is imported statically for its ids and message helpers.
 */
using System.Linq;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;
using static ACPlus.Tests.CreatureTests;

namespace ACPlus.Tests
{
    public class HealerTests
    {
        const int Pack = 0x60000010, Kit = 0x60000011, BestKit = 0x60000012;

        [Fact]
        public void HealUsesTheBestKitInStepsThenRestoresModeAndSelection()
        {
            using (new Game().LoggedIn())
            {
                ClientHost.SetSkill(21, TrainingType.Trained, 100, 0);
                ClientHost.SetVital(VitalType.MaximumHealth, 100);
                ClientHost.SetVital(VitalType.CurrentHealth, 40);
                ClientHost.AddObject(Pack, "Pack", ObjectClass.Unknown, "Container=" + Game.Me);
                ClientHost.AddObject(Kit, "Kit", ObjectClass.HealingKit, "Container=" + Game.Me, "Value=100");
                // The kit with the higher Value sits in a side pack, so the choice is not limited
                // to the main pack.
                ClientHost.AddObject(BestKit, "Best Kit", ObjectClass.HealingKit, "Container=" + Pack, "Value=500");
                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 1, 1);
                ClientHost.SetCombatMode(CombatState.Magic);
                ClientHost.Select(Drudge);

                Assert.True(ClientHost.Hotkey("Heal"));
                Game.Wait(350);
                // The character's own animation message arrives between the two waits, before the
                // restoring steps are checked.
                ClientHost.Receive(Animation(Game.Me, 270));
                Game.Wait(350);

                // Only selection, combat and use lines are kept, and Distinct folds repeats, so
                // the test compares the order of the distinct steps.
                string[] steps = ClientHost.Lines.Where(l => l.StartsWith("select") || l.StartsWith("combat") || l.StartsWith("use")).Distinct().ToArray();
                // Healing selects the character, leaves magic for peace mode and uses the best kit
                // on itself. It then restores the mode and the selection.
                Assert.Equal(new[] { "select " + Game.Me, "combat Peace", "useon " + BestKit + " " + Game.Me, "combat Magic", "select " + Drudge }, steps);
                Assert.Equal(CombatState.Magic, ClientHost.Actions.CombatMode);
                Assert.Equal(Drudge, ClientHost.Actions.CurrentSelection);
            }
        }

        [Fact]
        public void HealTargetAndRevitTargetCastOnTheSelectedPlayerOrTheMonstersTarget()
        {
            using (new Game().LoggedIn())
            {
                ClientHost.SetSkill(33, TrainingType.Specialized, 500, 0);
                ClientHost.SetVital(VitalType.CurrentMana, 500);
                ClientHost.LearnSpells(4310, 4311, 4320);
                Game.Spawn(Friend, "Friend", ObjectClass.Player, 0, 1);
                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 1, 1);
                // The Drudge is set to target Friend, which RevitTarget uses when a monster is
                // selected.
                ClientHost.Receive(Targets(Drudge, Friend));
                ClientHost.SetCombatMode(CombatState.Magic);

                ClientHost.Select(Friend);
                Assert.True(ClientHost.Hotkey("HealTarget"));
                ClientHost.Select(Game.Me);
                Assert.True(ClientHost.Hotkey("HealTarget"));
                ClientHost.Select(Drudge);
                Assert.True(ClientHost.Hotkey("RevitTarget"));

                // Another player and the character itself get different spell ids. With the
                // monster selected, the spell goes to its target, Friend.
                Assert.Equal(new[] { "cast 4310 " + Friend, "cast 4311 " + Game.Me, "cast 4320 " + Friend },
                    ClientHost.Lines.Where(l => l.StartsWith("cast ")));
            }
        }
    }
}
