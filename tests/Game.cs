using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

using ACPlus.GUI;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ACPlus.Tests
{
    /// <summary>
    /// Plays the game client through the Decal stand-in for one test: a fresh client with the
    /// character Me standing at 0,0, the plugin loaded as the host loads it, and a settings
    /// folder of the tests' own.
    /// </summary>
    internal sealed class Game : IDisposable
    {
        internal const int Me = 0x50000001;
        internal const int WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202, WM_RBUTTONDOWN = 0x204,
            WM_KEYDOWN = 0x100, WM_CHAR = 0x102;
        internal static readonly string Settings = Path.Combine(Path.GetTempPath(), "acplus-tests-" + Process.GetCurrentProcess().Id);

        internal PluginCore Plugin { get; private set; }

        static Game()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Settings);
            FreshSettings();
        }

        /// <summary>
        /// The settings folder as at the start: only the creature database.
        /// </summary>
        static void FreshSettings()
        {
            if (Directory.Exists(Path.Combine(Settings, "ACPlus")))
                Directory.Delete(Path.Combine(Settings, "ACPlus"), true);
            Directory.CreateDirectory(Path.Combine(Settings, "ACPlus"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "src", "Creatures.xml"),
                Path.Combine(Settings, "ACPlus", "Creatures.xml"), true);
            // The stats service posts go to this machine, where nothing answers them.
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:9/");
        }

        /// <summary>
        /// A fresh client with the character in the world; the plugin is loaded, not yet logged in.
        /// </summary>
        internal Game()
        {
            ClientHost.Reset();
            RadarService.Radar.Instance.Clear();
            ClientHost.SetCharacter(Me, "Tester", "Testserver", 1234, 100000);
            CoreManager.Current.WorldFilter[Me].SetValues("EastWest=0", "NorthSouth=0");
            Plugin = (PluginCore)ClientHost.Load(typeof(PluginCore));
        }

        /// <summary>
        /// Logs the character in and lets the first draw happen.
        /// </summary>
        internal Game LoggedIn()
        {
            ClientHost.Login();
            Wait(30);
            return this;
        }

        internal T Component<T>(string name) where T : PluginComponent
        {
            return (T)Plugin[name];
        }

        internal static WorldObject Spawn(int id, string name, ObjectClass objectClass, double eastWest, double northSouth, params string[] fields)
        {
            WorldObject wo = new WorldObject(id, name, objectClass);
            wo.SetValues("EastWest=" + eastWest.ToString("R", CultureInfo.InvariantCulture),
                "NorthSouth=" + northSouth.ToString("R", CultureInfo.InvariantCulture));
            wo.SetValues(fields);
            return ClientHost.AddObject(wo);
        }

        /// <summary>
        /// Lets the plugin's Windows Forms timers run for a while.
        /// </summary>
        internal static void Wait(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            } while (watch.ElapsedMilliseconds < milliseconds);
            System.Windows.Forms.Application.DoEvents();
        }

        internal static bool Mouse(int msg, int x, int y)
        {
            return ClientHost.WindowMessage(msg, 0, x | y << 16);
        }

        /// <summary>
        /// Clicks the middle of an element as drawn on the window.
        /// </summary>
        internal static void Click(Element element)
        {
            Point p = Middle(element);
            Mouse(WM_MOUSEMOVE, p.X, p.Y);
            Mouse(WM_LBUTTONDOWN, p.X, p.Y);
            Mouse(WM_LBUTTONUP, p.X, p.Y);
            Wait(20);
        }

        internal static Point Middle(Element element)
        {
            Rectangle r = OnWindow(element);
            return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
        }

        /// <summary>
        /// The element's rectangle in window pixels.
        /// </summary>
        internal static Rectangle OnWindow(Element element)
        {
            Rectangle r = element.Position;
            for (Container c = element.Parent; c != null; c = c.Parent)
                r.Offset(c.Position.Left - c.Origin.X, c.Position.Top - c.Origin.Y);
            return r;
        }

        /// <summary>
        /// The named element somewhere under the container.
        /// </summary>
        internal static T Find<T>(Container container, string name) where T : Element
        {
            foreach (Element child in container.Controls)
            {
                if (child.Name == name && child is T)
                    return (T)child;
                Container inner = child as Container;
                T found = inner == null ? null : Find<T>(inner, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Every element of the type somewhere under the container.
        /// </summary>
        internal static System.Collections.Generic.List<T> All<T>(Container container) where T : Element
        {
            System.Collections.Generic.List<T> found = new System.Collections.Generic.List<T>();
            foreach (Element child in container.Controls)
            {
                if (child is T)
                    found.Add((T)child);
                if (child is Container)
                    found.AddRange(All<T>((Container)child));
            }
            return found;
        }

        /// <summary>
        /// Opens the options window at a page by clicking its label.
        /// </summary>
        internal OptionsPane Page(string name)
        {
            Plugin.OptionsWindow.Visible = true;
            Wait(30);
            Click(Find<Label>(Plugin.OptionsWindow, "lbl" + name));
            Wait(30);
            return Plugin.OptionsWindow[name];
        }

        internal static bool Said(string text)
        {
            return ClientHost.Lines.Any(l => l.Contains(text));
        }

        /// <summary>
        /// Logs off first, as the game does, so the components shut down and none of their timers
        /// outlives the test; then unloads and puts the settings folder back as it was.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (CoreManager.Current.CharacterFilter.LoginStatus == 3)
                    ClientHost.Logoff();
            }
            finally
            {
                ClientHost.Reset();
                FreshSettings();
            }
        }
    }
}
