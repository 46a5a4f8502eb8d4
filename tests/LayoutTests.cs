/*
 * Checks layout rules on controls inside live options pages. A horizontal split first gives out
 * its fixed widths and then shares what is left by weight. Elements report their place on the
 * window, and a container reports whether anything overflows it. List boxes stack their rows and
 * close up the gap when rows are removed. Each check changes a control, waits, then compares pixel
 * positions worked out from the control's own size.
 */
using System;
using System.Linq;
using ACPlus.GUI;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;
using static ACPlus.Tests.CreatureTests;

namespace ACPlus.Tests
{
    public class LayoutTests
    {
        [Fact]
        public void HorizontalSplitGivesFixedWidthsFirstAndSharesTheRestByWeight()
        {
            using (Game game = new Game().LoggedIn())
            {
                // 50, -11, 50: two halves around a fixed 11 pixels.
                HorizontalSplit split = Game.Find<HorizontalSplit>(game.Page("Buffs"), "splBuffs");
                // Math.Round rounds halves to even, so a width of 300 gives half = round(144.5) =
                // 144. The edges are then 0, 144, 144, 155, 155, 300.
                int width = split.Position.Width, half = (int)Math.Round((width - 11) * 0.5);
                // The Left and Right of each of the three parts, in order, are compared to the
                // expected edges.
                Assert.Equal(new[] { 0, half, half, half + 11, half + 11, width },
                    Enumerable.Range(0, 3).SelectMany(i => new[] { split[i].Position.Left, split[i].Position.Right }));

                // New splits are read the same way.
                split.SetSplit(1, -20, 3);
                Game.Wait(30);
                // The weights 1 and 3 split what the fixed 20 leave, so the first part gets a
                // quarter. At width 300: quarter = 70, and the edges are 0, 70, 90, 300.
                int quarter = (int)Math.Round((width - 20) * 0.25);
                Assert.Equal(new[] { 0, quarter, quarter + 20, width },
                    new[] { split[0].Position.Left, split[1].Position.Left, split[2].Position.Left, split[2].Position.Right });

                // A lone weight among fixed widths takes all the width they leave.
                split.SetSplit(-20, 1, -11);
                Game.Wait(30);
                // For width 300 the middle part spans 20 to 289, which is everything the fixed 20
                // and 11 leave.
                Assert.Equal(new[] { 20, width - 11 }, new[] { split[1].Position.Left, split[1].Position.Right });
            }
        }

        [Fact]
        public void ElementsKnowTheirPlaceOnTheWindowContainersTheirOverflowAndSlidersRedrawWhenClicked()
        {
            using (Game game = new Game().LoggedIn())
            {
                OptionsPane page = game.Page("Debuff hud");
                CheckBox enable = Game.Find<CheckBox>(page, "chkEnable");
                // An element's screen position must match where the Game helper finds it on the
                // window.
                Assert.Equal(Game.OnWindow(enable), enable.ScreenPosition);
                Assert.True(page.FullyVisible);

                // The label starts exactly at the page's bottom edge, so it lies wholly outside
                // the page and makes the page overflow.
                page.Add(new Label("lblBelow", 4, page.Position.Height, 40, page.Position.Height + 16, "Arial", 16, System.Drawing.Color.White, ""));
                // The slider is 100 by 16 pixels and sits inside the page.
                SolidSlider slider = page.Add(new SolidSlider("sldLoose", 4, 30, 104, 46));
                Game.Wait(30);
                Assert.False(page.FullyVisible);
                System.Drawing.Point p = Game.Middle(slider);
                Game.Mouse(Game.WM_MOUSEMOVE, p.X, p.Y);
                Game.Mouse(Game.WM_LBUTTONDOWN, p.X, p.Y);
                // The mouse move comes before the button press. After the press, the slider is
                // marked for redraw.
                Assert.True(slider.Invalid);
            }
        }

        [Fact]
        public void ListBoxStacksRowsWithSpacingInsideItsMarginAndClosesTheGapOfARemovedRow()
        {
            using (Game game = new Game().LoggedIn())
            {
                // Filters: rows 17 high, spacing 4, margin 4.
                ListBox filters = Game.Find<ListBox>(game.Page("Filters"), "lstFilters");
                Container content = Game.Find<Container>(filters, "container");
                // The content sits 4 pixels in from the left and top, and its right edge ends 20
                // pixels short of the list's width.
                Assert.Equal(new[] { 4, 4, filters.Position.Width - 20 }, new[] { content.Position.Left, content.Position.Top, content.Position.Right });
                // Each row is 17 high with 4 pixels of spacing, so the rows start at 0, 21 and 42.
                Assert.Equal(new[] { 0, 21, 42 }, content.Controls.Take(3).Select(c => c.Position.Top));

                Game.Spawn(Drudge, "Drudge", ObjectClass.Monster, 1, 1);
                Game.Spawn(Mite, "Mite", ObjectClass.Monster, 2, 2);
                OptionsPane page = game.Page("WeaponsList");
                foreach (int creature in new[] { Drudge, Mite })
                {
                    ClientHost.Select(creature);
                    Game.Click(Game.Find<Button>(page, "btnAdd"));
                }
                Game.Wait(30);
                // Rows of another height keep theirs when the rows above them go.
                ListBox list = Game.Find<ListBox>(page, "lstWeapons");
                // The labels are 40 and 16 pixels high, and the list places them below the
                // creature rows whatever position they were given.
                Label tall = list.Add(new Label("lblTall", 0, 0, 0, 40, "Arial", 16, System.Drawing.Color.White, ""));
                Label last = list.Add(new Label("lblLast", 0, 0, 0, 16, "Arial", 16, System.Drawing.Color.White, ""));
                Game.Wait(30);
                HorizontalSplit drudge = Game.Find<HorizontalSplit>(page, "spl_Drudge"), mite = Game.Find<HorizontalSplit>(page, "spl_Mite");
                int top = drudge.Position.Top;
                // In this list the rows are 16 apart, so the 40-high label ends at top + 72, where
                // the last label starts.
                Assert.Equal(new[] { top + 16, top + 32, top + 72 }, new[] { mite.Position.Top, tall.Position.Top, last.Position.Top });
                Game.Click(Game.Find<Picture>(drudge[0], "picRemove"));
                Game.Wait(30);
                Assert.Null(Game.Find<HorizontalSplit>(page, "spl_Drudge"));
                // Removing the Drudge row moves everything up by 16, and the tall label keeps its
                // height of 40.
                Assert.Equal(new[] { top, top + 16, 40 }, new[] { mite.Position.Top, tall.Position.Top, tall.Position.Height });

                // Two rows that go before the next layout both close up.
                list.Remove(mite);
                list.Remove(tall);
                Game.Wait(30);
                // Both removals happen before a single wait, and the last label still ends up at
                // the top with its own height of 16.
                Assert.Equal(new[] { top, 16 }, new[] { last.Position.Top, last.Position.Height });
            }
        }
    }
}
