// The example host: plays the game client's part through the Decal stand-in. It reads a world file, loads the
// plugin and logs the character in, then runs a Windows Forms message loop and turns each line read from standard
// input into one stand-in call on that loop's thread. Everything the plugin writes or asks of the game is printed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ACPlus;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;
using Message = Decal.Adapter.Message;

namespace Example
{
    /// <summary>
    /// All state is static: a hidden control that ties ClientHost calls to the message-loop thread,
    /// the loaded plugin, and the quit flag that the input thread polls.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Win32 window message ids, sent through ClientHost.WindowMessage by the click, rclick,
        /// down, up, move, key and type commands.
        /// </summary>
        private const int WM_KEYDOWN = 0x100, WM_CHAR = 0x102, WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201,
            WM_LBUTTONUP = 0x202, WM_RBUTTONDOWN = 0x204, WM_RBUTTONUP = 0x205;
        /// <summary>
        /// Win32 virtual-key codes for the names the key command accepts. The name is lowercased
        /// before lookup, so "Enter" works; an unknown name throws KeyNotFoundException, which
        /// Report prints as "? LINE".
        /// </summary>
        private static readonly Dictionary<string, int> VirtualKeys = new Dictionary<string, int>
        {
            { "backspace", 8 }, { "enter", 13 }, { "left", 37 }, { "right", 39 }, { "delete", 46 }
        };
        /// <summary>
        /// Never shown. It exists for its handle, so that Invoke from the input thread runs each
        /// command on the thread inside Application.Run.
        /// </summary>
        private static Control ui;
        private static PluginBase plugin;
        /// <summary>
        /// Set by Quit on the UI thread and read by the input thread before each line, so no line
        /// after quit is read.
        /// </summary>
        private static bool quit;

        [STAThread]
        private static int Main(string[] args)
        {
            // Exit code 2 for wrong usage; the plugin is never loaded.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: Example.exe WORLD.xml");
                return 2;
            }
            // Whatever ClientHost hands to its Output event is printed, one line each.
            ClientHost.Output += Console.WriteLine;
            // With this handler, an exception escaping into the Windows Forms loop (a plugin timer
            // handler, say) is printed after "! " and the loop keeps running.
            Application.ThreadException += (sender, e) => Console.WriteLine("! " + e.Exception);
            // Reading Handle creates the window handle here on the main thread. Control.Invoke
            // throws until a handle exists, and the thread that creates the handle is the one
            // Invoke runs on.
            ui = new Control();
            IntPtr handle = ui.Handle;
            // The world is loaded and the character logged in before the reader thread starts, so
            // no command can run ahead of the plugin. An error here is not caught and ends the
            // program.
            LoadWorld(args[0]);
            // A background thread does not keep the process alive once the message loop has ended.
            new Thread(ReadCommands) { IsBackground = true }.Start();
            // Runs without a form until Application.Exit, which only Quit calls.
            Application.Run();
            return 0;
        }

        /// <summary>
        /// Reads standard input on its own thread and hands each line to the UI thread, waiting until it has run.
        /// "wait MS" just sleeps here, so the message loop (and the plugin's timers) go on meanwhile.
        /// </summary>
        private static void ReadCommands()
        {
            string line;
            // Stops at the end of input or once quit is set.
            while (!quit && (line = Console.ReadLine()) != null)
            {
                string command = line.Trim();
                int ms;
                // Blank lines and lines starting with # are skipped.
                if (command.Length == 0 || command.StartsWith("#"))
                    continue;
                // Only "wait" with a number sleeps here; "wait abc" fails TryParse, goes to Run,
                // and prints "? wait abc" from Execute's default case. Invoke blocks until the
                // command has run, so commands never overlap.
                if (command.StartsWith("wait ") && int.TryParse(command.Substring(5).Trim(), out ms))
                    Thread.Sleep(ms);
                else
                    ui.Invoke(new Action(() => Run(command)));
            }
            // At the end of input without a quit command, Quit still runs on the UI thread, so the
            // plugin is unloaded and the loop ends.
            if (!quit)
                ui.Invoke(new Action(Quit));
        }

        private static void Run(string line)
        {
            // Every exception is caught here. Otherwise Invoke would rethrow it on the input
            // thread and reading would stop.
            try
            {
                Execute(line);
            }
            catch (Exception e)
            {
                Report(line, e);
            }
        }

        private static void Execute(string line)
        {
            // A line starting with "/" or "@" is handed over whole, as if typed in the chat box.
            if (line.StartsWith("/") || line.StartsWith("@"))
            {
                ClientHost.Type(line);
                return;
            }
            // The input thread never passes an empty line, so t[0] exists. A missing later
            // argument makes the list indexer throw ArgumentOutOfRangeException, which Report
            // prints as "? LINE".
            List<string> t = Split(line);
            switch (t[0])
            {
                case "chat":
                    // The text is taken with Rest rather than from t, so inner spacing survives:
                    // chat 5 "hi  there" sends hi  there.
                    ClientHost.Chat(Int(t[1]), Rest(line, 2));
                    break;
                case "hotkey":
                    ClientHost.Hotkey(t[1]);
                    break;
                case "click":
                    // A click is a move, a press and a release, all at the same point.
                    Mouse(t, WM_MOUSEMOVE, WM_LBUTTONDOWN, WM_LBUTTONUP);
                    break;
                case "rclick":
                    Mouse(t, WM_MOUSEMOVE, WM_RBUTTONDOWN, WM_RBUTTONUP);
                    break;
                case "down":
                    Mouse(t, WM_LBUTTONDOWN);
                    break;
                case "up":
                    Mouse(t, WM_LBUTTONUP);
                    break;
                case "move":
                    Mouse(t, WM_MOUSEMOVE);
                    break;
                case "key":
                    ClientHost.WindowMessage(WM_KEYDOWN, VirtualKeys[t[1].ToLowerInvariant()], 0);
                    break;
                case "type":
                    // One WM_CHAR per character of the rest of the line, in order.
                    foreach (char c in Rest(line, 1))
                        ClientHost.WindowMessage(WM_CHAR, c, 0);
                    break;
                case "select":
                    ClientHost.Select(Int(t[1]));
                    break;
                case "combat":
                    // Names are matched ignoring case; see Enum.
                    ClientHost.SetCombatMode(Enum<CombatState>(t[1]));
                    break;
                case "vital":
                    ClientHost.SetVital(Enum<VitalType>(t[1]), Int(t[2]));
                    break;
                case "spawn":
                    // The order is spawn ID CLASS NAME FIELDS. For example, spawn 0x50000001
                    // Corpse "Corpse of Drudge" Container=0 gives the name Corpse of Drudge and
                    // the single field Container=0. With exactly four words, GetRange(4, 0) gives
                    // no fields.
                    ClientHost.AddObject(Int(t[1]), t[3], Enum<ObjectClass>(t[2]), t.GetRange(4, t.Count - 4).ToArray());
                    break;
                case "set":
                    // Every word after the id goes to Set, which may pull out a change= word.
                    Set(Int(t[1]), t.GetRange(2, t.Count - 2));
                    break;
                case "remove":
                    ClientHost.RemoveObject(Int(t[1]));
                    break;
                case "identify":
                    ClientHost.Identify(Int(t[1]), t.GetRange(2, t.Count - 2).ToArray());
                    break;
                case "msg":
                    // Builds a Message from the type number and the remaining words as they stand.
                    ClientHost.Receive(new Message(Int(t[1]), t.GetRange(2, t.Count - 2).ToArray()));
                    break;
                case "enchant":
                    // Forms are enchant add SPELL [SECONDS] and enchant remove SPELL; any other
                    // third word prints "? LINE".
                    if (t[1] == "add")
                        Enchant(Int(t[2]), t.Count > 3 ? t[3] : null);
                    else if (t[1] == "remove")
                        ClientHost.RemoveEnchantment(Int(t[2]));
                    else
                        Console.WriteLine("? " + line);
                    break;
                case "xp":
                    ClientHost.Xp(Int(t[1]));
                    break;
                case "death":
                    ClientHost.Death();
                    break;
                case "fellow":
                    ClientHost.Fellowship(Enum<FellowshipEventType>(t[1]), Int(t[2]));
                    break;
                case "spellcast":
                    ClientHost.SpellCast(Int(t[1]), Int(t[2]));
                    break;
                case "actiondone":
                    ClientHost.ActionComplete();
                    break;
                case "shortcut":
                    ClientHost.SetShortcut(Int(t[1]), Int(t[2]));
                    break;
                case "resize":
                    ClientHost.Resize(Int(t[1]), Int(t[2]));
                    break;
                case "shot":
                    // The composed picture is saved to the given path as PNG; the using block
                    // disposes the bitmap.
                    using (Bitmap shot = ClientHost.Compose())
                        shot.Save(t[1], ImageFormat.Png);
                    break;
                case "markers":
                    foreach (D3DObj marker in ClientHost.Markers)
                        Console.WriteLine("marker " + marker.ObjectId + " " + marker.Shape + " 0x" + marker.Color.ToString("X8") + " visible");
                    break;
                case "radar":
                    foreach (RadarService.Blip blip in RadarService.Radar.Instance.Blips)
                        Console.WriteLine("blip " + blip);
                    break;
                case "logoff":
                    Logoff();
                    break;
                case "quit":
                    Quit();
                    break;
                default:
                    Console.WriteLine("? " + line);
                    break;
            }
        }

        /// <summary>The world file: see README.md, "World file".</summary>
        private static void LoadWorld(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            XmlElement world = document.DocumentElement;
            // The window element is optional. When it is present, width and height must be,
            // because GetAttribute gives an empty string for a missing attribute and Int then
            // throws.
            XmlElement window = world["window"];
            if (window != null)
            {
                int width = Int(window.GetAttribute("width")), height = Int(window.GetAttribute("height"));
                // Defaults to the whole window. For width 800 and height 600 this gives
                // "0,0,800,600", which becomes Rectangle(0, 0, 800, 600): left, top, width and
                // height.
                string[] r = Attribute(window, "region3d", "0,0," + width + "," + height).Split(',');
                ClientHost.Resize(width, height, new Rectangle(Int(r[0]), Int(r[1]), Int(r[2]), Int(r[3])));
            }
            // The character element is required; without it, me is null and the next line throws.
            XmlElement me = world["character"];
            int id = Int(me.GetAttribute("id"));
            ClientHost.SetCharacter(id, me.GetAttribute("name"), me.GetAttribute("server"),
                Int(Attribute(me, "population", "0")), Int(Attribute(me, "age", "0")));
            ClientHost.SetLandcell(Int(Attribute(me, "landcell", "0")));
            ClientHost.SetHeading(double.Parse(Attribute(me, "heading", "0"), CultureInfo.InvariantCulture));
            // Every character attribute not already used above becomes a Key=value field on the
            // character's own object. The WorldFilter indexer gives null for an unknown id, so
            // SetCharacter must have added that object by now.
            CoreManager.Current.WorldFilter[id].SetValues(Fields(me, "id", "name", "server", "population", "age", "landcell", "heading"));
            if (me["vitals"] != null)
                foreach (XmlAttribute vital in me["vitals"].Attributes)
                    ClientHost.SetVital(Enum<VitalType>(vital.Name), Int(vital.Value));
            foreach (XmlElement skill in me.SelectNodes("skill"))
                ClientHost.SetSkill(Int(skill.GetAttribute("id")), Enum<TrainingType>(skill.GetAttribute("training")),
                    Int(skill.GetAttribute("level")), Int(Attribute(skill, "xp", "0")));
            foreach (XmlElement spells in me.SelectNodes("spells"))
                foreach (string spell in spells.InnerText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    ClientHost.LearnSpells(Int(spell));

            // Order: the character's state first, then the plugin, then objects, enchantments and
            // shortcuts, and Login last.
            plugin = ClientHost.Load(typeof(PluginCore));
            foreach (XmlElement wo in world.SelectNodes("object"))
                ClientHost.AddObject(Int(wo.GetAttribute("id")), wo.GetAttribute("name"), Enum<ObjectClass>(wo.GetAttribute("class")),
                    Fields(wo, "id", "class", "name"));
            foreach (XmlElement enchantment in me.SelectNodes("enchantment"))
                Enchant(Int(enchantment.GetAttribute("spell")), enchantment.HasAttribute("seconds") ? enchantment.GetAttribute("seconds") : null);
            foreach (XmlElement shortcut in me.SelectNodes("shortcut"))
                ClientHost.SetShortcut(Int(shortcut.GetAttribute("slot")), Int(shortcut.GetAttribute("id")));
            ClientHost.Login();
        }

        private static void Mouse(List<string> t, params int[] messages)
        {
            // x goes in the low 16 bits and y in the high 16 bits, since << binds tighter than |.
            // For example, 100 50 gives 100 | 3276800 = 3276900; wParam is always 0.
            int lParam = Int(t[1]) | Int(t[2]) << 16;
            foreach (int message in messages)
                ClientHost.WindowMessage(message, 0, lParam);
        }

        /// <summary>A storage change when the holder or the wield slots change, else a size change; "change=" says which.</summary>
        private static void Set(int id, List<string> fields)
        {
            // For example, set 0x123 Container=0x50000001 gives a StorageChange. Adding
            // change=SizeChange overrides that, and the change= word is never passed on as a
            // value.
            WorldChangeType change = WorldChangeType.SizeChange;
            string given = null;
            List<string> values = new List<string>();
            foreach (string field in fields)
            {
                // The storage test below also runs on a change= word, but no such word starts with
                // a storage key.
                if (field.StartsWith("change="))
                    given = field.Substring(7);
                else
                    values.Add(field);
                if (field.StartsWith("EquippedSlots=") || field.StartsWith("Container=") || field.StartsWith("CurrentlyWornLocation="))
                    change = WorldChangeType.StorageChange;
            }
            ClientHost.ChangeObject(id, given == null ? change : Enum<WorldChangeType>(given), values.ToArray());
        }

        /// <summary>Without seconds, a fresh cast: the spell table's duration (no timer for an instant spell).</summary>
        private static void Enchant(int spellId, string seconds)
        {
            Spell spell = CoreManager.Current.FileService.SpellTable.GetById(spellId);
            // An unknown spell, or one with no positive duration, gives -1, the value
            // EnchantmentWrapper reads as no timer. A duration of 1800.0 gives 1800; any fraction
            // is cut off by the cast.
            int full = spell == null || spell.Duration <= 0 ? -1 : (int)spell.Duration;
            ClientHost.AddEnchantment(spellId, seconds == null ? full : Int(seconds));
        }

        private static void Logoff()
        {
            // LoginStatus 3 means logged in, so a logoff command followed by quit logs off only
            // once. Unload runs every time.
            if (CoreManager.Current.CharacterFilter.LoginStatus == 3)
                ClientHost.Logoff();
            ClientHost.Unload(plugin);
        }

        private static void Quit()
        {
            // Set first, so the input thread reads no more lines once the Invoke that ran this
            // returns.
            quit = true;
            Logoff();
            Application.Exit();
        }

        /// <summary>
        /// "? LINE" for a line this program can't read; "! EXCEPTION" when the stand-in refuses it (an unknown object,
        /// say) or the plugin fails.
        /// </summary>
        private static void Report(string line, Exception e)
        {
            // Parse errors, missing words and unknown key names count as unread lines. Enum.Parse
            // rejects an unknown name with a plain ArgumentException, so combat foo prints "! "
            // and only the message. ArgumentOutOfRangeException is tested before the
            // ArgumentException branch, so it still counts as unread.
            bool unread = e is FormatException || e is OverflowException || e is ArgumentOutOfRangeException || e is KeyNotFoundException;
            Console.WriteLine(unread ? "? " + line : "! " + (e is ArgumentException ? e.Message : e.ToString()));
        }

        /// <summary>Words split at white space; double quotes group words and are dropped (a="b c" gives a=b c).</summary>
        private static List<string> Split(string line)
        {
            // For example, set 5 FullDescription="a b" gives set, 5 and FullDescription=a b. A
            // quote starts a word even when nothing follows, so "" yields an empty word; an
            // unclosed quote runs to the end of the line.
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    word = word ?? new StringBuilder();
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word != null)
                        words.Add(word.ToString());
                    word = null;
                }
                else
                {
                    word = (word ?? new StringBuilder()).Append(c);
                }
            }
            if (word != null)
                words.Add(word.ToString());
            return words;
        }

        /// <summary>The line after its first n words, as typed; one pair of enclosing double quotes is taken off.</summary>
        private static string Rest(string line, int n)
        {
            // Words end at a space or tab only, and quotes are ignored, so a quoted phrase among
            // the first n words counts as several. Rest("chat 5  hi  there", 2) gives "hi  there";
            // fewer than n words gives an empty result.
            string rest = line.Trim();
            for (int i = 0; i < n; i++)
            {
                int space = rest.IndexOfAny(new[] { ' ', '\t' });
                rest = space < 0 ? "" : rest.Substring(space).TrimStart();
            }
            if (rest.Length >= 2 && rest.StartsWith("\"") && rest.EndsWith("\""))
                rest = rest.Substring(1, rest.Length - 2);
            return rest;
        }

        /// <summary>"Name=value" for each attribute not skipped: the values given to WorldObject.SetValues.</summary>
        private static string[] Fields(XmlElement element, params string[] skip)
        {
            List<string> fields = new List<string>();
            // Attributes come in document order, and so do the fields.
            foreach (XmlAttribute attribute in element.Attributes)
                if (Array.IndexOf(skip, attribute.Name) < 0)
                    fields.Add(attribute.Name + "=" + attribute.Value);
            return fields.ToArray();
        }

        private static string Attribute(XmlElement element, string name, string fallback)
        {
            // The fallback is used only when the attribute is absent, not when it is present but
            // empty.
            return element.HasAttribute(name) ? element.GetAttribute(name) : fallback;
        }

        /// <summary>A decimal integer, or a hexadecimal one written with "0x" (0xFFFFFFFF is -1).</summary>
        private static int Int(string text)
        {
            // The 0x prefix may be in either case. Hex is read as uint and reinterpreted, so
            // 0x80000000 gives int.MinValue. Decimal text must fit an int, so 4294967295 throws
            // OverflowException, which Report prints as "? LINE".
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return unchecked((int)uint.Parse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
            return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        private static T Enum<T>(string name)
        {
            // Ignores case. Enum.Parse also accepts a number such as 8, whether or not a member
            // has that value.
            return (T)System.Enum.Parse(typeof(T), name, true);
        }
    }
}
