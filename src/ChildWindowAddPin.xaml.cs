/*
 * Collects a name and description for a new pin at the map viewport point given to the
 * constructor. On OK the point is turned into a latitude and longitude through the root page's
 * map. If that works, a pin is added to the page's plots, the pins are redrawn and the dialog
 * closes with true. Otherwise it closes with false and adds nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Plotier001
{
    public partial class ChildWindowAddPin : ChildWindow
    {
        /// <summary>
        /// Pixel position on the map view; it is converted to a location only on OK, against the
        /// map's view at that moment.
        /// </summary>
        Point viewportPoint;
        public ChildWindowAddPin(Point viewportPoint)
        {
            InitializeComponent();
            this.viewportPoint = viewportPoint;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            MainPage mainpage = Application.Current.RootVisual as MainPage;
            Microsoft.Maps.MapControl.Location loc;
            // If conversion fails, no pin is created.
            if (mainpage.Map.TryViewportPointToLocation(viewportPoint, out loc))
            {
                MySinglePinn mySinglePinn = new MySinglePinn()
                {
                    Name=this.textBoxName.Text,
                    Description="<div>"+Util.MakeHtml(this.textBoxDescription.Text)+"</div>",
                    Latitude = loc.Latitude,
                    Longitude = loc.Longitude,
                };

                mainpage.plots.Add(mySinglePinn);
                // Redraw after Add so the new pin shows up.
                mainpage.UpdatePins();
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The default name is a fixed prefix plus a 14-digit timestamp, which makes repeated
            // pins distinct.
            this.textBoxName.Text = "ピン " + DateTime.Now.ToString("yyyyMMddHHmmss");
            // Selecting the default text lets typing replace it at once.
            this.textBoxName.SelectAll();
            this.textBoxName.Focus();
        }
    }
}
