/*
 * Keeps one CorpseArrow per corpse id, following the Corpse Tracker component, and holds the
 * shared arrow colour built from four per-character option values. Startup reads the options,
 * packs the colour and wires the option and tracker events; Shutdown unwires them. While arrows
 * are enabled, new highlighted corpses and corpses that become highlighted get arrows; losing the
 * highlight destroys the arrow, and turning the option off destroys them all. Each arrow listens
 * to ArrowColorChanged, so changing any colour option recolours every live arrow.
 */
using System;
using System.Collections.Generic;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    [FriendlyName("Corpse Arrow Manager")]
    public class CorpseArrowManager:PluginComponent
    {
        /// <summary>
        /// Colour components, each expected in 0 to 255 so it fills exactly one byte of the packed
        /// value.
        /// </summary>
        private Option<Int32> _optArrowAlpha;
        private Option<Int32> _optArrowRed;
        private Option<Int32> _optArrowGreen;
        private Option<Int32> _optArrowBlue;
        /// <summary>
        /// Packed as alpha, red, green, blue from the high byte down.
        /// </summary>
        private Int32 _arrowColor;
        private Option<Boolean> _optShowArrow;
        private CorpseTracker _corpseTracker;
        Dictionary<Int32, CorpseArrow> _arrows = new Dictionary<Int32, CorpseArrow>();

        internal Int32 ArrowColor
        {
            get { return _arrowColor; }
        }

        private void optArrowColor_Changed(object sender, EventArgs e)
        {
            // Example with the defaults 0xff, 0xff, 0xc0, 0x00: the sum gives the bit pattern
            // 0xFFFFC000; the alpha term alone passes Int32.MaxValue and wraps in the default
            // unchecked context.
            _arrowColor = _optArrowAlpha * 0x1000000 + _optArrowRed * 0x10000 + _optArrowGreen * 0x100 + _optArrowBlue;

            // Raised after _arrowColor is updated, so handlers reading ArrowColor see the new
            // value.
            if (ArrowColorChanged != null) ArrowColorChanged(this, EventArgs.Empty);
        }

        internal event EventHandler ArrowColorChanged;


        internal override void Startup()
        {
            OptionGroup corpseGroup = Core.CharacterOptions.AddGroup("corpsetracker").AddGroup("corpsearrow");

            _optShowArrow = corpseGroup.Add<Boolean>("enabled", false);
            _optArrowAlpha = corpseGroup.Add<Int32>("alpha", 0xff);
            _optArrowRed = corpseGroup.Add<Int32>("red", 0xff);
            _optArrowGreen = corpseGroup.Add<Int32>("green", 0xc0);
            _optArrowBlue = corpseGroup.Add<Int32>("blue", 0x00);
            // Computed once here because the Changed handlers only run on later edits.
            _arrowColor = ((_optArrowAlpha * 0x1000000) + (_optArrowRed * 0x10000) + (_optArrowGreen * 0x100) + (_optArrowBlue));
            _optArrowAlpha.Changed += new EventHandler(optArrowColor_Changed);
            _optArrowRed.Changed += new EventHandler(optArrowColor_Changed);
            _optArrowGreen.Changed += new EventHandler(optArrowColor_Changed);
            _optArrowBlue.Changed += new EventHandler(optArrowColor_Changed);

            _optShowArrow.Changed += new EventHandler(optShowArrow_Changed);

            _corpseTracker = Core["Corpse Tracker"] as CorpseTracker;
            // Turning arrows on or off subscribes or unsubscribes CorpseCreated from then on.
            if (_optShowArrow)
                _corpseTracker.CorpseCreated += new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseCreated);
            // Highlight changes are watched whether or not arrows are enabled; the handler checks
            // the option itself.
            _corpseTracker.CorpseHighlightedChanged += new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseHighlightedChanged);
        }

        internal override void Shutdown()
        {
            _optShowArrow.Changed -= new EventHandler(optShowArrow_Changed);
            _optArrowAlpha.Changed -= new EventHandler(optArrowColor_Changed);
            _optArrowRed.Changed -= new EventHandler(optArrowColor_Changed);
            _optArrowGreen.Changed -= new EventHandler(optArrowColor_Changed);
            _optArrowBlue.Changed -= new EventHandler(optArrowColor_Changed);
            _corpseTracker.CorpseCreated -= new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseCreated);
            _corpseTracker.CorpseHighlightedChanged -= new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseHighlightedChanged);
        }

        private void optShowArrow_Changed(object sender, EventArgs e)
        {
            if (_optShowArrow)
            {
                _corpseTracker.CorpseCreated += new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseCreated);

                // Enabling adds an arrow for every tracked corpse that lacks one, highlighted or
                // not; CorpseArrow itself keeps unhighlighted ones hidden.
                foreach (Corpse corpse in _corpseTracker.Corpses)
                    if (!_arrows.ContainsKey(corpse.Guid))
                        _arrows.Add(corpse.Guid, new CorpseArrow(this, corpse));

            }
            else
            {
                _corpseTracker.CorpseCreated -= new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseCreated);
                // Every arrow is destroyed before the clear so each unhooks from its corpse and
                // from this manager.
                foreach (CorpseArrow ca in _arrows.Values)
                    ca.Destroy();
                _arrows.Clear();
            }
        }

        private void _corpseTracker_CorpseCreated(object sender, CorpseEventArgs e)
        {
            // New corpses only get an arrow if already highlighted; the ContainsKey check keeps a
            // repeated id from making Dictionary.Add throw.
            if (e.Corpse.Highlighted && !_arrows.ContainsKey(e.Corpse.Guid))
                _arrows.Add(e.Corpse.Guid, new CorpseArrow(this, e.Corpse));
        }

        private void _corpseTracker_CorpseHighlightedChanged(object sender, CorpseEventArgs e)
        {
            // Highlighting adds an arrow if missing while arrows are shown; unhighlighting destroys
            // it and drops the key, so a later highlight creates a fresh one.
            if (e.Corpse.Highlighted && _optShowArrow)
            {
                if (!_arrows.ContainsKey(e.Corpse.Guid))
                {
                    _arrows.Add(e.Corpse.Guid, new CorpseArrow(this, e.Corpse));
                }
            }
            else
            {
                // A highlight arriving while arrows are off also lands here; the dictionary is
                // then empty, so nothing happens.
                if (_arrows.ContainsKey(e.Corpse.Guid))
                {
                    _arrows[e.Corpse.Guid].Destroy();
                    _arrows.Remove(e.Corpse.Guid);
                }
            }
        }
    }
}
