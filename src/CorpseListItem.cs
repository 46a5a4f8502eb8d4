/*
 * A HUD row showing a corpse's distance, name and age, with an icon that flags the corpse as
 * manually removed. Every row refreshes once a second from one timer that all rows share.
 */
using System;
using System.Timers;
using ACPlus.GUI;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using System.Drawing;

namespace ACPlus
{
    class CorpseListItem : Container
    {
        /// <summary>
        /// One timer for all rows, started by the static constructor. Each instance subscribes in
        /// its constructor and stays subscribed until Release is called.
        /// </summary>
        private static System.Windows.Forms.Timer tick;
        private static CharacterFilter cf;
        private static WorldFilter wf;
        static CorpseListItem()
        {
            tick = new System.Windows.Forms.Timer();
            cf = CoreManager.Current.CharacterFilter;
            wf = CoreManager.Current.WorldFilter;
            tick.Interval = 1000;
            tick.Start();
        }

        private Corpse _corpse;
        private Label _hudDistance = new Label("lblDistance", 0, 0, 32, 0, "Arial", 14, Color.White, "");
        private Label _hudName = new Label("lblName", 32, 0, -56, 0, "Arial", 14, Color.White, "");
        private Label _hudTime = new Label("lblTime", -56, 0, -16, 0, "Arial", 14, Color.White, "");
        private Picture _hudRemove = new Picture("imgRemove", -16, 0, 0, 0, 0x000011F8, new Rectangle(0, 0, 32, 32));

        internal CorpseListItem(Corpse corpse)
            : base("conCorpseWindow_0x" + corpse.Guid.ToString("x8"), 0, 0, 0, 0)
        {
            _corpse = corpse;
            Add(_hudDistance);
            Add(_hudName);
            Add(_hudTime);
            Add(_hudRemove);
            _hudRemove.HudMouseEvent += new EventHandler<HudMouseEventArgs>(_hudRemove_HudMouseEvent);
            Refresh();
            tick.Tick += new EventHandler(tick_Tick);
        }

        private void _hudRemove_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type == HudMouseEventType.LeftButtonDown)
            {
                // Only sets the flag on the corpse; this row keeps updating until Release is
                // called.
                _corpse.ManuallyRemoved = true;
            }
        }

        void tick_Tick(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Unhooks the item from the shared timer once its row is gone.
        /// </summary>
        internal void Release()
        {
            tick.Tick -= new EventHandler(tick_Tick);
        }

        void Refresh()
        {
            TimeSpan age = _corpse.Age;
            // The distance is scaled by 120 to give the meters shown. Above 100 it reads "Far";
            // otherwise it is rounded to one decimal, so 0.05 gives 6.
            double meters = wf.Distance(cf.Id, _corpse.Guid) * 120;
            _hudDistance.Text = meters > 100 ? "Far" : ((decimal)Math.Round(meters, 1)).ToString();
            _hudName.Text = (_corpse.Rare ? "*" : "") + _corpse.Name;
            // Ages above 300 s or below zero show "-"; otherwise the age is shown as m:ss, so 65 s
            // shows "1:05".
            _hudTime.Text = age.TotalSeconds > 300 || age.TotalSeconds < 0 ? "-" : age.Minutes.ToString() + ":" + (age.Seconds < 10 ? "0" : "") + age.Seconds.ToString();
        }
    }
}
