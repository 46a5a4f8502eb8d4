/*
 * A tabbed container. It has a 25-high header row, split horizontally using the width of each name
 * measured in 14-point Times New Roman, with each tab's content area below it. Each header cell
 * gets left, middle and right pictures, a centred label and a click handler. SelectTab restores
 * the old tab's header images and grey label, then shows the new tab's container with its selected
 * images and a lighter label. The indexer returns a tab's content container by name.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ACPlus.GUI
{
    class Tabs : Container
    {
        /// <summary>
        /// Both maps are keyed by tab name, so duplicate names make the constructor throw.
        /// </summary>
        Dictionary<string, Container> _tabContainers = new Dictionary<string, Container>();
        Dictionary<string, Container> _tabs = new Dictionary<string, Container>();
        /// <summary>
        /// Empty means no tab is selected yet, so the first SelectTab skips the restore step.
        /// </summary>
        string _active = "";

        public Tabs(string name, int left, int top, int right, int bottom, params string[] tabNames)
            : base(name, left, top, right, bottom)
        {
            if (tabNames.Length == 0) throw new ArgumentException("You must specify at least one tab.");

            // Measured text widths become the header split's sizes.
            double[] sizes = new double[tabNames.Length];
            using (System.Drawing.Font font = new System.Drawing.Font("Times new Roman", 14))
                for (int i = 0; i < tabNames.Length; i++)
                    sizes[i] = TextRenderer.MeasureText(tabNames[i], font).Width;
            HorizontalSplit tabHeaders = Add<HorizontalSplit>(new HorizontalSplit("spl", 0, 0, 0, 25, sizes));
            Add<Picture>(new Picture("picBackground", 0, 25, 0, 0, 8890, true));

            for (int i = 0; i < tabNames.Length; i++)
            {
                _tabContainers.Add(tabNames[i], Add<Container>(new Container("tabContents_" + i, 0, 25, 0, 0)));
                _tabContainers[tabNames[i]].Visible = false;
                _tabs.Add(tabNames[i], tabHeaders[i]);
                // The tab's name is stored in Tag so the one shared click handler knows which tab
                // was hit.
                _tabs[tabNames[i]].Tag = tabNames[i];
                _tabs[tabNames[i]].Add<Picture>(new Picture("picLeft", 0, 0, 17, 0, 23955));
                // The middle piece spans between the two 17-wide end caps.
                _tabs[tabNames[i]].Add<Picture>(new Picture("picMid", 17, 0, -17, 0, 23957, true));
                _tabs[tabNames[i]].Add<Picture>(new Picture("picRight", -17, 0, 0, 0, 23959));
                _tabs[tabNames[i]].Add<Label>(new Label("txtLabel", 0, -20, 0, 0,
                    "Times new Roman", 14, System.Drawing.Color.FromArgb(127, 127, 127), tabNames[i],
                    Decal.Adapter.Wrappers.WriteTextFormats.Center));
                _tabs[tabNames[i]].HudMouseEvent += new EventHandler<HudMouseEventArgs>(Tabs_HudMouseEvent);
            }

            // The first named tab is selected when the control is built.
            SelectTab(tabNames[0]);
        }

        void Tabs_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if(e.Type != HudMouseEventType.LeftButtonDown) return;
            SelectTab((string)((Element)sender).Tag);
        }

        public void SelectTab(string tab)
        {
            if (!_tabs.ContainsKey(tab)) throw new ArgumentException("There is no tab labelled '" + tab + "'");
            // Selecting the tab that is already active does nothing.
            if (_active.Equals(tab)) return;

            if (_active.Length > 0)
            {
                // Hides the old tab and puts back the unselected images and grey label it was
                // built with.
                _tabContainers[_active].Visible = false;
                (_tabs[_active].GetControlByName("picLeft") as Picture).Image = 23955;
                (_tabs[_active].GetControlByName("picMid") as Picture).Image = 23957;
                (_tabs[_active].GetControlByName("picRight") as Picture).Image = 23959;
                (_tabs[_active].GetControlByName("txtLabel") as Label).Color = System.Drawing.Color.FromArgb(127, 127, 127);
            }
            _active = tab;
            _tabContainers[tab].Visible = true;
            (_tabs[_active].GetControlByName("picLeft") as Picture).Image = 23954;
            (_tabs[_active].GetControlByName("picMid") as Picture).Image = 23956;
            (_tabs[_active].GetControlByName("picRight") as Picture).Image = 23958;
            (_tabs[_active].GetControlByName("txtLabel") as Label).Color = System.Drawing.Color.FromArgb(204, 204, 204);
        }

        public Container this[string tab]
        {
            // Throws KeyNotFoundException for an unknown name, unlike the ArgumentException from
            // SelectTab.
            get { return _tabContainers[tab]; }
        }
    }
}
