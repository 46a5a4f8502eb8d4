/*
 * Hands paint handlers the Graphics to draw with and the Rectangle region being painted, both
 * stored as given and exposed read-only.
 */
using System;
using System.Drawing;

namespace ACPlus
{
    public class HudPaintEventArgs : EventArgs
    {
        Graphics g;
        /// <summary>
        /// Rectangle is a struct, so Region hands out a copy and changing it does not affect this
        /// object.
        /// </summary>
        Rectangle region;

        internal HudPaintEventArgs(Graphics g, Rectangle region)
        {
            this.g = g;
            this.region = region;
        }

        public Graphics Graphics
        {
            get
            {
                return g;
            }
        }

        public Rectangle Region
        {
            get
            {
                return region;
            }
        }
    }
}
