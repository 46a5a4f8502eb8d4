/*
 * A base class for info bar items; it builds their container from Width in the constructor, before
 * the derived constructor runs.
 */
using ACPlus.GUI;

namespace ACPlus
{
    internal abstract class InfoHudItem
    {
        private readonly Container _container;
        internal abstract int Width { get; }

        internal InfoHudItem(string name)
        {
            _container = new Container(name + "_container", 0, 0, Width, 0);
        }

        internal Container Container
        {
            get
            {
                return _container;
            }
        }
    }
}
