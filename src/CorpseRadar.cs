using System;
using System.Collections.Generic;
using System.Drawing;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    [FriendlyName("Corpse Radar")]
    public class CorpseRadar : PluginComponent
    {
        /// <summary>
        /// Keyed by corpse Guid; Dictionary.Add throws if a Guid already has a blip.
        /// </summary>
        Dictionary<int, CorpseRadarBlip> _blips = new Dictionary<int, CorpseRadarBlip>();
        Option<int> _optBlipRed;
        Option<int> _optBlipGreen;
        Option<int> _optBlipBlue;

        internal override void Startup()
        {
            // Shutdown repeats this same check, so it skips unhooking whenever Startup returned
            // here and left the fields unset.
            if (!Radar.Available(new Version(1, 2, 0, 41))) return;
            
            // Options sit in a "corpseblip" group nested inside the character's "corpsetracker"
            // group.
            OptionGroup opts = Core.CharacterOptions.AddGroup("corpsetracker").AddGroup("corpseblip");

            _optBlipRed = opts.Add<int>("red", 255);
            _optBlipGreen = opts.Add<int>("green", 192);
            _optBlipBlue = opts.Add<int>("blue", 0);
            // Blips are off until the player turns them on.
            _optShowBlip = opts.Add<bool>("enabled", false);
            _optShowBlip.Changed += new EventHandler(optShowBlip_Changed);

            // The colour is read once here. Later option changes update BlipColor through
            // optBlipColor_Changed.
            blipType = new RadarObjType("Corpse", 
                new[] {332096}, 
                new int[] { 0 }, 
                new[] { Color.FromArgb((int)_optBlipRed, (int)_optBlipGreen, (int)_optBlipBlue)}, 
                new[] { Color.Transparent },
                true);

            _optBlipRed.Changed += new EventHandler(optBlipColor_Changed);
            _optBlipGreen.Changed += new EventHandler(optBlipColor_Changed);
            _optBlipBlue.Changed += new EventHandler(optBlipColor_Changed);

            _corpseTracker = Core["Corpse Tracker"] as CorpseTracker;

            // Same work as the enabling branch of optShowBlip_Changed, applied to the value loaded
            // at startup.
            if ((bool)_optShowBlip)
            {
                _corpseTracker.CorpseCreated += new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseCreated);
                foreach (Corpse c in _corpseTracker.Corpses)
                    _blips.Add(c.Guid, new CorpseRadarBlip(blipType, c));
            }
        }

        /* =====================BLIP STUFF BELOW===================== */
        RadarObjType blipType;
        Option<bool> _optShowBlip;
        CorpseTracker _corpseTracker;

        internal override void Shutdown()
        {
            if (!Radar.Available(new Version(1, 2, 0, 41))) return;

            _optShowBlip.Changed -= new EventHandler(optShowBlip_Changed);

            _optBlipRed.Changed -= new EventHandler(optBlipColor_Changed);
            _optBlipGreen.Changed -= new EventHandler(optBlipColor_Changed);
            _optBlipBlue.Changed -= new EventHandler(optBlipColor_Changed);

            // The blips go with the component; Startup makes them again if they are shown.
            _corpseTracker.CorpseCreated -= new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseCreated);
            foreach (CorpseRadarBlip blip in _blips.Values)
                blip.Destroy();
            // The map is emptied so that a later Startup or re-enable can add the same Guids again
            // without Add throwing.
            _blips.Clear();
        }

        void optBlipColor_Changed(object sender, EventArgs e)
        {
            // Every blip shares blipType, so this one assignment recolours all of them.
            blipType.BlipColor = Color.FromArgb((int)_optBlipRed, (int)_optBlipGreen, (int)_optBlipBlue);
        }

        void optShowBlip_Changed(object sender, EventArgs e)
        {
            // Enabling adds a blip for every corpse the tracker holds now, then CorpseCreated adds
            // later ones.
            if ( (bool) _optShowBlip )
            {
                _corpseTracker.CorpseCreated += new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseCreated);
                foreach (Corpse c in _corpseTracker.Corpses)
                    _blips.Add(c.Guid, new CorpseRadarBlip(blipType, c));
            }
            else
            {
                _corpseTracker.CorpseCreated -= new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseCreated);
                foreach (CorpseRadarBlip blip in _blips.Values)
                    blip.Destroy();

                _blips.Clear();
            }
        }

        void _corpseTracker_CorpseCreated(object sender, CorpseEventArgs e)
        {
            // Only hooked while blips are on, so each corpse gets a blip only in that state.
            _blips.Add(e.Corpse.Guid, new CorpseRadarBlip(blipType, e.Corpse));
        }
    }
}
