// Stand-in for the Decal framework's input timers (Decal.Interop.Input): a repeating timer whose timeouts come on the Windows Forms thread.
using System;

namespace Decal.Interop.Input
{
    public delegate void TimeoutEventHandler(Timer Source);

    public interface Timer
    {
        void Start(int interval);
        void Stop();
    }

    /// <summary>
    /// Raises Timeout every interval (ms) from Start until Stop, through a System.Windows.Forms.Timer: the timeouts
    /// come on the thread that called Start, while it runs a Windows Forms message loop.
    /// </summary>
    public class TimerClass : Timer
    {
        private System.Windows.Forms.Timer timer;

        public event TimeoutEventHandler Timeout;

        public void Start(int interval)
        {
            if (timer == null)
            {
                timer = new System.Windows.Forms.Timer();
                timer.Tick += OnTick;
            }
            timer.Interval = Math.Max(1, interval);
            timer.Start();
        }

        public void Stop()
        {
            if (timer != null)
                timer.Stop();
        }

        private void OnTick(object sender, EventArgs e)
        {
            TimeoutEventHandler handler = Timeout;
            if (handler != null)
                handler(this);
        }
    }
}
