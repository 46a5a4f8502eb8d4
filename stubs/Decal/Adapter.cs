// Stand-in for the Decal framework's adapter core: CoreManager, PluginBase, network messages and the event args of Decal.Adapter.
using System;
using System.Collections.Generic;
using System.Globalization;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace Decal.Adapter
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The base of every plugin. The host loads a plugin by calling Startup and unloads it by calling Shutdown
    /// (ClientHost.Load / ClientHost.Unload).
    /// </summary>
    public abstract class PluginBase
    {
        protected abstract void Startup();

        protected abstract void Shutdown();

        protected CoreManager Core
        {
            get { return CoreManager.Current; }
        }

        protected PluginHost Host
        {
            get { return PluginHost.Instance; }
        }

        /// <summary>Messages the client sends to the server; the stand-in's client sends none, so no handler is kept.</summary>
        protected event EventHandler<NetworkMessageEventArgs> ClientDispatch { add { } remove { } }

        /// <summary>Raised after the graphics device was reset (e.g. the window was resized); huds must be made anew.</summary>
        protected event EventHandler GraphicsReset;

        internal void RunStartup()
        {
            Startup();
        }

        internal void RunShutdown()
        {
            Shutdown();
        }

        internal void RaiseGraphicsReset()
        {
            EventHandler handler = GraphicsReset;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The one core of the client. It exists before any plugin type is loaded, and its filters and services stay the
    /// same objects for the whole process (ClientHost.Reset empties them in place).
    /// </summary>
    public class CoreManager
    {
        private static readonly CoreManager current = new CoreManager();

        private readonly CharacterFilter characterFilter = new CharacterFilter();
        private readonly WorldFilter worldFilter = new WorldFilter();
        private readonly FileService fileService = new FileService();
        private readonly HotkeySystem hotkeySystem = new HotkeySystem();
        private readonly D3DService d3dService = new D3DService();

        private CoreManager()
        {
        }

        public static CoreManager Current
        {
            get { return current; }
        }

        public CharacterFilter CharacterFilter
        {
            get { return characterFilter; }
        }

        public WorldFilter WorldFilter
        {
            get { return worldFilter; }
        }

        public FileService FileService
        {
            get { return fileService; }
        }

        public HotkeySystem HotkeySystem
        {
            get { return hotkeySystem; }
        }

        public D3DService D3DService
        {
            get { return d3dService; }
        }

        /// <summary>The filter of type T; the only filter there is is the FileService.</summary>
        public T Filter<T>()
        {
            object filter = fileService;
            return filter is T ? (T)filter : default(T);
        }

        /// <summary>Messages from the server.</summary>
        public event EventHandler<NetworkMessageEventArgs> MessageProcessed;
        public event EventHandler<ChatTextInterceptEventArgs> ChatBoxMessage;
        public event EventHandler<ChatParserInterceptEventArgs> CommandLineText;
        public event EventHandler<WindowMessageEventArgs> WindowMessage;
        public event EventHandler<RegionChange3DEventArgs> RegionChange3D;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal void ClearEvents()
        {
            MessageProcessed = null;
            ChatBoxMessage = null;
            CommandLineText = null;
            WindowMessage = null;
            RegionChange3D = null;
            ItemSelected = null;
        }

        internal void RaiseMessageProcessed(Message message)
        {
            EventHandler<NetworkMessageEventArgs> handler = MessageProcessed;
            if (handler != null)
                handler(this, new NetworkMessageEventArgs(message));
        }

        internal bool RaiseChatBoxMessage(ChatTextInterceptEventArgs e)
        {
            EventHandler<ChatTextInterceptEventArgs> handler = ChatBoxMessage;
            if (handler != null)
                handler(this, e);
            return e.Eat;
        }

        internal bool RaiseCommandLineText(ChatParserInterceptEventArgs e)
        {
            EventHandler<ChatParserInterceptEventArgs> handler = CommandLineText;
            if (handler != null)
                handler(this, e);
            return e.Eat;
        }

        internal bool RaiseWindowMessage(WindowMessageEventArgs e)
        {
            EventHandler<WindowMessageEventArgs> handler = WindowMessage;
            if (handler != null)
                handler(this, e);
            return e.Eat;
        }

        internal void RaiseRegionChange3D(RegionChange3DEventArgs e)
        {
            EventHandler<RegionChange3DEventArgs> handler = RegionChange3D;
            if (handler != null)
                handler(this, e);
        }

        internal void RaiseItemSelected(ItemSelectedEventArgs e)
        {
            EventHandler<ItemSelectedEventArgs> handler = ItemSelected;
            if (handler != null)
                handler(this, e);
        }
    }

    public class NetworkMessageEventArgs : EventArgs
    {
        internal NetworkMessageEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; private set; }
    }

    public class ChatTextInterceptEventArgs : EventArgs
    {
        internal ChatTextInterceptEventArgs(string text, int color, int target)
        {
            Text = text;
            Color = color;
            Target = target;
        }

        public string Text { get; private set; }
        public int Color { get; private set; }
        public int Target { get; private set; }
        public bool Eat { get; set; }
    }

    public class ChatParserInterceptEventArgs : EventArgs
    {
        internal ChatParserInterceptEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
        public bool Eat { get; set; }
    }

    public class WindowMessageEventArgs : EventArgs
    {
        internal WindowMessageEventArgs(int msg, int wParam, int lParam)
        {
            Msg = msg;
            WParam = wParam;
            LParam = lParam;
        }

        public int Msg { get; private set; }
        public int WParam { get; private set; }
        /// <summary>For mouse messages: x | y &lt;&lt; 16, in client coordinates.</summary>
        public int LParam { get; private set; }
        public bool Eat { get; set; }
    }

    /// <summary>
    /// A structure of a network message: named fields, nested structures, and list items reached by index
    /// (a list is a MessageStruct whose items are stored under "0", "1", ...).
    /// </summary>
    public class MessageStruct
    {
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        internal MessageStruct()
        {
        }

        /// <summary>The number of list items: those stored under 0, 1, 2, ... without a gap.</summary>
        public int Count
        {
            get
            {
                int count = 0;
                while (fields.ContainsKey(count.ToString(CultureInfo.InvariantCulture)))
                    count++;
                return count;
            }
        }

        /// <summary>
        /// The field converted to T (byte, short, int, double, string or MessageStruct). A missing field reads as
        /// default(T), or as an empty MessageStruct.
        /// </summary>
        public T Value<T>(string name)
        {
            object value;
            fields.TryGetValue(name, out value);
            return Convert<T>(value, name);
        }

        /// <summary>The list item at index, converted as by Value&lt;T&gt;(string).</summary>
        public T Value<T>(int index)
        {
            return Value<T>(index.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Stores value (a string or a MessageStruct) at a dotted path such as "a.0.b", making the structures on the way.</summary>
        internal void Set(string path, object value)
        {
            string[] parts = path.Split('.');
            MessageStruct target = this;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                object inner;
                if (!target.fields.TryGetValue(parts[i], out inner) || !(inner is MessageStruct))
                {
                    inner = new MessageStruct();
                    target.fields[parts[i]] = inner;
                }
                target = (MessageStruct)inner;
            }
            target.fields[parts[parts.Length - 1]] = value;
        }

        private static T Convert<T>(object value, string name)
        {
            if (typeof(T) == typeof(MessageStruct))
            {
                if (value == null)
                    return (T)(object)new MessageStruct();
                if (!(value is MessageStruct))
                    throw new InvalidCastException("Message field " + name + " is not a structure.");
                return (T)value;
            }
            if (value == null)
                return default(T);
            if (value is T)
                return (T)value;
            if (value is MessageStruct)
                throw new InvalidCastException("Message field " + name + " is a structure.");
            string text = System.Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (typeof(T) == typeof(string))
                return (T)(object)text;
            if (typeof(T) == typeof(double))
                return (T)(object)double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            long number = ParseInteger(text);
            if (typeof(T) == typeof(byte))
                return (T)(object)unchecked((byte)number);
            if (typeof(T) == typeof(short))
                return (T)(object)unchecked((short)number);
            if (typeof(T) == typeof(int))
                return (T)(object)unchecked((int)number);
            return (T)System.Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>A decimal integer, or a hexadecimal one written with "0x"; 0xFFFFFFFF reads as -1 when taken as an int.</summary>
        internal static long ParseInteger(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return long.Parse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A network message: its type, its fields (see MessageStruct) and its raw bytes.</summary>
    public class Message : MessageStruct
    {
        /// <summary>
        /// Host side: a message of the given type from "path=value" pairs, e.g. "object=0x50000001",
        /// "value.xp=1000" (nested field) or "fellows.0.0.fellow=5" (list items by index). "raw=HEX" gives RawData.
        /// </summary>
        public Message(int type, params string[] fields)
        {
            Type = type;
            RawData = new byte[0];
            foreach (string field in fields)
            {
                int split = field.IndexOf('=');
                if (split <= 0)
                    throw new ArgumentException("A message field must read path=value: " + field);
                string path = field.Substring(0, split).Trim();
                string value = field.Substring(split + 1);
                if (path == "raw")
                    RawData = ParseHex(value);
                else
                    Set(path, value);
            }
        }

        public int Type { get; private set; }

        public byte[] RawData { get; private set; }

        private static byte[] ParseHex(string text)
        {
            text = text.Replace(" ", "").Replace("-", "");
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);
            if (text.Length % 2 != 0)
                throw new FormatException("raw data needs two hex digits a byte: " + text);
            byte[] data = new byte[text.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = byte.Parse(text.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            return data;
        }
    }
}
