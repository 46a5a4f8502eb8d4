/*
 * Checks that OptionFile saves and loads every kind of option. It also checks how the file reacts
 * to a file written for another scope, and to a file whose load fails partway. Each test starts
 * from a freshly deleted file, so results from earlier runs cannot leak in.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ACPlus.Tests
{
    public class OptionFileTests
    {
        /// <summary>
        /// Creates the settings directory if needed and deletes both the file and its ".old" copy,
        /// so every test starts with no file.
        /// </summary>
        static string NewPath(string name)
        {
            string path = Path.Combine(Game.Settings, name);
            Directory.CreateDirectory(Game.Settings);
            File.Delete(path);
            File.Delete(path + ".old");
            return path;
        }

        [Fact]
        public void SavedOptionsOfEveryKindLoadBack()
        {
            string path = NewPath("reload.xml");
            OptionFile saved = new OptionFile("server", path);
            saved.AddGroup("infobar").Add("enabled", true);
            saved.Add("name", "a b");
            saved.AddGroupList("filters").Add("Bot chat").Add("color", -1);
            saved.AddList<int>("ids").Add("0", 42);
            saved.AddSet("names").Add("Drudge");
            saved.Save();

            // The second OptionFile reads back the file that Save just wrote.
            OptionFile loaded = new OptionFile("server", path);
            Assert.True((Option<bool>)((OptionGroup)loaded["infobar"])["enabled"]);
            Assert.Equal("a b", ((Option<string>)loaded["name"]).Value);
            Assert.Equal(-1, ((Option<int>)((OptionGroupList)loaded["filters"]).Single()["color"]).Value);
            Assert.Equal(42, ((OptionList<int>)loaded["ids"])["0"].Value);
            Assert.True(((OptionSet)loaded["names"]).Contains("Drudge"));
        }

        [Fact]
        public void FileOfAnotherScopeIsSetAsideAndStartsEmpty()
        {
            string path = NewPath("scope.xml");
            OptionFile global = new OptionFile("global", path);
            global.Add("x", 1);
            global.Save();

            // The file says scope "global", so opening it with scope "character" starts empty
            // instead of loading x.
            OptionFile character = new OptionFile("character", path);
            Assert.False(character.Contains("x"));
            // The mismatched file is moved aside to ".old", not lost.
            Assert.True(File.Exists(path + ".old"));
            character.Save();
            Assert.Contains("scope=\"character\"", File.ReadAllText(path));

            // A file that fails partway keeps none of what was read before the failure.
            File.WriteAllText(path, "<options scope=\"global\"><option name=\"x\" type=\"System.Int32\">1</option>"
                + "<option name=\"y\" type=\"No.Such.Type\">2</option></options>");
            // The constructor does not throw on the unknown type name; it only drops the load.
            OptionFile partway = new OptionFile("global", path);
            partway.Add("x", 5);
            partway.Save();
            // Reading back 5 shows the saved file holds only what was added after the failed load.
            Assert.Equal(5, ((Option<int>)new OptionFile("global", path)["x"]).Value);
        }
    }
}
