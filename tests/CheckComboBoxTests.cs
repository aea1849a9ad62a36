/*
 * Checks a multi-select drop-down list by building items and named shortcuts through its public
 * methods. Each fact then drives the menu by invoking protected click, key and paint handlers, and
 * reads the outcome from public properties, raised events and a private summary text. The
 * constructor shows the form and pumps its messages before any test body runs, so handles exist
 * when the menu opens. Uses covers each operation alone, and Rules pins cross-cutting behaviour
 * such as renumbering after removals and when SelectionChanged fires.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalveBex.Controls;
using Xunit;

namespace RalveBex.Controls.Tests
{
    /// <summary>
    /// Each test puts a CheckComboBox on a shown Form, as a program would. What only the screen,
    /// the mouse or the keyboard gives is reached through the control's own private members.
    /// </summary>
    public sealed class CheckComboBoxTests : IDisposable
    {
        /// <summary>
        /// Without BindingFlags.Public these flags find only non-public instance members, such as
        /// the protected handlers and the private fields read below.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        readonly Form form = new Form { ClientSize = new Size(400, 300) };
        /// <summary>
        /// Gives focus somewhere to go, so moving focus off the open menu can be shown to close it.
        /// </summary>
        readonly TextBox other = new TextBox { Location = new Point(300, 10) };
        /// <summary>
        /// The menu is expected to appear at this control's Left and one pixel below its Bottom.
        /// </summary>
        readonly CheckComboBox combo = new CheckComboBox { Location = new Point(10, 10) };

        public CheckComboBoxTests()
        {
            form.Controls.Add(combo);
            form.Controls.Add(other);
            form.Show();
            // Processes the messages queued by Show, so the controls are created and able to take
            // focus before a test starts.
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        object Call(string name, params object[] args)
        {
            // Looks the method up by name alone; a missing name leaves GetMethod returning null,
            // and Invoke wraps any exception from the handler in TargetInvocationException.
            return typeof(CheckComboBox).GetMethod(name, Private).Invoke(combo, args);
        }

        /// <summary>
        /// The texts this returns in these tests are "No Selection", "Editing" while the menu is
        /// open, "N Selected", and "N Selected (names)".
        /// </summary>
        string Summary { get { return (string)Call("GetSelectionState"); } }
        /// <summary>
        /// The field is read anew on every access, so each assertion sees the menu the control
        /// holds at that moment.
        /// </summary>
        Control Menu { get { return (Control)typeof(CheckComboBox).GetField("dropdownmenu", Private).GetValue(combo); } }
        /// <summary>
        /// The menu counts as closed if it is either hidden or no longer in the form's controls.
        /// </summary>
        bool MenuOpen { get { return form.Controls.Contains(Menu) && Menu.Visible; } }
        Panel MenuPanel { get { return (Panel)Menu.Controls[0]; } }
        /// <summary>
        /// Sorted by Top so the list follows the order on screen, whatever order the rows sit in
        /// the collection.
        /// </summary>
        List<Control> Rows { get { return MenuPanel.Controls[0].Controls.Cast<Control>().OrderBy(r => r.Top).ToList(); } }

        void Click()
        {
            // A left-button MouseEventArgs stands in for OnClick's EventArgs; in these tests one
            // call opens the menu and the next closes it.
            Call("OnClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
        }

        void Key(Keys key)
        {
            // Calls the handler directly, so no focus or message loop is needed.
            Call("OnKeyDown", new KeyEventArgs(key));
        }

        static void NotFound(string message, Action action)
        {
            // ThrowsAny also accepts derived types; the exact type is then checked by name and the
            // message must match character for character.
            Exception ex = Assert.ThrowsAny<Exception>(action);
            Assert.Equal("ItemNotFoundException", ex.GetType().Name);
            Assert.Equal(message, ex.Message);
        }

        #region Uses
        [Fact]
        public void AddItemAndAddRangeFillTheListInOrder()
        {
            List<object> added = new List<object>();
            int ranges = 0;
            combo.ItemAdded += o => added.Add(o);
            combo.ItemsAdded += o => ranges++;
            combo.AddItem("a");
            // A null passed to AddItem neither reaches Items nor raises ItemAdded.
            combo.AddItem(null);
            combo.AddRange(new object[] { "b", "c" });
            Assert.Equal(new object[] { "a" }, added);
            Assert.Equal(1, ranges);
            Assert.Equal(new object[] { "a", "b", "c" }, combo.Items);
            // Unlike AddItem, AddRange keeps the null entry.
            combo.AddRange(new object[] { "d", null });
            Assert.Equal(new object[] { "a", "b", "c", "d", null }, combo.Items);
        }

        [Fact]
        public void RemoveItemRaisesSelectionChangedThenItemRemovedAndDropsItsShortcuts()
        {
            combo.AddRange(new object[] { "a", "b", "c" });
            combo.AddShortcut("Red", new List<object> { "b", "c" });
            combo.SelectItem("b", true);
            Click();
            Click();
            List<string> log = new List<string>();
            combo.SelectionChanged += () => log.Add("changed");
            combo.ItemRemoved += o => log.Add("removed " + o);
            combo.RemoveItem("b");
            // Once b is gone the items are a and c, so index 0 names a.
            combo.RemoveItem(0);
            combo.RemoveItem("x");
            combo.RemoveItem(5);
            // SelectionChanged comes before ItemRemoved, and it is raised for a as well, though a
            // was never ticked; the missing x and index 5 add nothing.
            Assert.Equal(new[] { "changed", "removed b", "changed", "removed a" }, log);
            Assert.Equal(new object[] { "c" }, combo.Items);
            // Red named b, so removing b dropped the whole shortcut, and selecting Red now ticks
            // nothing, not even c.
            combo.SelectShortcut("Red", true);
            Assert.Empty(combo.SelectedItems);
        }

        [Fact]
        public void ClearItemsEmptiesItemsAndShortcutsAndClosesTheMenu()
        {
            combo.AddRange(new object[] { "a", "b" });
            combo.AddShortcut("Red", new List<object> { "a" });
            combo.SelectItem("a", true);
            Click();
            List<string> log = new List<string>();
            combo.SelectionChanged += () => log.Add("changed");
            combo.ItemsCleared += () => log.Add("cleared");
            combo.ClearItems();
            // The selection is reported as changed before the clear itself is announced.
            Assert.Equal(new[] { "changed", "cleared" }, log);
            Assert.Empty(combo.Items);
            // Shortcut rows go too, so the panel holds no rows at all.
            Assert.Empty(Rows);
            Assert.False(MenuOpen);
        }

        [Fact]
        public void SelectItemSetsTheStatesThatAreReadBack()
        {
            combo.AddRange(new object[] { "a", "b", "c" });
            int changes = 0;
            combo.SelectionChanged += () => changes++;
            combo.SelectItem("a", true);
            combo.SelectItem(2, true);
            Assert.Equal(new object[] { "a", "c" }, combo.SelectedItems);
            Assert.True(combo.GetItemState("c"));
            Assert.False(combo.GetItemState(1));
            Assert.Equal(2, changes);
            NotFound("x not found.", () => combo.GetItemState("x"));
            NotFound("Item N°5 not found.", () => combo.GetItemState(5));
        }

        [Fact]
        public void ShortcutsTickTheirItemsAndStandAboveTheSeparator()
        {
            combo.AddRange(new object[] { "a", "b", "c" });
            combo.AddShortcut("Red", new List<object> { "a", "b" });
            // Shortcut boxes come first, then a Separator control, then one box per item.
            Assert.Equal(new[] { "Red", "Separator", "a", "b", "c" }, Rows.Select(r => r is CheckBox ? r.Text : r.GetType().Name));
            // Shortcut names are matched without regard to case.
            combo.SelectShortcut("RED", true);
            Assert.Equal(new object[] { "a", "b" }, combo.SelectedItems);
            combo.SelectShortcut("red", false);
            Assert.Empty(combo.SelectedItems);
            combo.RemoveShortcut("Red");
            // With the last shortcut removed, the separator goes as well.
            Assert.Equal(new[] { "a", "b", "c" }, Rows.Select(r => r.Text));
        }

        [Fact]
        public void LeftClickOpensTheMenuUnderTheControlAndFocusLeavingClosesIt()
        {
            combo.AddRange(new object[] { "a", "b" });
            int changes = 0;
            combo.SelectionChanged += () => changes++;
            Click();
            Assert.True(MenuOpen);
            Assert.Equal(new Point(combo.Left, combo.Bottom + 1), Menu.Location);
            // While the menu is open, the summary shows "Editing" instead of a count.
            Assert.Equal("Editing", Summary);
            CheckBox a = (CheckBox)Rows[0];
            typeof(CheckBox).GetMethod("OnClick", Private).Invoke(a, new object[] { EventArgs.Empty });
            Assert.True(a.Checked);
            // Ticking a box inside the open menu raises nothing yet; the single change is reported
            // once the menu closes.
            Assert.Equal(0, changes);
            other.Focus();
            // Lets the focus messages run, so the menu's lost-focus handling takes place.
            Application.DoEvents();
            Assert.False(MenuOpen);
            Assert.Equal(1, changes);
            Assert.Equal("1 Selected", Summary);
            // Each layout of the menu must leave a box with one set of focus handlers.
            int lost = 0;
            Action count = () => lost++;
            EventInfo hasLostFocus = Menu.GetType().GetEvent("HasLostFocus", Private);
            // HasLostFocus is private, so the counter is attached through its add accessor, with
            // CreateDelegate converting the Action to the event's own delegate type.
            hasLostFocus.GetAddMethod(true).Invoke(Menu, new object[] { Delegate.CreateDelegate(hasLostFocus.EventHandlerType, count.Target, count.Method) });
            typeof(CheckBox).GetMethod("OnLostFocus", Private).Invoke(Rows[0], new object[] { EventArgs.Empty });
            Assert.Equal(1, lost);
            Click();
            Click();
            Assert.False(MenuOpen);
        }

        [Fact]
        public void SpaceOrReturnOpensAndClosesTheMenu()
        {
            combo.AddItem("a");
            // Keys other than Space and Return leave the menu as it is.
            Key(Keys.A);
            Assert.False(MenuOpen);
            Key(Keys.Space);
            Assert.True(MenuOpen);
            Key(Keys.Return);
            Assert.False(MenuOpen);
        }

        [Fact]
        public void SummaryAndTooltipNameTheSelectedShortcutsOnlyWhenTheirItemsAreTheSelection()
        {
            combo.AddRange(new object[] { "x", "a", "b", "c", "d" });
            Assert.Equal("No Selection", Summary);
            combo.AddShortcut("Red", new List<object> { "a", "b" });
            // Blue's copy of b is taken after the renumbering that Red's copy missed.
            combo.RemoveItem("x");
            combo.AddShortcut("Blue", new List<object> { "b", "c" });
            combo.SelectShortcut("Red", true);
            combo.SelectShortcut("Blue", true);
            // Red gives a and b and Blue gives b and c, so three items are ticked; both names are
            // shown because the ticked set is exactly the union of the two shortcuts.
            Assert.Equal("3 Selected (Red, Blue)", Summary);
            ToolTip toolTip = (ToolTip)typeof(CheckComboBox).GetField("toolTip", Private).GetValue(combo);
            Assert.Equal("3 Selected (Red, Blue)", toolTip.GetToolTip(combo));
            combo.SelectItem("d", true);
            // d is in neither shortcut, so the four ticked items no longer equal Red plus Blue,
            // and the names are dropped.
            Assert.Equal("4 Selected", Summary);
            // The arrow is painted in any ForeColor, not only a system colour.
            combo.ForeColor = Color.Red;
            using (Bitmap bitmap = new Bitmap(combo.Width, combo.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    Call("OnPaint", new PaintEventArgs(graphics, combo.ClientRectangle));
                // This pixel is expected to lie on the arrow.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(combo.Width - 9, 8).ToArgb());
            }
        }

        [Fact]
        public void MenuGrowsToItsWidestEntryWithinTheParentAndClosesOnMoveOrResize()
        {
            combo.AddItem("a");
            Click();
            // With only a short entry, the menu is exactly as wide as the control.
            Assert.Equal(combo.Width, Menu.Width);
            Click();
            combo.AddItem(new string('w', 30));
            Click();
            // A wide entry makes the menu wider, but never past the parent's right edge when it
            // starts at the control's Left.
            Assert.InRange(Menu.Width, combo.Width + 1, form.ClientSize.Width - combo.Left);
            Click();
            combo.AddRange(Enumerable.Range(0, 50).Select(i => (object)new string('m', 20 + i)).ToArray());
            Click();
            // Fifty entries of 20 to 69 characters overflow both ways, so the menu is clipped to
            // the form and its panel scrolls in both directions.
            Assert.True(Menu.Right <= form.ClientSize.Width && Menu.Bottom <= form.ClientSize.Height);
            Assert.True(MenuPanel.VerticalScroll.Visible && MenuPanel.HorizontalScroll.Visible);
            combo.Left += 5;
            Assert.False(MenuOpen);
            Click();
            combo.Width += 5;
            Assert.False(MenuOpen);
            combo.MinimumSize = new Size(10, 10);
            // Asking for a smaller minimum still reads back 85 by 21, so the control keeps its own
            // floor.
            Assert.Equal(new Size(85, 21), combo.MinimumSize);
        }
        #endregion

        #region Rules
        [Fact]
        public void RemoveItemDropsTheShortcutOfALaterItemAfterAnEarlierRemoval()
        {
            combo.AddRange(new object[] { "a", "b", "c" });
            combo.AddShortcut("Blue", new List<object> { "b", "c" });
            combo.RemoveItem("a");
            // c was index 2 when Blue was made and index 1 when removed, yet Blue is still found
            // and dropped.
            combo.RemoveItem("c");
            combo.SelectShortcut("Blue", true);
            Assert.Empty(combo.SelectedItems);
            Assert.Equal("No Selection", Summary);
        }

        [Fact]
        public void SelectionChangedComparesWithTheSelectionTakenAtOpening()
        {
            combo.AddRange(new object[] { "a", "b" });
            int changes = 0;
            combo.SelectionChanged += () => changes++;
            Click();
            combo.SelectItem("a", true);
            combo.SelectItem("b", true);
            combo.SelectItem("a", false);
            combo.SelectItem("b", false);
            // Against the empty selection taken at opening, the states {a}, {a,b} and {b} each
            // differ, but the final {} matches it, so three changes, not four.
            Assert.Equal(3, changes);
        }

        [Fact]
        public void ItemAndShortcutTicksKeepEachOtherInStep()
        {
            combo.AddRange(new object[] { "a", "b", "c" });
            combo.AddShortcut("Red", new List<object> { "a", "b" });
            combo.AddShortcut("Blue", new List<object> { "b", "c" });
            combo.SelectItem("a", true);
            combo.SelectItem("b", true);
            Assert.Equal("2 Selected (Red)", Summary);
            combo.SelectShortcut("Blue", true);
            Assert.Equal("3 Selected (Red, Blue)", Summary);
            combo.SelectShortcut("Blue", false);
            // Unticking Blue unticks b as well, though Red shares it; only a is left, so Red is no
            // longer named.
            Assert.Equal("1 Selected", Summary);
        }

        [Fact]
        public void MissingItemsAndUnknownShortcutNamesChangeNothing()
        {
            combo.AddRange(new object[] { "a", "b" });
            combo.AddShortcut("Red", new List<object> { "a" });
            combo.SelectItem("x", true);
            combo.SelectItem(-1, true);
            combo.SelectShortcut("Blue", true);
            combo.RemoveShortcut("Blue");
            Assert.Empty(combo.SelectedItems);
            // Red's box plus a and b: the unknown shortcut name created and removed nothing.
            Assert.Equal(3, Rows.Count(r => r is CheckBox));
        }
        #endregion
    }
}
