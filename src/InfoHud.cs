/*
 * A strip of info items whose visibility follows the "enabled" flag in the per-character "infobar"
 * option group. The constructor also registers an options page with a checkbox for that flag, and
 * it destroys the strip at logoff. Items are laid out left to right in the order they were added,
 * each as wide as its Width. OnPaint draws a translucent background and two faint lines along the
 * top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ACPlus.GUI;

namespace ACPlus
{
    internal sealed class InfoHud : Base
    { 
        readonly Option<bool> _enabled;
        readonly List<InfoHudItem> _items = new List<InfoHudItem>();

        public InfoHud() : base("hudInfo", 0, -17, 0, 0, true)
        {
            OptionGroup characterOpts = PluginCore.Current.CharacterOptions.AddGroup("infobar");
            Paint += new EventHandler<HudPaintEventArgs>(OnPaint);
            _enabled = characterOpts.Add<bool>("enabled", false);
            OptionsPane pane = PluginCore.Current.OptionsWindow.Add(new OptionsPane("Info bar", new Size(100,100)));
            pane.Add(new CheckBox("chkEnabled", 4, 4, -4, 21, "Arial", 16, Color.White, "Enabled", _enabled));
            Visible = _enabled;
            _enabled.Changed += new EventHandler(OnEnabledChanged);
            Decal.Adapter.CoreManager.Current.CharacterFilter.Logoff += new EventHandler<Decal.Adapter.Wrappers.LogoffEventArgs>(CharacterFilter_Logoff);
        }

        void CharacterFilter_Logoff(object sender, Decal.Adapter.Wrappers.LogoffEventArgs e)
        {
            Destroy();
        }

        /// <summary>
        /// Adding an item twice throws, and removing an item that is absent also throws. Both paths
        /// re-run the layout.
        /// </summary>
        public void Add(InfoHudItem item)
        {
            if (_items.Contains(item))
                throw new ArgumentException("Info bar already contains that item");
            _items.Add(item);
            Add<Container>(item.Container);
            Reposition();
        }

        public void Remove(InfoHudItem item)
        {
            if (!_items.Contains(item))
                throw new ArgumentException("Info bar does not contain that item");
            _items.Remove(item);
            Remove(item.Container);
            Reposition();
        }

        /// <summary>
        /// Example: items 50 and 30 wide are placed at x 0 and x 50, each at y 1 and 16 pixels
        /// tall.
        /// </summary>
        void Reposition()
        {
            int xpos = 0;
            foreach (InfoHudItem item in _items)
            {
                item.Container.Position = new Rectangle(xpos, 1, item.Width, 16);
                xpos += item.Width;
            }
        }

        void OnEnabledChanged(object sender, EventArgs e)
        {
            Visible = _enabled;
        }

        /// <summary>
        /// Fills rows 2 to 16 with translucent black, then draws row 1 and row 0 with lower alpha
        /// values, so the top edge fades out.
        /// </summary>
        static void OnPaint(object sender, HudPaintEventArgs e)
        {
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(0x60, 0x00, 0x00, 0x00)))
                e.Graphics.FillRectangle(fill, new Rectangle(0, 2, e.Region.Width, 15));
            using (Pen line = new Pen(Color.FromArgb(0x40, 0, 0, 0)))
                e.Graphics.DrawLine(line, 0, 1, e.Region.Width, 1);
            using (Pen line = new Pen(Color.FromArgb(0x20, 0, 0, 0)))
                e.Graphics.DrawLine(line, 0, 0, e.Region.Width, 0);
        }
    }
}
