/*
 * Drives the plugin's chat handling through a logged-in Game. Options are ticked by clicking their
 * checkboxes. ClientHost.Chat feeds in a line with a colour and returns true when the plugin
 * swallows it, while lines that pass through are written to ClientHost.Lines as "chat colour
 * text". Kill lines are swallowed and reposted with kill experience and a kill-task count. The
 * plugin gathers these from the server message, the experience gain and a task line seen before
 * the kill line.
 */
using ACPlus.GUI;
using Decal.Adapter;
using Xunit;

namespace ACPlus.Tests
{
    public class ChatTests
    {
        [Fact]
        public void TickedFilterHidesItsColourAndPatternOthersPass()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Click(Game.Find<CheckBox>(game.Page("Filters"), "optYour evades"));

                // Both the colour and the wording must match. The same wording in another colour
                // passes, and so does other text in the filtered colour.
                Assert.True(ClientHost.Chat(21, "You evade the Drudge's attack."));
                Assert.False(ClientHost.Chat(22, "The Drudge evades your attack."));
                Assert.False(ClientHost.Chat(21, "You hit the Drudge for 10 points."));
                Assert.Contains("chat 22 The Drudge evades your attack.", ClientHost.Lines);
            }
        }

        [Fact]
        public void KillLineIsRepostedWithKillXpAndTaskCount()
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Click(Game.Find<CheckBox>(game.Page("Experience"), "chkShowKillXp"));
                Game.Click(Game.Find<CheckBox>(game.Page("General"), "chkShowKillTasks"));

                // The kill arrives by three routes before it is reposted: the server message, the
                // 1,500 gain, then the task line, whose 12 of 20 is kept for the next kill line.
                ClientHost.Receive(new Message(0xF7B0, "event=429", "text=You killed the Drudge!"));
                ClientHost.Xp(1500);
                Assert.True(ClientHost.Chat(0, "You have killed 12 Drudges! You must kill 20 to complete your task."));
                Assert.True(ClientHost.Chat(0, "You killed the Drudge!"));

                // The repost is the last line written, with the gain grouped as 1,500 and the task
                // count in brackets.
                Assert.Equal("chat 0 You killed the Drudge! <1,500 xp> [12/20]", ClientHost.Lines[ClientHost.Lines.Count - 1]);
            }
        }

        [Theory]
        [InlineData("You have killed 20 Drudges! Your task is complete!", " [20/20]")]
        [InlineData("You have killed the Drudge.", "")]
        public void KillTaskLinesGiveTheCountOnce(string task, string count)
        {
            using (Game game = new Game().LoggedIn())
            {
                Game.Click(Game.Find<CheckBox>(game.Page("General"), "chkShowKillTasks"));
                // A finished-task line is swallowed and yields 20/20. A plain kill line is no task
                // line, so it passes and yields no count.
                Assert.Equal(count.Length > 0, ClientHost.Chat(0, task));

                // The first kill after the task line carries its count and the second carries
                // none, since the count is used once. Kill xp is unticked here, so no gain is
                // appended despite the 100.
                foreach (string suffix in new[] { count, "" })
                {
                    ClientHost.Receive(new Message(0xF7B0, "event=429", "text=You killed the Drudge!"));
                    ClientHost.Xp(100);
                    ClientHost.Chat(0, "You killed the Drudge!");
                    Assert.Equal("chat 0 You killed the Drudge!" + suffix, ClientHost.Lines[ClientHost.Lines.Count - 1]);
                }
            }
        }
    }
}
