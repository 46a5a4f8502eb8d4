/*
 * Ties two kinds of corpse markers to a corpse's highlight state: CorpseRadarBlip keeps a radar
 * blip in step with it, and CorpseArrow keeps a spinning 3D arrow above the corpse whose
 * visibility follows the highlight and whose colour follows its CorpseArrowManager. Both subscribe
 * to the corpse's CorpseHighlightedChanged on creation and need Destroy called to hide the marker
 * and unsubscribe; CorpseArrow also drops its manager subscription there.
 */
using Decal.Adapter.Wrappers;
using System.Drawing;
using System;

namespace ACPlus
{
    internal class CorpseRadarBlip
    {
        RadarBlip _blip;
        Corpse _corpse;

        internal CorpseRadarBlip(RadarObjType blipType, Corpse corpse)
        {
            _corpse = corpse;
            // With no blip type nothing is created or subscribed, and Destroy later returns at
            // once.
            if (blipType == null) return;

            _blip = new RadarBlip(blipType, corpse.Object);
            _blip.OnRadar = _corpse.Highlighted;

            corpse.CorpseHighlightedChanged += new EventHandler(corpse_CorpseHighlightedChanged);
        }

        internal void Destroy()
        {
            if (_blip == null) return;
            _blip.OnRadar = false;
            _blip = null;
            // Removing a freshly built delegate works because delegates for the same instance
            // method on the same object compare equal.
            _corpse.CorpseHighlightedChanged -= new EventHandler(corpse_CorpseHighlightedChanged);
        }

        private void corpse_CorpseHighlightedChanged(object sender, EventArgs e)
        {
            _blip.OnRadar = _corpse.Highlighted;
        }
    }

    /// <summary>
    /// 3D vertical arrow marking a corpse. It is shown while the corpse is highlighted, in the
    /// manager's arrow colour.
    /// </summary>
    internal class CorpseArrow
    {
        private D3DObj _arrow;
        private Corpse _corpse;
        private CorpseArrowManager _manager;

        internal CorpseArrow(CorpseArrowManager manager, Corpse corpse)
        {
            // Set before the arrow is made, because the arrow's initial colour is read from
            // _manager; the setter also subscribes to colour changes.
            Manager = manager;

            _arrow = Decal.Adapter.CoreManager.Current.D3DService.MarkObjectWithShape(corpse.Guid, D3DShape.VerticalArrow, _manager.ArrowColor);
            _arrow.PSpin = 0.75f;
            _arrow.Anchor(corpse.Guid, .5f, 0.0f, 0, 0);
            // The arrow starts visible only for an already highlighted corpse; afterwards the
            // highlight handler toggles it.
            if (corpse.Highlighted)
                _arrow.Visible = true;

            _corpse = corpse;

            _corpse.CorpseHighlightedChanged += new EventHandler(corpse_CorpseHighlightedChanged);
        }

        internal CorpseArrowManager Manager
        {
            get { return _manager; }
            set
            {
                // Reassigning the same manager does nothing, so the colour handler is never
                // attached twice; assigning null detaches it, as Destroy does.
                if (_manager == value) return;

                if (_manager != null)
                    _manager.ArrowColorChanged -= new EventHandler(manager_ArrowColorChanged);

                _manager = value;

                if (_manager != null)
                    _manager.ArrowColorChanged += new EventHandler(manager_ArrowColorChanged);
            }
        }

        internal void Destroy()
        {
            // Hidden first, then the reference is dropped and both subscriptions removed.
            _arrow.Visible = false;
            _arrow = null;
            _corpse.CorpseHighlightedChanged -= new EventHandler(corpse_CorpseHighlightedChanged);
            Manager = null;
        }

        void manager_ArrowColorChanged(object sender, EventArgs e)
        {
            _arrow.Color = _manager.ArrowColor;
        }

        void corpse_CorpseHighlightedChanged(object sender, EventArgs e)
        {
            // Only writes Visible when it differs from the highlight state.
            if (_arrow.Visible != _corpse.Highlighted)
                _arrow.Visible = _corpse.Highlighted;
        }
    }
}
