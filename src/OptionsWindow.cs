/*
 * An options window with a page list 144 pixels wide on the left and a content area on the right.
 * Each added pane gets a yellow label, and clicking a label selects that page. SelectPage hides
 * the old page and saves the window size for it, then shows the new page, restores any size saved
 * for it and sets the minimum size. AddGeneralOpt stacks elements down the General page.
 */
using System;
using System.Collections.Generic;
using ACPlus.GUI;
using System.Drawing;

namespace ACPlus
{
    internal sealed class OptionsWindow : Window
    {
        Dictionary<string, OptionsPane> _pages = new Dictionary<string, OptionsPane>();
        Dictionary<string, Label> _labels = new Dictionary<string, Label>();

        readonly ListBox _pageList;
        readonly Container _contents;
        readonly Dictionary<string, Size> _preferredSize = new Dictionary<string, Size>();
        string _selected = "";

        /// <summary>
        /// The bottom coordinate of the last element stacked on the General page.
        /// </summary>
        int _lastGeneralOpt = 0;
        internal OptionsWindow() : base("optionsWindow", new Rectangle(100, 100, 400, 400))
        {
            Title = "AC+ Options";
            _pageList = Add<ListBox>(new ListBox("lstPages", 0, 0, 144, 0));
            _contents = Add<Container>(new Container("conPages", 144, 0, 0, 0));
            Add(new OptionsPane("General", new Size(100, 100)));
            SelectPage("General");
        }

        public OptionsPane Add(OptionsPane pane)
        {
            Label label = _pageList.Add<Label>(new Label("lbl" + pane.PaneName, 0, 0, 0, 16, "Arial", 16, Color.Yellow, pane.PaneName));
            label.HudMouseEvent += new EventHandler<HudMouseEventArgs>(PaneLabelHudMouseEvent);
            _contents.Add<OptionsPane>(pane);
            pane.Visible = false;
            // Page names must be unique, because Dictionary.Add throws on a repeated key.
            _pages.Add(pane.PaneName, pane);
            _labels.Add(pane.PaneName, label);
            return pane;
        }

        public OptionsPane this[string page]
        {
            get
            {
                return _pages[page];
            }
        }

        void PaneLabelHudMouseEvent(object sender, HudMouseEventArgs e)
        {
            if (e.Type != HudMouseEventType.LeftButtonDown)
                return;
            // A label's text is its pane's name, so the text selects the page.
            SelectPage(((Label)sender).Text);
        }

        internal void SelectPage(string name)
        {
            if (_selected.Equals(name))
                return;
            if (_selected.Length > 0)
            {
                _labels[_selected].Color = Color.Yellow;
                _pages[_selected].Visible = false;
                // The current window size is saved under the page being left.
                _preferredSize[_selected] = Position.Size;
            }
            _selected = name;
            _labels[_selected].Color = Color.White;
            _pages[_selected].Visible = true;
            if (_preferredSize.ContainsKey(_selected))
                Position = new Rectangle(Position.Location, _preferredSize[_selected]);
            // 154 is the 144-pixel list plus the client pane's 5-pixel side insets, and 30 is its
            // 25-pixel top inset plus the 5-pixel bottom inset. For example, General's 100x100
            // minimum gives 254x130.
            MinimumSize = new Size(_pages[_selected].MinimumSize.Width + 154, _pages[_selected].MinimumSize.Height + 30);
        }

        internal void AddGeneralOpt(Element add)
        {           
            // The element keeps its height and is placed 4 pixels below the previous one. For
            // example, a first element 17 tall spans 4 to 21, and the next one starts at 25.
            add.Left = 4;
            add.Right = -4;
            int height = add.Bottom - add.Top;
            add.Top = _lastGeneralOpt + 4;
            add.Bottom = add.Top + height;
            _lastGeneralOpt = add.Bottom;
            _pages["General"].Add<Element>(add);
        }
    }
}
