using System;

namespace ACPlus
{
    public abstract class Option
    {
        internal void OnChanged()
        {
            if (Changed == null)
            {
                return;
            }

            // Each handler runs separately, so one that throws is ignored and the rest still run.
            foreach (Delegate d in Changed.GetInvocationList())
            {
                try
                {
                    d.DynamicInvoke(new object[] { this, EventArgs.Empty });
                }
                catch (Exception)
                {
                }
            }
        }

        public event EventHandler Changed;

        public abstract string Description { get; set; }
    }
}
