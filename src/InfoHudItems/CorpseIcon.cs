/*
 * An info-HUD item, 48 wide, showing a corpse icon and a count. The count is refreshed from the
 * tracker's Count on each highlight change. A left click shows or hides the tracker's corpse list
 * window, and a right click opens the options window at the "Corpse Tracking" page.
 */
using System;
using ACPlus.GUI;

namespace ACPlus.InfoHudItems
{
    class CorpseIcon : InfoHudItem
    {
        CorpseTracker _corpseTracker;
        CorpseListWindow _listWindow;

        Picture _icon = new Picture("CorpseHudIcon", 0, 0, 16, 16, 4208);
        /// <summary>
        /// Shows "0" until the first highlight change updates it.
        /// </summary>
        Label _corpseCount = new Label("CorpseCount", 17, 0, 31, 16, "Arial", 16, System.Drawing.Color.LightGray, "0");

        internal CorpseIcon()
            : base("CorpseIcon")
        {
            Container.Add<Picture>(_icon);
            _icon.ImageArea = new System.Drawing.Rectangle(0, 0, 32, 32);
            Container.Add<Label>(_corpseCount);

            _corpseTracker = (PluginCore.Current["Corpse Tracker"] as CorpseTracker);
            // The list window is owned by the tracker; this item only toggles its visibility.
            _listWindow = _corpseTracker.ListWindow;

            _icon.HudMouseEvent += new EventHandler<HudMouseEventArgs>(CorpseIcon_HudMouseEvent);
            _corpseTracker.CorpseHighlightedChanged +=new EventHandler<CorpseEventArgs>(_corpseTracker_CorpseHighlightedChanged);
        }

        void _corpseTracker_CorpseHighlightedChanged(object sender, CorpseEventArgs e)
        {
            _corpseCount.Text = _corpseTracker.Count.ToString();
        }

        void CorpseIcon_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type == HudMouseEventType.RightButtonDown)
            {
                PluginCore.Current.OptionsWindow.Visible = true;
                PluginCore.Current.OptionsWindow.SelectPage("Corpse Tracking");
            }
            if (e.Type == HudMouseEventType.LeftButtonDown) {
                _listWindow.Visible = !_listWindow.Visible;
                // Only the left click is eaten; a right click is passed on after opening the
                // options.
                e.Eat = true;
            }
        }

        internal override int Width
        {
            get { return 48; }
        }
    }
}
