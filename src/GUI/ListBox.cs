/*
 * A vertical list: items stack inside an inner content container that leaves a 16-wide column on
 * the right for a scrollbar tied to that content. Add places each fixed-height item at the running
 * y, stretched to the content's width. Remove shifts the items below it upward. Spacing is the gap
 * between items, and Margin insets the content on all sides.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ACPlus.GUI
{
    public class ListBox : Container
    {
        /// <summary>
        /// Right -16 leaves the scrollbar's column free.
        /// </summary>
        Container _content = new Container("container", 0, 0, -16, 0);
        /// <summary>
        /// The y where the next added item will go.
        /// </summary>
        int _lastY = 0;
        int _spacing = 0;
        int _margin = 0;
        VerticalScrollBar _scrollbar;

        public ListBox(string name, int left, int top, int right, int bottom)
            : base(name, left, top, right, bottom)
        {
            base.Add<Container>(_content);
            _scrollbar = base.Add<VerticalScrollBar>(new VerticalScrollBar("vscroll", -16, 0, 0, 0, _content));
        }

        public override T Add<T>(T toAdd)
        {
            // Adding an element that is already present does nothing.
            if(_content.Contains(toAdd))
                return toAdd;
            
            if (_content.Contains(toAdd.Name)) throw new ArgumentException("A control with that name already exists in this container");

            // The item's top and bottom are read as a height: an item at (0,0,0,16) is 16 high,
            // and with spacing 2 the next item goes at y 18.
            if (toAdd.Top < 0 || toAdd.Bottom <= 0) throw new ArgumentException("Only controls of a fixed height can be added to a listbox");
            int height = toAdd.Bottom - toAdd.Top;

            toAdd.Position = new Rectangle(0, _lastY, 1, height);
            // Right 0 stretches the item to the content's right edge.
            toAdd.Right = 0;

            _lastY += height + _spacing;
            Invalid = true;

            return _content.Add<T>(toAdd);
        }

        public override void Remove(Element toRemove)
        {
            if (!_content.Contains(toRemove))
                throw new ArgumentException("That element is not in this ListBox.");

            int height = toRemove.Bottom - toRemove.Top;
            int top = toRemove.Top;

            _content.Remove(toRemove);

            // Items below the removed one move up by its height plus spacing and keep their own
            // heights. Removing a 16-high item at y 0 with spacing 2 moves the item at 18 to 0.
            // The edges are read rather than Position, which lags until the next layout.
            foreach (Element e in _content.Controls)
            {
                if (e.Top > top)
                    e.Position = new Rectangle(0, e.Top - (height + _spacing), 0, e.Bottom - e.Top);
            }

            // _lastY drops by the same amount, so the next Add lands just after the last remaining
            // item.
            _lastY -= height + _spacing;
            Invalid = true;
        }

        public int Spacing
        {
            get { return _spacing; }
            // Changing the spacing only affects later adds and removes; items already placed keep
            // their positions.
            set { _spacing = value; }
        }

        public int Margin
        {
            get { return _margin; }
            set
            {
                if (_margin == value) return;
                _margin = value;
                // The margin insets all four edges and still keeps the 16-wide scrollbar column.
                _content.Left = _margin;
                _content.Top = _margin;
                _content.Right = -16 - _margin;
                _content.Bottom = -_margin;
            }
        }
    }
}
