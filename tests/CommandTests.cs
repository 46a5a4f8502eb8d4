/*
 * Exercises chat commands and the options window. Typed lines go through ClientHost.Type, which
 * returns true when the plugin takes them. The window is moved, resized and closed with synthetic
 * mouse messages posted through Game.Mouse.
 */
using System.Drawing;
using ACPlus.GUI;
using Decal.Adapter;
using Xunit;

namespace ACPlus.Tests
{
    public class CommandTests
    {
        [Fact]
        public void BareCommandListsEveryHelpAndOpensOptionsUnknownIsSaid()
        {
            using (Game game = new Game().LoggedIn())
            {
                // The bare command prints one help line per subcommand, indented after the <AC+>
                // tag, and shows the options window.
                Assert.True(ClientHost.Type("/ac+"));
                foreach (string command in new[] { "buff", "leader", "reset", "target" })
                    Assert.Contains(ClientHost.Lines, l => l.StartsWith("chat 0 <AC+>   /ac+ " + command + ": "));
                Assert.True(game.Plugin.OptionsWindow.Visible);

                // The @ prefix is accepted as well as /. An unknown subcommand still counts as
                // taken and is answered in chat.
                Assert.True(ClientHost.Type("@ac+ nosuch"));
                Assert.Contains("chat 0 <AC+> Unknown command.", ClientHost.Lines);
            }
        }

        [Fact]
        public void OptionsWindowSwitchesPagesMovesResizesAndCloses()
        {
            using (Game game = new Game().LoggedIn())
            {
                OptionsWindow window = game.Plugin.OptionsWindow;
                ClientHost.Type("/ac+");
                Game.Wait(30);
                Game.Click(Game.Find<Label>(window, "lblExperience"));
                Assert.True(window["Experience"].Visible);
                Assert.False(window["General"].Visible);

                Rectangle before = window.Position;
                // Dragging the title bar shifts the window by the drag offset and keeps its size.
                // The corner drag then grows the size by its own offset, from that new place.
                Drag(Game.Find<Label>(window, "lblTitleBar"), 50, 40);
                Assert.Equal(new Rectangle(before.X + 50, before.Y + 40, before.Width, before.Height), window.Position);
                Drag(Game.Find<Picture>(window, "imgBottomRightCorner"), 30, 20);
                Assert.Equal(new Rectangle(before.X + 50, before.Y + 40, before.Width + 30, before.Height + 20), window.Position);

                Game.Click(Game.Find<Picture>(window, "imgClose"));
                Assert.False(window.Visible);
            }
        }

        /// <summary>
        /// Hovers over the element's middle, presses, moves by dx,dy and releases, so the element
        /// sees a whole drag, then waits 30 ms before the caller reads Position.
        /// </summary>
        static void Drag(Element element, int dx, int dy)
        {
            Point p = Game.Middle(element);
            Game.Mouse(Game.WM_MOUSEMOVE, p.X, p.Y);
            Game.Mouse(Game.WM_LBUTTONDOWN, p.X, p.Y);
            Game.Mouse(Game.WM_MOUSEMOVE, p.X + dx, p.Y + dy);
            Game.Mouse(Game.WM_LBUTTONUP, p.X + dx, p.Y + dy);
            Game.Wait(30);
        }
    }
}
