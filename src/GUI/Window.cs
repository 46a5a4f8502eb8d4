/*
 * A framed window that the user can drag and resize, built from corner and edge pictures, a title
 * label, a close icon and two containers. The constructor adds every frame piece straight to the
 * window. Once it has finished, Add sends new children into the client pane. A left-button press
 * on the title bar, the right or bottom edge, or the bottom-right corner stores the window's
 * rectangle and a DragType, then starts a drag. Each HudDrag event rebuilds the rectangle from
 * that stored start and keeps it inside the parent. The close icon hides the window, and showing
 * it again brings it to the front.
 */
using System;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using System.Drawing;

namespace ACPlus.GUI
{
    public class Window : Base
    {
        private Label titleBar;
        private Picture closeIcon;

        private Picture topLeft;
        private Picture topRight;
        private Picture topEdge;
        private Picture bottomEdge;
        private Picture leftEdge;
        private Picture rightEdge;
        private Picture midEdge;
        private Picture bottomLeft;
        private Picture bottomRight;

        private Container clientPane;
        private Container titlePane;
  
        /// <summary>
        /// Records which part of the frame began the drag, so Window_HudDrag knows which edges to
        /// move.
        /// </summary>
        enum DragType
        {
            Position,
            BottomRight,
            Bottom,
            Right
        }

        /// <summary>
        /// The window rectangle at mouse-down. Every drag event applies the movement values to this
        /// starting rectangle instead of adding them to the current position.
        /// </summary>
        private Rectangle draggedFrom;
        private DragType dragType;

        public Window(string name, Rectangle location) : base(name, location.Left, location.Top, location.Right, location.Bottom, false)
        {

            // The title pane sits 4 pixels inside the frame and is later given a translucent black
            // background.
            titlePane = Add<Container>(new Container("conTitlePane", 4, 4, -4, -4));
            // The client pane starts below the title bar and separator, at y 25, and sits 5 pixels
            // inside the side and bottom borders.
            clientPane = Add<Container>(new Container("conClientPane", 5, 25, -5, -5));
            
            // Borders
            topLeft = Add<Picture>(new Picture("imgTopLeftCorner", 0, 0, 5, 5, 0x6089));
            topRight = Add<Picture>(new Picture("imgTopRightCorner", -5, 0, 0, 5, 0x6089));
            bottomLeft = Add<Picture>(new Picture("imgBottomLeftCorner", 0, -5, 5, 0, 0x6089));
            bottomRight = Add<Picture>(new Picture("imgBottomRightCorner", -5, -5, 0, 0, 0x6089));

            topEdge = Add<Picture>(new Picture("imgTopBorder", 5, 0, -5, 5, 0x608A, true));
            leftEdge = Add<Picture>(new Picture("imgLeftBorder", 0, 5, 5, -5, 0x608B, true));
            bottomEdge = Add<Picture>(new Picture("imgBottomBorder", 5, -5, -5, 0, 0x608C, true));
            rightEdge = Add<Picture>(new Picture("imgRightBorder", -5, 5, 0, -5, 0x608D, true));
            
            // This separator fills the band from y 20 to 25, between the title bar and the client
            // pane.
            midEdge = Add<Picture>(new Picture("imgTitleBarSeparator", 5, 20, -5, 25, 0x608A, true));

            titleBar = Add<Label>(new Label("lblTitleBar", 5, 5, -5, 25, "Times New Roman", 14, Color.White, "Title", WriteTextFormats.HorizontalCenter));
            closeIcon = Add<Picture>(new Picture("imgClose", -20, 6, -6, 20, 0x610D));

            titlePane.BackgroundColor = Color.FromArgb(0xAF, 0x00, 0x00, 0x00);

            // The bottom-left corner shares the bottom-edge handler, so it only changes the
            // height. The top-right corner shares the right-edge handler, so it only changes the
            // width. No handler moves the left or top edge.
            bottomRight.HudMouseEvent += new EventHandler<HudMouseEventArgs>(resizeBox_HudMouseEvent);
            bottomEdge.HudMouseEvent += new EventHandler<HudMouseEventArgs>(bottomEdge_HudMouseEvent);
            bottomLeft.HudMouseEvent += new EventHandler<HudMouseEventArgs>(bottomEdge_HudMouseEvent);
            rightEdge.HudMouseEvent += new EventHandler<HudMouseEventArgs>(rightEdge_HudMouseEvent);
            topRight.HudMouseEvent += new EventHandler<HudMouseEventArgs>(rightEdge_HudMouseEvent);

            titleBar.HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnTitleBarMouseEvent);

            closeIcon.HudMouseEvent += new EventHandler<HudMouseEventArgs>(OnCloseIconMouseEvent);

            // The window eats every mouse event except Move, so clicks on any part of it stop
            // here.
            this.HudMouseEvent += new EventHandler<HudMouseEventArgs>(Window_HudMouseEvent);
            this.HudDrag += new EventHandler<HudMouseDragEventArgs>(Window_HudDrag);

            MinimumSize = new Size(15, 35);
        }

        void rightEdge_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown) return;
            draggedFrom = base.Position;
            StartDrag();
            dragType = DragType.Right;
            e.Eat = true;
        }

        void bottomEdge_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown) return;
            draggedFrom = base.Position;
            StartDrag();
            dragType = DragType.Bottom;
            e.Eat = true;
        }

        /// <summary>
        /// closeIcon is assigned only after its own Add returns, so every Add made by the
        /// constructor, the close icon included, goes to the window itself.
        /// </summary>
        public override T Add<T>(T toAdd)
        {
            // The frame is added to the window itself while the constructor builds it; later
            // elements go to the client pane.
            if (closeIcon == null)
                return base.Add<T>(toAdd);
            return clientPane.Add<T>(toAdd);
        }

        public override Size MinimumSize
        {
            get { return base.MinimumSize; }
            // Each side is clamped on its own; for example, a request of 10x50 is stored as 15x50.
            set { base.MinimumSize = new Size( (value.Width < 15 ? 15 : value.Width), (value.Height < 35 ? 35 : value.Height) ) ; }
        }

        void resizeBox_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown) return;
            draggedFrom = base.Position;
            StartDrag();
            dragType = DragType.BottomRight;
            e.Eat = true;
        }

        void Window_HudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.Move)
                e.Eat = true;
        }
            
        /// <summary>
        /// Example: draggedFrom has left 100, top 100, right 500, bottom 500, and dragType is
        /// BottomRight. A movement of (20, -10) gives LTRB (100, 100, 520, 490). A Position drag
        /// with the same movement would instead shift the whole rectangle to (120, 90) without
        /// changing its size.
        /// </summary>
        void Window_HudDrag(object sender, HudMouseDragEventArgs e)
        {
            Rectangle pos = draggedFrom;
            switch (dragType)
            {
                case DragType.Position: pos.Offset(e.XMoved, e.YMoved);
                    break;
                case DragType.BottomRight: pos = Rectangle.FromLTRB(draggedFrom.Left, draggedFrom.Top, draggedFrom.Right + e.XMoved, draggedFrom.Bottom + e.YMoved); 
                    break;
                case DragType.Bottom: pos = Rectangle.FromLTRB(draggedFrom.Left, draggedFrom.Top, draggedFrom.Right, draggedFrom.Bottom + e.YMoved);
                    break;
                case DragType.Right: pos = Rectangle.FromLTRB(draggedFrom.Left, draggedFrom.Top, draggedFrom.Right + e.XMoved, draggedFrom.Bottom);
                    break;
            }
            // Only the parent's Width and Height are compared, so pos is treated as relative to
            // the parent's origin.
            Rectangle parentPos = Parent.Position;
            // Do boundry checking for snap to edge

            if (pos.Left < 0)
                pos.Location = new Point(0, pos.Top);
            if (pos.Top < 0)
                pos.Location = new Point(pos.Left, 0);
            // An overflow on the right or bottom shifts the window back and keeps its size. For
            // example, with a parent 800 wide, a window at left 700 and 150 wide is moved to left
            // 650.
            if (pos.Right > parentPos.Width)
                pos.Location = new Point(parentPos.Width - pos.Width, pos.Top);
            if (pos.Bottom > parentPos.Height)
                pos.Location = new Point(pos.Left, parentPos.Height - pos.Height);
            Position = pos;
        }

        /// <summary>
        /// Pressing the title bar raises the window above its siblings, marks it for redraw and
        /// starts a whole-window move.
        /// </summary>
        void OnTitleBarMouseEvent(object sender, HudMouseEventArgs e)
        {
            switch (e.Type)
            {
                case HudMouseEventType.LeftButtonDown:
                    draggedFrom = base.Position;
                    Parent.MoveToFront(this);
                    Invalid = true;
                    StartDrag();
                    dragType = DragType.Position;
                    e.Eat = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The pressed image is shown while the button is held. Release hides the window; leaving
        /// the icon only restores the normal image.
        /// </summary>
        void OnCloseIconMouseEvent(object sender, HudMouseEventArgs e)
        {
            switch (e.Type)
            {
                case HudMouseEventType.Leave:
                    closeIcon.Image = 0x610D;
                    break;
                case HudMouseEventType.LeftButtonDown:
                    closeIcon.Image = 0x610E;
                        e.Eat = true;
                    break;
                case HudMouseEventType.LeftButtonUp:
                    closeIcon.Image = 0x610D;
                    Visible = false;
                    e.Eat = true;
                    break;
                default:
                    break;
            }
        }

        public string Title
        {
            get { return titleBar.Text; }
            set 
            {
                // An unchanged title is not written back to the label.
                if (titleBar.Text.Equals(value))
                    return;
                titleBar.Text = value;
            }
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                // Hiding leaves the z-order alone, while showing moves the window to the front of
                // its parent.
                base.Visible = value;
                if (value)
                    Parent.MoveToFront(this);
            }
        }


    }
}
