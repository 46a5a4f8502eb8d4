using System;
using System.Drawing;
using Decal.Adapter.Wrappers;
using Decal.Adapter;

namespace ACPlus.GUI {
    /// <summary>
    /// This is the base class for all GUI objects. Mostly suited for use
    /// with a <see cref="Container"/> object as a parent control.
    /// </summary>
    public abstract class Element {
        /// <summary>
        /// _position is derived state. The four edge fields are the source, and RecalculatePosition
        /// rebuilds this rectangle from them.
        /// </summary>
        Rectangle _position = Rectangle.Empty;
        bool _invalid = true;
        bool _visible = true;

        object _tag;

        int _left, _top, _right, _bottom;

        /// <summary>
        /// The setters keep 1 &lt;= minimum &lt;= maximum in each dimension. The maximum starts at
        /// Int16.MaxValue, which is 32767.
        /// </summary>
        Size _minSize = new Size(1, 1);
        Size _maxSize = new Size(Int16.MaxValue, Int16.MaxValue);

        Container _container;
        string _name;

        /// <summary>
        /// Creates a new instance of a Control
        /// </summary>
        /// <param name="name"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        public Element(string name, int left, int top, int right, int bottom) {
            _name = name;
            _left = left; _top = top; _right = right; _bottom = bottom;
        }

        /// <summary>
        /// The name of this control (unique to it's container)
        /// </summary>
        public string Name {
            get { return _name; }
        }
        /// <summary>
        /// The address of this control. All containers have the same address as their parents, one
        /// degree removed. A container and it's top level child container would
        /// therefor have the same address.
        /// </summary>
        public string Address {
            // A child "b" in container "a" under root "r" gives "r.a.b".
            get { return (_container != null ? _container.Address + "." : "") + _name; }
        }
        /// <summary>
        /// Gets or sets the tag, which is an object that can be used to contain any
        /// data the control may need (for whatever reason it may seem necessary).
        /// </summary>
        public object Tag {
            get { return _tag; }
            set { _tag = value; }
        }
        /// <summary>
        /// Gets or sets the position of the element in it's parents
        /// client space.
        /// </summary>
        public Rectangle Position {
            get { return _position; }
            set {
                // The setter only stores the four edges and marks the element invalid. _position
                // changes on the next RecalculatePosition, so until then the getter still returns
                // the old rectangle.
                if (_position.Equals(value)) {
                    return;
                }
                _left = value.Left;
                _top = value.Top;
                _right = value.Right;
                _bottom = value.Bottom;
                Invalid = true;
            }
        }
        /// <summary>
        /// Calculates the exact screen position of the element.  Returns Element.Position if
        /// the element has no parent.
        /// </summary>
        public Rectangle ScreenPosition {
            // Offsets by the container's own screen position, minus its scroll Origin. A child at
            // (10,20) in a container on screen at (100,50) with Origin (0,5) starts at (110,65).
            get {
                // Recalculating first means this throws when the edges are relative and no
                // container is set.
                RecalculatePosition();
                if(_container == null) {
                    return _position;
                }

                Rectangle container = _container.ScreenPosition;
                return Rectangle.FromLTRB(
                    _position.Left + container.Left - _container.Origin.X,
                    _position.Top + container.Top - _container.Origin.Y,
                    _position.Right + container.Left - _container.Origin.X,
                    _position.Bottom + container.Top - _container.Origin.Y
                );
            }
        }

        /// <summary>
        /// Gets or sets the left position of the control.  If this value is set to a negative number,
        /// it is calculated from the right of the element, so a starting position of (-10, 100) on
        /// a 1000x1000 element would be calculated as position (990, 100).
        /// </summary>
        public int Left {
            get { return _left; }
            set {
                if (_left == value) {
                    return;
                }
                _left = value;
                Invalid = true;
            }
        }
        /// <summary>
        /// Gets or sets the top position of the control.  If this value is set to a negative number,
        /// it is calculated from the bottom of the element, so a starting position of (100, -10) on
        /// a 1000x1000 element would be calculated as position (100, 990).
        /// </summary>
        public int Top {
            get { return _top; }
            set {
                if (_top == value) {
                    return;
                }
                _top = value;
                Invalid = true;
            }
        }
        /// <summary>
        /// Gets or sets the right position of the control.  If this value is set to 0 or a negative number,
        /// it is calculated from the right of the element, so a starting position of (-10, 100) on
        /// a 1000x1000 element would be calculated as position (990, 100).
        /// </summary>
        public int Right {
            get { return _right; }
            set {
                if(_right == value) {
                    return;
                }
                _right = value; 
                Invalid = true;
            }
        }
        /// <summary>
        /// Gets or sets the bottom position of the control.  If this value is set to 0 or a negative number,
        /// it is calculated from the bottom of the element, so a starting position of (100, -10) on
        /// a 1000x1000 element would be calculated as position (100, 990).
        /// </summary>
        public int Bottom {
            get { return _bottom; }
            set {
                if(_bottom == value) {
                    return;
                }
                _bottom = value;
                Invalid = true;
            }
        }

        /// <summary>
        /// Gets or sets the minimum size the control can be.  The minimum size will be enforced
        /// when this object is resized in any way, and could possibly go over the borders of the
        /// container.  <see cref="Container.ClientArea"/> can be used to check if that would be the
        /// case.
        /// </summary>
        public virtual Size MinimumSize {
            get { return _minSize; }
            set {
                if (_minSize.Equals(value)) {
                    return;
                }
                _minSize = new Size(
                    value.Width < 1 ? 1 : 
                        (value.Width > _maxSize.Width ? _maxSize.Width : value.Width),
                    value.Height < 1 ? 1 : 
                        (value.Height > _maxSize.Height ? _maxSize.Height : value.Height)
                );
            }
        }
        /// <summary>
        /// Gets or sets the maximum size the control can be.  The maximum size will be enforced
        /// when this object is resized in any way, and could possibly go over the borders of the
        /// parent element, so the maximum size should be equal to or less than the parent elements
        /// size.
        /// </summary>
        public virtual Size MaximumSize {
            get { return _maxSize; }
            set {
                if (_maxSize.Equals(value)) {
                    return;
                }
                _maxSize = new Size(
                    value.Width < _minSize.Width ? _minSize.Width : value.Width,
                    value.Height < _minSize.Height ? _minSize.Height : value.Height
                );
            }
        }

        /// <summary>
        /// Occurs when the <see cref="Visible"/> property changes on the
        /// control.
        /// </summary>
        public event EventHandler VisibleChanged;

        /// <summary>
        /// Occurs when this element has been marked as invalid.
        /// </summary>
        internal event EventHandler Invalidated;

        /// <summary>
        /// Called when this Element is created and anytime the position changes.
        /// This method defines this control's position relative to it's parent container
        /// and may result in a coordinate which is outside of it's parent container.
        /// </summary>
        /// <returns></returns>
        protected virtual void RecalculatePosition() {
            // This is the absolute path: left and top are not negative, and right and bottom are
            // positive. Size limits only move right and bottom, never left or top. Left 10, right
            // 10 with minimum width 1 gives right 11.
            if (_left >= 0 && _top >= 0 && _right > 0 && _bottom > 0) {
                _position = Rectangle.FromLTRB(_left, _top, 
                    (_right - _left < _minSize.Width ? _left + _minSize.Width : 
                        (_right - _left > _maxSize.Width ? _left + _maxSize.Width : _right)),
                    (_bottom - _top < _minSize.Height ? _top + _minSize.Height : 
                        (_bottom - _top > _maxSize.Height ? _top + _maxSize.Height : _bottom)));
                return;
            }

            // A negative left or top, or a right or bottom of zero or less, is measured from the
            // container's size, which cannot be resolved without a container. Address is in the
            // message to identify the element.
            if (_container == null) {
                throw new OperationCanceledException(Address +
                    " position is relative, but does not have a container");
            }

            // Calculates coordinates relative to container.
            int left = (_left < 0 ? _container.Position.Width : 0) + _left;
            int top = (_top < 0 ? _container.Position.Height : 0) + _top;

            // With a container 200 wide, Left -50 and Right 0 resolve to 150 and 200, giving width
            // 50. Right -10 would resolve to 190.
            int right = (_right <= 0 ? _container.Position.Width : 0) + _right;
            int bottom = (_bottom <= 0 ? _container.Position.Height : 0) + _bottom;

            // These are computed before the clamps. Because minimum <= maximum, at most one clamp
            // per axis takes effect.
            int width = right - left;
            int height = bottom - top;

            // Enforces the size limits
            if (width < _minSize.Width) { right = left + _minSize.Width; }
            if (width > _maxSize.Width) { right = left + _maxSize.Width; }

            if (height < _minSize.Height) { bottom = top + _minSize.Height; }
            if (height > _maxSize.Height) { bottom = top + _maxSize.Height; }

            // An unchanged result is not reassigned. This method never marks the element invalid
            // itself.
            if (left == _position.Left && right == _position.Right
                && top == _position.Top && bottom == _position.Bottom) {
                return;
            }
            _position = Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Gets or sets the element's visible state.
        /// </summary>
        public virtual bool Visible {
            get { return _visible; }
            set {
                // Invalid is set before VisibleChanged fires, so handlers see the element already
                // marked invalid.
                if (_visible == value) {
                    return;
                }
                _visible = value;
                Invalid = true;

                if(VisibleChanged != null) {
                    VisibleChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets the element's onscreen state.  This calculates if the element is visible and if
        /// all of it's parents are visible to return true.
        /// </summary>
        public virtual bool OnScreen {
            get {
                // A hidden ancestor hides every descendant, whatever each descendant's own Visible
                // says.
                if (!_visible) { return false; }
                return _container == null || _container.OnScreen;
            }
        }

        /// <summary>
        /// Gets or sets whether the element needs to be redrawn.  Marking an element as
        /// invalid also invalidates its parent containers.
        /// </summary>
        internal bool Invalid {
            get { return _invalid; }
            set {
                // This setter only works one way. Assigning false does nothing, and only Draw()
                // clears the flag. Repeat sets return early, so the propagation and Invalidated
                // fire once per invalid period.
                if (!value || _invalid) {
                    return;
                }
                _invalid = true;
                // Propagating upward makes the root redraw when any descendant changes.
                if (_container != null && !_container.Invalid) {
                    _container.Invalid = true;
                }
                if (Invalidated != null) {
                    Invalidated(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent container of this element.  The container
        /// will be the element which this element's client location and Z order are
        /// based upon.
        /// </summary>
        public virtual Container Parent {
            get { return _container; }
            set {
                // This only stores the reference and does not put the element in the container's
                // child lists. Container.Add does that.
                if (_container == value) {
                    return;
                }
                _container = value;
            }
        }

        /// <summary>
        /// Called when the Container wishes to draw the control onto the Hud surface
        /// </summary>
        /// <param name="hud"></param>
        /// <param name="toDrawIn"></param>
        /// <param name="origin"></param>
        internal abstract void Draw(Hud hud, Rectangle toDrawIn, Point origin);
        /// <summary>
        /// Recalculates the position of the element and marks it as valid.
        /// </summary>
        internal virtual void Draw() {
            // Position must be recalculated before the element is measured or drawn, so that
            // relative edges follow the current container size.
            RecalculatePosition();
            _invalid = false;
        }

        /// <summary>
        /// Occurs when a Hud mouse event occurs on this element
        /// </summary>
        public event EventHandler<HudMouseEventArgs> HudMouseEvent;

        /// <summary>
        /// Occurs when a Hud mouse drag event occurs on this element
        /// </summary>
        public event EventHandler<HudMouseDragEventArgs> HudDrag;
        /// <summary>
        /// Occurs when a Hud mouse drag event occurs on this element
        /// </summary>
        public event EventHandler<HudMouseDragEventArgs> HudDragEnd;

        /// <summary>
        /// Occurs when a Hud key event occurs on this element
        /// </summary>
        public event EventHandler<HudKeyEventArgs> HudKeyEvent;
        /// <summary>
        /// Called when a WindowMessage mouse event is fired on this control
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="e"></param>
        internal virtual void OnMouseEvent(int x, int y, WindowMessageEventArgs e) {
            if (HudMouseEvent != null) {
                HudMouseEvent(this, new HudMouseEventArgs(x,y,e));
            }
        }
        /// <summary>
        /// Called when a WindowMessage key event is fired on this control
        /// </summary>
        /// <param name="e"></param>
        internal virtual void OnKeyEvent(WindowMessageEventArgs e) {
            if (HudKeyEvent != null) {
                HudKeyEvent(this, new HudKeyEventArgs(e));
            }
        }

        /// <summary>
        /// Called when a HudMouseDragEvent occurs on this control
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="xd"></param>
        /// <param name="yd"></param>
        internal virtual void OnDrag(int x, int y, int xd, int yd) {
            if (HudDrag != null) {
                HudDrag(this, new HudMouseDragEventArgs(x, y, xd, yd));
            }
        }
        /// <summary>
        /// Called when a HudMouseDragEnd event occurs on this control
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="xd"></param>
        /// <param name="yd"></param>
        internal virtual void OnDragEnd(int x, int y, int xd, int yd) {
            if (HudDragEnd != null) {
                HudDragEnd(this, new HudMouseDragEventArgs(x, y, xd, yd));
            }
        }
       
        /// <summary>
        /// Called when the mouse leaves this Hud
        /// </summary>
        internal void OnLeave() {
            // Leave and Enter events carry no coordinates, only the event type.
            if (HudMouseEvent != null) {
                HudMouseEvent(this, new HudMouseEventArgs(HudMouseEventType.Leave));
            }
        }

        /// <summary>
        /// Called when the mouse enters this container
        /// </summary>
        internal void OnEnter() {
            if (HudMouseEvent != null) {
                HudMouseEvent(this, new HudMouseEventArgs(HudMouseEventType.Enter));
            }
        }

        /// <summary>
        /// Called when this element has gained focus on the Hud
        /// Can be used to determine focus and change border / blur color.
        /// </summary>
        public event EventHandler GainedFocus;

        /// <summary>
        /// When focus is removed from the hud, this happens with this event
        /// </summary>
        public event EventHandler LostFocus;

        /// <summary>
        /// Should be called from protected Element class members that wish to start a drag
        /// on their parent container.
        /// </summary>
        protected internal void StartDrag() {
            // The drag request bubbles up the parent chain while carrying the original element. An
            // element without a parent ends the chain silently unless a subclass overrides this.
            StartDrag(this);
        }
        /// <summary>
        /// Might be called from protected Element class members that wish to start a drag
        /// on their parent container.
        /// </summary>
        protected internal virtual void StartDrag(Element dragging) {
            if (Parent != null) {
                Parent.StartDrag(dragging);
            }
        }

        /// <summary>
        /// Sets focus on this element.
        /// </summary>
        public virtual void Focus() {
            // A parent is required. The focus request is forwarded up through
            // Container.SetFocussed before GainedFocus is raised here.
            Parent.SetFocussed(this);
            if (GainedFocus != null) { GainedFocus(this, EventArgs.Empty); }
        }
        /// <summary>
        /// removed focus from this element.
        /// </summary>
        internal virtual void Unfocus() {
            if (LostFocus != null) { LostFocus(this, EventArgs.Empty); }
        }
    }
}
