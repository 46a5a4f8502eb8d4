/*
 * Overlays stack counts on the nine shortcut slots: for each slot holding a stackable object, its
 * current count is painted in white with a black outline. An option, exposed as a checkbox in a
 * Shortcut bar options pane, shows or hides the HUD. While the option is on, the HUD listens for
 * shortcut changes, stack size changes and released objects, and calls Draw when a shortcut slot
 * is affected. Shutdown removes the handlers before the HUD is discarded.
 */
using System;
using Decal.Adapter.Wrappers;
using Decal.Adapter;

using ACPlus.GUI;
using System.Drawing;
using Decal.Interop.Input;

namespace ACPlus
{
    public class ShortcutHud : Base
    {
        /// <summary>
        /// Stored on/off option, false by default; the character and world subscriptions are held
        /// only while it is true, and Shutdown relies on this when deciding what to unhook.
        /// </summary>
        private Option<bool> _enabled;
        private WorldFilter wf = CoreManager.Current.WorldFilter;
        private CharacterFilter cf = CoreManager.Current.CharacterFilter;

        public ShortcutHud(OptionGroup options)
            : base("hudShortCut", -302, -33, -14, -1, false)
        {
            _enabled = options.Add("enabled", false);
            _enabled.Changed += new EventHandler(OnEnabledChanged);            
            Paint += new EventHandler<HudPaintEventArgs>(OnHudPaint);

            // Options
            OptionsPane pane = new OptionsPane("Shortcut bar", new Size(100, 100));
            PluginCore.Current.OptionsWindow.Add(pane);
            pane.Add<CheckBox>(new CheckBox("chkEnable", 4, 4, -4, 21, "Arial", 16, Color.White, "Show items remaining", _enabled));            
            
            // Applies the stored value at start with the same steps OnEnabledChanged takes when
            // the option turns on.
            if ((bool)_enabled)
            {                
                Visible = true;
                cf.ChangeShortcut += new EventHandler<ChangeShortcutEventArgs>(OnChangeShortcut);
                wf.ChangeObject += new EventHandler<ChangeObjectEventArgs>(OnChangeObject);
                wf.ReleaseObject += new EventHandler<ReleaseObjectEventArgs>(OnReleaseObject);
            }
        }

        /// <summary>
        /// Unhooks the option and paint handlers and, only when the option is on, the three
        /// handlers that are subscribed in that state.
        /// </summary>
        internal void Shutdown()
        {
            _enabled.Changed -= new EventHandler(OnEnabledChanged);
            Paint -= new EventHandler<HudPaintEventArgs>(OnHudPaint);
            if ((bool)_enabled)
            {                
                cf.ChangeShortcut -= new EventHandler<ChangeShortcutEventArgs>(OnChangeShortcut);
                wf.ChangeObject -= new EventHandler<ChangeObjectEventArgs>(OnChangeObject);
                wf.ReleaseObject -= new EventHandler<ReleaseObjectEventArgs>(OnReleaseObject);
            }            
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
            if ((bool)_enabled)
            {                
                Visible = true;
                cf.ChangeShortcut += new EventHandler<ChangeShortcutEventArgs>(OnChangeShortcut);
                wf.ChangeObject += new EventHandler<ChangeObjectEventArgs>(OnChangeObject);
                wf.ReleaseObject += new EventHandler<ReleaseObjectEventArgs>(OnReleaseObject);
            }
            else
            {
                Visible = false;
                cf.ChangeShortcut -= new EventHandler<ChangeShortcutEventArgs>(OnChangeShortcut);
                wf.ChangeObject -= new EventHandler<ChangeObjectEventArgs>(OnChangeObject);
                wf.ReleaseObject -= new EventHandler<ReleaseObjectEventArgs>(OnReleaseObject);
            }
        }

        private void OnChangeShortcut(object sender, ChangeShortcutEventArgs e)
        {
            Draw();
        }

        /// <summary>
        /// Checks slots 0 to 8 for the released object's id and calls Draw once for each slot that
        /// holds it.
        /// </summary>
        private void OnReleaseObject(object sender, ReleaseObjectEventArgs e)
        {
            for (int i = 0; i < 9; i++)
            {
                if (cf.Shortcut(i) == e.Released.Id)
                {
                    Draw();
                }
            }
        }

        private void OnChangeObject(object sender, ChangeObjectEventArgs e)
        {
            // Only stack size changes matter, since the number drawn is the stack count; other
            // kinds of change are ignored.
            if (e.Change == WorldChangeType.SizeChange)
            {
                for (int i = 0; i < 9; i++)
                {
                    if (cf.Shortcut(i) == e.Changed.Id)
                    {
                        Draw();
                    }
                }
            }
        }


        /// <summary>
        /// Draws a count only for slots whose object is known and has a StackMax of at least 2, so
        /// single items show nothing. Slots are 32 apart: slot 3 draws at x = 2 + 3 * 32 = 98, y =
        /// 18. Four black copies, one unit above, below, right and left of that point, form the
        /// outline; the white copy is drawn last, on top.
        /// </summary>
        private void OnHudPaint(object sender, HudPaintEventArgs e)
        {
            Font countFont = new Font("Arial", 9);
            string Count;
            for (int i = 0; i < 9; i++)
            {
                if (cf.Shortcut(i) != 0 && wf[cf.Shortcut(i)] != null && wf[cf.Shortcut(i)].Exists(LongValueKey.StackMax) && wf[cf.Shortcut(i)].Values(LongValueKey.StackMax) >= 2)
                {
                    Count = wf[cf.Shortcut(i)].Values(LongValueKey.StackCount).ToString();                    
                    e.Graphics.DrawString(Count, countFont, Brushes.Black, new PointF(2 + i * 32, 19));
                    e.Graphics.DrawString(Count, countFont, Brushes.Black, new PointF(2 + i * 32, 17));
                    e.Graphics.DrawString(Count, countFont, Brushes.Black, new PointF(3 + i * 32, 18));
                    e.Graphics.DrawString(Count, countFont, Brushes.Black, new PointF(1 + i * 32, 18));
                    e.Graphics.DrawString(Count, countFont, Brushes.White, new PointF(2 + i * 32, 18));
                }
            }
            // The font is created and disposed on every paint.
            countFont.Dispose();
        }

    }

}
