/*
 * Renders the debuff hud through ClientHost.Compose and checks pixels of the composed window. This
 * shows that debuff enchantments draw icons with their extras, and that the slot empties once they
 * end.
 */
using System.Drawing;
using ACPlus.GUI;
using Decal.Adapter;
using Xunit;

namespace ACPlus.Tests
{
    public class DebuffHudTests
    {
        /// <summary>Whether some pixel of the window area has the colour.</summary>
        static bool Shows(Bitmap window, Rectangle area, Color color)
        {
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (window.GetPixel(x, y).ToArgb() == color.ToArgb())
                        return true;
            return false;
        }

        [Fact]
        public void DebuffsAreDrawnAsIconsWithTimersAndStackCounts()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Click(Game.Find<CheckBox>(game.Page("Debuff hud"), "chkEnable"));
                ClientHost.AddEnchantment(1127, 50);
                ClientHost.AddEnchantment(1128, 80);
                ClientHost.AddEnchantment(1328, 2400);   // Strength Self II is no debuff
                // The wait gives the hud time to redraw before the window is composed.
                Game.Wait(250);

                // The hud sits at 328,55 on a 1024-wide window; the first non-life icon is at 540,48 in it.
                using (Bitmap window = ClientHost.Compose())
                {
                    // Gray at 20,5 inside the icon shows that it is drawn. Red under the icon and
                    // white in its lower-left corner may be anywhere in those boxes. The slot 36
                    // pixels to the left stays fully transparent.
                    Assert.Equal(Color.Gray.ToArgb(), window.GetPixel(868 + 20, 103 + 5).ToArgb());
                    Assert.True(Shows(window, new Rectangle(868, 103 + 32, 32, 12), Color.Red));
                    Assert.True(Shows(window, new Rectangle(868 + 3, 103 + 17, 11, 11), Color.White));
                    Assert.Equal(0, window.GetPixel(868 - 36 + 20, 103 + 5).A);
                }

                ClientHost.RemoveEnchantment(1127);
                ClientHost.RemoveEnchantment(1128);
                Game.Wait(250);
                using (Bitmap window = ClientHost.Compose())
                    Assert.Equal(0, window.GetPixel(868 + 20, 103 + 5).A);
            }
        }
    }
}
