using System.Drawing;
using ACPlus.GUI;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

namespace ACPlus.Tests
{
    public class VitalsTests
    {
        /// <summary>A life mage in magic mode who knows tiers I and II of the four self spells (II is the best at skill 100).</summary>
        static Game Mage(int health, int stamina, int mana)
        {
            Game game = new Game().LoggedIn();
            ClientHost.SetSkill(33, TrainingType.Specialized, 100, 0);
            ClientHost.LearnSpells(1676, 1677, 1177, 1178, 1664, 1665, 6, 1157);
            foreach (VitalType max in new[] { VitalType.MaximumHealth, VitalType.MaximumStamina, VitalType.MaximumMana })
                ClientHost.SetVital(max, 100);
            ClientHost.SetVital(VitalType.CurrentHealth, health);
            ClientHost.SetVital(VitalType.CurrentStamina, stamina);
            ClientHost.SetVital(VitalType.CurrentMana, mana);
            ClientHost.SetCombatMode(CombatState.Magic);
            return game;
        }

        [Fact]
        public void CastsUnderThresholdAndRightClickOnTheBarMovesTheMarker()
        {
            using (Game game = Mage(40, 80, 80))
            {
                OptionsPane page = game.Page("Vitals Management");
                Game.Click(Game.Find<CheckBox>(page, "chkEnable"));
                Game.Wait(250);
                Assert.Contains("cast 1665 " + Game.Me, ClientHost.Lines);

                Game.Click(Game.Find<CheckBox>(page, "chkShowThresholds"));
                Game.Wait(30);
                Assert.True(Game.Mouse(Game.WM_RBUTTONDOWN, 88, 12));   // 30% along the 260-pixel health bar at x 10
                Game.Wait(30);
                Assert.Equal("30%", Game.Find<Label>(page, "lblHealth").Text);
                using (Bitmap window = ClientHost.Compose())
                    Assert.Equal(Color.FromArgb(255, 255, 128, 128), window.GetPixel(87, 15));
                ClientHost.Lines.Clear();
                Game.Wait(250);
                Assert.DoesNotContain(ClientHost.Lines, l => l.StartsWith("cast"));

                // At a width with no bars, a right-click at the left edge passes to the game.
                ClientHost.Resize(1000, 768);
                Game.Wait(30);
                Assert.False(Game.Mouse(Game.WM_RBUTTONDOWN, 10, 12));
            }
        }

        [Theory]
        [InlineData(40, 40, 80, 1157)]   // health and stamina low: Heal Self
        [InlineData(80, 40, 40, 1178)]   // stamina low: Revitalize Self
        [InlineData(80, 80, 40, 1677)]   // only mana low: Stamina to Mana
        public void TheVitalsUnderThresholdChooseTheSpell(int health, int stamina, int mana, int expected)
        {
            using (Game game = Mage(health, stamina, mana))
            {
                game.Plugin.CharacterOptions.AddGroup("maintainvitals").Add("enabled", false).Value = true;
                Game.Wait(250);
                Assert.Contains("cast " + expected + " " + Game.Me, ClientHost.Lines);
            }
        }
    }
}
