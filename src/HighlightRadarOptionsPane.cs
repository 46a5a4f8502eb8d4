/*
 * An options page that lists the tracked creature names. Each row has a checkbox bound to that
 * name's option and an icon that removes it. Rows follow the OptionList through its Added and
 * Removed events and are kept by name in _listItems, so removal can find and unhook them. The
 * remove icon and the add button only change the list; the rows themselves are built and removed
 * in the event handlers.
 */
using System;
using System.Collections.Generic;
using ACPlus.GUI;
using System.Drawing;
using Decal.Adapter.Wrappers;
using Decal.Adapter;

namespace ACPlus
{
    class HighlightRadarOptionsPane : OptionsPane
    {
        ListBox _creaturesList;
        OptionList<bool> _highlightList;
        Dictionary<string, Container> _listItems = new Dictionary<string, Container>();
        internal HighlightRadarOptionsPane(OptionGroup options) : base("Creature Tracking", new Size(200, 200))
        {
            // This checkbox is bound directly to the group's "enabled" option.
            Add<CheckBox>(new CheckBox("chkEnable", 3, 3, -3, 19, "Arial", 16, Color.White, "Enable creature highlighting", options["enabled"] as Option<bool>));
            _creaturesList = Add<ListBox>(new ListBox("lstCreatures", 0, 24, 0, -28));
            _highlightList = options["creatures"] as OptionList<bool>;
            _highlightList.Added += new EventHandler<OptionEventArgs>(_highlightList_Added);
            _highlightList.Removed += new EventHandler<OptionEventArgs>(_highlightList_Removed);
            // Names that are already stored get rows at once; later ones arrive through
            // _highlightList_Added.
            foreach (Option<bool> opt in _highlightList)
                AddCreatureToHighlight(opt);
            Button btnAddNew = Add<Button>(new Button("btnAddNew", -93, -25, -3, -3, "Arial", "Add Creature"));
            btnAddNew.Clicked += new EventHandler(btnAddNew_Clicked);
        }

        void _highlightList_Removed(object sender, OptionEventArgs e)
        {
            Container container = _listItems[(e.Option as Option<bool>).Index];
            // The icon's handler is unhooked before its row leaves the list box.
            container.GetControlByName("imgRemove").HudMouseEvent -= new EventHandler<HudMouseEventArgs>(imgRemove_HudMouseEvent);
            _creaturesList.Remove(container);
            _listItems.Remove((e.Option as Option<bool>).Index);
        }

        void _highlightList_Added(object sender, OptionEventArgs e)
        {
            AddCreatureToHighlight(e.Option as Option<bool>);
        }

        void btnAddNew_Clicked(object sender, EventArgs e)
        {
            // The add button does nothing unless the current selection is a monster that is not
            // already listed. Adding it raises Added, which builds the row.
            WorldObject wo = CoreManager.Current.WorldFilter[PluginCore.Current.Hooks.CurrentSelection];
            if (wo == null)
                return;
            if (wo.ObjectClass != ObjectClass.Monster)
                return;
            if (_highlightList.Contains(wo.Name))
                return;
            _highlightList.Add(wo.Name, true);
        }

        private void AddCreatureToHighlight(Option<bool> option)
        {
            // Each row is 16 pixels tall. The name label takes all but the last 32 pixels, then
            // come the checkbox and the remove icon, 16 pixels each. The icon's Tag carries the
            // name.
            Container item = new Container("con" + option.Index, 0, 0, 0, 16);
            _listItems.Add(option.Index, item);
            _creaturesList.Add<Container>(_listItems[option.Index]);
            item.Add<Label>(new Label("txtName", 0, 0, -32, 0, "Arial", 14, Color.White, option.Index));
            item.Add<CheckBox>(new CheckBox("chkEnable", -32, 0, -16, 0, "Arial", 14, Color.White, "", option));
            Picture img = item.Add<Picture>(new Picture("imgRemove", -16, 0, 0, 0, 0x11F8, new Rectangle(0, 0, 32, 32)));
            img.Tag = option.Index;
            img.HudMouseEvent += new EventHandler<HudMouseEventArgs>(imgRemove_HudMouseEvent);
        }

        void imgRemove_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            // Removing the name from the list raises Removed, and _highlightList_Removed then
            // takes the row away.
            if (e.Type == HudMouseEventType.LeftButtonDown)
                _highlightList.Remove((string)(sender as Picture).Tag);
        }

   
    }
}
