/*
 * Scrolls another container vertically through three inputs: the arrows step 16 pixels, trench
 * clicks page by one container height, and dragging the bar maps its offset onto the origin range.
 * Each input only sets the scrolled container's Origin.Y, clamped between ClientArea.Top and
 * ClientArea.Bottom minus the container height. RecalculatePosition then derives the bar's size
 * and offset from that origin, so the input handlers never position the bar themselves.
 */
using System;
using System.Drawing;

namespace ACPlus.GUI
{
    /// <summary>
    /// Scrolls the given container by moving its Origin.Y within ClientArea.Top to ClientArea.Bottom minus
    /// that container's height. Layout: a 16-pixel arrow at each end, with the trench and bar between
    /// them.
    /// </summary>
    public class VerticalScrollBar : Container
    {
        private Picture _upArrow;
        private Picture _downArrow;
        private Picture _trench;
        private Picture _barMiddle;
        private Picture _barTop;
        private Picture _barBottom;
        private Container _scrolled;
        private Container _bar;
        private Int32 _draggedFrom;

        public VerticalScrollBar(String name, Int32 left, Int32 top, Int32 right, Int32 bottom, Container scrolled)
            :base(name, left, top, right, bottom)
        {
            _scrolled = scrolled;

            _upArrow = this.Add<Picture>(new Picture("imgUpArrow", 0, 0, 0, 16, 0x4C6C));
            _upArrow.HudMouseEvent += new EventHandler<HudMouseEventArgs>(_upArrow_HudMouseEvent);

            _downArrow = this.Add<Picture>(new Picture("imgDownArrow", 0, -16, 0, 0, 0x4C69));
            _downArrow.HudMouseEvent += new EventHandler<HudMouseEventArgs>(_downArrow_HudMouseEvent);

            _trench = this.Add<Picture>(new Picture("imgTrench", 0, 16, 0, -16, 0x4C5F, true));
            _trench.HudMouseEvent += new EventHandler<HudMouseEventArgs>(_trench_HudMouseEvent);
            
            _bar = this.Add<Container>(new Container("conBar", 0, 16, 0, -16));
            _bar.HudMouseEvent += new EventHandler<HudMouseEventArgs>(_bar_HudMouseEvent);
            _bar.HudDrag += new EventHandler<HudMouseDragEventArgs>(_bar_HudDrag);
            
            // Bar pieces: a 3-pixel cap at top and bottom with the middle piece stretched between
            // them.
            _barMiddle = _bar.Add<Picture>(new Picture("imgBar", 0, 3, 0, -3, 0x4C63, true));
            _barTop = _bar.Add<Picture>(new Picture("imgBarTop", 0, 0, 0, 3, 0x4C60));
            _barBottom = _bar.Add<Picture>(new Picture("imgBarBottom", 0, -3, 0, 0, 0x4C66));
        }

        private void _bar_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown)
                return;

            _draggedFrom =e.Y;

            _bar.StartDrag();
        }

        private void _bar_HudDrag(object sender, HudMouseDragEventArgs e)
        {
            _bar.StartDrag();

            Int32 barScrollY;
            Int32 originMin;
            Int32 originMax;
            Int32 newOriginY;

            // Travel range of the bar inside the trench; zero means the bar fills the trench, and
            // the early return also avoids dividing by zero below.
            barScrollY = _trench.Position.Height - _bar.Position.Height;

            if (barScrollY == 0) return;

            originMin = _scrolled.ClientArea.Top;
            originMax = _scrolled.ClientArea.Bottom - _scrolled.Position.Height;
            // Maps the bar's trench offset plus the drag distance linearly onto the origin range.
            // Example: trench 200 and bar 50 give travel 150; with ClientArea 0 to 400 and
            // container height 100 the range is 0 to 300, so bar top 46 (offset 30) dragged 15
            // gives 45 * 300 / 150 = 90.
            newOriginY = (Int32)Math.Round((Double)((_bar.Position.Top - 16 + e.YMoved) * (originMax - originMin)) / barScrollY, 0) + originMin;

            // Results outside the range are clamped; StartDrag is repeated only when no clamping
            // was needed.
            if (newOriginY > _scrolled.ClientArea.Bottom - _scrolled.Position.Height)
                newOriginY = _scrolled.ClientArea.Bottom - _scrolled.Position.Height;
            else if (newOriginY < _scrolled.ClientArea.Top)
                newOriginY = _scrolled.ClientArea.Top;
            else
                _bar.StartDrag();

            // Only the origin moves here; the bar follows through RecalculatePosition.
            _scrolled.Origin = new Point(_scrolled.Origin.X, newOriginY);
        }

        private void _downArrow_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown) return;

            Int32 newOriginY;

            // One click moves 16 pixels, clamped so the scrolled container's bottom never passes the content
            // bottom.
            newOriginY = _scrolled.Origin.Y + 16;

            if (newOriginY > _scrolled.ClientArea.Bottom - _scrolled.Position.Height)
                newOriginY = _scrolled.ClientArea.Bottom - _scrolled.Position.Height;

            _scrolled.Origin = new Point(_scrolled.Origin.X, newOriginY);

            // Marks the click as consumed after scrolling.
            e.Eat = true;
        }

        private void _upArrow_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown)
                return;

            Int32 newOriginY;

            // Steps 16 pixels up, clamped so the origin never goes above ClientArea.Top.
            newOriginY = _scrolled.Origin.Y - 16;

            if (newOriginY < _scrolled.ClientArea.Top)
                newOriginY = _scrolled.ClientArea.Top;

            _scrolled.Origin = new Point(_scrolled.Origin.X, newOriginY);
            e.Eat = true;
        }

        private void _trench_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown)
                return;

            Int32 newOriginY;

            // Trench coordinates start below the up arrow, hence the 16 subtracted from the bar's
            // edges. A click above the bar pages up one container height, below pages down, and on
            // the bar does nothing.
            if (e.Y < _bar.Top - 16)
            {
                // Pages by the full container height in either direction.
                newOriginY = _scrolled.Origin.Y - _scrolled.Position.Height;
                if (newOriginY < _scrolled.ClientArea.Top)
                    newOriginY = _scrolled.ClientArea.Top;
            }
            else if (e.Y > _bar.Bottom - 16)
            {
                newOriginY = _scrolled.Origin.Y + _scrolled.Position.Height;
                if (newOriginY > _scrolled.ClientArea.Bottom - _scrolled.Position.Height)
                    newOriginY = _scrolled.ClientArea.Bottom - _scrolled.Position.Height;
            }
            else
                return;

            _scrolled.Origin = new Point(_scrolled.Origin.X, newOriginY);
            e.Eat = true;
        }

        protected override void RecalculatePosition()
        {
            base.RecalculatePosition();

            Int32 trenchHeight;
            Int32 barHeight;
            Int32 originMin;
            Int32 originMax;
            Int32 barOffset;

            // The two 16-pixel arrows take 32 pixels of the scroll bar's height.
            trenchHeight = Position.Height - 32;

            // Bar height is proportional to the visible fraction, with zero content height treated
            // as 1. Example: container 100, content 400, trench 200 gives 50. It never goes below 16.
            barHeight = _scrolled.Position.Height * trenchHeight / (_scrolled.ClientArea.Height == 0 ? 1 : _scrolled.ClientArea.Height);

            if (barHeight < 16) barHeight = 16;

            originMin = _scrolled.ClientArea.Top;
            originMax = _scrolled.ClientArea.Bottom - _scrolled.Position.Height;

            // Places the bar proportionally along its travel; with no scroll range it sits at the
            // top. Example: origin 150 in a range of 0 to 300, trench 200, bar 50 gives 150 * 150
            // / 300 = 75, so the bar top is 91.
            barOffset = originMax - originMin == 0 ? 0 : (Int32)Math.Round((Double)((_scrolled.Origin.Y - originMin) * (trenchHeight - barHeight)) / (originMax - originMin), 0);

            // Position is only reassigned when the bar's top or bottom would change.
            if (_bar.Top == barOffset + 16 && _bar.Bottom == barOffset + barHeight + 16) return;

            _bar.Position = new Rectangle(0, barOffset + 16, 0, barHeight);
        }
    }
}
