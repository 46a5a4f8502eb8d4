/*
 * Shows a resizable HUD window with one row for each corpse the corpse tracker reports as
 * highlighted. The constructor builds the list box and subscribes to the tracker's highlight event
 * and to character logoff. A highlight adds a row keyed by its corpse, and an un-highlight
 * removes, releases and forgets that row. On logoff both handlers are unhooked, the remaining rows
 * are released and the window destroys itself.
 */
using System;
using System.Collections.Generic;
using ACPlus.GUI;

namespace ACPlus
{
    class CorpseListWindow : Window
    {
        ListBox _corpseList;
        /// <summary>
        /// Maps each shown corpse to its row, so the un-highlight path can find the exact item to
        /// take out of the list box.
        /// </summary>
        Dictionary<Corpse, CorpseListItem> _displayed;

        CorpseTracker _corpseTracker;

        internal CorpseListWindow()
            : base("hudCorpses", new System.Drawing.Rectangle(100, 100, 300, 286))
        {
            Title = "Unlooted Corpses";
            _corpseList = new ListBox("lstCorpses", 0, 0, 0, 0);
            _displayed = new Dictionary<Corpse, CorpseListItem>();

            Add<ListBox>(_corpseList);

            MinimumSize = new System.Drawing.Size(116, 78);

            _corpseTracker = (PluginCore.Current["Corpse Tracker"] as CorpseTracker);
            _corpseTracker.CorpseHighlightedChanged += new EventHandler<CorpseEventArgs>(CorpseTracker_CorpseHighlightedChanged);

            Decal.Adapter.CoreManager.Current.CharacterFilter.Logoff += new EventHandler<Decal.Adapter.Wrappers.LogoffEventArgs>(CharacterFilter_Logoff);
        }

        void CorpseTracker_CorpseHighlightedChanged(object sender, CorpseEventArgs e)
        {
            if (e.Corpse.Highlighted)
            {
                // Dictionary.Add throws if the same corpse is reported highlighted again before it
                // is un-highlighted.
                _displayed.Add(e.Corpse, new CorpseListItem(e.Corpse));
                // Gives the row a fixed height of 16, which ListBox.Add requires (top 0 or more,
                // bottom above 0) and uses to stack rows.
                _displayed[e.Corpse].Position = new System.Drawing.Rectangle(0, 0, 0, 16);
                _corpseList.Add<CorpseListItem>(_displayed[e.Corpse]);
            }
            else
            {
                // The row is taken out of the list box before it is released and unkeyed; the
                // indexer throws if this corpse never got a row.
                _corpseList.Remove(_displayed[e.Corpse]);
                _displayed[e.Corpse].Release();
                _displayed.Remove(e.Corpse);
            }
        }

        void CharacterFilter_Logoff(object sender, Decal.Adapter.Wrappers.LogoffEventArgs e)
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in the constructor.
            _corpseTracker.CorpseHighlightedChanged -= new EventHandler<CorpseEventArgs>(CorpseTracker_CorpseHighlightedChanged);
            Decal.Adapter.CoreManager.Current.CharacterFilter.Logoff -= new EventHandler<Decal.Adapter.Wrappers.LogoffEventArgs>(CharacterFilter_Logoff);
            foreach (CorpseListItem item in _displayed.Values)
                item.Release();
            Destroy();
        }
    }
}
