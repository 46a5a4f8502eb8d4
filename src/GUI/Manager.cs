/*
 * Acts as the root HUD container, dividing added windows between itself and a child container
 * placed over the 3D region. Drawing is deferred: any invalidation starts a ticker whose timeout
 * stops it and runs one Draw pass over invalid windows. Between login completion and logoff it
 * listens to graphics resets, 3D region changes and raw window messages. Mouse messages drive
 * enter and leave notices, mouse dispatch and dragging, and key messages go to the single focused
 * element.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus.GUI
{
    public class Manager : Container
    {
        /// <summary>
        /// Win32 message codes; the mouse and key values equal the matching members of
        /// HudMouseEventType and HudKeyEventType.
        /// </summary>
        const short WM_KEYDOWN = 0x0100;
        const short WM_KEYUP = 0x0101;
        const short WM_CHAR = 0x0102;
        const short WM_MOUSEMOVE = 0x0200;
        const short WM_LBUTTONDOWN = 0x0201;
        const short WM_LBUTTONUP = 0x0202;
        const short WM_RBUTTONDOWN = 0x0204;
        const short WM_RBUTTONUP = 0x0205;
        const short WM_MBUTTONDOWN = 0x0207;
        const short WM_MBUTTONUP = 0x0208;

        /// <summary>
        /// Pointer position saved by StartDrag; drag callbacks get offsets measured from it.
        /// </summary>
        int _draggedFromX = 0;
        int _draggedFromY = 0;
        int _lastX = 0;
        int _lastY = 0;
        /// <summary>
        /// Elements under the pointer at the previous mouse message, compared with the new set to
        /// raise OnLeave and OnEnter.
        /// </summary>
        List<Element> _pointingAt;
        Element _dragging = null;
        Element _focussed = null;
        /// <summary>
        /// One-shot draw trigger: it is started on invalidation and stopped in its own timeout
        /// before drawing.
        /// </summary>
        Decal.Interop.Input.TimerClass _tmrTicker = new Decal.Interop.Input.TimerClass();
        Container _3d = new Container();
        /// <summary>
        /// Filled by ControlAdded and ControlRemoved from both this container and _3d, so it holds
        /// windows from both.
        /// </summary>
        List<Base> _windows;
        PluginCore _core;
        /// <summary>
        /// Windows brought to front whose HUDs must be destroyed and recreated on the next Draw.
        /// </summary>
        List<Base> _movedToFront;

        internal Manager(PluginCore core)
            : base("manager", 0, 0, 0, 0)
        {
            _core = core;
            _windows = new List<Base>();
            _movedToFront = new List<Base>();
            _pointingAt = new List<Element>();
            // _3d is the first child, so windows in the 3D region get mouse events in its
            // coordinates.
            base.Add<Container>(_3d);
            // These handlers are attached after _3d is added, so _3d itself never reaches the cast
            // to Base in HudManager_ControlAdded.
            ControlAdded += HudManager_ControlAdded;
            ControlRemoved += HudManager_ControlRemoved;
            _3d.ControlAdded += HudManager_ControlAdded;
            _3d.ControlRemoved += HudManager_ControlRemoved;
            Invalidated += HudManager_Invalidated;
            _tmrTicker.Timeout += tmrTicker_Timeout;
            // All game-facing subscriptions are deferred to LoginComplete and removed at Logoff.
            CoreManager.Current.CharacterFilter.LoginComplete += CharacterFilter_LoginComplete;
            CoreManager.Current.CharacterFilter.Logoff += CharacterFilter_Logoff;
        }

        void HudManager_ControlRemoved(object sender, HudControlEventArgs e)
        {
            _windows.Remove((Base)e.Control);
        }

        void HudManager_ControlAdded(object sender, HudControlEventArgs e)
        {
            _windows.Add((Base)e.Control);
        }

        void CharacterFilter_Logoff(object sender, LogoffEventArgs e)
        {
            // Destroys every window's HUD and then detaches the handlers that LoginComplete
            // attached.
            foreach (Base b in _windows)
            {
                b.DestroyHud();
            }

            _core.GraphicsReset -= new EventHandler(Instance_GraphicsReset);
            CoreManager.Current.RegionChange3D -=new EventHandler<RegionChange3DEventArgs>(Current_RegionChange3D);
            CoreManager.Current.WindowMessage -= new EventHandler<WindowMessageEventArgs>(OnWindowMessage);
        }

        void CharacterFilter_LoginComplete(object sender, EventArgs e)
        {
            // Positions both containers from the core's current window and region, invalidates
            // everything, then starts the ticker so the first full draw happens.
            _core.GraphicsReset += new EventHandler(Instance_GraphicsReset);
            CoreManager.Current.RegionChange3D +=new EventHandler<RegionChange3DEventArgs>(Current_RegionChange3D);
            CoreManager.Current.WindowMessage += new EventHandler<WindowMessageEventArgs>(OnWindowMessage);
            Position = _core.DecalWindow;
            _3d.Position = _core.Region3D;
            Invalid = true;
            _3d.Invalid = true;
            foreach (Base b in _windows)
            {
                b.Invalid = true;
            }
            _tmrTicker.Start(1);
        }

        void HudManager_Invalidated(object sender, EventArgs e)
        {
            // Drawing is never done inline on invalidation; it waits for the ticker's timeout.
            _tmrTicker.Start(1);
        }

        void tmrTicker_Timeout(Decal.Interop.Input.Timer Source)
        {
            _tmrTicker.Stop();
            Draw();
        }

        /// <summary>
        /// Draws this container, then the 3D container, then each invalid window. A window that was
        /// moved to front has its HUD recreated before drawing and is then dropped from the list. A
        /// window that is not invalid keeps waiting.
        /// </summary>
        internal override void Draw()
        {
            base.Draw();
            _3d.Draw();
            //Used to re-focus certain HUDCOntrols
            foreach (Base b in _windows)
            {
                if (b.Invalid)
                {
                    if (_movedToFront.Contains(b))
                    {
                        b.DestroyHud();
                        b.CreateHud();
                        _movedToFront.Remove(b);
                    }

                    b.Draw();
                }
            }
        }
        
        void Current_RegionChange3D(object sender, RegionChange3DEventArgs e)
        {
            // Moves the 3D container onto the new region and invalidates its children so they
            // redraw there.
            _3d.Position = _core.Region3D;
            foreach (Element child in _3d.Controls)
                child.Invalid = true;

        }

        /// <summary>
        /// Rejects anything that is not a Base with ArgumentException, gives it the core, then
        /// sends it to _3d or this container according to In3dWindow.
        /// </summary>
        public override T Add<T>(T toAdd)
        {
            Base b = toAdd as Base;
            if (b == null)
                throw new ArgumentException("Can only add HudBase objects to HudManager");
            b.Core = _core;
            if (b.In3dWindow)
                return _3d.Add<T>(toAdd);
            else
                return base.Add<T>(toAdd);
        }

        /// <summary>
        /// Records the window so the next Draw recreates its HUD.
        /// </summary>
        public override void MoveToFront(Element toMove)
        {
            base.MoveToFront(toMove);
            _movedToFront.Add(toMove as Base);
        }

        /// <summary>
        /// Resizes to the Decal window's new right and bottom edges, then rebuilds every window's
        /// HUD.
        /// </summary>
        void Instance_GraphicsReset(object sender, EventArgs e)
        {
            Right = _core.DecalWindow.Right;
            Bottom = _core.DecalWindow.Bottom;
            foreach (Base b in _windows)
            {
                b.DestroyHud();
                b.CreateHud();
            }
        }

        /// <summary>
        /// Uses the last mouse position seen by OnWindowMessage as the drag origin.
        /// </summary>
        internal protected override void StartDrag(Element dragging)
        {
            _dragging = dragging;
            _draggedFromX = _lastX;
            _draggedFromY = _lastY;
        }

        /// <summary>
        /// Unhooks and unfocuses the previous element before taking the new one. Null clears focus.
        /// When the focused element raises LostFocus, this same method clears it.
        /// </summary>
        internal override void SetFocussed(Element toFocus)
        {
            if (_focussed != null)
            {
                _focussed.LostFocus -= _focussed_LostFocus;
                _focussed.Unfocus();
            }
            _focussed = toFocus;
            if (_focussed != null)
            {
                _focussed.LostFocus += _focussed_LostFocus;
            }
        }

        void _focussed_LostFocus(object sender, EventArgs e)
        {
            SetFocussed(null);
        }

        void OnWindowMessage(object sender, WindowMessageEventArgs e)
        {
            // Messages already eaten by another handler are ignored.
            if (e.Eat)
                return;

            #region Mouse Events
            switch (e.Msg)
            {
                case WM_MOUSEMOVE:
                case WM_LBUTTONDOWN:
                case WM_LBUTTONUP:
                case WM_RBUTTONDOWN:
                case WM_RBUTTONUP:
                case WM_MBUTTONDOWN:
                case WM_MBUTTONUP:
                    //Collect the event data
                    int x = e.LParam % 65536;
                    // x is the low 16 bits and y the high bits of LParam; for example 13107300
                    // (0x00C80064) gives x = 100 and y = 200.
                    int y = e.LParam >> 16;
                    _lastX = x;
                    _lastY = y;

                    //Process the event as needed
                    // Elements the pointer has left get OnLeave, those it has entered OnEnter.
                    List<Element> pointingAt = new List<Element>();
                    // The search starts at this container with window coordinates and fills the
                    // new set.
                    FindPointingAt(this, x, y, pointingAt);
                    foreach (Element element in _pointingAt)
                        if (!pointingAt.Contains(element))
                            element.OnLeave();
                    foreach (Element element in pointingAt)
                        if (!_pointingAt.Contains(element))
                            element.OnEnter();
                    _pointingAt = pointingAt;

                    // Mouse dispatch runs before drag handling, so a drag started during this
                    // message already gets OnDrag for it.
                    OnMouseEvent(x, y, e);

                    if (_dragging != null)
                    {
                        // Offsets are totals since the drag started, not since the last message;
                        // starting at (50,60) and now at (70,65) gives 20 and 5.
                        _dragging.OnDrag(x, y, x - _draggedFromX, y - _draggedFromY);
                        // Releasing any of the three buttons ends the drag.
                        if (e.Msg == WM_LBUTTONUP || e.Msg == WM_RBUTTONUP || e.Msg == WM_MBUTTONUP)
                        {
                            _dragging.OnDragEnd(x, y, x - _draggedFromX, y - _draggedFromY);
                            _dragging = null;
                        }
                    }
                    break;
                case WM_KEYDOWN:
                case WM_KEYUP:
                case WM_CHAR:
                    // Keys go to the focused element, whose handlers decide whether to eat them.
                    if (_focussed != null)
                        _focussed.OnKeyEvent(e);
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Collects every visible element under the point, given in the container's client space,
        /// the same way OnMouseEvent passes the point down.
        /// </summary>
        void FindPointingAt(Container container, int x, int y, List<Element> found)
        {
            // Checks each visible child against the point shifted by the container's Origin.
            // Parents are added before their descendants. For a container child, recursion uses
            // the point converted to that child's space by subtracting its Position.
            foreach (Element child in container.Controls)
            {
                if (!child.Visible || !child.Position.Contains(x + container.Origin.X, y + container.Origin.Y))
                    continue;
                found.Add(child);
                if (child is Container)
                    FindPointingAt((Container)child, x + container.Origin.X - child.Position.X,
                        y + container.Origin.Y - child.Position.Y, found);
            }
        }
    }
}
