/*
 * Describes a HUD mouse drag: the pointer's X and Y and how far it moved on each axis.
 */
using System;

namespace ACPlus
{
    public class HudMouseDragEventArgs : EventArgs
    {
        int _x, _y, _xd, _yd;

        internal HudMouseDragEventArgs(int x, int y, int xd, int yd)
        {
            _x = x;
            _y = y;
            _xd = xd;
            _yd = yd;
        }

        public int X
        {
            get
            {
                return _x;
            }
        }

        public int Y
        {
            get
            {
                return _y;
            }
        }

        /// <summary>
        /// XMoved and YMoved return the xd and yd offsets exactly as passed in; this class does not
        /// compute them.
        /// </summary>
        public int XMoved
        {
            get
            {
                return _xd;
            }
        }

        public int YMoved
        {
            get
            {
                return _yd;
            }
        }
    }
}
