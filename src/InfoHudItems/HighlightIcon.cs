/*
 * Shows an info HUD item made of an icon and the number reported by the Highlight Radar component,
 * refreshed on each CountChanged event; right-clicking the icon opens the options window on its
 * Creature Tracking page.
 */
using System.Drawing;
using ACPlus.GUI;

namespace ACPlus.InfoHudItems
{
    internal class HighlightIcon : InfoHudItem
    {
        readonly HighlightRadar _highlighter;
        readonly Picture _icon = new Picture("HighlightHudIcon", 0, 0, 16, 0, 0x11F9);
        /// <summary>
        /// Shows 0 until the first CountChanged event, since the constructor does not read Count.
        /// </summary>
        readonly Label _count = new Label("HighlightCount", 17, 0, 0, 0, "Arial", 16, Color.LightGray, "0");

        internal HighlightIcon()
            : base("HighlightedCreaturesIcon")
        {
            _highlighter = PluginCore.Current["Highlight Radar"] as HighlightRadar;
            Container.Add(_icon);

            _icon.ImageArea = new Rectangle(0, 0, 32, 32);
            Container.Add(_count);

            _icon.HudMouseEvent += HighlightIcon_HudMouseEvent;
            _highlighter.CountChanged += HighlighterCountChanged;
        }

        void HighlighterCountChanged(object sender, System.EventArgs e)
        {
            _count.Text = _highlighter.Count.ToString();
        }

        void HighlightIcon_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            // Only right button down reacts; other mouse events are left as they are.
            if (e.Type != HudMouseEventType.RightButtonDown) return;
            PluginCore.Current.OptionsWindow.Visible = true;
            PluginCore.Current.OptionsWindow.SelectPage("Creature Tracking");
        }

        internal override int Width
        {
            get
            {
                // Fixed at 48 whatever the number of digits in the count.
                return 48;
            }
        }
    }
}
