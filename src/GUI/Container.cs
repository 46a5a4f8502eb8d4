using System;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus.GUI {
    /// <summary>
    /// This class is used to contain other Element derived controls.
    /// When the Element derived control <see cref="visible"/> member is true, it
    /// will also draw it's child controls if they are visible.  The Container
    /// will always draw centered on the element, and all elements will be clipped
    /// to fit inside the dimensions of the container
    /// </summary>
    public class Container : Element {
        /// <summary>
        /// _controls holds the draw order, with the last entry drawn on top. _controlsByName
        /// enforces unique names. Add and Remove update both together.
        /// </summary>
        List<Element> _controls = new List<Element>();
        Dictionary<string, Element> _controlsByName = new Dictionary<string, Element>();
        /// <summary>
        /// _origin is a scroll offset. It is subtracted when placing children for drawing and added
        /// to incoming mouse coordinates.
        /// </summary>
        Point _origin = new Point(0, 0);

        Color _bgColor = Color.Transparent;

        Rectangle _clientArea = Rectangle.Empty;
        bool _fullyVisible = false;

        public Container(string name, int left, int top, int right, int bottom)
            : base(name, left, top, right, bottom) { }

        public Container()
            : this("", 0, 0, 0, 0) { }

        /// <summary>
        /// Occurs when a new element gets added to the container
        /// </summary>
        public event EventHandler<HudControlEventArgs> ControlAdded;
        /// <summary>
        /// Occurs when a existing element gets removed from the container
        /// </summary>
        public event EventHandler<HudControlEventArgs> ControlRemoved;

        /// <summary>
        /// Gets a read only list of all attached controls.
        /// </summary>
        protected internal ReadOnlyCollection<Element> Controls {
            // A new read-only wrapper is made on each call. It views the live list, so later Add
            // and Remove calls show through it.
            get { return new ReadOnlyCollection<Element>(_controls); }
        }

        /// <summary>
        /// Checks if this instance already contains a child Element with <see cref="name"/> for it's key.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Contains(string name) {
            return _controlsByName.ContainsKey(name);
        }
        /// <summary>
        /// Checks if this instance already contains child Element <see cref="element"/>.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool Contains(Element element) {
            // This matches by reference, so a different element with the same name returns false.
            if (!_controlsByName.ContainsKey(element.Name)) { return false; }
            return System.Object.ReferenceEquals(_controlsByName[element.Name], element);
        }

        /// <summary>
        /// Sets the focus in the container
        /// </summary>
        /// <param name="toFocus"></param>
        internal virtual void SetFocussed(Element toFocus) {
            // The request is forwarded upward unchanged, so every level needs a Parent until a
            // class that overrides this.
            Parent.SetFocussed(toFocus);
        }

        /// <summary>
        /// Gets an element by it's name.  Will throw a KeyNotFoundException if this element
        /// does not exist.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Element GetControlByName(string name) {
            return _controlsByName[name];
        }

        /// <summary>
        /// Gets / sets the hud parent.  Setting the parent will result in the parenting of
        /// all child controls.  Use with caution when using containers.
        /// </summary>
        public override Container Parent {
            get { return base.Parent; }
            set {
                // Each child is re-pointed at this container. Element.Parent returns early when
                // the value is unchanged, so existing children normally see no change.
                base.Parent = value;
                foreach (Element child in _controls) {
                    child.Parent = this;
                }
            }
        }

        /// <summary>
        /// Gets / sets the color of this containers background.  If the background color is
        /// not transparent, the space occupied by the container will also be filled with the
        /// specified color.
        /// </summary>
        public Color BackgroundColor {
            get { return _bgColor; }
            set {
                if (_bgColor.Equals(this)) {
                    return;
                }
                _bgColor = value;
            }
        }

        /// <summary>
        /// Draws all visible children of this element, and recalculates the
        /// area taken up by the entire control.  When called, the position is
        /// recalculated in respect to the visibility of this and all parent
        /// containers.
        /// </summary>
        internal override void Draw(Hud hud, Rectangle toDrawIn, Point origin) {
            // Invalidated
            if (Invalid) { base.Draw(); }

            // Sets the background color
            if (!_bgColor.Equals(Color.Transparent)) {
                // The fill happens between ending and restarting the render pass, and covers the
                // whole area given to this container.
                hud.EndRender();
                hud.Fill(toDrawIn, _bgColor);
                hud.BeginRender();
            }

            // Enumerates through the children attached to this container
            Rectangle bounds;
            // This copy of toDrawIn is the clip area for the children.
            Rectangle drawRectangle = new Rectangle(
                toDrawIn.Location, new Size(toDrawIn.Width, toDrawIn.Height)
            );
            foreach (Element control in _controls) {
                if (control.Visible) {
                    // The child's position is refreshed before its bounds are computed from it.
                    control.Draw(); 
                    bounds = new Rectangle(
                        control.Position.Left + (drawRectangle.Left - _origin.X), 
                        control.Position.Top + (drawRectangle.Top - _origin.Y),
                        control.Position.Width, control.Position.Height
                    );
                    // Clipping is all-or-nothing. In an area 100 wide, a child at left 90 with
                    // width 20 is not drawn at all.
                    if(drawRectangle.Contains(bounds)) {
                        control.Draw(hud, bounds,
                            new Point(origin.X + (control.Position.Left - Position.Left) + _origin.X,
                                      origin.Y + (control.Position.Top - Position.Top) + _origin.Y));
                    }
                }
            }

            // Reenumerates through the children attached to this
            // container to get the drawing area
            int left = 0;
            // Left and top start at 0, so the client area always includes the origin. Right and
            // bottom start at Int32.MinValue so that any visible child replaces them. With no
            // visible children the area comes out as (0, 0, Width, Height).
            int top = 0;
            int right = Int32.MinValue;
            int bottom = Int32.MinValue;
            Rectangle realPosition;
            foreach (Element control in _controls) {
                if (control.Visible) {
                    realPosition = control.Position;
                    if (realPosition.Left < left) { left = realPosition.Left; }
                    if (realPosition.Right > right) { right = realPosition.Right; }

                    if (realPosition.Top < top) { top = realPosition.Top; }
                    if (realPosition.Bottom > bottom) { bottom = realPosition.Bottom; }
                }
            }

            // If the children span less than the container, the container's own size is used.
            // Children spanning 0..50 in a container 100 wide give a width of 100, while children
            // spanning 0..150 give 150.
            _clientArea = new Rectangle(left, top, (right - left < Position.Width
                ? Position.Width - left : right - left),
                (bottom - top < Position.Height ? Position.Height - top : bottom - top));

            // Sets full visibility if no clipping occurs
            if ((_clientArea.Bottom - _clientArea.Top <= Position.Height) != _fullyVisible) {
                _fullyVisible = _clientArea.Bottom - _clientArea.Top <= Position.Height;
            }
        }
        /// <summary>
        /// Adds a new object to the container.
        /// </summary>
        /// <param name="toAdd"></param>
        /// <returns></returns>
        public virtual T Add<T>(T toAdd) where T : Element {
            // Adding the same instance again is a no-op that returns it. A different element with
            // a name already in use throws ArgumentException.
            if(_controls.Contains(toAdd)) {
                return toAdd;
            } else if(_controlsByName.ContainsKey(toAdd.Name)) {
                throw new ArgumentException("A control with the name '" + 
                    toAdd.Name + "' already exists in the container '" + 
                    Address + "'");
            }
            _controlsByName.Add(toAdd.Name, toAdd);
            _controls.Add(toAdd);

            // Parent is set before ControlAdded fires, so handlers already see the child's full
            // Address. The Invalid flag set afterwards asks this container and its ancestors to
            // redraw.
            toAdd.Parent = this;
            if (ControlAdded != null) {
                ControlAdded(this, new HudControlEventArgs(toAdd));
            }

            Invalid = true;
            return toAdd;
        }
        /// <summary>
        /// Removes an object from the children of the container.
        /// </summary>
        /// <param name="toRemove"></param>
        public virtual void Remove(Element toRemove) {
            // Elements that are not children are ignored. A removed element keeps its Parent
            // reference.
            if (!_controlsByName.ContainsValue(toRemove)) {
                return;
            }
            _controls.Remove(toRemove);
            _controlsByName.Remove(toRemove.Name);

            if (ControlRemoved != null) {
                ControlRemoved(this, new HudControlEventArgs(toRemove));
            }

            Invalid = true;
        }

        /// <summary>
        /// Moves this control as the first to be drawn in this container
        /// </summary>
        /// <param name="toMove"></param>
        public virtual void MoveToFront(Element toMove) {
            // The element moves to the end of the list. It is then drawn last, over its siblings,
            // and gets the first chance at mouse events. No redraw is requested.
            if (!_controlsByName.ContainsValue(toMove)) {
                return;
            }
            _controls.Remove(toMove);
            _controls.Add(toMove);
        }

        /// <summary>
        /// Gets or sets the client area offset for this container.  Negative numbers shift
        /// the Element down or to the left.  Clipping does not apply, so objects which fall
        /// outside of the range of the container will still be visible when the element is
        /// being offset.
        /// </summary>
        public Point Origin {
            get { return _origin; }
            set {
                if (_origin == value) {
                    return;
                }
                _origin = value;
                Invalid = true;
            }
        }

        /// <summary>
        /// Gets the client area of the container.  If this rectangle is larger
        /// than the position of the container, clipping will occur.
        /// </summary>
        public Rectangle ClientArea {
            get { return _clientArea; }
        }

        /// <summary>
        /// Checks if the container is fully visible, ie, the contents
        /// of the container are no larger than the container itself.
        /// </summary>
        public bool FullyVisible {
            get { return _fullyVisible; }
        }

        /// <summary>
        /// Called when a mouse event occurs on this container, and passes it
        /// to it's children if they contain the current mouse coords
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="e"></param>
        internal override void OnMouseEvent(int x, int y, WindowMessageEventArgs e) {
            // Works like this for z ordering - 
            // we want to allow the first added object to the hud
            // to have the highest z order.
            for (int i = _controls.Count - 1; i >= 0; i--) {
                // Iterating from the end gives the child drawn last, which is the one on top, the
                // first chance at the event.
                if (_controls[i].Visible) {
                    Rectangle loc = _controls[i].Position;
                    // x and y are in this container's client space. Adding Origin converts them to
                    // the children's Position space, and subtracting the child's X and Y makes
                    // them local to the child. With x 30, Origin.X 10 and a child at X 20, the
                    // child receives 20.
                    if (loc.Contains(x + _origin.X, y + _origin.Y)) {
                        _controls[i].OnMouseEvent(x + _origin.X - _controls[i].Position.X,
                                                  y + _origin.Y - _controls[i].Position.Y, e);
                        // A child that sets Eat stops the siblings beneath it and this container's
                        // own HudMouseEvent.
                        if (e.Eat) {
                            break;
                        }
                    }
                }
            }
            if (!e.Eat) {
                base.OnMouseEvent(x, y, e);
            }
        }

        /// <summary>
        /// Makes sure the control stays within it's client area on resizes
        /// </summary>
        protected override void RecalculatePosition() {
            // After the base method computes Position, only the vertical Origin is clamped, to the
            // range from ClientArea.Top to ClientArea.Bottom minus the height. A client area
            // spanning 0..300 with a height of 100 allows Origin.Y from 0 to 200. Changing Origin
            // marks the container invalid.
            base.RecalculatePosition();


            int maximumY = _clientArea.Bottom - Position.Height;
            int minimumY = _clientArea.Top;

            // Intentional, the container was resized and is now larger
            // than the client area max size.
            if (maximumY < minimumY) {
                return;
            }

            Point loc = Origin;
            if (loc.Y > maximumY) {
                Origin = new Point(Origin.X, maximumY);
            }
            if (loc.Y < minimumY) {
                Origin = new Point(Origin.X, minimumY);
            }
        }
    }

    /// <summary>
    /// This is the base class for all containers, providing most of the 
    /// functionality required to draw it's child controls.
    /// </summary>
    public class Base : Container {
        private Hud hud;
        private PluginCore _core;

        /// <summary>
        /// Creates a new instance of the base class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        /// <param name="in3dWindow"></param>
        public Base(string name, int left, int top, int right, int bottom, bool in3dWindow)
            : base(name, left, top, right, bottom) {
            // The container starts hidden, so no Hud exists until it is first shown.
            this.in3dWindow = in3dWindow;
            Visible = false;

            VisibleChanged += new EventHandler(Base_VisibleChanged);
        }

        /// <summary>
        /// Gets or sets the PluginCore associated with this container
        /// </summary>
        internal PluginCore Core {
            get { return _core; }
            set { _core = value; }
        }

        void Base_VisibleChanged(object sender, EventArgs e) {
            if (Visible) {
                if (!Invalid) // No point in rebuilding the primary if we aren't changing size.
                {
                    // Removing and then re-adding the container moves it to the end of the
                    // parent's list, which puts it on top.
                    if (Parent != null) {
                        Parent.Remove(this);
                        Parent.Add(this);
                    }
                    CreateHud();
                }
            } else {
                DestroyHud();
            }
        }

        private bool in3dWindow = false;

        /// <summary>
        /// This specifies that this Hud instance lies in the global 3d window rather than
        /// the game coordinate space, which means it is not subject to the scaling done by
        /// the csetup / game. This allows your Hud controls to be rendered with the same
        /// resolution regardless of the game resolution.
        /// </summary>
        public bool In3dWindow {
            get { return in3dWindow; }
        }

        /// <summary>
        /// Destroys the object's top level parent
        /// </summary>
        public void Destroy() {
            if (Parent != null) { Parent.Remove(this); }
        }

        /// <summary>
        /// Calls draw directly on elements to be drawn to the Hud
        /// </summary>
        internal override void Draw() {
            // base.Draw recalculates the position and clears Invalid even while the container is
            // hidden.
            base.Draw();
            if (!Visible) {
                return;
            }

            // Hud is null?
            if (hud == null) {
                CreateHud();
            }

            else if (!hud.Region.Equals(ScreenPosition)) {
                // Only move the Hud when the size is unchanged.
                if (hud.Region.Width == Position.Width && hud.Region.Height == Position.Height) {
                    // If only the location changed, the existing Hud is moved. A change of size
                    // needs a new Hud.
                    hud.Region = ScreenPosition;
                }

                // Destroys and creates new Hud when resized.
                else {
                    DestroyHud();
                    CreateHud();
                }
            }
            // CreateHud can leave hud null, either when there is no core or when creation fails,
            // and drawing then stops here.
            if (hud == null) { return; }

            // Clear the Hud surface
            hud.Clear();

            // Tell DecalHud we are going to update stuff
            hud.BeginRender();

            try {
                hud.Enabled = true;

                // Draw custom stuff
                if (Paint != null) {
                    // Paint handlers draw into a bitmap the size of the Hud, which is copied onto
                    // the Hud before the children are drawn. Children therefore appear over the
                    // custom painting.
                    using (Bitmap bmp = new Bitmap(hud.Region.Width, hud.Region.Height))
                    using (Graphics graph = Graphics.FromImage(bmp)) {
                        Paint(this, new HudPaintEventArgs(graph, new Rectangle(0, 0,
                            hud.Region.Width, hud.Region.Height)));
                        hud.DrawImage(bmp, new Rectangle(0, 0, hud.Region.Width, hud.Region.Height));
                    }
                }

                // Draw Controls
                Draw(hud, new Rectangle(0, 0, hud.Region.Width, hud.Region.Height),
                           new Point(0, 0));
            } catch (Exception e) {
            }
            // Flush the rendered output to screen
            hud.EndRender();

            // Ensure the element is visible?
            hud.Alpha = 255;
        }

        /// <summary>
        /// Occurs when it is time to paint the UI, triggered any time the Hud _INVALIDATED()
        /// </summary>
        public event EventHandler<HudPaintEventArgs> Paint;

        /// <summary>
        /// Called when the core is shut down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCoreShutdown(object sender, EventArgs e) {
            // Hiding the container raises VisibleChanged, which destroys the Hud.
            Visible = false;
        }

        internal void DestroyHud() {
            // Cleanup
            if (_core == null) {
                return;
            }
            if (hud != null) {
                // The order is disable, unregister from the core, dispose, and then clear the
                // field, so the next Draw builds a fresh Hud.
                hud.Enabled = false;
                _core.RemoveHud(hud);
                hud.Dispose();
                hud = null;
            }
        }
        internal void CreateHud() {
            // Create fresh
            try {
                if (_core == null) {
                    return;
                }
                // The Hud is created at ScreenPosition, so the position must be resolvable at this
                // point.
                hud = _core.CreateHud(ScreenPosition);
                hud.Enabled = true;
                hud.Alpha = 255;
            } catch (Exception e) {
            }
        }
    }
}
