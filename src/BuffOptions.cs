/*
 * Builds the Buffs options pane: two checkboxes bound to options, and a list with one row per
 * profile of the attached BuffManager. Setting Manager removes the old manager's rows and builds
 * rows for the new one, and _profileListItems maps each profile to its row so that name changes
 * and activation can find it. Each row has a checkbox in a shared radio group; checking it makes
 * that profile active, and the manager's BuffProfileChanged event checks the active row in return.
 * Clicking a row's name opens that profile's edit window, reusing one that already exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Decal.Adapter;
using ACPlus.GUI;

namespace ACPlus
{
    class BuffOptions : OptionsPane
    {
        private BuffManager _manager;
        private ListBox _lstProfiles;
        /// <summary>
        /// Each profile has exactly one row. AddProfile's Dictionary.Add throws if the same profile
        /// is added twice.
        /// </summary>
        private Dictionary<BuffProfile, Container> _profileListItems = new Dictionary<BuffProfile, Container>();
        private RadioGroup _group = new RadioGroup();
        /// <summary>
        /// Rows are numbered as they are added, so a row and its profile's edit window keep their
        /// names when the profile is renamed.
        /// </summary>
        private int _rows;

        internal BuffOptions(OptionGroup options)
            : base("Buffs", new Size(400, 200))
        {
            // The split gives three panes: options at index 0, a separator at 1 and the profile
            // list at 2.
            HorizontalSplit v = Add(new HorizontalSplit("splBuffs", 0, 0, 0, 0, 50, -11, 50));

            //enabled
            v[0].Add(new CheckBox("chkEnabled", 4, 4, -4, 21, "Arial", 16, System.Drawing.Color.White, "Maintain buffs", options["enabled"] as Option<bool>));
            v[0].Add(new CheckBox("chkUseGems", 4, 25, -4, 42, "Arial", 16, System.Drawing.Color.White, "Use pre-order gems when expired", options["usegems"] as Option<bool>));

            v[1].Add(new Picture("imgSeparator", 4, 3, -4, -3, 4538, true));
            
            //profiles
            v[2].Add(new Label("lblProfileList", 4, 4, -4, 21, "Arial", 16, System.Drawing.Color.White, "Profiles", Decal.Adapter.Wrappers.WriteTextFormats.Center));
            _lstProfiles = v[2].Add(new ListBox("lstProfiles", 0, 24, 0, -28));

            Button btnAddNew = v[2].Add(new Button("btnAddNew", 4, -24, -4, -4, "Arial", "New Profile"));
            btnAddNew.Clicked += new EventHandler(addProfile_Clicked);
        }

        void addProfile_Clicked(object sender, EventArgs e)
        {
            // Picks the first free default name. With "New Profile" and "New Profile 2" taken, the
            // loop tries "New Profile 2" and then settles on "New Profile 3". Manager must be set
            // first.
            List<string> names = new List<string>();
            foreach (BuffProfile profile in _manager.Profiles)
                names.Add(profile.Name);
            string name = "New Profile";
            int i = 2;
            while (names.Contains(name))
            {
                name = "New Profile " + i;
                i++;
            }

            AddProfile(_manager.Create(name));
        }

        internal BuffManager Manager
        {
            get
            {
                return _manager;
            }
            set
            {
                // Assigning the same manager again returns early, so its rows are not rebuilt or
                // duplicated.
                if (_manager == value)
                    return;

                if (_manager != null)
                {
                    // The handler is detached and all old rows are removed before the switch, so
                    // no old row stays in the list or the radio group.
                    _manager.BuffProfileChanged -= new EventHandler(_manager_BuffProfileChanged);
                    //remove profiles
                    foreach (BuffProfile profile in _manager.Profiles)
                        RemoveProfile(profile);
                }

                _manager = value;

                if (_manager != null)
                {
                    _manager.BuffProfileChanged += new EventHandler(_manager_BuffProfileChanged);
                    //add profiles
                    foreach (BuffProfile profile in _manager.Profiles)
                        AddProfile(profile);
                }
            }
        }

        void _manager_BuffProfileChanged(object sender, EventArgs e)
        {
            // Returns quietly when no profile is active, or when the active one has no row yet.
            if (_manager.ActiveProfile == null)
                return;
            if (!_profileListItems.ContainsKey(_manager.ActiveProfile))
                return;
            (_profileListItems[_manager.ActiveProfile].GetControlByName("chkSelected") as CheckBox).Checked = true;
        }

        void lblName_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown)
                return;

            // The profile comes from the Tag of the label's parent row, which AddProfile sets.
            BuffProfile profile = (sender as Label).Parent.Tag as BuffProfile;

            EditProfileWindow win;
            // Edit windows are found by their row's name, so an open window is reused instead of a
            // second one being added.
            string name = "winProfile_" + (sender as Label).Parent.Name;
            if (PluginCore.Current.GuiManager.Contains(name))
                win = PluginCore.Current.GuiManager.GetControlByName(name) as EditProfileWindow;
            else
                win = PluginCore.Current.GuiManager.Add(new EditProfileWindow(profile, name));

            // A reused window that was hidden is shown again.
            win.Visible = true;
        }

        private void AddProfile(BuffProfile profile)
        {
            // The post-increment numbers rows con0, con1 and so on. Numbers are never reused after
            // a row is removed.
            Container con = new Container("con" + _rows++, 0, 0, 0, 17);

            _lstProfiles.Add(con);

            //add to mapping table
            _profileListItems.Add(profile, con);

            con.Tag = profile;

            CheckBox sel = con.Add(new CheckBox("chkSelected", 0, 0, 17, 0, "Arial", 16, Color.White, ""));
            _group.Add(sel);
            // Checked is set before sel_Changed is attached, so marking the active row here cannot
            // reach the handler and reassign the active profile.
            if (_manager.ActiveProfile == profile)
                sel.Checked = true;
            sel.Changed += new EventHandler(sel_Changed);

            //subscribe to events to keep em in sync
            profile.NameChanged += new EventHandler(profile_NameChanged);

            Label txt = con.Add(new Label("lblName", 17, 0, 0, 17, "Arial", 16, Color.White, profile.Name));
            txt.HudMouseEvent += new EventHandler<HudMouseEventArgs>(lblName_HudMouseEvent);
        }

        void profile_NameChanged(object sender, EventArgs e)
        {
            // Only the label text follows the new name. The row's name, and so its edit window's
            // name, stays the same.
            BuffProfile profile = sender as BuffProfile;
            (_profileListItems[profile].GetControlByName("lblName") as Label).Text = profile.Name;
        }

        /// <summary>
        /// The profile must have a row, or the dictionary lookup throws. Removes the handlers added
        /// in AddProfile, and the row's checkbox from the radio group.
        /// </summary>
        private void RemoveProfile(BuffProfile profile)
        {
            Container con = _profileListItems[profile];
            _lstProfiles.Remove(con);
            _profileListItems.Remove(profile);
            profile.NameChanged -= new EventHandler(profile_NameChanged);

            (con.GetControlByName("chkSelected") as CheckBox).Changed -= new EventHandler(sel_Changed);
            _group.Remove(con.GetControlByName("chkSelected") as CheckBox);
            (con.GetControlByName("lblName") as Label).HudMouseEvent -= new EventHandler<HudMouseEventArgs>(lblName_HudMouseEvent);
        }

        void sel_Changed(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            // Unchecking events are ignored, so only the box that became checked sets the
            // manager's active profile, found through its row's Tag.
            if (!box.Checked)
                return;

            BuffProfile profile = box.Parent.Tag as BuffProfile;
            _manager.ActiveProfile = profile;
        }
    }
}
