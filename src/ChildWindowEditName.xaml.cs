/*
 * Dialog whose OK and Cancel buttons set DialogResult to true or false; setting DialogResult
 * closes the ChildWindow and reports the choice to its opener.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Plotier001
{
    public partial class ChildWindowEditName : ChildWindow
    {
        public ChildWindowEditName()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
