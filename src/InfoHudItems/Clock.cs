/*
 * An info bar item that shows the local time as HH:MM. A Windows Forms timer is re-aimed on each
 * tick to fire just after the next minute starts. The timer stops at logoff, and Dispose unhooks
 * and releases it.
 */
using System;
using Decal.Adapter;
using ACPlus.GUI;
using System.Drawing;
using Decal.Adapter.Wrappers;

namespace ACPlus.InfoHudItems
{
    internal class Clock : InfoHudItem, IDisposable
    {
        Label _text;
        System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();

        internal Clock() : base("ClockIcon")
        {
            _text = Container.Add<Label>(new Label("lblClock", 2, 0, 40, 16, "Arial", 16, Color.FromArgb(255, 255, 255), ""));
            _timer.Tick += new EventHandler(timer_Tick);
            _text.Text = TimeText;
            // Example: at second 42 the interval is 18*1000+100 = 18100 ms, which fires 0.1 s past
            // the minute.
            _timer.Interval = (60 - DateTime.Now.Second) * 1000 + 100;
            _timer.Start();

            CoreManager.Current.CharacterFilter.Logoff += new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);
            
        }

        void CharacterFilter_Logoff(object sender, LogoffEventArgs e)
        {
            _timer.Stop();
        }

        /// <summary>
        /// Only the disposing path does work, because the timer and the event hook are managed
        /// objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Tick -= new EventHandler(timer_Tick);
                _timer.Dispose();
                _timer = null;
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
            _timer.Interval = (60 - DateTime.Now.Second) * 1000 + 100;
            _text.Text = TimeText;
        }

        private static string TimeText
        {
            get
            {
                // Hour and minute are padded to two digits; for example, 9:05 becomes "09:05".
                return string.Concat((DateTime.Now.Hour < 10 ? "0" : ""), (DateTime.Now.Hour), ":", (DateTime.Now.Minute < 10 ? "0" : ""), (DateTime.Now.Minute));
            }
        }

        internal override int Width
        {
            get
            {
                return 50;
            }
        }
    }
}
