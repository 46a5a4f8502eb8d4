// Stand-in for the game client that hosts Decal: the host-side API that plays the client, the server and the user.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace Decal.Adapter
{
    /// <summary>
    /// Drives the Decal stand-in from the host side. Everything the plugin writes to chat, every chat line or typed
    /// line it lets through, and every action it asks of the game becomes one line of output (Lines and Output):
    /// "chat COLOR TEXT", "cast SPELLID TARGETID", "use ID", "useon ID SELECTIONID", "select ID", "combat MODE",
    /// "identify ID".
    /// </summary>
    public static class ClientHost
    {
        /// <summary>The window's client size before any Resize.</summary>
        internal static readonly Size DefaultSize = new Size(1024, 768);
        private static readonly List<PluginBase> plugins = new List<PluginBase>();
        private static readonly List<string> lines = new List<string>();
        private static Size clientSize = DefaultSize;

        private static CoreManager Core
        {
            get { return CoreManager.Current; }
        }

        private static CharacterFilter Character
        {
            get { return CoreManager.Current.CharacterFilter; }
        }

        private static WorldFilter World
        {
            get { return CoreManager.Current.WorldFilter; }
        }

        /// <summary>Every output line so far.</summary>
        public static List<string> Lines
        {
            get { return lines; }
        }

        /// <summary>Raised with each output line as it is written.</summary>
        public static event Action<string> Output;

        /// <summary>The game's state and actions (selection, combat mode, vitals, skills, region).</summary>
        public static HooksWrapper Actions
        {
            get { return PluginHost.Instance.Actions; }
        }

        /// <summary>The client size of the game window.</summary>
        public static Size ClientSize
        {
            get { return clientSize; }
        }

        /// <summary>The visible 3-D markers, in creation order.</summary>
        public static IList<D3DObj> Markers
        {
            get
            {
                List<D3DObj> visible = new List<D3DObj>();
                foreach (D3DObj marker in Core.D3DService.Markers)
                    if (marker.Visible)
                        visible.Add(marker);
                return visible;
            }
        }

        /// <summary>
        /// A fresh client: unloads every loaded plugin (Shutdown, last loaded first), then forgets world objects,
        /// character, selection, combat mode (Peace), huds, markers, hotkeys and output lines, removes every event
        /// subscription on CoreManager, CharacterFilter, WorldFilter and HotkeySystem, and sets the window back to
        /// 1024x768 with the 3-D region over all of it. The core, filters and services stay the same objects.
        /// Output subscribers are kept. If a Shutdown throws, the reset is finished and the first exception rethrown.
        /// </summary>
        public static void Reset()
        {
            Exception failure = null;
            PluginBase[] loaded = plugins.ToArray();
            plugins.Clear();
            for (int i = loaded.Length - 1; i >= 0; i--)
            {
                try
                {
                    loaded[i].RunShutdown();
                }
                catch (Exception e)
                {
                    if (failure == null)
                        failure = e;
                }
            }
            Core.ClearEvents();
            Character.Clear();
            World.Clear();
            Core.HotkeySystem.Clear();
            Core.D3DService.Clear();
            PluginHost.Instance.Render.Clear();
            Actions.Clear();
            lock (lines)
                lines.Clear();
            SetSize(DefaultSize.Width, DefaultSize.Height, new Rectangle(Point.Empty, DefaultSize));
            if (failure != null)
                throw failure;
        }

        /// <summary>Sets the window's client size with the 3-D region over all of it; see Resize(int, int, Rectangle).</summary>
        public static void Resize(int width, int height)
        {
            Resize(width, height, new Rectangle(0, 0, width, height));
        }

        /// <summary>Sets the window's client size and the 3-D region, raises each loaded plugin's GraphicsReset, then RegionChange3D.</summary>
        public static void Resize(int width, int height, Rectangle region3D)
        {
            SetSize(width, height, region3D);
            foreach (PluginBase plugin in plugins.ToArray())
                plugin.RaiseGraphicsReset();
            Core.RaiseRegionChange3D(new RegionChange3DEventArgs(region3D));
        }

        /// <summary>Creates the plugin (public parameterless constructor) and loads it.</summary>
        public static PluginBase Load(System.Type pluginType)
        {
            return Load((PluginBase)Activator.CreateInstance(pluginType));
        }

        /// <summary>Loads the plugin: calls its Startup.</summary>
        public static PluginBase Load(PluginBase plugin)
        {
            plugins.Add(plugin);
            try
            {
                plugin.RunStartup();
            }
            catch
            {
                plugins.Remove(plugin);
                throw;
            }
            return plugin;
        }

        /// <summary>Unloads a loaded plugin: calls its Shutdown. A plugin that is not loaded is left alone.</summary>
        public static void Unload(PluginBase plugin)
        {
            if (plugins.Remove(plugin))
                plugin.RunShutdown();
        }

        /// <summary>Sets the character; age in seconds counts up from here. Adds a Player world object for it if there is none.</summary>
        public static void SetCharacter(int id, string name, string server, int population, int age)
        {
            Character.Id = id;
            Character.Name = name;
            Character.Server = server;
            Character.ServerPopulation = population;
            Character.Age = age;
            if (World[id] == null)
                AddObject(new WorldObject(id, name, ObjectClass.Player));
        }

        public static void SetLandcell(int landcell)
        {
            Actions.Landcell = landcell;
        }

        public static void SetHeading(double radians)
        {
            Actions.HeadingRadians = radians;
        }

        public static void SetVital(VitalType vital, int value)
        {
            Actions.Vital[vital] = value;
        }

        /// <summary>Sets a skill by its skill-table id (Healing 21, Life Magic 33, ...); read back as Skill[(SkillType)(id + 50)].</summary>
        public static void SetSkill(int skillId, TrainingType training, int level, int totalXp)
        {
            Character.SetSkill(skillId, training);
            Actions.Skill[(SkillType)(skillId + 50)] = level;
            Actions.SkillTotalXP[(SkillType)(skillId + 50)] = totalXp;
        }

        public static void LearnSpells(params int[] spellIds)
        {
            foreach (int spellId in spellIds)
                Character.LearnSpell(spellId);
        }

        /// <summary>LoginStatus becomes 3, then LoginComplete is raised.</summary>
        public static void Login()
        {
            Character.Login();
        }

        public static void Logoff()
        {
            Character.LogOff();
        }

        /// <summary>
        /// Puts an enchantment on the character (ChangeEnchantments, Type 0). secondsRemaining -1 means no timer
        /// (Duration -1 too); otherwise Duration is the spell table's duration, or secondsRemaining if that is longer.
        /// </summary>
        public static void AddEnchantment(int spellId, int secondsRemaining, double adjustment = 0)
        {
            Spell spell = Core.FileService.SpellTable.GetById(spellId);
            double duration = secondsRemaining < 0 ? -1 : Math.Max(secondsRemaining, spell == null ? 0 : spell.Duration);
            Character.AddEnchantment(new EnchantmentWrapper(spellId, spell == null ? 0 : spell.Family, duration, secondsRemaining, adjustment));
        }

        /// <summary>Takes every enchantment of this spell off the character (ChangeEnchantments, Type 1, for each).</summary>
        public static void RemoveEnchantment(int spellId)
        {
            Character.RemoveEnchantment(spellId);
        }

        /// <summary>Raises ChangeExperience (PlayerXPEventType.Total).</summary>
        public static void Xp(int amount)
        {
            Character.RaiseChangeExperience(PlayerXPEventType.Total, amount);
        }

        public static void Death()
        {
            Character.RaiseDeath();
        }

        public static void Fellowship(FellowshipEventType type, int id)
        {
            Character.RaiseChangeFellowship(type, id);
        }

        public static void SpellCast(int spellId, int targetId)
        {
            Character.RaiseSpellCast(spellId, targetId);
        }

        public static void ActionComplete()
        {
            Character.RaiseActionComplete();
        }

        /// <summary>Puts an object id in shortcut slot 0-8 (0 empties it) and raises ChangeShortcut.</summary>
        public static void SetShortcut(int slot, int id)
        {
            Character.SetShortcut(slot, id);
        }

        /// <summary>Adds the object to the world and raises CreateObject.</summary>
        public static WorldObject AddObject(WorldObject wo)
        {
            World.Add(wo);
            World.RaiseCreate(wo);
            return wo;
        }

        /// <summary>Adds an object with values given as "Key=value" texts (see WorldObject.SetValues) and raises CreateObject.</summary>
        public static WorldObject AddObject(int id, string name, ObjectClass objectClass, params string[] fields)
        {
            WorldObject wo = new WorldObject(id, name, objectClass);
            wo.SetValues(fields);
            return AddObject(wo);
        }

        /// <summary>Sets values of a known object ("Key=value" texts) and raises ChangeObject.</summary>
        public static void ChangeObject(int id, WorldChangeType change, params string[] fields)
        {
            WorldObject wo = Known(id);
            wo.SetValues(fields);
            World.RaiseChange(wo, change);
        }

        /// <summary>Takes the object out of the world, then raises ReleaseObject.</summary>
        public static void RemoveObject(int id)
        {
            World.Release(Known(id));
        }

        /// <summary>
        /// The answer to an identify request: sets the values ("Key=value" texts), marks HasIdData, then delivers
        /// game event 201 (message 0xF7B0 with event=201, object=id and the same fields). Fields that are no value
        /// of an object, such as a creature's health, travel in the message only.
        /// </summary>
        public static void Identify(int id, params string[] fields)
        {
            WorldObject wo = Known(id);
            foreach (string field in fields)
            {
                int split = field.IndexOf('=');
                if (split > 0)
                    wo.SetValue(field.Substring(0, split).Trim(), field.Substring(split + 1));
            }
            wo.HasIdData = true;
            List<string> message = new List<string> { "event=201", "object=" + id.ToString(CultureInfo.InvariantCulture) };
            message.AddRange(fields);
            Receive(new Message(0xF7B0, message.ToArray()));
        }

        /// <summary>A message from the server: raises MessageProcessed.</summary>
        public static void Receive(Message message)
        {
            Core.RaiseMessageProcessed(message);
        }

        /// <summary>A chat line from the game: raises ChatBoxMessage; a line not eaten is written out. Returns whether it was eaten.</summary>
        public static bool Chat(int color, string text, int target = 0)
        {
            bool eaten = Core.RaiseChatBoxMessage(new ChatTextInterceptEventArgs(text, color, target));
            if (!eaten)
                Write("chat " + color.ToString(CultureInfo.InvariantCulture) + " " + text);
            return eaten;
        }

        /// <summary>A line the user typed: raises CommandLineText; a line not eaten is echoed as "chat 0 TEXT". Returns whether it was eaten.</summary>
        public static bool Type(string text)
        {
            bool eaten = Core.RaiseCommandLineText(new ChatParserInterceptEventArgs(text));
            if (!eaten)
                Write("chat 0 " + text);
            return eaten;
        }

        /// <summary>The user pressed the hotkey "AC+:" + name: raises Hotkey. Returns whether it was eaten.</summary>
        public static bool Hotkey(string name)
        {
            return Core.HotkeySystem.Raise("AC+:" + name);
        }

        /// <summary>A window message (for the mouse, lParam = x | y &lt;&lt; 16): raises WindowMessage. Returns Eat.</summary>
        public static bool WindowMessage(int msg, int wParam, int lParam)
        {
            return Core.RaiseWindowMessage(new WindowMessageEventArgs(msg, wParam, lParam));
        }

        /// <summary>The user selects an object: as SelectItem, without an output line.</summary>
        public static void Select(int id)
        {
            Actions.Select(id);
        }

        public static void SetCombatMode(CombatState mode)
        {
            Actions.CombatMode = mode;
        }

        /// <summary>The window: every enabled hud with a non-zero alpha drawn at its region, in creation order, on a transparent bitmap.</summary>
        public static Bitmap Compose()
        {
            return PluginHost.Instance.Render.Compose(clientSize);
        }

        internal static void Write(string line)
        {
            lock (lines)
                lines.Add(line);
            Action<string> handler = Output;
            if (handler != null)
                handler(line);
        }

        private static WorldObject Known(int id)
        {
            WorldObject wo = World[id];
            if (wo == null)
                throw new ArgumentException("No world object " + id + ".");
            return wo;
        }

        private static void SetSize(int width, int height, Rectangle region3D)
        {
            clientSize = new Size(width, height);
            Actions.Region3D = region3D;
            try
            {
                SetClientSize(width, height);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        /// <summary>Tells the user32 stand-in (stubs/user32, libuser32.so) the size GetClientRect gives.</summary>
        [DllImport("user32.dll", EntryPoint = "SetClientSize")]
        private static extern void SetClientSize(int width, int height);
    }
}
