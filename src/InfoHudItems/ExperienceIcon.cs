/*
 * Shows one experience rate as a yellow text label in the info HUD, reading either the overall or
 * the rolling per-hour value from the shared experience tracker. A Windows Forms timer refreshes
 * the text every 5000 ms. The timer starts at once if the login status already equals 3; otherwise
 * it starts on the first LoginComplete. Logoff stops it. Dispose unhooks the timer and both
 * character events. Rates are shortened to at most four characters plus a k, m, b or t suffix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Decal.Adapter.Wrappers;
using Decal.Adapter;

using ACPlus.GUI;
using System.Timers;
using System.Threading;


namespace ACPlus.InfoHudItems
{
    class ExperienceIcon : InfoHudItem, IDisposable
    {
        private ExperienceIconType _iconType;
        Label _text;
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Widths per icon type, read by Width; every type that is ever constructed needs an entry
        /// here, or the lookup throws.
        /// </summary>
        private static Dictionary<ExperienceIconType, int> _widths;

        ExperienceTracker _xpTracker;

        static ExperienceIcon()
        {
            _widths = new Dictionary<ExperienceIconType,int>();
            _widths.Add(ExperienceIconType.ExperiencePerHour, 100);
            _widths.Add(ExperienceIconType.ExperiencePerHourInterval, 100);
        }

        private void CharacterFilter_Logoff(object sender, Decal.Adapter.Wrappers.LogoffEventArgs e)
        {
            _timer.Stop();
        }

        private void CharacterFilter_LoginComplete(object sender, EventArgs e)
        {
            // Unhooks itself, so this handler starts the timer only on the first completed login;
            // a later login after Logoff does not restart the timer through it.
            CoreManager.Current.CharacterFilter.LoginComplete -= new EventHandler(CharacterFilter_LoginComplete);
            _timer.Start();            
        }

        internal ExperienceIcon(ExperienceIconType iconType)
            : base("ExperienceIcon_" + iconType.ToString())
        {
            _xpTracker = (PluginCore.Current["Experience Tracker"] as ExperienceTracker);
            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 5000;

            if (CoreManager.Current.CharacterFilter.LoginStatus == 3)
            {
                _timer.Start();
            }
            else
            {
                CoreManager.Current.CharacterFilter.LoginComplete += new EventHandler(CharacterFilter_LoginComplete);
            }

            CoreManager.Current.CharacterFilter.Logoff += new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);

            _iconType = iconType;
            _timer.Tick += new EventHandler(timer_Tick);
            _text = Container.Add(new Label("ExperienceIcon_" + iconType.ToString(), 0, 0, 0, 0, "Arial", 16, Color.FromArgb(255, 255, 0), ""));

            // Fills the label straight away instead of waiting five seconds for the first tick;
            // _iconType and _text must already be set by this point.
            Refresh();
        }
        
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

        private void timer_Tick(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            switch (_iconType)
            {
                case ExperienceIconType.ExperiencePerHour:
                    {   
                        _text.Text = "xp/h: " + NumTo3Digits(_xpTracker.XPH);
                    }
                    break;
                case ExperienceIconType.ExperiencePerHourInterval:
                    {
                        _text.Text = "5m xp/h: " + NumTo3Digits(_xpTracker.RollingXPH); 
                    }
                    break;
            }
        }
                
        internal override int Width
        {
            get
            {
                return _widths[_iconType];
            }
        }

        /// <summary>
        /// Shortens a rate: m = floor(log10(n) / 3) picks the thousands group, the number is
        /// divided down and cut to four characters, and a trailing dot is dropped. For 123456,
        /// log10 is about 5.09 and m is 1; 123.456 is cut to "123.", the dot goes, and the result
        /// is "123k". For 19999, 19.999 is cut to "19.9k", so digits are truncated, not rounded.
        /// </summary>
        static string NumTo3Digits(double number)
        {
            // Zero is returned directly because Log10(0) is negative infinity.
            if (number == 0)
            {
                return "0";
            }

            double m = Math.Floor((Math.Log10(number) / 3));
            string numberStr;
            string multiplier;
            switch ((int)m)
            {
                case 1:
                    numberStr = "" + (number / 1000);
                    multiplier = "k";
                    break;
                case 2:
                    numberStr = "" + (number / 1000000);
                    multiplier = "m";
                    break;
                case 3:
                    numberStr = "" + (number / 1000000000);
                    multiplier = "b";
                    break;
                case 4:
                    numberStr = "" + (number / 1000000000000);
                    multiplier = "t";
                    break;
                // Values below 1000 keep no suffix, so 500 gives "500".
                default:
                    numberStr = "" + number;
                    multiplier = "";
                    break;
            }

            if (numberStr.Length > 4)
            {
                numberStr = numberStr.Remove(4);
            }

            if (numberStr.EndsWith("."))
            {
                numberStr = numberStr.Remove(3);               
            }

            return numberStr + multiplier;
        }
    }
}
