/*
 * Shows and edits one pin's properties. The constructor keeps the pin and disables the edit
 * buttons when read-only. update() redraws the name, description, thumbnail, picture button label
 * and link from the pin. Each edit (name, description, picture) writes straight into the pin and
 * then calls update. Removal deletes the pin from the root page's plots. The dialog's own Cancel
 * does not undo edits that were already applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ImageTools;

namespace Plotier001
{
    public partial class ChildWindowProperty : ChildWindow
    {
        /// <summary>
        /// The pin on display; all edits are written into this object directly.
        /// </summary>
        private MySinglePinn pin;
        public ChildWindowProperty(MySinglePinn pin, bool isReadOnly)
        {
            this.pin = pin;
            InitializeComponent();
            // Read-only mode disables these four buttons; the hyperlink button stays usable.
            this.buttonEditDesc.IsEnabled = !isReadOnly;
            this.buttonEditName.IsEnabled = !isReadOnly;
            this.buttonPic.IsEnabled = !isReadOnly;
            this.buttonRemove.IsEnabled = !isReadOnly;
            // Only the link is set up here; the full redraw waits for Loaded.
            updateUrlInfo();
        }

        void updateUrlInfo()
        {
            var url = pin.GetUrl();
            // A null or empty URL hides the link button; otherwise the URL is shown as its text
            // and kept in Tag for the click handler.
            if (string.IsNullOrEmpty(url) )
            {
                this.buttonHyperLink.Visibility = Visibility.Collapsed;
                return;
            }
            this.buttonHyperLink.Visibility = Visibility.Visible;
            this.buttonHyperLink.Content = url;
            this.buttonHyperLink.Tag = url;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            var mb = MessageBox.Show("本当に"+pin.Name+"を削除しますか?", pin.Name, MessageBoxButton.OKCancel);
            // Any answer other than OK cancels the removal.
            if (mb != MessageBoxResult.OK)
            {
                return;
            }

            MainPage mainpage = Application.Current.RootVisual as MainPage;
            // Remove the pin, redraw the map pins, then close with true.
            mainpage.plots.Remove(pin);
            mainpage.UpdatePins();
            this.DialogResult = true;
        }

        void update(Action completion=null)
        {
            this.textBlockName.Text = pin.Name;
            this.textBlockDescription.Text = pin.CoockedDescription;

            // The stored JPEG bytes are decoded through a MemoryStream. The button label switches
            // between remove and add to match the same null check that buttonPic_Click uses.
            if (pin.smallJpegImage != null)
            {
                this.Cursor = Cursors.Wait;
                this.imageSmall.Loaded += (o, ea) => {
                };
                BitmapImage img = new BitmapImage();
                img.SetSource(new System.IO.MemoryStream(pin.smallJpegImage));

                this.Cursor = Cursors.Arrow;

                this.imageSmall.Source = img;
                this.buttonPic.Content = "画像削除";
            }
            else
            {
                this.imageSmall.Source = null;
                this.buttonPic.Content = "画像追加";
            }

            updateUrlInfo();
        }
        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // First full redraw of the dialog.
            update(() => { });
        }

        private void buttonEditName_Click(object sender, RoutedEventArgs e)
        {
            var form = new ChildWindowEditName();
            form.textBoxName.Text = pin.Name;
            // Only an OK result writes the new name back; cancelling the sub-dialog leaves the pin
            // unchanged.
            form.Closed += (object obj, EventArgs ea) => {
                if (form.DialogResult == true)
                {
                    pin.Name = form.textBoxName.Text;
                    update();
                }
            };
            form.Show();
        }

        private void buttonEditDesc_Click(object sender, RoutedEventArgs e)
        {
            var form = new ChildWindowEditdesc();
            // The box is filled with CoockedDescription, and the edited text is stored back
            // through Util.MakeHtml.
            form.textBoxDesc.Text = pin.CoockedDescription;
            form.Closed += (object obj, EventArgs ea) =>
            {
                if (form.DialogResult == true)
                {
                    pin.Description = Util.MakeHtml( form.textBoxDesc.Text);
                    update();
                }
            };
            form.Show();
        }

        void addPicture()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            bool? result = ofd.ShowDialog();
            // A cancelled or dismissed file dialog returns without changes.
            if (result != true)
            {
                return;
            }
            // The wait cursor stays until the success callback or the error callback resets it.
            this.Cursor = Cursors.Wait;

            Util.LoadJpeg( ofd.File.OpenRead(),
                (pic) => {
                    // The loaded picture is scaled with Util.MyResize at 200, then written out as
                    // the pin's thumbnail bytes.
                    var pic2=Util.MyResize( pic, 200);

                    using (MemoryStream stream = new MemoryStream())
                    {
                        pic2.WriteToStream(stream);
                        // MemoryStream.ToArray still returns the contents after Close.
                        stream.Close();
                        this.pin.smallJpegImage=stream.ToArray();
                    }

                    // The cursor reset and redraw go through the Dispatcher so they run on the UI
                    // thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Cursor = Cursors.Arrow;
                        update();
                    }));
                },
                (ex)=>{
                    this.Cursor=Cursors.Arrow;
                    MessageBox.Show(ex);
                });
        }

        void removePicture()
        {
            var mb= MessageBox.Show("このピンの画像を削除してよろしいですか?", (string)this.Title, MessageBoxButton.OKCancel);
            // The image is cleared only on OK.
            if (mb == MessageBoxResult.OK)
            {
                this.pin.smallJpegImage = null;
                update();
            }
        }

        private void buttonPic_Click(object sender, RoutedEventArgs e)
        {
            if (pin.smallJpegImage == null)
            {
                addPicture();
            }else
            {
                removePicture();
            }
        }

        private void buttonHyperLink_Click(object sender, RoutedEventArgs e)
        {
            // The unsaved-data warning is added only when editing is enabled, because only then
            // could unsaved edits exist.
            var thisPageDiscardWarnstring= this.buttonEditName.IsEnabled ? "セーブされていない情報は全て失われます。" : "";
            var mb = MessageBox.Show("このページを離れようとしています。"+
                thisPageDiscardWarnstring+"現在位置も残りません。移動してよろしいですか?",
                (string)this.Title, MessageBoxButton.OKCancel);
            if (mb == MessageBoxResult.OK)
            {
                // Navigates the whole browser window to the stored URL, which leaves the
                // application page.
                HtmlPage.Window.Navigate(new Uri((string)this.buttonHyperLink.Tag));
            }
        }
    }
}
