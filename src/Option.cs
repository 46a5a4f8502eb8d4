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

        /// <summary>
        /// An index as an XPath literal. XPath 1.0 literals cannot escape quotes, so an index with
        /// an apostrophe is split into concat pieces: Drudge's Pet becomes
        /// concat('Drudge', "'", 's Pet').
        /// </summary>
        internal static string XPathLiteral(string index)
        {
            return index.Contains("'") ? ("concat('" + index.Replace("'", "', \"'\", '") + "')") : ("'" + index + "'");
        }

        public abstract string Description { get; set; }
    }
}
