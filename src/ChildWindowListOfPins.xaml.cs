/*
 * Shows the given pins by binding them as the ItemsSource of listBoxPins; the OK handler closes
 * the window with a true DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Plotier001
{
    public partial class ChildWindowListOfPins : ChildWindow
    {
        public ChildWindowListOfPins(IEnumerable<MySinglePinn> pins)
        {
            InitializeComponent();
            listBoxPins.ItemsSource = pins;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
