/*
 * Opens a window with a CheckComboBox and a label, fills the box with four colors and a "Warm"
 * shortcut, and copies the selection into the label and console on each SelectionChanged event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RalveBex.Controls;

namespace Example
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs the UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Form form = new Form { Text = "CheckComboBox", ClientSize = new Size(320, 240) };
            CheckComboBox combo = new CheckComboBox { Location = new Point(12, 12) };
            Label label = new Label { Location = new Point(170, 14), AutoSize = true };
            form.Controls.Add(combo);
            form.Controls.Add(label);

            combo.AddRange(new object[] { "Red", "Green", "Blue", "Yellow" });
            combo.AddShortcut("Warm", new List<object> { "Red", "Yellow" });
            combo.SelectionChanged += () =>
            {
                // Red and Yellow selected would give "Red, Yellow".
                label.Text = string.Join(", ", combo.SelectedItems);
                Console.WriteLine("Selected: " + label.Text);
            };

            // Runs the message loop until the form closes.
            Application.Run(form);
        }
    }
}
