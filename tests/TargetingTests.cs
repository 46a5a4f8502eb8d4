/*
 * Checks smart targeting and the target's-target hotkey. Monsters are spawned, the client is fed
 * animation messages for them, and the test checks which object the client selects afterwards.
 */
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

namespace ACPlus.Tests
{
    /// <summary>
    /// Job 10: targeting, on the creatures the Creatures List tracks.
    /// </summary>
    public class TargetingTests
    {
        const int Drudge = 0x70000001, Mite = 0x70000002, FarMite = 0x70000003;

        /// <summary>
        /// Builds the animation message that the targeting code treats as this object dying.
        /// </summary>
        static Message Dying(int id)
        {
            return new Message(0xF74C, "object=" + id, "animation_type=0", "animation_1=17");
        }

        [Fact]
        public void SwitchesToNearestLivingMonsterInRangeWhenSelectedOneDies()
        {
            using (Game game = new Game())
            {
                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 0.01, 0);
                Game.Spawn(Mite, "Mite", ObjectClass.Monster, 0.02, 0.01);
                // The third Mite is alive but far off at (1, 1).
                Game.Spawn(FarMite, "Mite", ObjectClass.Monster, 1, 1);
                game.LoggedIn();
                game.Page("General");
                Game.Click(Game.Find<GUI.CheckBox>(game.Plugin.OptionsWindow, "chkSmartTarget"));
                ClientHost.Select(Drudge);

                ClientHost.Receive(Dying(Drudge));
                // The selection moves to the Mite, the nearest monster still living.
                Assert.Equal(Mite, ClientHost.Actions.CurrentSelection);

                // The last one dying leaves nothing to switch to.
                ClientHost.Receive(Dying(Mite));
                // The far Mite does not count as in range, so the selection stays on the dead
                // Mite.
                Assert.Equal(Mite, ClientHost.Actions.CurrentSelection);
            }
        }

        [Fact]
        public void TargetsTargetHotkeySelectsWhatTheSelectedMonsterAttacks()
        {
            using (Game game = new Game())
            {
                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 0.01, 0);
                game.LoggedIn();
                ClientHost.Select(Drudge);
                // Until a message says what the Drudge is attacking, the hotkey finds nothing and
                // returns false.
                Assert.False(ClientHost.Hotkey("TargetsTarget"));

                ClientHost.Receive(new Message(0xF74C, "object=" + Drudge, "animation_type=0", "animation_1=88", "targetid=" + Game.Me));
                // The message names the player as the target, so the hotkey selects the player.
                Assert.True(ClientHost.Hotkey("TargetsTarget"));
                Assert.Contains("select " + Game.Me, ClientHost.Lines);
            }
        }
    }
}
