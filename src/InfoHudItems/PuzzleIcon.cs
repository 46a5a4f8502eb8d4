/*
 * Provides an info-hud icon that toggles a window holding a 6 by 3 sliding-tile puzzle. current
 * maps each slot to the index of the tile it shows, with -1 marking the gap. gap holds the gap's
 * slot, and neighbours lists the slots adjacent to each slot. Scramble starts from the solved
 * board and makes random legal moves. Tile clicks swap a tile adjacent to the gap into it. When
 * the gap returns to slot 5 and every other slot holds its own tile, the missing image is shown
 * and gap becomes -1, which locks the board until the next scramble.
 */
using System;
using Decal.Adapter.Wrappers;
using ACPlus.GUI;
using Decal.Adapter;
using System.Drawing;
using System.Collections.Generic;
using Decal.Filters;

namespace ACPlus.InfoHudItems
{
    class PuzzleIcon : InfoHudItem
    {
        internal PuzzleIcon()
            : base("PuzzleIcon")
        {
            _button = Container.Add(new GUI.Picture("imgPuzzleIcon", 0, 0, 0, 0, 0x6646));
            _button.ImageArea = new System.Drawing.Rectangle(0, 0, 32, 32);
            _button.HudMouseEvent += new EventHandler<HudMouseEventArgs>(_button_HudMouseEvent);

            PluginCore.Current.GuiManager.Add(puzzleWindow);
            puzzleWindow.Title = "Puzzle";
            puzzleWindow.MinimumSize = new System.Drawing.Size(202, 156);
            puzzleWindow.MaximumSize = new System.Drawing.Size(202, 156);

            for (int i = 0; i < 18; i++)
            {
                // Slots are laid out row-major, six per row, 32 pixels apart. For example, i = 7
                // sits in column 1, row 1, at (32, 32).
                tiles[i] = puzzleWindow.Add(new GUI.Picture("imgTileImage" + i, (i % 6) * 32, (i / 6) * 32, (i % 6) * 32 + 32, (i / 6) * 32 + 32, tileImages[i]));
                tiles[i].HudMouseEvent += new EventHandler<HudMouseEventArgs>(Tile_HudMouseEvent);
                tiles[i].Tag = i;
                // The board starts solved, with slot 5 as the gap.
                current[i] = i;
                neighbours.Add(new List<int>());

                // Neighbours are up, down, left and right within the grid. Slot 0 gets [6, 1];
                // slot 11 gets [5, 17, 10].
                if (i >= 6)
                    neighbours[i].Add(i - 6);
                if (i < 12)
                    neighbours[i].Add(i + 6);
                if (i % 6 > 0)
                    neighbours[i].Add(i - 1);
                if (i % 6 < 5)
                    neighbours[i].Add(i + 1);
            }

            HorizontalSplit split = puzzleWindow.Add(new HorizontalSplit("spl", 0, -26, 0, -4, new double[] { 50, -64, 50 }));
            _scramble = split[1].Add(new GUI.Button("btnScramble", 0, 0, 0, 22, "Arial", "Scramble!"));
            _scramble.Clicked += new EventHandler(_scramble_Clicked);
        }

        private GUI.Button _scramble;
        private void _scramble_Clicked(object sender, EventArgs e)
        {
            for (int i = 0; i < 18; i++)
                current[i] = i;

            // Scrambling replays 1,000 random moves from the solved board. Every move swaps the
            // gap with an adjacent slot, so the result is always solvable.
            current[5] = -1;
            gap = 5;
            Random r = new Random();

            for (int i = 0; i < 1000; i++)
            {
                int slot = neighbours[gap][r.Next(neighbours[gap].Count)];
                int tile = current[slot];
                current[slot] = current[gap];
                current[gap] = tile;
                gap = slot;
            }

            for (int i = 0; i < 18; i++)
                tiles[i].Image = (gap == i ? 4557 : tileImages[current[i]]);
        }

        private void Tile_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            e.Eat = true;
            // Every tile click is eaten. Clicks do nothing once the puzzle is solved (gap -1) or
            // for events other than a left button press.
            if (gap == -1 || e.Type != HudMouseEventType.LeftButtonDown) return;
            int i = (int)((GUI.Picture)sender).Tag;
            int prevgap = gap;
            // Only a tile adjacent to the gap can move. It moves into the gap, and its old slot
            // becomes the new gap.
            if (!neighbours[gap].Contains(i)) return;
            current[gap] = current[i];
            current[i] = -1;
            gap = i;
            tiles[gap].Image = 4557;
            tiles[prevgap].Image = tileImages[current[prevgap]];
            // The board is checked only when the gap is back at slot 5. Every other slot must hold
            // its own index.
            if (gap == 5)
            {
                for (int j = 0; j < 18; j++)
                {
                    if (j == 5) continue;
                    if (current[j] != j) return;
                }
                // The final slot is filled with tileImages[5], completing the picture.
                tiles[5].Image = 0x6655;
                gap = -1;
            }
        }

        private GUI.Picture[] tiles = new GUI.Picture[18];
        private int[] tileImages = new int[] { 0x6647, 0x6651, 0x6652, 0x6653, 0x6654, 0x6655, 0x6656, 0x6657, 0x6658, 0x6648, 0x6649, 0x664a, 0x664b, 0x664c, 0x664d, 0x664e, 0x664f, 0x6650 };
        private int[] current = new int[18];
        private GUI.Picture _button;
        int gap = 5;
        private List<List<int>> neighbours = new List<List<int>>();

        void _button_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown) return;
            puzzleWindow.Visible = !puzzleWindow.Visible;
            e.Eat = true;
        }

        private Window puzzleWindow = new Window("hudPuzzle", new Rectangle(100, 100, 202, 156));

        /// <summary>
        /// Fixed width of the icon in the info hud.
        /// </summary>
        internal override int Width
        {
            get { return 16; }
        }
    }
}
