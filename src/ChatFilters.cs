/*
 * Hides chat lines that match filters stored per character. Startup seeds a default set of filters
 * the first time, shows each filter as a checkbox in an options pane, and subscribes to chat
 * messages; Shutdown unsubscribes. Each filter holds an enabled flag, a regular expression and a
 * chat color, and the handler eats an incoming message when an enabled filter's color and pattern
 * both match.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Decal.Adapter;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ACPlus
{
    [FriendlyName("Chat Filters")]
    public class ChatFilters : PluginComponent
    {
        private OptionGroupList filters;
        internal override void Startup()
        {
            // Defaults are written only when the character has no filters group yet, so later
            // edits to the stored filters are not overwritten.
            if (!Core.CharacterOptions.Contains("filters"))
                CreateDefaultFilters();

            filters = Core.CharacterOptions["filters"] as OptionGroupList;

            OptionsPane options = Core.OptionsWindow.Add(new OptionsPane("Filters", new Size(100,100)));
            GUI.ListBox list = options.Add(new GUI.ListBox("lstFilters", 0, 0, 0, 0));
            list.Spacing = 4;
            list.Margin = 4;
            foreach (String name in filters.Keys)
                list.Add(new GUI.CheckBox("opt" + name, 0, 0, 0, 17, "Arial", 16, Color.White, name, filters[name]["enabled"] as Option<bool>));

            Decal.Adapter.CoreManager.Current.ChatBoxMessage += new EventHandler<Decal.Adapter.ChatTextInterceptEventArgs>(Current_ChatBoxMessage);
        }

        internal override void Shutdown()
        {
            // Removing a newly built delegate works because delegate equality compares target and
            // method.
            Decal.Adapter.CoreManager.Current.ChatBoxMessage -= new EventHandler<Decal.Adapter.ChatTextInterceptEventArgs>(Current_ChatBoxMessage);
        }

        private void Current_ChatBoxMessage(object sender, Decal.Adapter.ChatTextInterceptEventArgs e)
        {
            // A message that another handler already ate is left alone.
            if (e.Eat)
                return;

            Option<bool> enabled;
            Option<int> color;
            Option<string> regexp;

            foreach (OptionGroup filter in filters)
            {
                enabled = filter["enabled"] as Option<bool>;
                if (enabled)
                {
                    color = filter["color"] as Option<int>;
                    // A color of -1 matches messages of every color; for example "Bot chat" hides
                    // any line containing -b-, while "Spell resists" needs color 7.
                    if (color == e.Color || color == -1)
                    {
                        regexp = filter["regexp"] as Option<string>;
                        if (Regex.Match(e.Text, regexp).Success)
                        {
                            // The first matching filter eats the message and ends the loop, so
                            // later filters are not checked.
                            e.Eat = true;
                            break;
                        }
                    }
                }
            }


        }

        private void CreateDefaultFilters()
        {
            Core.CharacterOptions.AddGroupList("filters");

            CreateFilter("Your evades", "evade", 21);
            CreateFilter("Mob evades", "evade", 22);
            CreateFilter("Mobs hit for 0", " 0 points", 21);
            CreateFilter("You hit for 0", " 0 points", 22);
            CreateFilter("Component burn", "The spell consumed the following components:", 7);
            CreateFilter("Spell resists", "You resist", 7);
            CreateFilter("Your spell words", "You say, ", 17);
            CreateFilter("Bot chat", "-b-", -1);
        }

        private void CreateFilter(string name, string regexp, int color)
        {
            OptionGroup filter = (Core.CharacterOptions["filters"] as OptionGroupList).Add(name);
            // New filters start disabled, so no default hides anything until the user enables it;
            // the stored pattern is used as a regular expression.
            filter.Add<bool>("enabled", false);
            filter.Add<string>("regexp", regexp);
            filter.Add<int>("color", color);
        }
    }
}
