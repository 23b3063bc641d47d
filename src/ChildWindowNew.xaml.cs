/*
 * Starts a new map. On OK the root page's plot collection is replaced by an empty Plots that takes
 * its name and description from the text boxes, and then the pins and map title are refreshed.
 * Cancel leaves the current plots untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Plotier001
{
    public partial class ChildWindowNew : ChildWindow
    {
        public ChildWindowNew()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            MainPage mainpage = Application.Current.RootVisual as MainPage;

            // Assigning a new Plots drops every existing pin from the page.
            mainpage.plots = new Plots();
            mainpage.plots.Name = this.textBoxName.Text;
            mainpage.plots.Description= this.textBoxDescription.Text;

            // These run after the assignment so they read the new collection.
            mainpage.UpdatePins();
            mainpage.UpdateMapName();
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Same timestamped default as new pins; unlike the pin dialog, focus is not set here.
            this.textBoxName.Text = "地図" + DateTime.Now.ToString("yyyyMMddHHmmss");
            this.textBoxName.SelectAll();
        }
    }
}
