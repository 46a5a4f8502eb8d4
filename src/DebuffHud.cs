/*
 * Draws a HUD strip of the debuffs on the player, refreshed every 100 ms by a WinForms timer while
 * the character option "enabled" is on. On each tick it collects the debuff enchantments from the
 * character filter and groups them by spell family. It then draws one icon per family, with the
 * longest time left and a count when several stack. Life Magic families fill the top row and other
 * families a row 48 pixels lower, each filling from right to left with at most 16 icons. The HUD
 * is created lazily on a tick and removed on disable, graphics reset or shutdown, and the next
 * tick recreates it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace ACPlus
{
    [FriendlyName("Debuff Hud")]
    public class DebuffHud : PluginComponent
    {
        Option<bool> _enabled;
        Decal.Filters.FileService fs = CoreManager.Current.Filter<Decal.Filters.FileService>();
        CharacterFilter cf = CoreManager.Current.CharacterFilter;

        /// <summary>
        /// Uses Core.CharacterOptions and Core.OptionsWindow, so it must run after PluginCore has
        /// created them at login.
        /// </summary>
        internal override void Startup()
        {
            OptionGroup group = Core.CharacterOptions.AddGroup("debuffhud");
            _enabled = group.Add("enabled", false);
            _enabled.Changed += OnEnabledChanged;
            ticker = new System.Windows.Forms.Timer();
            ticker.Interval = 100;
            ticker.Tick += OnTimer;
            Core.GraphicsReset += Core_GraphicsReset;
            // Size changes of the 3D area move the strip so it stays 696 pixels in from the right
            // edge.
            CoreManager.Current.RegionChange3D += OnRegionChange3D;
            if (_enabled)
                ticker.Start();
            OptionsPane pane = Core.OptionsWindow.Add(new OptionsPane("Debuff hud", new Size(100, 100)));
            pane.Add(new GUI.CheckBox("chkEnable", 4, 4, -4, 21, "Arial", 16, Color.White, "Enabled", _enabled));
        }

        internal override void Shutdown()
        {
            _enabled.Changed -= OnEnabledChanged;
            ticker.Tick -= OnTimer;
            if (_enabled)
            {
                ticker.Stop();
                RemoveHud();
            }
            Core.GraphicsReset -= Core_GraphicsReset;
            CoreManager.Current.RegionChange3D -= OnRegionChange3D;
        }

        void OnEnabledChanged(object sender, EventArgs e)
        {
            if (_enabled)
            {
                ticker.Start();
            }
            else
            {
                ticker.Stop();
                RemoveHud();
            }
        }

        /// <summary>
        /// Only moves an existing HUD. With none, the next tick creates one from the current
        /// Region3D.
        /// </summary>
        void OnRegionChange3D(object sender, RegionChange3DEventArgs e)
        {
            if (hud != null)
                hud.Region = new Rectangle(e.Rect.Width - 696, 55, 692, 92);
        }

        /// <summary>
        /// The HUD is dropped rather than repaired; the timer builds a new one on its next tick.
        /// </summary>
        void Core_GraphicsReset(object sender, EventArgs e)
        {
            RemoveHud();
        }

        void OnTimer(object sender, EventArgs e)
        {
            if (hud == null)
                hud = Core.CreateHud(new System.Drawing.Rectangle(Core.Hooks.Region3D.Width - 696, 55, 692, 92));

            // Three maps keyed by spell family: how many debuffs there are, the one with the
            // highest Adjustment (its icons are drawn), and the largest TimeRemaining. For
            // example, two debuffs in one family with 40 and 130 seconds left give a count of 2
            // and a timer of 130.
            Dictionary<int, int> familyCount = new Dictionary<int, int>();
            Dictionary<int, EnchantmentWrapper> ench = new Dictionary<int, EnchantmentWrapper>();
            Dictionary<int, int> maxDur = new Dictionary<int, int>();

            foreach (EnchantmentWrapper enchantment in cf.Enchantments)
            {
                if (fs.SpellTable.GetById(enchantment.SpellId) != null && fs.SpellTable.GetById(enchantment.SpellId).IsDebuff)
                {
                    if (enchantment.Duration == -1)
                        continue;
                    if (!familyCount.ContainsKey(enchantment.Family))
                        familyCount[enchantment.Family] = 0;
                    familyCount[enchantment.Family]++;
                    if (!ench.ContainsKey(enchantment.Family) || ench[enchantment.Family].Adjustment < enchantment.Adjustment)
                        ench[enchantment.Family] = enchantment;
                    if (!maxDur.ContainsKey(enchantment.Family) || maxDur[enchantment.Family] < enchantment.TimeRemaining)
                        maxDur[enchantment.Family] = enchantment.TimeRemaining;
                }
            }

            int other = 0, life = 0;
            // A 30x11 semi-transparent black backing for the timer text. It is built and disposed
            // on each tick.
            System.Drawing.Bitmap blackTimerBack = new System.Drawing.Bitmap(30, 11);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(blackTimerBack);
            g.Clear(Color.FromArgb(80, 0, 0, 0));
            g.Dispose();
            // The whole 692x92 area is cleared first so that debuffs that have ended disappear.
            hud.Clear(new System.Drawing.Rectangle(0, 0, 692, 92));
            hud.BeginRender();
            try
            {
                foreach (int f in ench.Keys)
                {
                    int row, yAdj;
                    // Each school keeps its own row counter. The slot x is (15 - row) * 36, so row
                    // 0 sits at x 540 and row 15 at x 0. Slots are 36 pixels apart and hold
                    // 32-pixel icons.
                    if (fs.SpellTable.GetById(ench[f].SpellId).School.Name.Equals("Life Magic"))
                    {
                        row = life++;
                        yAdj = 0;
                    }
                    else
                    {
                        row = other++;
                        yAdj = 48;
                    }

                    // Families past the sixteenth in a row are not drawn, but they still raise
                    // life or other, which decides visibility below.
                    if (row >= 16)
                        continue;

                    hud.DrawPortalImage(fs.SpellTable.GetById(ench[f].SpellId).IconId, new System.Drawing.Rectangle((15 - row) * 36, yAdj, 32, 32));
                    // Overlays the icon of the spell's first component, at 16 pixels, in the
                    // lower-left of the spell icon.
                    hud.DrawPortalImage(fs.ComponentTable.GetById(fs.SpellTable.GetById(ench[f].SpellId).ComponentIDs[0]).IconId, new System.Drawing.Rectangle((15 - row) * 36, 16 + yAdj, 16, 16));
                    hud.DrawImage(blackTimerBack, new System.Drawing.Rectangle((15 - row) * 36 + 1, yAdj + 33, 30, 11));

                    hud.BeginText("Arial", 14);
                    // Formats the time as m:ss. For example, 130 gives "2:10" and 65 gives "1:05"
                    // (the seconds are zero-padded), and 0 or less gives "0:00".
                    hud.WriteText(
                        maxDur[f] > 0 ? maxDur[f] / 60 + ":" + (maxDur[f] % 60 < 10 ? "0" : "") + maxDur[f] % 60 : "0:00",
                        Color.Red,
                        WriteTextFormats.Center,
                        new System.Drawing.Rectangle((15 - row) * 36 + 2, yAdj + 32, 30, 12));
                    hud.EndText();


                    // The count is written twice, black and then white one pixel lower and to the
                    // right, to give it a shadow.
                    if (familyCount[f] > 1)
                    {
                        hud.BeginText("Arial", 14);
                        hud.WriteText(
                        familyCount[f].ToString(),
                        Color.Black,
                        WriteTextFormats.Center,
                        new System.Drawing.Rectangle(2 + (15 - row) * 36, 16 + yAdj, 11, 11));
                        hud.WriteText(
                        familyCount[f].ToString(),
                        Color.White,
                        WriteTextFormats.Center,
                        new System.Drawing.Rectangle(3 + (15 - row) * 36, 17 + yAdj, 11, 11));
                        hud.EndText();
                    }
                }
            }
            catch (Exception)
            {
            }

            // Exceptions thrown while drawing are caught and ignored, so EndRender, disposing the
            // backing and the visibility update still run on every tick.
            hud.EndRender();
            blackTimerBack.Dispose();

            // When no debuff families were counted, the HUD is hidden with alpha 0 instead of
            // being removed.
            hud.Alpha = other + life > 0 ? 255 : 0;
            hud.Enabled = true;
        }
        System.Windows.Forms.Timer ticker;

        /// <summary>
        /// Disables, unregisters and disposes the HUD, then sets it to null so the next tick
        /// creates a new one. Calling it with no HUD does nothing.
        /// </summary>
        void RemoveHud()
        {
            if (hud != null)
            {
                hud.Enabled = false;
                Core.RemoveHud(hud);
                hud.Dispose();
                hud = null;
            }
        }

        Decal.Adapter.Wrappers.Hud hud;

        /// <summary>
        /// Reads the region of the current HUD.
        /// </summary>
        public Rectangle Region
        {
            get
            {
                return hud.Region;
            }
        }
    }
}
