/*
 * Puts radar blips on monsters whose names are listed, with a true value, in a per-character
 * option list. Startup does nothing unless the radar reports the required version. When it is
 * available, Startup builds the "creaturetracking" option group and the blip type, then scans the
 * monsters already present. It then hooks world-filter create and release events and the list's
 * Added and Removed events. _creatures maps world object ids to blips and _highlightCount tracks
 * how many are counted, with CountChanged raised from the handlers. Shutdown unhooks the same
 * handlers behind the same version check.
 */
using System;
using System.Collections.Generic;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using System.Drawing;

namespace ACPlus
{
    [Decal.Adapter.FriendlyName("Highlight Radar")]
    public class HighlightRadar : PluginComponent
    {
        #region Members
        /// <summary>
        /// Keyed by world object id. An entry can stay in the map with OnRadar false, and
        /// OnCreateObject can turn it back on.
        /// </summary>
        private Dictionary<int, RadarBlip> _creatures = new Dictionary<int, RadarBlip>();
        private RadarObjType _blipType;
        private OptionList<bool> _creatureOpts;
        private Option<bool> _enabled;
        /// <summary>
        /// OnCreateObject, OnReleaseObject and the option list's Added and Removed handlers raise
        /// CountChanged. creatureOpt_Changed leaves the count alone.
        /// </summary>
        private int _highlightCount;

        CharacterFilter _cf = CoreManager.Current.CharacterFilter;
        WorldFilter _wf = CoreManager.Current.WorldFilter;
        #endregion

        public event EventHandler CountChanged;

        #region Construction
        public HighlightRadar()
        {
        }
        #endregion

        #region virtual methods
        internal override void Startup()
        {
            // Shutdown repeats this same check, so it never touches fields that were left unset
            // when Startup returned here.
            if (!Radar.Available(new Version(1, 2, 0, 11)))
                return;
            OptionGroup options = Core.CharacterOptions.AddGroup("creaturetracking");
            _enabled = options.Add<bool>("enabled", false);
            _enabled.Changed += new EventHandler(OnEnabledChanged);
            _creatureOpts = options.AddList<bool>("creatures");
            _creatureOpts.Added += new EventHandler<OptionEventArgs>(_creatureOpts_Added);
            _creatureOpts.Removed += new EventHandler<OptionEventArgs>(_creatureOpts_Removed);
            // Options that already exist are hooked here; options added later are hooked in
            // _creatureOpts_Added.
            foreach (Option<bool> opt in _creatureOpts)
                opt.Changed += new EventHandler(creatureOpt_Changed);
            _blipType = new RadarObjType("Highlighted",
                new int[] { 145536 },
                new int[] { 0 },
                new Color[] { Color.FromArgb(255,0,0), 
                    Color.FromArgb(255,64,0), 
                    Color.FromArgb(255,128,0), 
                    Color.FromArgb(255,192,0), 
                    Color.FromArgb(255,255,0), 
                    Color.FromArgb(224,255,0), 
                    Color.FromArgb(192,255,0), 
                    Color.FromArgb(160,255,0), 
                    Color.FromArgb(128,255,0), 
                    Color.FromArgb(128,255,64),
                    Color.FromArgb(128,255,128), 
                    Color.FromArgb(128,255,192), 
                    Color.FromArgb(128,255,255), 
                    Color.FromArgb(128,192,255), 
                    Color.FromArgb(128,128,255), 
                    Color.FromArgb(128,64,255), 
                    Color.FromArgb(128,0,255), 
                    Color.FromArgb(160,0,255), 
                    Color.FromArgb(192,0,255), 
                    Color.FromArgb(224,0,255), 
                    Color.FromArgb(255,0,255), 
                    Color.FromArgb(255,0,192), 
                    Color.FromArgb(255,0,128), 
                    Color.FromArgb(255,0,64)},
                new Color[] { Color.Transparent }, true);
            // The blip type starts from the stored flag, and OnEnabledChanged keeps it in step
            // afterwards.
            _blipType.Enabled = _enabled;
            // At startup only monsters whose listed option is true get a blip.
            foreach (WorldObject wo in _wf.GetByObjectClass(ObjectClass.Monster))
                if (_creatureOpts.Contains(wo.Name) && _creatureOpts[wo.Name])
                {
                    _creatures[wo.Id] = new RadarBlip(_blipType, wo);
                    _highlightCount++;
                }
            _wf.CreateObject += new EventHandler<CreateObjectEventArgs>(OnCreateObject);
            _wf.ReleaseObject += new EventHandler<ReleaseObjectEventArgs>(OnReleaseObject);
            Core.OptionsWindow.Add(new HighlightRadarOptionsPane(options));
        }

        internal override void Shutdown()
        {
            if (!Radar.Available(new Version(1, 2, 0, 11)))
                return;
            // Unsubscribing with new delegate instances works because C# delegate equality
            // compares the target and the method.
            _enabled.Changed -= new EventHandler(OnEnabledChanged);
            _creatureOpts.Added -= new EventHandler<OptionEventArgs>(_creatureOpts_Added);
            _creatureOpts.Removed -= new EventHandler<OptionEventArgs>(_creatureOpts_Removed);
            foreach (Option<bool> opt in _creatureOpts)
                opt.Changed -= new EventHandler(creatureOpt_Changed);
            _wf.CreateObject -= new EventHandler<CreateObjectEventArgs>(OnCreateObject);
            _wf.ReleaseObject -= new EventHandler<ReleaseObjectEventArgs>(OnReleaseObject);
        }
        #endregion

        /// <summary>
        /// option.Index is the creature name. Every tracked id with that name gets OnRadar set to
        /// the option's value. Ids not already in _creatures are not touched, and the count is not
        /// changed.
        /// </summary>
        void creatureOpt_Changed(object sender, EventArgs e)
        {
            Option<bool> option = sender as Option<bool>;
            foreach (int id in _creatures.Keys)
                if (_wf[id].Name.Equals(option.Index))
                    _creatures[id].OnRadar = option;
        }

        void _creatureOpts_Added(object sender, OptionEventArgs e)
        {
            e.Option.Changed += new EventHandler(creatureOpt_Changed);
            // Only monsters of that name are tracked, as on the startup and CreateObject paths.
            foreach (WorldObject wo in _wf.GetByName((e.Option as Option<bool>).Index))
            {
                if (wo.ObjectClass != ObjectClass.Monster) continue;
                // Dictionary.Add raises an exception if this id is already in the map.
                _creatures.Add(wo.Id, new RadarBlip(_blipType, wo));
                _highlightCount++;
            }
            if (CountChanged != null)
                CountChanged(this, EventArgs.Empty);
        }

        void _creatureOpts_Removed(object sender, OptionEventArgs e)
        {
            foreach (WorldObject wo in _wf.GetByName((e.Option as Option<bool>).Index))
            {
                // Objects of that name that were never tracked are passed over.
                if (!_creatures.ContainsKey(wo.Id)) continue;
                // Each matching blip is taken off the radar before its entry is dropped, and each
                // one lowers the count.
                _creatures[wo.Id].OnRadar = false;
                _creatures.Remove(wo.Id);
                _highlightCount--;
            }
            e.Option.Changed -= new EventHandler(creatureOpt_Changed);
            if (CountChanged != null)
                CountChanged(this, EventArgs.Empty);
        }

        public int Count
        {
            get
            {
                return _highlightCount;
            }
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
            _blipType.Enabled = (bool)_enabled;
        }


        #region events
        /// <summary>
        /// A released object lowers the count only if its blip was on the radar, but its entry is
        /// removed in every case.
        /// </summary>
        void OnReleaseObject(object sender, ReleaseObjectEventArgs e)
        {
            if (!_creatures.ContainsKey(e.Released.Id))
                return;
            if (_creatures[e.Released.Id].OnRadar)
            {
                _creatures[e.Released.Id].OnRadar = false;
                _highlightCount--;
                if (CountChanged != null)
                    CountChanged(this, EventArgs.Empty);
            }
            _creatures.Remove(e.Released.Id);
        }

        /// <summary>
        /// Objects whose name is not listed, or is listed as false, are ignored. A known id is
        /// switched back on. An unknown id gets a new blip only if it is a monster. CountChanged is
        /// raised for every listed, enabled name, even when the count did not change.
        /// </summary>
        void OnCreateObject(object sender, CreateObjectEventArgs e)
        {
            if (!_creatureOpts.Contains(e.New.Name) || !_creatureOpts[e.New.Name])
                return;
            if (_creatures.ContainsKey(e.New.Id))
            {
                if (!_creatures[e.New.Id].OnRadar)
                {
                    _creatures[e.New.Id].OnRadar = true;
                    _highlightCount++;
                }
            }
            else if (_wf[e.New.Id].ObjectClass == ObjectClass.Monster)
            {
                _creatures[e.New.Id] = new RadarBlip(_blipType, e.New);
                _highlightCount++;
            }
            if (CountChanged != null)
                CountChanged(this, EventArgs.Empty);
        }
        #endregion
    }
}
