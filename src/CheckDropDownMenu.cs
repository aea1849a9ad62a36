/*
 * Shows a scrollable panel of check boxes, one per added object, with optional shortcut check
 * boxes above a gray separator that check or uncheck a named group of items together. Each public
 * change to items or shortcuts ends in PrepareDrawing, which rebuilds the inner control's
 * children, stacks them in rows and sizes the control between its minimal and maximal bounds,
 * leaving room for scroll bars. Item and shortcut CheckedChanged handlers share the _internalCheck
 * flag, so a change pushed by code does not bounce back. After a handled change, each shortcut box
 * is recomputed to be checked only while all of its items are. HasLostFocus is raised once focus
 * leaves the control and all its boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace RalveBex.Controls
{
    /// <summary>
    /// Sizes itself from its content, so the owner should set MinimalWidth before MaximalWidth and
    /// before adding items.
    /// </summary>
    internal sealed class CheckDropDownMenu : UserControl
    {
        
        internal delegate void LostFocusEventHandler();
        /// <summary>
        /// Raised from OnLostFocus only when neither this control nor any child still holds focus.
        /// </summary>
        internal event LostFocusEventHandler HasLostFocus;
        /// <summary>
        /// Each entry's Index equals its list position; ReIndexItems restores this after a removal.
        /// </summary>
        List<InternalData> _items = new List<InternalData>();
        List<Object> _SelectedItems = new List<Object>();
        List<Shortcut> _shortcuts = new List<Shortcut>();

        /// <summary>
        /// Set while a handler changes check boxes itself, so the CheckedChanged events that this
        /// fires are ignored.
        /// </summary>
        bool _internalCheck = false;
        /// <summary>
        /// Holds every check box and the separator; PrepareDrawing gives it the full content size,
        /// and the auto-scrolling _panel shows scroll bars when it is larger than the panel.
        /// </summary>
        UserControl _innerControl = new UserControl();
        Panel _panel = new Panel();

        /// <summary>
        /// Pixel spacing read by PrepareDrawing; interLine is the gap between rows.
        /// </summary>
        int leftMargin = 5;
        int rightMargin = 5;
        int topMargin = 5;
        int bottomMargin = 5;
        int interLine = 2;


        int _minimalWidth;
        /// <summary>
        /// Overwritten by every PrepareDrawing call with leftMargin + widest box + rightMargin.
        /// </summary>
        int _requireWidth;

        int _maximalHeight = 10;
        int _maximalWidth = 10;

        Color _selectedColor = Color.AliceBlue;
        Color _backColor = Color.LightSteelBlue;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// A value type, so lists and shortcuts hold copies, but each copy refers to the same
        /// CheckBox, so checking through any copy changes the one shared box.
        /// </summary>
        internal struct InternalData
        {
            int _index;
            CheckBox _checkBox;
            object _obj;
            internal int Index { get { return _index; } set { _index = value; } }
            internal CheckBox ChkBox { get { return _checkBox; } set { _checkBox = value; } }
            internal object Obj { get { return _obj; } set { _obj = value; } }
        }

        internal struct Shortcut
        {
            string _name;
            int _index;
            CheckBox _checkBox;
            List<InternalData> _items;

            internal string Name { get { return _name; } set { _name = value; } }
            internal int Index { get { return _index; } set { _index = value; } }
            internal CheckBox ChkBox { get { return _checkBox; } set { _checkBox = value; } }
            internal List<InternalData> Items { get { return _items; } set { _items = value; } }

            /// <summary>
            /// Marks the shortcut checked only if every one of its items is checked; a shortcut
            /// with no items ends up checked. It works from a foreach copy because ChkBox is a
            /// reference.
            /// </summary>
            internal void CheckState()
            {
                foreach (InternalData item in Items)
                {
                    if (!item.ChkBox.Checked)
                    {
                        ChkBox.Checked = false;
                        return;
                    }

                }
                ChkBox.Checked = true;
            }

        }

        internal CheckDropDownMenu()
        {
            _panel.Controls.Add(_innerControl);

            this.Controls.Add(_panel);
            _panel.AutoScroll = true;
            _panel.Dock = DockStyle.Fill;
            InitializeComponent();
            // Runs after InitializeComponent so this color replaces the designer's Window back
            // color.
            this.BackColor = _backColor;
        }

        /// <summary>
        /// Builds a new list on every call, so changing it does not change the control.
        /// </summary>
        internal List<Object> Items
        {
            get
            {
                List<object> objs = new List<object>();
                foreach (InternalData i in _items)
                {
                    objs.Add(i.Obj);
                }
                return objs;

            }
        }

        internal int MinimalWidth
        {
            get
            { return _minimalWidth; }
            set
            { _minimalWidth = value; }
        }

        internal int MaximalHeight
        {
            get
            { return _maximalHeight; }
            set
            {
                // Values below 10 are raised to 10, e.g. 4 gives 10.
                if (value >= 10)
                    _maximalHeight = value;
                else
                    _maximalHeight = 10;
            }
        }

        internal int MaximalWidth
        {
            get
            { return _maximalWidth; }
            set
            {
                // Compared against MinimalWidth at the time of setting: with MinimalWidth 100,
                // setting 80 stores 101. Later changes to MinimalWidth do not re-check this.
                if (value > MinimalWidth)
                    _maximalWidth = value;
                else
                    _maximalWidth = MinimalWidth + 1;
            }
        }

        internal int RequireWidth
        {
            get { return _requireWidth; }
            set { _requireWidth = value; }
        }

        internal List<Object> SelectedObjects
        {
            get
            {
                List<Object> selItems = new List<object>();
                foreach (InternalData i in _items)
                {
                    if (i.ChkBox.Checked)
                        selItems.Add(i.Obj);
                }

                return selItems;

            }
        }

        internal List<int> SelectedIndex
        {
            get
            {
                List<int> selIdx = new List<int>();
                foreach (InternalData i in _items)
                {
                    if (i.ChkBox.Checked)
                        selIdx.Add(i.Index);
                }
                return selIdx;
            }
        }

        internal List<Shortcut> SelectedShortcuts
        {
            get
            {
                List<Shortcut> selShortcut = new List<Shortcut>();
                foreach (Shortcut s in _shortcuts)
                {
                    if (s.ChkBox.Checked)
                        selShortcut.Add(s);
                }
                return selShortcut;
            }
        }

        /// <summary>
        /// Only null is rejected; the same object can be added twice and then gets two boxes. The
        /// new Index is the count before adding, e.g. 3 for a list of 3.
        /// </summary>
        internal bool AddItem(Object itemToAdd)
        {
            if (itemToAdd != null)
            {
                InternalData newItem = new InternalData();
                newItem.Index = _items.Count;
                newItem.ChkBox = new CheckBox();
                newItem.ChkBox.CheckedChanged += new EventHandler(ItemSelectionChange);
                newItem.Obj = itemToAdd;

                _items.Add(newItem);

                PrepareDrawing();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the whole array and lays out once at the end rather than once per element.
        /// </summary>
        internal bool AddItems(Object[] itemsToAdd)
        {
            if (itemsToAdd != null && itemsToAdd.Length > 0)
            {
                for (int i = 0; i < itemsToAdd.Length; i++)
                {
                    InternalData newItem = new InternalData();
                    newItem.Index = _items.Count;
                    newItem.ChkBox = new CheckBox();
                    newItem.ChkBox.CheckedChanged += new EventHandler(ItemSelectionChange);
                    newItem.Obj = itemsToAdd[i];

                    _items.Add(newItem);                   
                }
                PrepareDrawing();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches by reference (==), so a boxed value added earlier is only found through that
        /// same box. Only the first match is removed, and every shortcut containing it is removed
        /// too.
        /// </summary>
        internal bool RemoveItem(Object itemToRemove)
        {
            if (_items.Count > 0)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i].Obj == itemToRemove)
                    {
                        // A freshly created delegate unsubscribes the earlier one because
                        // delegates compare equal by target and method.
                        _items[i].ChkBox.CheckedChanged -= new EventHandler(ItemSelectionChange);
                        RemoveShortcut(_items[i]);
                        _items.Remove(_items[i]);
                        ReIndexItems();
                        PrepareDrawing(); 
                        return true;
                    }
                }
            }
            return false;
        }

        internal bool RemoveItem(int index)
        {
            // An index outside 0..Count-1 removes nothing and returns false.
            if (index >= 0 && _items.Count > 0 && index < _items.Count)
            {
                _items[index].ChkBox.CheckedChanged -= new EventHandler(ItemSelectionChange);
                RemoveShortcut(_items[index]);
                _items.Remove(_items[index]);
                ReIndexItems();
                PrepareDrawing();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws ItemNotFoundException, named by the object's ToString, when no item holds this
        /// exact reference.
        /// </summary>
        internal bool GetItemState(Object itemToFind)
        {
            foreach (InternalData i in _items)
            {
                if (i.Obj == itemToFind)
                    return i.ChkBox.Checked;
            }
            throw new ItemNotFoundException(itemToFind.ToString());
        }

        internal bool GetItemState(int indexToFind)
        {
            // No range check; a bad index throws from the list indexer.
            return _items[indexToFind].ChkBox.Checked;
        }

        /// <summary>
        /// Detaches handlers before clearing both lists; the old boxes leave the inner control in
        /// PrepareDrawing's Clear.
        /// </summary>
        internal void ClearItems()
        {
            foreach (InternalData i in _items)
            {
                i.ChkBox.CheckedChanged -= new EventHandler(ItemSelectionChange);
            }
            _items.Clear();
            foreach (Shortcut s in _shortcuts)
            {
                s.ChkBox.CheckedChanged -= new EventHandler(ShortcutSelectionChange);
            }
            _shortcuts.Clear();
            PrepareDrawing();
        }

        /// <summary>
        /// Setting Checked fires ItemSelectionChange, which brings shortcut boxes in line. Only the
        /// first reference match is changed.
        /// </summary>
        internal void SelectItem(Object objectToSelect, bool selectedState)
        {
            foreach (InternalData i in _items)
            {
                if (i.Obj == objectToSelect)
                {
                    i.ChkBox.Checked = selectedState;
                    break;
                }
            }
        }

        /// <summary>
        /// An out-of-range index is ignored silently.
        /// </summary>
        internal void SelectItem(int index, bool selectedState)
        {
            if (index >= 0 && _items.Count != 0 && index < _items.Count)
            {
                _items[index].ChkBox.Checked = selectedState;
                return;
            }
        }


        /// <summary>
        /// Objects not already in the item list are skipped, so a shortcut can end up with fewer
        /// items than given, or none.
        /// </summary>
        internal void AddShortcut(string shortcutName, List<Object> items)
        {

            if (!string.IsNullOrEmpty(shortcutName) && items != null && items.Count > 0)
            {
                Shortcut newShortcut = new Shortcut();
                newShortcut.Name = shortcutName;
                newShortcut.ChkBox = new CheckBox();
                newShortcut.ChkBox.CheckedChanged += new EventHandler(ShortcutSelectionChange);
                newShortcut.Index = _shortcuts.Count;
                newShortcut.Items = new List<InternalData>();

                foreach (Object item in items)
                {
                    if (IsInItemsList(item))
                        newShortcut.Items.Add(GetItem(item));
                }

                _shortcuts.Add(newShortcut);
                // The new box is unchecked, so this unchecks every listed item, then recomputes
                // all shortcut boxes.
                ShortcutSelectionChange(newShortcut.ChkBox, null);
                PrepareDrawing();
            }
        }

        /// <summary>
        /// Compared case-insensitively; only the first match changes, and its CheckedChanged
        /// handler pushes the state to its items.
        /// </summary>
        internal void SelectShortcut(string shortcutName, bool state)
        {

            foreach (Shortcut s in _shortcuts)
            {
                if (s.Name.ToLower() == shortcutName.ToLower())
                {
                    s.ChkBox.Checked = state;
                    PrepareDrawing();
                    break;
                }
            }
        }

        /// <summary>
        /// Item check states are left as they are; only the shortcut box and its handler go.
        /// </summary>
        internal void RemoveShortcut(string shortcutName)
        {
            Shortcut shortcutToDel = new Shortcut();
            bool found = false;
            foreach (Shortcut s in _shortcuts)
            {
                if (s.Name.ToLower() == shortcutName.ToLower())
                {
                    shortcutToDel = s;
                    found = true;
                    break;
                }
            }
            if (found)
            {
                shortcutToDel.ChkBox.CheckedChanged -= new EventHandler(ShortcutSelectionChange);
                _shortcuts.Remove(shortcutToDel);
                PrepareDrawing();
            }
        }

        
        /// <summary>
        /// Rows run shortcuts first, then the separator, then items. With 2 shortcuts, 3 items and
        /// 17-pixel boxes the content height is 5 + 6 + 5 * (17 + 2) + 5 = 111.
        /// </summary>
        private void PrepareDrawing()
        {
            // Kept at 20 when there are no boxes; then the content height is just 5 + 5 = 10.
            int height = 20;
            int maxHeight = 10;
            int maxWidth = 10;
            int lineNumber = 0;
            int heightSep = 0;
            int taborder = 0;

            // Clear only removes controls, so the old separator is disposed; a new one is made
            // below.
            for (int c = _innerControl.Controls.Count - 1; c >= 0; c--)
                if (_innerControl.Controls[c] is Separator)
                    _innerControl.Controls[c].Dispose();
            _innerControl.Controls.Clear();


            foreach (Shortcut s in _shortcuts)
            {
                CheckBox cb = s.ChkBox;
                // Focus handlers are removed before being added, so a box laid out n times still
                // runs them once.
                cb.LostFocus -= new EventHandler(chkBox_LostFocus);
                cb.GotFocus -= new EventHandler(chkBox_GotFocus);
                cb.LostFocus += new EventHandler(chkBox_LostFocus);
                cb.GotFocus += new EventHandler(chkBox_GotFocus);
                // Tab order follows the rows: shortcuts, the separator's slot, then items.
                cb.TabIndex = taborder;
                _innerControl.Controls.Add(cb);
                // Size is read only after AutoSize and Text are set, so the measured width fits
                // the text.
                cb.AutoSize = true;
                cb.Text = s.Name;
                height = cb.Size.Height;
                // The third row (lineNumber 2) with 17-pixel boxes lands at y = 5 + 2 * 19 = 43.
                cb.Location = new Point(leftMargin, topMargin + (lineNumber * (height + interLine)));
                int tmpWidth = cb.Size.Width;
                if (tmpWidth > maxWidth)
                    maxWidth = tmpWidth;
                lineNumber++;
                taborder++;
            }
            //Se agrega un separador en el caso de que hayan atajos ingresados
            if (_shortcuts.Count != 0)
            {
                Separator sep = new Separator();
                sep.TabStop = false;
                sep.TabIndex = taborder;
                sep.BackColor = Color.Gray;
                _innerControl.Controls.Add(sep);
                // Placed on the row after the last shortcut and anchored left and right so it
                // stretches with the inner control.
                sep.Location = new Point(2, topMargin + (lineNumber * (height + interLine)));
                sep.Size = new Size(_innerControl.Width - 7, 2);
                sep.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                // Six extra pixels push every item row below the separator.
                heightSep = 1 + 2 + 3;
                taborder++;
            }
            foreach (InternalData i in _items)
            {
                CheckBox cb = i.ChkBox;
                cb.LostFocus -= new EventHandler(chkBox_LostFocus);
                cb.GotFocus -= new EventHandler(chkBox_GotFocus);
                cb.LostFocus += new EventHandler(chkBox_LostFocus);
                cb.GotFocus += new EventHandler(chkBox_GotFocus);
                cb.TabIndex = taborder;
                _innerControl.Controls.Add(cb);
                cb.AutoSize = true;
                cb.Text = Convert.ToString(i.Obj);
                height = cb.Size.Height;
                // lineNumber carries on from the shortcut rows, so items continue the same grid.
                cb.Location = new Point(leftMargin, topMargin + heightSep + (lineNumber * (height + interLine)));
                int tmpWidth = cb.Size.Width;
                if (tmpWidth > maxWidth)
                    maxWidth = tmpWidth;
                lineNumber++;

                taborder++;
            }

            // Uses the last measured box height for every row, which assumes all rows are equally
            // high.
            maxHeight = topMargin + heightSep + (((_items.Count + _shortcuts.Count) * (height + interLine))) +
                        bottomMargin;

            RequireWidth = leftMargin + maxWidth + rightMargin;

            // Content fits in MaximalHeight less the 2-pixel border, so no vertical scroll bar; a
            // horizontal one is allowed for only when the width is too large.
            if (maxHeight < MaximalHeight - 2)
            {

                if (RequireWidth < MaximalWidth - 2)
                {
                    // E.g. RequireWidth 80 and MinimalWidth 120: inner width 118 and control width
                    // 120.
                    _innerControl.Size = new Size(Math.Max(RequireWidth, MinimalWidth - 2), maxHeight);
                    this.Size = new Size(Math.Max(RequireWidth + 2, MinimalWidth), maxHeight + 2);
                }
                else
                {
                    _innerControl.Size = new Size(Math.Max(RequireWidth, MinimalWidth - 2), maxHeight);
                    this.Size = new Size(MaximalWidth, maxHeight + SystemInformation.HorizontalScrollBarHeight + 2);
                }

                return;
            }

            // Content is taller than allowed, so the control takes MaximalHeight and its width
            // makes room for a vertical scroll bar.
            if (RequireWidth < MaximalWidth - 2)
            {
                // Narrow content is padded so the control plus scroll bar still comes to
                // MinimalWidth.
                if (RequireWidth < MinimalWidth - SystemInformation.VerticalScrollBarWidth - 2)
                {
                    _innerControl.Size = new Size(MinimalWidth - SystemInformation.VerticalScrollBarWidth - 2, maxHeight);
                    this.Size = new Size(MinimalWidth, MaximalHeight);
                }
                else
                {
                    _innerControl.Size = new Size(RequireWidth, maxHeight);
                    this.Size = new Size(RequireWidth + SystemInformation.VerticalScrollBarWidth + 2, MaximalHeight);
                }
                return;
            }
            else
            {
                // Too wide and too tall: the control is held to both maxima and the panel scrolls
                // both ways.
                _innerControl.Size = new Size(Math.Max(RequireWidth, MinimalWidth - 2), maxHeight);
                this.Size = new Size(MaximalWidth, MaximalHeight);
            }
        }

        /// <summary>
        /// A struct in a List cannot be changed through the indexer, so each copy is renumbered and
        /// stored in a new list.
        /// </summary>
        private void ReIndexItems()
        {
            List<InternalData> newList = new List<InternalData>();
            for (int i = 0; i < _items.Count; i++)
            {
                InternalData id = _items[i];
                id.Index = i;
                newList.Add(id);
            }
            _items.Clear();
            _items = newList;

        }

        private bool IsInItemsList(object itemToSearch)
        {
            foreach (InternalData i in _items)
            {
                if (i.Obj == itemToSearch)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a default entry with a null ChkBox when nothing matches; AddShortcut calls it
        /// only after IsInItemsList succeeds.
        /// </summary>
        private InternalData GetItem(object itemToSearch)
        {
            foreach (InternalData i in _items)
            {
                if (i.Obj == itemToSearch)
                    return i;
            }
            return new InternalData();
        }

        /// <summary>
        /// Drops the whole shortcut, not only the item, whenever the shortcut contains the item.
        /// </summary>
        private void RemoveShortcut(InternalData itemIncludeToShortcut)
        {
            List<Shortcut> shortcutsToRemove = new List<Shortcut>();
            foreach (Shortcut s in _shortcuts)
            {
                // Matched by check box: copies held by shortcuts keep the Index from when they
                // were added, which ReIndexItems does not renumber.
                if (s.Items.Exists(i => i.ChkBox == itemIncludeToShortcut.ChkBox))
                    shortcutsToRemove.Add(s);
            }
            foreach (Shortcut s in shortcutsToRemove)
            {
                _shortcuts.Remove(s);
            }
        }

        /// <summary>
        /// Lays out again before repainting so sizes reflect current items.
        /// </summary>
        public override void Refresh()
        {
            PrepareDrawing();
            base.Refresh();
        }

        /// <summary>
        /// Also called from chkBox_LostFocus; ContainsFocus is false only once focus has moved
        /// outside this control and its boxes.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {            
            if(this.HasLostFocus != null && !this.ContainsFocus)
                 this.HasLostFocus();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Brings the drop-down above sibling controls each time it paints.
            this.BringToFront();
            base.OnPaint(e);
        }

        /// <summary>
        /// Finds the shortcut whose box fired, copies its state to each of its items, then
        /// recomputes every shortcut, since other shortcuts can share those items. Item events
        /// fired here return early because of the flag.
        /// </summary>
        private void ShortcutSelectionChange(object sender, EventArgs e)
        {
            if (!_internalCheck)
            {
                _internalCheck = true;
                Shortcut cur = new Shortcut();
                foreach (Shortcut s in _shortcuts)
                {
                    if (s.ChkBox == sender)
                    {
                        cur = s;
                        break;
                    }

                }
                foreach (InternalData i in cur.Items)
                {
                    i.ChkBox.Checked = cur.ChkBox.Checked;
                }
                
                   
                foreach (Shortcut s in _shortcuts)
                {
                    s.CheckState();
                }

                _internalCheck = false;
            }
        }

        /// <summary>
        /// The flag stops CheckState's changes to shortcut boxes from reaching
        /// ShortcutSelectionChange: unchecking one item of a checked shortcut would otherwise
        /// uncheck all of that shortcut's items.
        /// </summary>
        private void ItemSelectionChange(object sender, EventArgs e)
        {
            if (!_internalCheck)
            {
                _internalCheck = true;
                foreach (Shortcut s in _shortcuts)
                {
                    s.CheckState();
                }
                _internalCheck = false;
            }
        }

        /// <summary>
        /// Widens the focused box to the inner control's full width so the highlight covers the
        /// whole row.
        /// </summary>
        void chkBox_GotFocus(object sender, EventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            Size s = c.Size;
            c.AutoSize = false;
            c.Size = new Size(_innerControl.Width, s.Height);
            c.BackColor = _selectedColor;
        }

        /// <summary>
        /// Restores the box's normal look, then lets OnLostFocus decide whether focus has left the
        /// whole control.
        /// </summary>
        void chkBox_LostFocus(object sender, EventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            c.AutoSize = true;
            c.BackColor = Color.Transparent;
            OnLostFocus(e);
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)     
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CheckedDropDownMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Name = "CheckedDropDownMenu";
            this.Size = new System.Drawing.Size(50, 14);
            this.ResumeLayout(false);

        }        
    }

    /// <summary>
    /// Thrown by GetItemState when no item matches.
    /// </summary>
    class ItemNotFoundException : Exception
    {
        string _message = string.Empty;

        public ItemNotFoundException(string message)
        {
            _message = message;

        }

        /// <summary>
        /// Appends a suffix to the stored text, e.g. "apple" gives "apple not found.".
        /// </summary>
        public override string Message
        {
            get
            {
                return _message + " not found.";
            }
        }
    }

}
