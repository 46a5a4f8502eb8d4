/*
 * An info HUD label that shows whether buffing is paused, how many buffs are due, or how long
 * until the next one. A one-second timer refreshes it and runs only between login completion and
 * logoff.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus.InfoHudItems
{
    /// <summary>
    /// An info HUD item that shows the current buffing status.
    /// </summary>
    internal class BuffsIcon : InfoHudItem, IDisposable
    {
        ACPlus.GUI.Label _text;
        private Timer _timer = new Timer();
        private BuffManager _buffManager;

        internal BuffsIcon()
            : base("BuffsIcon")
        {
            _buffManager = PluginCore.Current["Buffs Manager"] as BuffManager;
            _text = Container.Add(new ACPlus.GUI.Label("lblBuffs", 0, 0, 0, 0, "Arial", 16, Color.FromArgb(128, 128, 255), ""));
            SetText();

            _timer.Interval = 1000;
            _timer.Tick += new EventHandler(timer_Tick);
            // The timer starts at once only if the login status is already 3; otherwise the
            // LoginComplete handler starts it.
            if (CoreManager.Current.CharacterFilter.LoginStatus == 3)
                _timer.Start();

            CoreManager.Current.CharacterFilter.LoginComplete += new EventHandler(CharacterFilter_LoginComplete);
            CoreManager.Current.CharacterFilter.Logoff += new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);
        }

        void CharacterFilter_Logoff(object sender, LogoffEventArgs e)
        {
            _timer.Stop();
        }

        void CharacterFilter_LoginComplete(object sender, EventArgs e)
        {
            _timer.Start();
        }

        /// <summary>
        /// The tick, login and logoff handlers are detached here. The timer reference is nulled, so
        /// no tick can reach SetText after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Tick -= new EventHandler(timer_Tick);
                _timer.Dispose();
                _timer = null;
                CoreManager.Current.CharacterFilter.LoginComplete -= new EventHandler(CharacterFilter_LoginComplete);
                CoreManager.Current.CharacterFilter.Logoff -= new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            SetText();
        }

        void SetText()
        {
            // Paused takes precedence, then the due count; the countdown shows only when nothing
            // is due.
            if (_buffManager.Paused)
                _text.Text = "Buffs paused";
            else if (_buffManager.BuffsDue == 0)
            {
                // NextBuff returning nothing gives -1, which clears the text. For example, 3725 s
                // shows "Buff in 1h2m5s", 3600 shows "Buff in 1h", and 90 shows "Buff in 1m30s".
                if (_buffManager.TimeTillNextBuff <= 0)
                    _text.Text = "";
                else
                    _text.Text = "Buff in " + (_buffManager.TimeTillNextBuff >= 3600 ? (_buffManager.TimeTillNextBuff / 3600).ToString() + "h" : "") + (_buffManager.TimeTillNextBuff % 3600 >= 60 ? (_buffManager.TimeTillNextBuff % 3600 / 60).ToString() + "m" : "") + (_buffManager.TimeTillNextBuff % 60 > 0 ? (_buffManager.TimeTillNextBuff % 60).ToString() + "s" : "");
            }
            else
                _text.Text = _buffManager.BuffsDue.ToString() + " buffs due";
        }

        internal override int Width
        {
            get
            {
                // A fixed width that does not depend on the text shown.
                return 100;
            }
        }
    }
}
