/*
 * Serves as the plugin entry point: it creates the components, owns the option files and routes
 * game input to handlers that components register. Startup creates one instance of each
 * PluginComponent subclass in the assembly that has a FriendlyName, keyed by that name. Component
 * Startup is only called at login, after the per-character, per-server and global option files and
 * the options window exist. Logoff shuts the components down and saves the character options.
 * Network messages in both directions pass through HandleMessage, which dispatches by message type
 * and, for four types, by an id inside the message. Chat lines, "/ac+" or "@ac+" commands and
 * "AC+:" hotkeys are matched against maps filled by the Add methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace ACPlus
{
    [FriendlyName("AC+")]
    public class PluginCore : PluginBase
    {
        #region Statics
        /// <summary>
        /// Set in Startup and cleared in Shutdown only if it still points to this instance, so
        /// components can reach the plugin through it.
        /// </summary>
        public static PluginCore Current { get; private set; }
        #endregion

        #region Views
        /// <summary>
        /// Keyed by the FriendlyName of each component; the string indexer reads from it.
        /// </summary>
        private readonly Dictionary<string, PluginComponent> _components = new Dictionary<string, PluginComponent>();

        public OptionFile CharacterOptions { get; private set; }
        public OptionFile ServerOptions { get; private set; }
        public OptionFile GlobalOptions { get; private set; }
        internal OptionsWindow OptionsWindow { get; private set; }
        internal GUI.Manager GuiManager { get; private set; }

        private readonly Dictionary<string, CommandHandler> _commandHandlers = new Dictionary<string, CommandHandler>();
        /// <summary>
        /// Each of these maps a message type, or an id read from inside a message, to handlers that
        /// run in the order they were registered.
        /// </summary>
        private readonly Dictionary<int, List<MessageHandler>> _messageHandlers = new Dictionary<int, List<MessageHandler>>();
        private readonly Dictionary<int, List<MessageHandler>> _eventHandlers = new Dictionary<int, List<MessageHandler>>();
        private readonly Dictionary<int, List<MessageHandler>> _animationHandlers = new Dictionary<int, List<MessageHandler>>();
        private readonly Dictionary<int, List<MessageHandler>> _effectHandlers = new Dictionary<int, List<MessageHandler>>();
        private readonly Dictionary<int, List<MessageHandler>> _actionHandlers = new Dictionary<int, List<MessageHandler>>();
        /// <summary>
        /// Keys have the form "color;regexp", and Core_ChatBoxMessage splits them again.
        /// </summary>
        private readonly Dictionary<string, ChatMessageHandler> _chatMessageHandlers = new Dictionary<string, ChatMessageHandler>();
        private readonly Dictionary<string, HotkeyHandler> _hotKeyHandlers = new Dictionary<string, HotkeyHandler>();
        #endregion
        
        #region Events
        /// <summary>
        /// Hides the base event. OnGraphicsReset re-raises the base event with this plugin as the
        /// sender, so components subscribe through Core.
        /// </summary>
        public new event EventHandler GraphicsReset;
        #endregion

        #region Startup/Shutdown
        protected override void Startup()
        {
            Core.MessageProcessed += OnMessage;
            // Messages the server sends and messages the client dispatches go to the same handler,
            // so registered handlers see both directions.
            ClientDispatch += OnMessage;
            GuiManager = new GUI.Manager(this);
            Current = this;
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (t.IsSubclassOf(typeof(PluginComponent)))
                {
                    object[] attributes = t.GetCustomAttributes(typeof(FriendlyNameAttribute), false);
                    if (attributes.Length != 0)
                    {
                        string name = (attributes[0] as FriendlyNameAttribute).Name;
                        // A component that cannot be created, or whose FriendlyName is already in
                        // the map (Dictionary.Add throws), is skipped without any message.
                        try
                        {
                            _components.Add(name, Activator.CreateInstance(t) as PluginComponent);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // Only the start of login is hooked here; components start in OnLoginComplete.
            CharacterFilter.LoginComplete += OnLoginComplete;
            base.GraphicsReset += OnGraphicsReset;
        }

        private void OnMessage(object sender, NetworkMessageEventArgs e)
        {
            HandleMessage(e.Message);
        }

        private void OnGraphicsReset(object sender, EventArgs e)
        {
            // The event is copied to a local so that the null check and the call use the same
            // delegate.
            EventHandler handler = GraphicsReset;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnLoginComplete(object sender, EventArgs e)
        {
            // Unsubscribing makes this body run only once per plugin Startup.
            CharacterFilter.LoginComplete -= OnLoginComplete;
            string rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ACPlus");
            if (!Directory.Exists(rootPath))
                Directory.CreateDirectory(rootPath);
            // The character file is named "<server>-<character>.xml" and the server file
            // "<server>.xml", both under the ACPlus folder in the roaming application data
            // directory.
            CharacterOptions = new OptionFile("character", Path.Combine(rootPath, Core.CharacterFilter.Server + "-" + Core.CharacterFilter.Name + ".xml"));
            ServerOptions = new OptionFile("server", Path.Combine(rootPath, Core.CharacterFilter.Server + ".xml"));
            GlobalOptions = new OptionFile("global", Path.Combine(rootPath, "Global.xml"));
            OptionsWindow = GuiManager.Add(new OptionsWindow());
            // Each component starts inside its own try, so one that throws does not stop the rest.
            // The order is whatever order the dictionary enumerates in.
            foreach (string component in _components.Keys)
            {
                try
                {
                    _components[component].Startup();
                }
                catch (Exception)
                {
                }
            }
            Comms.Connect();
            Core.ChatBoxMessage += Core_ChatBoxMessage;
            Core.CommandLineText += Core_CommandLineText;
            if (Core.HotkeySystem != null)
                Core.HotkeySystem.Hotkey += HotkeySystem_Hotkey;
            CharacterFilter.Logoff += OnLogoff;
            Host.Actions.AddChatText("AC+ " + Assembly.GetExecutingAssembly().GetName().Version.ToString(4) + " loaded, use command '@ac+' for options. Current population on " + CharacterFilter.Server + ": " + CharacterFilter.ServerPopulation, 5);
        }

        private void OnLogoff(object sender, LogoffEventArgs e)
        {
            CharacterFilter.Logoff -= OnLogoff;
            // Chat, command, help and hotkey registrations are cleared before the components shut
            // down. Network message handlers stay until the plugin's Shutdown.
            _chatMessageHandlers.Clear();
            _commandHandlers.Clear();
            _commandHelp.Clear();
            _hotKeyHandlers.Clear();
            foreach (string component in _components.Keys)
            {
                try
                {
                    _components[component].Shutdown();
                }
                catch (Exception)
                {
                }
            }
            Core.CommandLineText -= Core_CommandLineText;
            Core.ChatBoxMessage -= Core_ChatBoxMessage;
            if (Core.HotkeySystem != null)
                Core.HotkeySystem.Hotkey -= HotkeySystem_Hotkey;
            CharacterOptions.Save();
            Comms.Disconnect();
        }

        /// <summary>
        /// The components are dropped here without Shutdown being called, since that is done in
        /// OnLogoff.
        /// </summary>
        protected override void Shutdown()
        {
            _actionHandlers.Clear();
            _animationHandlers.Clear();
            _effectHandlers.Clear();
            _eventHandlers.Clear();
            _messageHandlers.Clear();
            Core.MessageProcessed -= OnMessage;
            ClientDispatch -= OnMessage;

            base.GraphicsReset -= OnGraphicsReset;

            _components.Clear();
            if (Current == this)
                Current = null;
        }

        /// <summary>
        /// Retrieve a Plugin Component from the Dictionary by name
        /// </summary>
        /// <param name="component">Name of the plugin component</param>
        /// <returns>The PluginComponent requested or null if there was no match</returns>
        public PluginComponent this[string component]
        {
            // Returns null rather than throwing when the name is unknown.
            get
            {
                if (_components.ContainsKey(component))
                    return _components[component];
                else
                    return null;
            }
        }
        #endregion

        #region Event Handlers
        #region Hotkey
        /// <summary>
        /// Hotkeys already eaten by something else are ignored. The four-character "AC+:" prefix is
        /// removed to find the key, so "AC+:foo" looks up "foo", and the handler's result decides
        /// whether the hotkey is eaten.
        /// </summary>
        private void HotkeySystem_Hotkey(object sender, HotkeyEventArgs e)
        {
            if (e.Eat)
                return;
            if (!e.Title.StartsWith("AC+:"))
                return;
            string key = e.Title.Remove(0, 4);
            if (_hotKeyHandlers.ContainsKey(key))
                e.Eat = _hotKeyHandlers[key]();
        }
        #endregion
        #region Chat Messages
        private void Core_ChatBoxMessage(object sender, ChatTextInterceptEventArgs e)
        {
            // Every matching handler runs, and the message is eaten if any of them, or anything
            // before them, ate it.
            foreach (string key in _chatMessageHandlers.Keys)
            {
                // The key is split at its first ';', so the expression itself may contain
                // semicolons. For example, "-1;^You" gives color -1, which matches any color, and
                // the pattern "^You". Regex.IsMatch matches anywhere in the text unless the
                // pattern is anchored.
                int color = Int32.Parse(key.Remove(key.IndexOf(';')));
                string regexp = key.Remove(0, key.IndexOf(';') + 1);
                if (Regex.IsMatch(e.Text, regexp))
                {
                    if (color == -1 || e.Color == color)
                    {
                        e.Eat |= _chatMessageHandlers[key]();
                    }
                }
            }
        }
        #endregion
        #region Commands
        private void Core_CommandLineText(object sender, ChatParserInterceptEventArgs e)
        {
            string command;

            // Parsing "/ac+ Foo bar" goes as follows. The first character is dropped, then "ac+"
            // is removed and the rest trimmed to "Foo bar". The command becomes "foo" and the
            // parameter "bar", which keeps its case. The "ac+" check is case-sensitive, and
            // "/ac+foo" with no space also gives the command "foo".
            if (!e.Text.StartsWith("@") && !e.Text.StartsWith("/"))
                return;
            command = e.Text.Remove(0, 1);

            if (!command.StartsWith("ac+"))
                return;
            command = command.Remove(0, 3).Trim();
            
            string param = "";
            if (command.IndexOf(' ') > -1)
            {
                param = command.Remove(0, command.IndexOf(' ') + 1);
                command = command.Remove(command.IndexOf(' ')).ToLower();
            }
            else
            {
                command = command.ToLower();
            }
            
            // A bare "/ac+" lists the help lines in registration order and opens the options
            // window.
            if (string.IsNullOrEmpty(command))
            {
                Host.Actions.AddChatText("<AC+> Commands available:", 0);
                foreach (string s in _commandHelp)
                {
                    Host.Actions.AddChatText("<AC+>   /ac+ " + s, 0);
                }
                Host.Actions.AddChatText("<AC+>   '@ac+' may be used in place of '/ac+'.", 0);
                OptionsWindow.Visible = true;
            }
            else if (_commandHandlers.ContainsKey(command))
            {
                _commandHandlers[command](param);
            }
            else
                Host.Actions.AddChatText("<AC+> Unknown command.", 0);

            // Once the "ac+" prefix has matched, the line is always eaten, whatever the handler
            // does and even for unknown commands.
            e.Eat = true;
        }
        #endregion
        #endregion
        
        #region Handler Add
        private readonly List<string> _commandHelp = new List<string>();

        /// <summary>
        /// Add a global hotkey handler
        /// </summary>
        /// <param name="key">Hotkey to catch on, later hotkeys with same string will replace the handler</param>
        /// <param name="desc">Human readable description</param>
        /// <param name="handler">The handler on hotkey, should return True to eat hotkey or False to pass it on to inventory manager</param>
        internal void AddHotkey(string key, string desc, HotkeyHandler handler)
        {
            // The handler is stored even when there is no hotkey system. The key is registered
            // with the hotkey system only if "AC+:" plus the key does not exist there yet.
            _hotKeyHandlers[key] = handler;
            if (Core.HotkeySystem == null)
                return;
            if (!Core.HotkeySystem.Exists("AC+:" + key))
                Core.HotkeySystem.AddHotkey("AC+", "AC+:" + key, desc);
        }

        /// <summary>
        /// Add a chat message handler by regular expression
        /// </summary>
        /// <param name="color">Color of message, or -1 if not matching on origin (includes magic, think)</param>
        /// <param name="regexp">Regular expression to match with</param>
        /// <param name="handler">The handler on a match, should return True to eat message or False to pass it on</param>
        internal void AddChatMessageHandler(int color, string regexp, ChatMessageHandler handler)
        {
            // Registering the same color and expression twice throws, because Dictionary.Add
            // rejects duplicate keys.
            _chatMessageHandlers.Add(color + ";" + regexp, handler);
        }

        /// <summary>
        /// Add a command handler, overrides any previous commands of same type!
        /// </summary>
        /// <param name="command">The AC+ command to be handled, capital letters will be resolved to lower case.</param>
        /// <param name="helpText">Text describing what the command does, Null to not list the command</param>
        /// <param name="handler">The handler for the command, if return False will resume normal processing</param>
        internal void AddCommandHandler(string command, string helpText, CommandHandler handler)
        {
            // Help lines keep registration order, and a null or empty helpText leaves the command
            // unlisted. Commands are stored in lower case through Dictionary.Add, so registering
            // the same name twice throws.
            if (!string.IsNullOrEmpty(helpText))
                _commandHelp.Add(command.ToLower() + ": " + helpText);
            _commandHandlers.Add(command.ToLower(), handler);
        }

        /// <summary>
        /// A list is created for each new id. A handler registered twice for the same id is stored,
        /// and run, twice.
        /// </summary>
        private static void AddMessageHandler(IDictionary<int, List<MessageHandler>> handlers, MessageHandler handler, IEnumerable<int> types)
        {
            foreach (int type in types)
            {
                if (!handlers.ContainsKey(type))
                    handlers.Add(type, new List<MessageHandler>());
                handlers[type].Add(handler);
            }
        }

        internal void AddMessageHandler(MessageHandler handler, params int[] types)
        {
            AddMessageHandler(_messageHandlers, handler, types);
        }

        internal void AddEventHandler(MessageHandler handler, params int[] eventIds)
        {
            AddMessageHandler(_eventHandlers, handler, eventIds);
        }

        internal void AddAnimationHandler(MessageHandler handler, params int[] animationIds)
        {
            AddMessageHandler(_animationHandlers, handler, animationIds);
        }

        internal void AddVisualEffectHandler(MessageHandler handler, params int[] effectIds)
        {
            AddMessageHandler(_effectHandlers, handler, effectIds);
        }

        internal void AddActionHandler(MessageHandler handler, params int[] actionIds)
        {
            AddMessageHandler(_actionHandlers, handler, actionIds);
        }

        #endregion

        #region World interaction

        internal void CastSpell(int spellId, int target)
        {
            Host.Actions.CastSpell(spellId, target);
        }

        internal void UseItem(int id)
        {
            Host.Actions.UseItem(id, 0);
        }

        internal void UseItemOn(int id)
        {
            Host.Actions.UseItem(id, 1);
        }

        internal void SetCombatMode(CombatState newMode)
        {
            Host.Actions.SetCombatMode(newMode);
        }

        internal void RequestId(int id)
        {
            Host.Actions.RequestId(id);
        }

        internal void SelectItem(int id)
        {
            Host.Actions.SelectItem(id);
        }

        internal HooksWrapper Hooks { get { return Host.Actions; } }

        internal Hud CreateHud(Rectangle region)
        {
            return Host.Render.CreateHud(region);
        }

        internal void RemoveHud(Hud hud)
        {
            Host.Render.RemoveHud(hud);
        }

        internal Rectangle Region3D { get { return Host.Actions.Region3D; } }

        #region Get decal window size
        /// <summary>
        /// Asks user32 GetClientRect for the client area of the Decal window and returns its size
        /// with the origin at 0,0. The width is Right minus Left.
        /// </summary>
        internal Rectangle DecalWindow
        {
            get
            {
                Rect rc = new Rect();
                GetClientRect(Host.Decal.Hwnd, ref rc);
                return new Rectangle(0, 0, rc.Right - rc.Left, rc.Bottom - rc.Top);
            }
        }

        /// <summary>
        /// Captured from CoreManager when the type initializes and shared by all instances.
        /// </summary>
        private static readonly CharacterFilter CharacterFilter = CoreManager.Current.CharacterFilter;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetClientRect(IntPtr hWnd, ref Rect rect);
        /// <summary>
        /// Four ints in declaration order, matching the Win32 RECT layout that GetClientRect fills
        /// in.
        /// </summary>
        private struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }


        #endregion
        #endregion

        #region Utility
        /// <summary>
        /// Calls the handlers registered for all IDs
        /// </summary>
        /// <param name="message"></param>
        private void HandleMessage(Message message)
        {
            // Handlers keyed by an id inside the message run first, then handlers keyed by the
            // message type, so a handler registered both ways runs twice for one message.
            switch (message.Type)
            {
                case 0xF74C:
                    // Animation handlers run only when animation_type is 0. The id is taken from
                    // the first entry of "animations" if that list is not empty, otherwise from
                    // "animation_1", and the short is widened to int for the lookup.
                    if (message.Value<byte>("animation_type") == 0)
                    {
                        short animation = message.Value<MessageStruct>("animations").Count > 0 ? message.Value<MessageStruct>("animations").Value<MessageStruct>(0).Value<short>("animation") : message.Value<short>("animation_1");
                        if (_animationHandlers.ContainsKey(animation))
                            foreach (MessageHandler handler in _animationHandlers[animation])
                                handler(message);
                    }
                    break;
                case 0xF755:
                    if (_effectHandlers.ContainsKey(message.Value<int>("effect")))
                        foreach (MessageHandler handler in _effectHandlers[message.Value<int>("effect")])
                            handler(message);
                    break;
                case 0xF7B0:
                    if (_eventHandlers.ContainsKey(message.Value<int>("event")))
                        foreach (MessageHandler handler in _eventHandlers[message.Value<int>("event")])
                            handler(message);
                    break;
                case 0xF7B1:
                    if (_actionHandlers.ContainsKey(message.Value<int>("action")))
                        foreach (MessageHandler handler in _actionHandlers[message.Value<int>("action")])
                            handler(message);
                    break;
            }
            if (_messageHandlers.ContainsKey(message.Type))
                foreach (MessageHandler handler in _messageHandlers[message.Type])
                    handler(message);
        }
        #endregion
    }
}
