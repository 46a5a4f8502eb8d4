/*
 * Checks that logging in writes a chat line naming the server and its population. It also checks
 * that logging off saves the character's options file with known entries.
 */
using System.IO;
using System.Xml;
using Decal.Adapter;
using Xunit;

namespace ACPlus.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginAnnouncesPopulationAndLogoffWritesCharacterOptions()
        {
            using (Game game = new Game().LoggedIn())
            {
                // The line must start with the chat prefix, mention that the plugin loaded, and
                // end with the server name and population.
                Assert.Contains(ClientHost.Lines, l => l.StartsWith("chat 5 AC+ ") && l.Contains(" loaded") && l.EndsWith("Testserver: 1234"));
                ClientHost.Logoff();

                XmlDocument options = new XmlDocument();
                // The file name is built from the server and character names, inside the ACPlus
                // folder of the settings directory.
                options.Load(Path.Combine(Game.Settings, "ACPlus", "Testserver-Tester.xml"));
                Assert.NotNull(options.SelectSingleNode("//option[@name='smarttarget']"));
                Assert.NotNull(options.SelectSingleNode("//*[@name='buffs']"));
            }
        }
    }
}
