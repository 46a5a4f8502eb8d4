/*
 * Tests the info bar's icons: the corpse counter, the sliding-tile puzzle and the shortcut bar's
 * stack counts. Each test builds a logged-in Game and drives it through simulated clicks, mouse
 * messages and client events. It then checks labels, window visibility, tile images or pixels on
 * the composed window. Private state of the bar and the puzzle is read and set by reflection.
 * These helpers depend on the field names "_items", "current" and "gap" staying as they are.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using ACPlus.GUI;
using ACPlus.InfoHudItems;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

namespace ACPlus.Tests
{
    public class InfoBarTests
    {
        /// <summary>
        /// Object ids for the spawned corpse and the potion stack; the two tests that use them each
        /// start a fresh Game.
        /// </summary>
        const int Corpse = 0x70000001, Potions = 0x60000001;

        /// <summary>
        /// Logs in, ticks the info bar's enable box on its options page, and hides the options
        /// window again.
        /// </summary>
        static Game InfoBarOn()
        {
            Game game = new Game().LoggedIn();
            Game.Click(Game.Find<CheckBox>(game.Page("Info bar"), "chkEnabled"));
            // The window has to be hidden here so that the right-click check on it later proves
            // the icon opened it.
            game.Plugin.OptionsWindow.Visible = false;
            Game.Wait(30);
            return game;
        }

        [Fact]
        public void CorpseIconCountsAndItsClicksOpenTheListAndThePage()
        {
            using (Game game = InfoBarOn())
            {
                Game.Spawn(Corpse, "Corpse of Drudge", ObjectClass.Corpse, 1, 1);
                ClientHost.Identify(Corpse, "FullDescription=Killed by Tester.");
                Game.Wait(30);
                // The count only rises once the corpse is identified as killed by the logged-in
                // character, so the Identify call must come before the wait.
                Assert.Equal("1", Game.Find<Label>(game.Plugin.GuiManager, "CorpseCount").Text);

                Picture icon = Game.Find<Picture>(game.Plugin.GuiManager, "CorpseHudIcon");
                Game.Click(icon);
                // Clicking the icon twice checks that it toggles the tracker's list window rather
                // than only opening it.
                Window list = game.Component<CorpseTracker>("Corpse Tracker").ListWindow;
                Assert.True(list.Visible);
                Game.Click(icon);
                Assert.False(list.Visible);

                Point p = Game.Middle(icon);
                // The right button goes down at the icon's centre, which opens the options window
                // at the corpse tracking page.
                Game.Mouse(Game.WM_RBUTTONDOWN, p.X, p.Y);
                Assert.True(game.Plugin.OptionsWindow.Visible);
                Assert.True(game.Plugin.OptionsWindow["Corpse Tracking"].Visible);

                // A disposed item is no longer called at logoff.
                Items(game).OfType<BuffsIcon>().Single().Dispose();
                // The test passes only if logging off does not touch the disposed BuffsIcon.
                ClientHost.Logoff();
            }
        }

        [Fact]
        public void PuzzleScramblesMovesTilesNextToTheGapAndIsSolved()
        {
            using (Game game = InfoBarOn())
            {
                Game.Click(Game.Find<Picture>(game.Plugin.GuiManager, "imgPuzzleIcon"));
                Window window = Game.Find<Window>(game.Plugin.GuiManager, "hudPuzzle");
                Assert.True(window.Visible);
                // The board is 18 slots, read as 3 rows of 6, so slot i+6 sits directly below slot
                // i.
                Picture[] tiles = Enumerable.Range(0, 18).Select(i => Game.Find<Picture>(window, "imgTileImage" + i)).ToArray();
                // Before any scramble the board is solved, with slot 5 as the gap.
                Game.Click(tiles[4]);
                Assert.Equal(new[] { 4557, 0x6654 }, new[] { tiles[4].Image, tiles[5].Image });
                Game.Click(tiles[5]);
                // Sliding it back solves the board again, and slot 5 then shows 0x6655 instead of
                // the gap image.
                Assert.Equal(0x6655, tiles[5].Image);

                Game.Click(Game.Find<Button>(window, "btnScramble"));
                // The scramble leaves exactly one slot showing the gap image.
                int gap = System.Array.FindIndex(tiles, t => t.Image == 4557);
                // The other 17 slots all show different images, so no piece is lost or duplicated
                // by the scramble.
                Assert.Equal(17, tiles.Select(t => t.Image).Where(i => i != 4557).Distinct().Count());

                // A tile away from the gap stays; one beside it slides into the gap.
                int far = (gap < 12 ? 12 : 0) + (gap + 3) % 6, near = gap < 6 ? gap + 6 : gap - 6;
                // The far slot lies in the other outer row, three columns over, so it never
                // touches the gap. For gap 4: far = 12 + 7 % 6 = 13 and near = 10.
                int image = tiles[near].Image;
                Game.Click(tiles[far]);
                Game.Click(tiles[near]);
                Assert.Equal(image, tiles[gap].Image);
                Assert.Equal(4557, tiles[near].Image);

                // One move from solved: tile 4's piece sits in slot 5, the gap in slot 4.
                PuzzleIcon puzzle = Items(game).OfType<PuzzleIcon>().Single();
                int[] current = Enumerable.Range(0, 18).ToArray();
                current[4] = -1;
                current[5] = 4;
                // current holds each slot's piece, with -1 marking the gap, and gap must be set to
                // match it.
                Set(puzzle, "current", current);
                Set(puzzle, "gap", 4);
                // Moving piece 4 back into slot 4 completes the board, and slot 5 shows the solved
                // image.
                Game.Click(tiles[5]);
                Assert.Equal(0x6655, tiles[5].Image);
                // Slot 11 is right below slot 5, yet its click moves nothing: once the board is
                // solved, clicks no longer slide tiles.
                Game.Click(tiles[11]);
                Assert.Equal(0x6655, tiles[5].Image);
            }
        }

        [Fact]
        public void ShortcutCountsAreDrawnAndRedrawnOnShortcutAndStackChanges()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Click(Game.Find<CheckBox>(game.Page("Shortcut bar"), "chkEnable"));
                Game.Wait(30);
                ClientHost.AddObject(Potions, "Mana Potion", ObjectClass.Unknown, "StackMax=100", "StackCount=5");
                // The stack exists, but no count is drawn until it is put on a shortcut.
                Assert.Equal(0, WhitePixels(2));

                // Slot 2 now draws the count "5"; empty slot 3 stays blank.
                ClientHost.SetShortcut(2, Potions);
                int five = WhitePixels(2);
                Assert.True(five > 0);
                Assert.Equal(0, WhitePixels(3));

                ClientHost.ChangeObject(Potions, WorldChangeType.SizeChange, "StackCount=123");
                // A three-digit count such as 123 covers more white pixels than the single digit 5
                // did.
                Assert.True(WhitePixels(2) > five);
            }
        }

        /// <summary>White text pixels over shortcut slot 0-8, as composed on the window.</summary>
        static int WhitePixels(int slot)
        {
            Game.Wait(30);
            // The lower 16 rows of a 31-pixel-wide slot. With a client 800 wide, slot 2 starts at
            // x = 800 - 302 + 1 + 64 = 563.
            Rectangle area = new Rectangle(ClientHost.ClientSize.Width - 302 + 1 + slot * 32, ClientHost.ClientSize.Height - 33 + 16, 31, 16);
            // Only fully opaque pixels whose red, green and blue are all over 200 are counted as
            // text.
            using (Bitmap window = ClientHost.Compose())
                return (from x in Enumerable.Range(area.Left, area.Width)
                        from y in Enumerable.Range(area.Top, area.Height)
                        let c = window.GetPixel(x, y)
                        where c.A == 255 && c.R > 200 && c.G > 200 && c.B > 200
                        select 1).Count();
        }

        /// <summary>
        /// Reads the bar's private item list, so tests can reach a single item such as the
        /// BuffsIcon or the PuzzleIcon.
        /// </summary>
        static List<InfoHudItem> Items(Game game)
        {
            InfoHud bar = Game.Find<InfoHud>(game.Plugin.GuiManager, "hudInfo");
            return (List<InfoHudItem>)typeof(InfoHud).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar);
        }

        static void Set(object target, string field, object value)
        {
            // Writes a private instance field on the given object. A misspelt name makes GetField
            // return null, and the SetValue call then throws.
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }
    }
}
