using Decal.Adapter;
using Xunit;

namespace ACPlus.Tests
{
    /// <summary>
    /// Keys reach the focused text box through the GUI manager, and the pointer's moves reach
    /// what it enters and leaves.
    /// </summary>
    public class GuiInputTests
    {
        const int Backspace = 8, Enter = 13;

        static void Type(string text)
        {
            foreach (char c in text)
                ClientHost.WindowMessage(Game.WM_CHAR, c, 0);
        }

        [Fact]
        public void TypingInVitalsTextBoxSetsMinimumSuccessRate()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Click(Game.Find<GUI.TextBox>(game.Page("Vitals Management"), "txtMinDiff"));
                ClientHost.WindowMessage(Game.WM_KEYDOWN, Backspace, 0);
                ClientHost.WindowMessage(Game.WM_KEYDOWN, Backspace, 0);
                Type("75");
                ClientHost.WindowMessage(Game.WM_KEYDOWN, Enter, 0);

                Assert.Equal(75, ((game.Plugin.CharacterOptions["maintainvitals"] as OptionGroup)["minimumdiff"] as Option<int>).Value);
                // Once Enter has ended the editing, keys go nowhere.
                Type("1");
                Assert.Equal("75", Game.Find<GUI.TextBox>(game.Plugin.OptionsWindow, "txtMinDiff").Text);
            }
        }

        [Fact]
        public void PressedCloseIconIsReleasedWhenPointerLeavesIt()
        {
            using (Game game = new Game().LoggedIn())
            {
                game.Plugin.OptionsWindow.Visible = true;
                Game.Wait(30);
                GUI.Picture close = Game.Find<GUI.Picture>(game.Plugin.OptionsWindow, "imgClose");
                // Enter and Leave come with no window message, and nothing has eaten them.
                close.HudMouseEvent += (sender, e) => { if (e.Type == HudMouseEventType.Enter || e.Type == HudMouseEventType.Leave) Assert.False(e.Eat); };
                System.Drawing.Point p = Game.Middle(close);
                Game.Mouse(Game.WM_MOUSEMOVE, p.X, p.Y);
                Game.Mouse(Game.WM_LBUTTONDOWN, p.X, p.Y);
                Assert.Equal(0x610E, close.Image);

                Game.Mouse(Game.WM_MOUSEMOVE, p.X - 100, p.Y + 100);
                Assert.Equal(0x610D, close.Image);
                Assert.True(game.Plugin.OptionsWindow.Visible);
            }
        }

        [Fact]
        public void RenamingProfileInEditorRenamesItsRow()
        {
            using (Game game = new Game().LoggedIn())
            {
                OptionsPane buffs = game.Page("Buffs");
                Game.Click(Game.Find<GUI.Button>(buffs, "btnAddNew"));
                GUI.Label renamed = Game.Find<GUI.Label>(Game.Find<GUI.Container>(buffs, "con1"), "lblName");
                Game.Click(renamed);
                GUI.Window editor = game.Plugin.GuiManager.GetControlByName("winProfile_con1") as GUI.Window;
                Game.Click(Game.Find<GUI.TextBox>(editor, "txtProfile"));
                Type(" Main");
                Game.Wait(30);
                Assert.Equal("New Profile Main", renamed.Text);

                // The old name is free again: a new profile takes it, with a row and an editor of its own,
                // and the renamed profile's name opens its own editor again.
                Game.Click(Game.Find<GUI.Button>(buffs, "btnAddNew"));
                editor.Visible = false;
                Game.Click(Game.Find<GUI.Label>(Game.Find<GUI.Container>(buffs, "con2"), "lblName"));
                GUI.Window other = game.Plugin.GuiManager.GetControlByName("winProfile_con2") as GUI.Window;
                Assert.Equal("Edit 'New Profile' profile", other.Title);
                other.Visible = false;
                Game.Click(renamed);
                Assert.True(editor.Visible);
                Assert.Equal("Edit 'New Profile Main' profile", editor.Title);

                // The renamed profile is still found by its name: it can be made active again.
                editor.Visible = false;
                BuffManager manager = game.Component<BuffManager>("Buffs Manager");
                System.Collections.Generic.List<GUI.CheckBox> radios = Game.All<GUI.CheckBox>(Game.Find<GUI.ListBox>(buffs, "lstProfiles"));
                Game.Click(radios[2]);
                Assert.Equal("New Profile", manager.ActiveProfile.Name);
                Game.Click(radios[1]);
                Assert.Equal("New Profile Main", manager.ActiveProfile.Name);
                Assert.Equal("New Profile Main", ((game.Plugin.CharacterOptions["buffs"] as OptionGroup)["activeprofile"] as Option<string>).Value);
            }
        }
    }
}
