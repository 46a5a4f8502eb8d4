/*
 * Keeps one Corpse per corpse object id. It fills that set from the corpses already in the world
 * at Startup and from WorldFilter.CreateObject afterwards, and drops a corpse on ReleaseObject.
 * Each new corpse gets an identify request. When the reply (message 201) arrives, the corpse is
 * highlighted only if the Fellowship component's IsFellow accepts its KilledBy or its Name, it is
 * neither Opened nor ManuallyRemoved, and its Age is positive. The highlight goes off when the
 * Corpse raises CorpseOpened or ManuallyRemovedChanged, when the corpse is released, or when the
 * one-second timer finds its Age below zero; every change raises CorpseHighlightedChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ACPlus.GUI;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    /// <summary>
    /// Tracks the corpses in the world and highlights those of the character's and its fellows'
    /// kills, and their own corpses, until they are opened, removed, expired or released.
    /// </summary>
    [FriendlyName("Corpse Tracker")]
    public class CorpseTracker : PluginComponent
    {
        /// <summary>
        /// Keyed by world object id; Track never adds an id twice.
        /// </summary>
        private Dictionary<int, Corpse> _corpses = new Dictionary<int, Corpse>();
        private CorpseListWindow _listWindow;
        /// <summary>
        /// Set in Startup. The message handlers reach it only for a tracked corpse, and nothing is
        /// tracked before Startup.
        /// </summary>
        private Fellowship _fellowship;
        private System.Windows.Forms.Timer ticker;

        public event EventHandler<CorpseEventArgs> CorpseCreated;
        public event EventHandler<CorpseEventArgs> CorpseHighlightedChanged;

        public CorpseTracker()
        {
            // Registered once here and never removed. While _corpses is empty, before Startup or
            // after Shutdown, both handlers return at once.
            Core.AddEventHandler(HandleIdent, 201);
            // The corpse's contents are shown: it has been opened.
            Core.AddEventHandler(HandleContainerOpened, 0x196);
        }

        internal override void Startup()
        {
            _fellowship = Core["Fellowship"] as Fellowship;
            _corpses.Clear();

            OptionGroup corpseGroup = Core.CharacterOptions.AddGroup("corpsetracker");
            OptionsPane options = Core.OptionsWindow.Add(new OptionsPane("Corpse Tracking", new Size(100, 100)));
            options.Add(new CheckBox("chkArrows", 4, 4, -4, 21, "Arial", 16, Color.White, "Show arrows on corpses",
                corpseGroup.AddGroup("corpsearrow").Add<bool>("enabled", false)));
            options.Add(new CheckBox("chkBlips", 4, 25, -4, 42, "Arial", 16, Color.White, "Show corpses on radar",
                corpseGroup.AddGroup("corpseblip").Add<bool>("enabled", false)));

            // Corpses already present are tracked before subscribing to CreateObject; Track skips
            // a known id, so an object seen both ways is added only once.
            foreach (WorldObject wo in WorldFilter.GetByObjectClass(ObjectClass.Corpse))
                Track(wo);
            WorldFilter.CreateObject += WorldFilter_CreateObject;
            WorldFilter.ReleaseObject += WorldFilter_ReleaseObject;

            // The Windows Forms timer ticks on the UI thread, in step with the message handlers.
            ticker = new System.Windows.Forms.Timer();
            ticker.Interval = 1000;
            ticker.Tick += new EventHandler(OnTimer);
            ticker.Start();
        }

        internal override void Shutdown()
        {
            ticker.Stop();
            // A new delegate for the same method on the same instance compares equal, so this
            // removal works.
            ticker.Tick -= new EventHandler(OnTimer);
            WorldFilter.CreateObject -= WorldFilter_CreateObject;
            WorldFilter.ReleaseObject -= WorldFilter_ReleaseObject;
            // Clearing does not pass through Highlight, so shutting down raises no
            // CorpseHighlightedChanged.
            _corpses.Clear();
            // The window destroys itself at logoff; the next login makes a new one.
            _listWindow = null;
        }

        /// <summary>
        /// The "Unlooted Corpses" window. Its constructor looks this tracker up, so it is made on
        /// first use, once the tracker is registered.
        /// </summary>
        internal CorpseListWindow ListWindow
        {
            get
            {
                // Built on first read and then reused, until Shutdown drops it.
                if (_listWindow == null)
                    _listWindow = Core.GuiManager.Add(new CorpseListWindow());
                return _listWindow;
            }
        }

        public IEnumerable<Corpse> Corpses
        {
            // A live view of the dictionary, not a copy.
            get { return _corpses.Values; }
        }

        /// <summary>
        /// The number of highlighted corpses.
        /// </summary>
        public int Count
        {
            get
            {
                // Counts by scanning every tracked corpse on each read.
                int count = 0;
                foreach (Corpse corpse in _corpses.Values)
                    if (corpse.Highlighted)
                        count++;
                return count;
            }
        }

        private void Track(WorldObject wo)
        {
            // Non-corpse objects and ids already tracked are ignored.
            if (wo.ObjectClass != ObjectClass.Corpse || _corpses.ContainsKey(wo.Id))
                return;
            Corpse corpse = new Corpse(wo, _fellowship);
            _corpses.Add(wo.Id, corpse);
            corpse.CorpseOpened += new EventHandler(corpse_Unlisted);
            corpse.ManuallyRemovedChanged += new EventHandler(corpse_Unlisted);
            // CorpseCreated is raised before the identify request, so listeners see the corpse
            // before any reply.
            if (CorpseCreated != null)
                CorpseCreated(this, new CorpseEventArgs(corpse));
            Core.RequestId(wo.Id);
        }

        private void WorldFilter_CreateObject(object sender, CreateObjectEventArgs e)
        {
            Track(e.New);
        }

        private void WorldFilter_ReleaseObject(object sender, ReleaseObjectEventArgs e)
        {
            if (!_corpses.ContainsKey(e.Released.Id))
                return;
            // The highlight is turned off before removal, so listeners see the corpse go dark
            // while it is still tracked.
            Highlight(_corpses[e.Released.Id], false);
            _corpses.Remove(e.Released.Id);
        }

        private void HandleIdent(Message message)
        {
            int id = message.Value<int>("object");
            if (!_corpses.ContainsKey(id))
                return;
            Corpse corpse = _corpses[id];
            // Called before the test below reads KilledBy, Name, Opened and Age.
            corpse.ReceivedIdent();
            // For example, an unopened corpse with positive Age, killed by a fellow, lights up. A
            // later ident with Age at zero or below turns it off.
            Highlight(corpse, (_fellowship.IsFellow(corpse.KilledBy) || _fellowship.IsFellow(corpse.Name))
                && !corpse.Opened && !corpse.ManuallyRemoved && corpse.Age > TimeSpan.Zero);
        }

        private void HandleContainerOpened(Message message)
        {
            int id = message.Value<int>("container");
            // Only sets Opened; a container that is not a tracked corpse is ignored.
            if (_corpses.ContainsKey(id))
                _corpses[id].Opened = true;
        }

        private void corpse_Unlisted(object sender, EventArgs e)
        {
            // The sender is the Corpse that raised CorpseOpened or ManuallyRemovedChanged.
            Highlight(sender as Corpse, false);
        }

        /// <summary>
        /// The corpse's own listeners, such as its arrow, hear of the change before this tracker's.
        /// </summary>
        private void Highlight(Corpse corpse, bool highlighted)
        {
            // No event fires when nothing changes, so repeated idents do not repeat notifications.
            if (corpse.Highlighted == highlighted)
                return;
            corpse.Highlighted = highlighted;
            if (CorpseHighlightedChanged != null)
                CorpseHighlightedChanged(this, new CorpseEventArgs(corpse));
        }

        private void OnTimer(object sender, EventArgs e)
        {
            foreach (Corpse corpse in _corpses.Values)
                if (corpse.Highlighted && corpse.Age < TimeSpan.Zero)
                    Highlight(corpse, false);
        }
    }
}
