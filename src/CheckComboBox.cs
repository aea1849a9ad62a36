/*
 * Implements a combo-box-style control that shows a summary of checked items and opens a
 * CheckDropDownMenu under itself when clicked or when Space or Return is pressed. The item,
 * shortcut and selection calls all pass through to that menu; calls that can change the selection
 * then run UpdateSelectionState. The control's state moves from Editing while the menu is open to
 * Selected or NoSelection once the selection is re-read. The selected indices are captured each
 * time the menu opens. SelectionChanged fires whenever a later update finds the indices differ
 * from that snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace RalveBex.Controls
{
    [DefaultEvent("SelectionChanged")]
    public sealed class CheckComboBox : Control
    {
        /// <summary>
        /// Drives the text painted in the control and shown in its tooltip. Editing holds only
        /// while the menu is open, and the other two values are chosen from the count of selected
        /// objects.
        /// </summary>
        private enum State
        {
            NoSelection,
            Editing,
            Selected
        }

        #region Designer
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the font, tooltip and menu this control creates. backBrush and buttonBrush come
        /// from the shared Brushes class and are not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                stateFont.Dispose();
                toolTip.Dispose();
                dropdownmenu.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }
        #endregion

        #region Champs
        private Font stateFont = new Font(SystemFonts.CaptionFont.FontFamily, 8.25f, FontStyle.Italic);
        /// <summary>
        /// The selected indices captured when the menu was last opened, and the ones read on the
        /// latest update. Comparing the two decides whether SelectionChanged fires.
        /// </summary>
        private List<int> _preSelect = new List<int>();
        private List<int> _postSelect = new List<int>();
        /// <summary>
        /// Geometry of the drop-down arrow. topMargin and leftMargin are recomputed on every paint,
        /// so their initial values only matter before the first paint.
        /// </summary>
        private int triangleSize = 8;
        private int leftMargin = 5;
        private int rightMargin = 5;
        private int topMargin = 5;
        /// <summary>
        /// The menu is owned by this control but lives in the parent's Controls collection only
        /// while it is shown.
        /// </summary>
        private CheckDropDownMenu dropdownmenu = new CheckDropDownMenu();
        private ToolTip toolTip = new ToolTip();
        private Color backColor = Color.AliceBlue;
        private Brush backBrush = Brushes.AliceBlue;
        private Brush buttonBrush = Brushes.LightSteelBlue;
        #endregion

        #region Events
        [Category("Données")]
        public event ItemAddedEventHandler ItemAdded;
        [Category("Données")]
        public event ItemRemovedEventHandler ItemRemoved;
        [Category("Données")]
        public event ItemsAddedEventHandler ItemsAdded;
        [Category("Données")]
        public event ItemsClearedEventHandler ItemsCleared;
        [Category("Comportement")]
        public event SelectionChangedEventHandler SelectionChanged;


        #endregion

        #region Propriétés
        [Browsable(false)]
        public List<object> SelectedItems
        {
            get
            {
                return dropdownmenu.SelectedObjects;
            }
        }
        [Browsable(false)]
        public List<object> Items
        {
            get
            {
                return dropdownmenu.Items;
            }
        }


        private bool DropDown { get; set; }
        private State ControlState { get; set; }

        /// <summary>
        /// Any assigned value is replaced by 85 by 21, so the minimum size stays fixed whatever
        /// callers pass.
        /// </summary>
        public override System.Drawing.Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }

            set
            {
                base.MinimumSize = new Size(85, 21);
            }
        }
        #endregion

        #region Override
        protected override void OnPaint(PaintEventArgs pe)
        {
            // The tooltip text is refreshed on each paint, so it tracks state changes that trigger
            // Refresh.
            toolTip.SetToolTip(this, GetSelectionState());
            base.OnPaint(pe);
            pe.Graphics.FillRectangle(backBrush, 0, 0, Size.Width, Size.Height);
            pe.Graphics.DrawRectangle(SystemPens.Control, 0, 0, Size.Width, Size.Height);
            pe.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, Size.Width, 0);
            pe.Graphics.DrawString(GetSelectionState(), stateFont, Brushes.Gray, 2, 2);
            DrawDropDownButton(pe);
        }




        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
            string t = GetSelectionState();
            // The tooltip stays up for 75 ms per character with a 3000 ms floor. "No Selection"
            // has 12 characters, giving 900 ms, so 3000 is used; a 50-character summary gives 3750
            // ms.
            toolTip.Show(t, this, Math.Max(3000, 75 * t.Length));
        }


        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // Only a left click toggles the menu.
            if ((e as MouseEventArgs).Button == MouseButtons.Left)
            {
                if (DropDown)
                    HideDropDownMenu();
                else
                    ShowDropDownMenu();
            }
        }


        /// <summary>
        /// The menu is closed first because its position was computed from the old bounds.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            HideDropDownMenu();
            base.OnSizeChanged(e);
            dropdownmenu.MinimalWidth = Size.Width;
            // With no items, the menu takes the control's full size. Otherwise a menu narrower
            // than the control is widened to it, and a wider one is set to the larger of
            // RequireWidth and MinimalWidth. For example, a 141-wide control and a 100-wide menu
            // give a 141-wide menu.
            if (dropdownmenu.Items.Count == 0)
                dropdownmenu.Size = new Size(Size.Width, Size.Height);
            else
                if (! (dropdownmenu.Size.Width >= this.Size.Width))
                    dropdownmenu.Size = new Size(Size.Width, dropdownmenu.Size.Height);
                else
                    dropdownmenu.Size = new Size(Math.Max(dropdownmenu.RequireWidth, dropdownmenu.MinimalWidth), dropdownmenu.Size.Height);
            Refresh();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            // AdjustMaximalSize reads Parent.Height and Parent.Width, so it runs only when a
            // parent is present and the control is not being disposed.
            if (!Disposing && Parent != null)
                AdjustMaximalSize();
            base.OnParentChanged(e);
        }
        /// <summary>
        /// The menu was placed from this control's location at opening time, so any move closes it
        /// rather than leaving it misplaced.
        /// </summary>
        protected override void OnMove(EventArgs e)
        {
            if (DropDown)
                HideDropDownMenu();
            base.OnMove(e);
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (DropDown)
                HideDropDownMenu();
        }
        /// <summary>
        /// Space and Return toggle the menu, mirroring a left click.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!DropDown)
            {
                if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return)
                    ShowDropDownMenu();
            }
            else
            {
                if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return)
                    HideDropDownMenu();
            }

        }
        #endregion

        #region Handlers
        public delegate void ItemAddedEventHandler(object AddedItem);
        public delegate void ItemRemovedEventHandler(object RemovedItem);
        public delegate void ItemsAddedEventHandler(object AddedItems);
        public delegate void ItemsClearedEventHandler();

        public delegate void SelectionChangedEventHandler();
      
        #endregion
        //-------------------------------------------
        #region Constructeur
        public CheckComboBox()
            : base()
        {
            // The overridden setter ignores this value and applies 85 by 21 anyway.
            MinimumSize = new System.Drawing.Size(85, 21);
            Size = new System.Drawing.Size(141, 21);
            BackColor = backColor;
            ForeColor = SystemColors.WindowText;
            dropdownmenu.Size = new Size(Size.Width, Size.Height);
            dropdownmenu.MinimalWidth = Size.Width;
            // Lets the control close the menu when the menu reports it has lost focus.
            dropdownmenu.HasLostFocus += new CheckDropDownMenu.LostFocusEventHandler(dropdownmenu_LostFocus);
            InitializeComponent();

            // Starts as NoSelection, so the first paint reads "No Selection".
            ControlState = State.NoSelection;
            
        }
        #endregion
        //-------------------------------------------
        #region Evenement
        private void dropdownmenu_LostFocus()
        {
            // Mono moves the focus to this control on a left press over it; its OnClick then
            // closes the menu, which would otherwise be closed here and reopened there.
            if (DropDown && !(MouseButtons == MouseButtons.Left && ClientRectangle.Contains(PointToClient(MousePosition))))
                HideDropDownMenu();
        }
        #endregion

        #region Méthodes publiques

        #region Item
        public void AddItem(object itemToAdd)
        {
            // ItemAdded is raised only when the menu's AddItem returns true.
            if (dropdownmenu.AddItem(itemToAdd))
                if (ItemAdded != null)
                    ItemAdded(itemToAdd);
        }
        public void AddRange(object[] itemsToAdd)
        {
            if (dropdownmenu.AddItems(itemsToAdd))
                if (ItemsAdded != null)
                    ItemsAdded(itemsToAdd);
        }
        public void RemoveItem(object itemToRemove)
        {
            if (dropdownmenu.RemoveItem(itemToRemove))
            {
                // Re-reads the selection so the summary and SelectionChanged account for a removed
                // item that was checked.
                UpdateSelectionState();
                if (ItemRemoved != null)
                    ItemRemoved (itemToRemove);
            }
        }
        public void RemoveItem(int index)
        {
            // The object is captured before removal so ItemRemoved can pass it on. An out-of-range
            // index leaves it null, and the event still receives null if the menu's RemoveItem
            // returns true.
            List<object> items = dropdownmenu.Items;
            object itemToRemove = null;
            if (index >= 0 && items.Count > 0 && index < items.Count)
                itemToRemove = dropdownmenu.Items[index];
            if (dropdownmenu.RemoveItem(index))
            {
                UpdateSelectionState();
                if (ItemRemoved != null)
                    ItemRemoved (itemToRemove);
            }
        }
        public bool GetItemState(object item)
        {
            // Items not in the list raise ItemNotFoundException with the item's text, instead of
            // delegating the lookup.
            if (Items.Contains(item))
                return dropdownmenu.GetItemState(item);
            else
                throw new ItemNotFoundException(item.ToString());

        }
        public bool GetItemState(int index)
        {
            // The index is range-checked here; an invalid index raises ItemNotFoundException
            // naming the index.
            if (index >= 0 && Items.Count > 0 && index < Items.Count)
                return dropdownmenu.GetItemState(index);
            else
                throw new ItemNotFoundException("Item N°" + index.ToString());
        }
        public void ClearItems()
        {
            // The menu is cleared before hiding. The hide step runs UpdateSelectionState, so
            // SelectionChanged can fire before ItemsCleared.
            dropdownmenu.ClearItems();
            HideDropDownMenu();
            if (ItemsCleared != null)
                ItemsCleared();
        }

        public void SelectItem(object objectToSelect, bool state)
        {
            dropdownmenu.SelectItem(objectToSelect, state);
            UpdateSelectionState();
        }
        public void SelectItem(int index, bool state)
        {
            dropdownmenu.SelectItem(index, state);
            UpdateSelectionState();
        }
        #endregion

        #region Shortcut
        public void AddShortcut(string shortcutName, List<object> items)
        {
            dropdownmenu.AddShortcut(shortcutName, items);
        }
        public void SelectShortcut(string shortcutName, bool state)
        {
            dropdownmenu.SelectShortcut(shortcutName, state);
            UpdateSelectionState();
        }
        public void RemoveShortcut(string shortcutName)
        {
            // Only repaints and does not re-read the selection, so the state is not recomputed
            // here.
            dropdownmenu.RemoveShortcut(shortcutName);
            Refresh();
        }
        #endregion
        #endregion
        //-------------------------------------------
        #region Méthodes privées
        private void DrawDropDownButton(PaintEventArgs pe)
        {
            // Centres the arrow vertically, with 5 pixels as the lowest top margin. At the default
            // 141 by 21 size, topMargin is (21 - 8) / 2 = 6 and leftMargin is 141 - 5 - 8 = 128.
            topMargin = (Size.Height - triangleSize) / 2;
            if (topMargin <= 5)
                topMargin = 5;

            leftMargin = Size.Width - rightMargin - triangleSize;
            if (leftMargin <= 5)
                leftMargin = 5;

            // The shaded button area starts at Width - 2 * rightMargin - triangleSize. At 141
            // pixels wide this is 123, leaving 5 pixels on each side of the 8-pixel arrow.
            pe.Graphics.FillRectangle(buttonBrush, Size.Width - 2 * rightMargin - triangleSize, 1, Size.Width, Size.Height);
            pe.Graphics.DrawLine(SystemPens.ControlDark, Size.Width - 2 * rightMargin - triangleSize, 0, Size.Width - 2 * rightMargin - triangleSize, Size.Height);
            // p1 points down, with vertices (128,6), (136,6), (132,14) at the default size. p2 is
            // the same triangle flipped and is drawn while the menu is open.
            Point[] p1 = new Point[3] { new Point(leftMargin, topMargin), new Point(leftMargin + triangleSize, topMargin), new Point(leftMargin + triangleSize / 2, topMargin + triangleSize) };
            Point[] p2 = new Point[3] { new Point(leftMargin, topMargin + triangleSize), new Point(leftMargin + triangleSize, topMargin + triangleSize), new Point(leftMargin + triangleSize / 2, topMargin) };
            using (Brush foreBrush = new SolidBrush(this.ForeColor))
            if (DropDown)
                pe.Graphics.FillPolygon(foreBrush, p2);
            else
                pe.Graphics.FillPolygon(foreBrush, p1);
        }

        private void ShowDropDownMenu()
        {
            AdjustMaximalSize();
            // Location is in the parent's coordinates, so the menu is placed one pixel below this
            // control within the same parent.
            dropdownmenu.Location = new Point(Location.X, Location.Y + Size.Height + 1);
            // The menu is added to the parent rather than to this control so it can extend beyond
            // this control's bounds.
            if (!Parent.Controls.Contains(dropdownmenu))
                Parent.Controls.Add(dropdownmenu);
            dropdownmenu.Show();
            dropdownmenu.Select();
            dropdownmenu.Focus();
            DropDown = true;
            ControlState = State.Editing;
            Refresh();
            // The snapshot is taken on every opening. Later updates compare against it until the
            // menu opens again.
            _preSelect = dropdownmenu.SelectedIndex;
        }
        private void HideDropDownMenu()
        {
            DropDown = false;
            dropdownmenu.Hide();
            if (Parent!=null)
            if (Parent.Controls.Contains(dropdownmenu))
            Parent.Controls.Remove(dropdownmenu);
            // Moves the state out of Editing and may raise SelectionChanged.
            UpdateSelectionState();
        }
        private void UpdateSelectionState()
        {
            // Any selected object gives Selected, whether or not shortcuts are involved.
            if (dropdownmenu.SelectedObjects.Count != 0)
                ControlState = State.Selected;
            else
                ControlState = State.NoSelection;
            Refresh();

            _postSelect = dropdownmenu.SelectedIndex;
            // The comparison is against the snapshot from the last opening, so each later update
            // reports a change as long as the selection still differs from that snapshot.
            if (!SameSelection(_preSelect, _postSelect))
            {
                if (SelectionChanged != null)
                    SelectionChanged();
            }

        }
        /// <summary>
        /// Compares the lists without regard to order. For example, [2,5] and [5,2] count as the
        /// same, while [2] and [2,5] differ on count.
        /// </summary>
        private bool SameSelection(List<int> _preSelect, List<int> _postSelect)
        {
            if (_preSelect.Count == 0 && _postSelect.Count == 0)
                return true;
            if (_preSelect.Count != _postSelect.Count)
                return false;
            foreach (int ID in _preSelect)
                if (!_postSelect.Contains(ID))
                    return false;
            return true;
        }

        private void AdjustMaximalSize()
        {
            // Caps the menu to the room left in the parent below this control, after allowing for
            // a scrollbar, a caption height and a further 10 pixels. The width is limited the same
            // way from the control's left edge.
            int maximalHeight = Parent.Height - (Location.Y + Size.Height + SystemInformation.HorizontalScrollBarHeight + SystemInformation.CaptionHeight);
            dropdownmenu.MaximalHeight = maximalHeight - 10;
            int maximalWidth = Parent.Width - (Location.X + SystemInformation.VerticalScrollBarWidth);
            dropdownmenu.MaximalWidth = maximalWidth - 10;
            dropdownmenu.Refresh();
        }
        private string GetSelectionState()
        {
            string Result = string.Empty;
            switch (ControlState)
            {
                case State.NoSelection:
                    Result = "No Selection";
                    break;
                case State.Editing:
                    Result = "Editing";
                    break;
                case State.Selected:
                    // With no selected shortcut, the summary is just the count, such as "3
                    // Selected".
                    if (dropdownmenu.SelectedShortcuts.Count == 0)
                        Result = dropdownmenu.SelectedObjects.Count.ToString() + " Selected";
                    else
                    {
                        string s = string.Empty;
                        List<object> ItemsInShortCuts = new List<object>();
                        string Separator = ", ";
                        // Collects the shortcut names joined by ", " and the distinct ChkBox
                        // values of their items.
                        foreach (var v in dropdownmenu.SelectedShortcuts)
                        {
                            s += v.Name + Separator;
                            foreach (var v1 in v.Items)
                            {
                                if (!ItemsInShortCuts.Contains(v1.ChkBox))
                                    ItemsInShortCuts.Add(v1.ChkBox);
                            }
                        }
                        // Strips the trailing separator. Each name is followed by ", ", so with
                        // shortcuts A and B the string "A, B, " becomes "A, B".
                        s = s.Substring(0, s.LastIndexOf(Separator));
                        // The names are shown only when the distinct shortcut entries match the
                        // selected count. For example, 3 entries with 3 selected gives "3 Selected
                        // (A, B)", but with 4 selected it gives "4 Selected".
                        if (ItemsInShortCuts.Count != dropdownmenu.SelectedObjects.Count)
                            Result = dropdownmenu.SelectedObjects.Count.ToString() + " Selected";
                        else
                            Result = dropdownmenu.SelectedObjects.Count.ToString() + " Selected (" + s + ")";
                        break;
                    }
                    break;
                default:
                    break;
            }
            return Result;
        }



        

        #endregion

   
    }
}
