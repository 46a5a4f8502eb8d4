/*
 * Keeps the character's health, stamina and mana above per-character percentage thresholds by
 * casting life spells on itself. Startup registers the options and builds an options pane whose
 * sliders and text box edit them. It also adds a HUD strip over the game's vital bars that draws a
 * marker at each threshold and lets a right-click on a bar set it. A 100 ms timer runs while
 * management is enabled and the character is in magic mode: it picks the one spell the current
 * vitals call for and casts it unless the spell caster is busy. Option change events keep the
 * labels, text box and HUD in step.
 */
using System;
using System.Drawing;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

using ACPlus.GUI;

namespace ACPlus {
    [FriendlyName("Vitals Monitor")]
    public class VitalsMonitor : PluginComponent {
        /// <summary>
        /// The Option fields are read directly as bool or int through their conversions, so each
        /// read sees the current saved value.
        /// </summary>
        private Option<bool> _enabled;
        private Option<bool> _showThresholds;
        private Option<int> _minimumHealth;
        private Option<int> _minimumStamina;
        private Option<int> _minimumMana;
        private Option<int> _minSpellDiff;
        private TextBox _txtMinDiff;
        private Label _lblHealth;
        private Label _lblStam;
        private Label _lblMana;
        private SpellCaster _spellCaster;
        private readonly System.Windows.Forms.Timer _ticker = new System.Windows.Forms.Timer();
        private GUI.Base _hud;


        internal override void Startup() {
            OptionGroup group = Core.CharacterOptions.AddGroup("maintainvitals");
            _spellCaster = Core["Spellcaster"] as SpellCaster;
            // Thresholds default to 50 percent and management to off.
            _minimumHealth = group.Add<int>("minimumhealth", 50);
            _minimumStamina = group.Add<int>("minimumstamina", 50);
            _minimumMana = group.Add<int>("minimummana", 50);
            _enabled = group.Add<bool>("enabled", false);
            _showThresholds = group.Add<bool>("showthreshold", false);
            // Passed as the minimum to Spells.GetBestSpell when a spell is chosen; the pane labels
            // it a success-rate percentage.
            _minSpellDiff = group.Add<int>("minimumdiff", 50);

            OptionsPane options = Core.OptionsWindow.Add(new OptionsPane("Vitals Management", new System.Drawing.Size(100, 100)));
            options.Add(new CheckBox("chkEnable", 4, 4, -4, 21, "Arial", 16, System.Drawing.Color.White,
                "Enable management of vitals", _enabled));
            options.Add(new CheckBox("chkShowThresholds", 4, 25, -4, 42, "Arial", 16, System.Drawing.Color.White,
                "Show thresholds on vital bars", _showThresholds));
            options.Add(new Label("lblMinDiff", 4, 46, -36, 63, "Arial", 16, System.Drawing.Color.White,
                "Minimum spell success rate:"));
            // The text box starts with the saved value, and edits flow back through
            // TxtMinDiffTextChanged.
            _txtMinDiff = options.Add(new TextBox("txtMinDiff", -36, 46, -14, 63, "Arial", 16, System.Drawing.Color.White,
                _minSpellDiff.Value.ToString()));
            options.Add(new Label("lblPercentage", -14, 46, -4, 63, "Arial", 16, System.Drawing.Color.White,
                "%"));
            // Each slider is bound to its option over 0 to 100, and the matching Changed handler
            // refreshes the label beside it.
            options.Add(new SolidSlider("sldHealth", 4, 67, -40, 83, 0, 100,
                Color.Black, Color.Red, Color.Red, Color.DarkOrange, "Health", _minimumHealth));
            _lblHealth = options.Add(new Label("lblHealth", -36, 67, -4, 83, "Arial", 16, System.Drawing.Color.White,
                _minimumHealth.Value + "%"));

            options.Add(new SolidSlider("sldStamina", 4, 87, -40, 103, 0, 100,
                Color.Black, Color.Yellow, Color.Yellow, Color.DarkOrange, "Stamina", _minimumStamina));
            _lblStam = options.Add(new Label("lblStam", -36, 87, -4, 103, "Arial", 16, System.Drawing.Color.White,
                _minimumStamina.Value + "%"));

            options.Add(new SolidSlider("sldMana", 4, 107, -40, 123, 0, 100,
                Color.Black, Color.Blue, Color.Blue, Color.DarkOrange, "Mana", _minimumMana));
            _lblMana = options.Add(new Label("lblMana", -36, 107, -4, 123, "Arial", 16, System.Drawing.Color.White,
                _minimumMana.Value + "%"));

            _ticker.Interval = 100;

            // The HUD starts hidden and is shown only while management and threshold display are
            // both on.
            _hud = Core.GuiManager.Add(new GUI.Base("hudVitals", 0, 2, -200, 20, false));
            if (_enabled && _showThresholds) _hud.Visible = true;

            _minimumHealth.Changed += MinimumHealthChanged;
            _minimumStamina.Changed += MinimumStaminaChanged;
            _minimumMana.Changed += MinimumManaChanged;
            _enabled.Changed += EnabledChanged;
            // Both options share one handler because visibility depends on the two together.
            _showThresholds.Changed += EnabledChanged;
            _minSpellDiff.Changed += MinSpellDiffChanged;
            _txtMinDiff.TextChanged += TxtMinDiffTextChanged;
            _hud.HudMouseEvent += OnHudMouseEvent;
            _hud.Paint += OnHudPaint;

            _ticker.Tick += OnTimer;
            // The timer always runs, and OnTimer checks _enabled on each tick.
            _ticker.Start();
        }

        internal override void Shutdown() {
            _minimumHealth.Changed -= MinimumHealthChanged;
            _minimumStamina.Changed -= MinimumStaminaChanged;
            _minimumMana.Changed -= MinimumManaChanged;
            _enabled.Changed -= EnabledChanged;
            _showThresholds.Changed -= EnabledChanged;
            _minSpellDiff.Changed -= MinSpellDiffChanged;
            _txtMinDiff.TextChanged -= TxtMinDiffTextChanged;
            _hud.HudMouseEvent -= OnHudMouseEvent;
            _hud.Paint -= OnHudPaint;

            _ticker.Tick -= OnTimer;
            _ticker.Stop();
        }

        private void MinimumManaChanged(object sender, EventArgs e) {
            _lblMana.Text = _minimumMana.Value + "%";
            // Marking the HUD invalid requests a repaint so the marker moves to the new threshold.
            _hud.Invalid = true;
        }

        private void MinimumStaminaChanged(object sender, EventArgs e) {
            _lblStam.Text = _minimumStamina.Value + "%";
            _hud.Invalid = true;
        }

        private void MinimumHealthChanged(object sender, EventArgs e) {
            _lblHealth.Text = _minimumHealth.Value + "%";
            _hud.Invalid = true;
        }

        #region event handlers
        void TxtMinDiffTextChanged(object sender, EventArgs e) {
            int spellDiff;
            // Text that is not a whole number from 0 to 100 is ignored, and the option keeps its
            // value.
            if (!int.TryParse(_txtMinDiff.Text, out spellDiff)) return;
            if (spellDiff < 0 || spellDiff > 100) return;
            // The equality checks here and in MinSpellDiffChanged stop the text box and the option
            // from setting each other in a loop.
            if (_minSpellDiff.Value == spellDiff) return;
            _minSpellDiff.Value = spellDiff;
        }

        void MinSpellDiffChanged(object sender, EventArgs e) {
            if (_txtMinDiff.Text == _minSpellDiff.Value.ToString()) return;
            _txtMinDiff.Text = _minSpellDiff.Value.ToString();
        }

        private void EnabledChanged(object sender, EventArgs e) {
            if (_enabled && _showThresholds) _hud.Visible = true;
            else _hud.Visible = false;
        }

        private void OnHudMouseEvent(object sender, HudMouseEventArgs e) {
            // Only right-button presses are handled. Bar positions are fixed per window width, and
            // health always begins at x 10.
            if (e.Type != HudMouseEventType.RightButtonDown) return;

            int left = 10;
            int healthMax = 0;
            int stamMax = 0;
            int manaMax = 0;
            int manaLeft = 0;
            int stamLeft = 0;

            switch (Core.DecalWindow.Width) {
                case 800: healthMax = 188; stamMax = 189; manaMax = 190;
                    manaLeft = 401; stamLeft = 205; break;
                case 960: healthMax = 239; stamMax = 241; manaMax = 242;
                    manaLeft = 508; stamLeft = 258; break;
                case 1024: healthMax = 260; stamMax = 261; manaMax = 262;
                    manaLeft = 552; stamLeft = 280; break;
                case 1088: healthMax = 281; stamMax = 283; manaMax = 283;
                    manaLeft = 595; stamLeft = 301; break;
                case 1152: healthMax = 301; stamMax = 303; manaMax = 304;
                    manaLeft = 638; stamLeft = 323; break;
                case 1280: healthMax = 342; stamMax = 344; manaMax = 346;
                    manaLeft = 724; stamLeft = 366; break;
                // Other widths have no bars to click, and the click passes to the game.
                default: return;
            }

            if (e.X >= left && e.X <= left + healthMax) {
                // The percentage is the click's offset within the bar, plus 2, over the bar's
                // width. Example at width 800: a click at x 104 on health gives (104+2-10)*100/188
                // = 9600/188 = 51.
                _minimumHealth.Value = (e.X + 2 - left) * 100 / healthMax;
            } else if (e.X >= stamLeft && e.X <= stamLeft + stamMax) {
                _minimumStamina.Value = (e.X + 2 - stamLeft) * 100 / stamMax;
            } else if (e.X >= manaLeft && e.X <= manaLeft + manaMax) {
                _minimumMana.Value = (e.X + 2 - manaLeft) * 100 / manaMax;
            } else return;

            // Only a click on a bar is eaten; a click elsewhere on the strip falls through.
            e.Eat = true;
            _hud.Invalid = true;
        }

        /// <summary>
        /// True when the current vitals call for any spell, whether or not management is enabled.
        /// </summary>
        public bool NeedsManaging {
            get { return NeedsCasting != SpellName.None; }
        }

        /// <summary>
        /// Runs one management pass even when the enabled option is off.
        /// </summary>
        public void ManageOnce() {
            ManageByLifeMagic();
        }

        private void OnTimer(object sender, EventArgs e) {
            if (!_enabled) return;

            ManageByLifeMagic();
        }

        private void ManageByLifeMagic() {
            // Casts only when already in magic mode; nothing here switches modes.
            if (!Core.Hooks.CombatMode.Equals(CombatState.Magic)) return;

            SpellName spellNeeded = NeedsCasting;
            if (spellNeeded == SpellName.None) return;

            // While the spell caster reports busy the pass ends, and the timer tries again on its
            // next tick.
            if (_spellCaster.Busy) return;

            int spell = Spells.GetBestSpell(spellNeeded, _minSpellDiff);
            if (spell == -1) return;

            Core.CastSpell(spell, CharacterFilter.Id);
        }

        /// <summary>
        /// Each threshold is a percentage of the matching maximum, using integer division: 50
        /// percent of 300 health is 150. Low health with low stamina asks for HealSelf, low health
        /// alone for StamToHealth, and low stamina alone for RevitalizeSelf. Low mana asks for
        /// StamToMana only when health and stamina are both fine. Example: health 140 of 300 and
        /// stamina 200 of 400 give StamToHealth, since 200 is not below 200.
        /// </summary>
        private SpellName NeedsCasting {
            get {
                int healthThreshold = (int)_minimumHealth * Core.Hooks.Vital[VitalType.MaximumHealth] / 100;
                int stamThreshold = (int)_minimumStamina * Core.Hooks.Vital[VitalType.MaximumStamina] / 100;
                int manaThreshold = (int)_minimumMana * Core.Hooks.Vital[VitalType.MaximumMana] / 100;

                if (Core.Hooks.Vital[VitalType.CurrentHealth] < healthThreshold) {
                    if (Core.Hooks.Vital[VitalType.CurrentStamina] < stamThreshold)
                        return SpellName.HealSelf;
                    return SpellName.StamToHealth;
                } else {
                    if (Core.Hooks.Vital[VitalType.CurrentStamina] < stamThreshold)
                        return SpellName.RevitalizeSelf;
                    if (Core.Hooks.Vital[VitalType.CurrentMana] < manaThreshold)
                        return SpellName.StamToMana;
                }
                return SpellName.None;
            }
        }

        private void OnHudPaint(object sender, HudPaintEventArgs e) {
            int left = 10;
            int healthMax = 0;
            int stamMax = 0;
            int manaMax = 0;
            int manaLeft = 0;
            int stamLeft = 0;

            // Same geometry table as OnHudMouseEvent. At a width outside it, every bar width and
            // the stamina and mana starts stay 0.
            switch (Core.DecalWindow.Width) {
                case 800: healthMax = 188; stamMax = 189; manaMax = 190;
                    manaLeft = 401; stamLeft = 205; break;
                case 960: healthMax = 239; stamMax = 241; manaMax = 242;
                    manaLeft = 508; stamLeft = 258; break;
                case 1024: healthMax = 260; stamMax = 261; manaMax = 262;
                    manaLeft = 552; stamLeft = 280; break;
                case 1088: healthMax = 281; stamMax = 283; manaMax = 283;
                    manaLeft = 595; stamLeft = 301; break;
                case 1152: healthMax = 301; stamMax = 303; manaMax = 304;
                    manaLeft = 638; stamLeft = 323; break;
                case 1280: healthMax = 342; stamMax = 344; manaMax = 346;
                    manaLeft = 724; stamLeft = 366; break;
            }

            // Each marker's x is the bar start plus the threshold share of its width. Example at
            // width 800 with health at 50: hh = 10 + 188*50/100 = 104.
            int hh = left + healthMax * (int)_minimumHealth / 100;
            int sh = stamLeft + stamMax * (int)_minimumStamina / 100;
            int mh = manaLeft + manaMax * (int)_minimumMana / 100;

            // Each marker is four vertical lines just left of its threshold x. Each line further
            // left is shorter and fainter (alpha 255, 192, 128, 64), together forming a small
            // fading wedge that ends at y 20.
            e.Graphics.DrawLine(new Pen(Color.FromArgb(255, 255, 128, 128)), hh - 1, 10, hh - 1, 20);
            e.Graphics.DrawLine(new Pen(Color.FromArgb(192, 255, 128, 128)), hh - 2, 12, hh - 2, 20);
            e.Graphics.DrawLine(new Pen(Color.FromArgb(128, 255, 128, 128)), hh - 3, 14, hh - 3, 20);
            e.Graphics.DrawLine(new Pen(Color.FromArgb(64, 255, 128, 128)), hh - 4, 16, hh - 4, 20);

            e.Graphics.DrawLine(new Pen(Color.FromArgb(255, 255, 255, 128)), sh - 1, 10, sh - 1, 20);
            e.Graphics.DrawLine(new Pen(Color.FromArgb(192, 255, 255, 128)), sh - 2, 12, sh - 2, 20);
            e.Graphics.DrawLine(new Pen(Color.FromArgb(128, 255, 255, 128)), sh - 3, 14, sh - 3, 20);
            e.Graphics.DrawLine(new Pen(Color.FromArgb(64, 255, 255, 128)), sh - 4, 16, sh - 4, 20);

            e.Graphics.DrawLine(new Pen(Color.FromArgb(255, 128, 192, 255)), mh - 1, 10, mh - 1, 20);
            e.Graphics.DrawLine(new Pen(Color.FromArgb(192, 128, 192, 255)), mh - 2, 12, mh - 2, 20);
            e.Graphics.DrawLine(new Pen(Color.FromArgb(128, 128, 192, 255)), mh - 3, 14, mh - 3, 20);
            e.Graphics.DrawLine(new Pen(Color.FromArgb(64, 128, 192, 255)), mh - 4, 16, mh - 4, 20);
        }
        #endregion event handlers
    }
}
