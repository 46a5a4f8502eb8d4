/*
 * A named container that fills its parent and carries a display name and a minimum size.
 * OptionsWindow uses these to list the page and size itself. Sealing MinimumSize means the
 * constructor's call to the setter cannot reach a subclass override.
 */
using System.Drawing;
using ACPlus.GUI;

namespace ACPlus
{
    internal class OptionsPane : Container
    {
        readonly string _name;

        internal OptionsPane(string name, Size minimum) : base("con" + name, 0, 0, 0, 0)
        {
            _name = name;
            MinimumSize = minimum;
        }

        internal string PaneName
        {
            get
            {
                return _name;
            }
        }

        public sealed override Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                base.MinimumSize = value;
            }
        }
    }
}
