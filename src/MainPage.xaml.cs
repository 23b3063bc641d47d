/*
 * Hosts a map page that shows the pins held in a Plots object and lets the user add, drag, load,
 * save and list them, and can also place pins from GPS data stored in JPEG files. On load, the
 * pins come either from a downloaded XML document combined with the startup parameters, or from
 * the parameters alone. Every later change to plots is followed by UpdatePins, which clears and
 * rebuilds all pin visuals and the optional connecting line. Dragging works only because the
 * mouse-down handler records downPosition before the mouse-up handler compares against it. JPEG
 * import runs on a worker thread that hands each file's UI work to the dispatcher and waits for it
 * before taking the next file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Linq;
using ImageTools;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Maps.MapControl;
using Microsoft.Maps.MapControl.Core;
using Microsoft.Maps.MapControl.Common;
using System.Reflection;
using SilverlightGPSInfo001;
using System.Threading;

using System.Windows.Browser;
using ImageTools.IO.Bmp;
using ImageTools.IO.Png;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Gif;
using ImageTools.IO;
using ImageTools.Utils;
using ImageTools.Filtering;

namespace Plotier001
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Current pin collection; each load path assigns a fresh instance, and UpdatePins always
        /// draws whatever this field holds at the moment it is called.
        /// </summary>
        public Plots plots = new Plots();
        /// <summary>
        /// Startup options read throughout: ReadOnly gates editing, Line toggles the polyline, and
        /// SourceUrl, Latitude, Longtitude and Zoom decide the initial view.
        /// </summary>
        public StartupParams Params;
        /// <summary>
        /// Layer created in UserControl_Loaded that holds the lettered image pins, so UpdatePins
        /// depends on the control having loaded first.
        /// </summary>
        private MapLayer m_PushpinLayer;
        /// <summary>
        /// Map-relative point of the last mouse-down on a pin; the mouse-up handler compares
        /// against it to tell a click from a drag.
        /// </summary>
        private Point downPosition;

        public MainPage(StartupParams p)
        {
            InitializeComponent();
            Params = p;
            // Disables the file and new-document buttons for a read-only page; adding by
            // double-click is blocked separately in Map_MouseDoubleClick.
            setButtonsAsReadonly(p.ReadOnly);

            // Registers the BMP, PNG, JPEG and GIF decoders with ImageTools so images of these
            // formats can be decoded during JPEG import.
            ImageTools.IO.Decoders.AddDecoder<BmpDecoder>();
            ImageTools.IO.Decoders.AddDecoder<PngDecoder>();
            ImageTools.IO.Decoders.AddDecoder<JpegDecoder>();
            ImageTools.IO.Decoders.AddDecoder<GifDecoder>();
        }

        private void setButtonsAsReadonly(bool isReadOnly)
        {
            buttonDownload.IsEnabled = !isReadOnly;
            buttonJpeg.IsEnabled = !isReadOnly;
            buttonNew.IsEnabled = !isReadOnly;
            buttonUpload.IsEnabled = !isReadOnly;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The layer is added to the map so that its children are positioned by map location
            // rather than by screen coordinates.
            m_PushpinLayer = new MapLayer();
            Map.Children.Add(m_PushpinLayer);

            // With a source URL, the pins come from the downloaded XML plus the parameters, and
            // the view is set only after the download completes.
            if (Params.SourceUrl != null)
            {
                WebClient c = new WebClient();
                c.DownloadStringCompleted += new DownloadStringCompletedEventHandler((obj, ea) =>
                    {
                        try
                        {
                            // ea.Result throws if the download failed, which lands in the catch
                            // below and shows the error text to the user.
                            XDocument doc = XDocument.Parse(ea.Result);
                            plots = new Plots();
                            plots.LoadFromParams(Params);
                            plots.LoadFromXDocument(doc);
                            UpdatePins();
                            // An explicit centre is used only when both coordinates are non-zero;
                            // for example, latitude 0 with longitude 139 still falls back to
                            // fitting the bounding box of all pins.
                            if (Params.Latitude != 0 && Params.Longtitude != 0)
                            {
                                Map.SetView(new Location(Params.Latitude, Params.Longtitude), Params.Zoom);
                            }
                            else
                            {
                                Map.SetView(new LocationRect(plots.GetUpperLeft(), plots.GetLowerRight()));
                            }
                        }
                        catch (Exception err)
                        {
                            MessageBox.Show(err.ToString());
                        }
                    });
                // RelativeOrAbsolute lets SourceUrl be given either as a relative or as a full
                // URL.
                c.DownloadStringAsync(new Uri(Params.SourceUrl, UriKind.RelativeOrAbsolute));
            }
            else
            {
                // Fixed default centre and zoom, which stay in place when the parameters supply no
                // pins.
                Map.Center = new Location(35.6981983703987, 139.692351437732);
                Map.ZoomLevel = 11;
                plots = new Plots();
                plots.LoadFromParams(Params);
                // Fitting the view is skipped for an empty collection, which has no pins to form a
                // bounding box from.
                if (plots.GetPinns().Count() > 0)
                {
                    UpdatePins();
                    Map.SetView(new LocationRect(plots.GetUpperLeft(), plots.GetLowerRight()));
                }
            }
        }

        private void buttonUpload_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            if (ofd.ShowDialog() == true)
            {
                // A fresh Plots is read from the chosen file; the map then centres at close zoom
                // on the last pin, or keeps its current view if the file had none.
                using (var st = ofd.File.OpenRead())
                {
                    plots = new Plots();
                    plots.Load(st);
                    UpdatePins();
                    var o = plots.GetPinns().LastOrDefault();
                    if (o != null)
                    {
                        Map.Center = new Location(o.Latitude, o.Longitude);
                        Map.ZoomLevel = 18;
                    }
                }
            }
        }

        public void UpdatePins()
        {
            UpdateMapName();

            // Matching children are copied with ToArray first, because removing items from
            // Children while enumerating it directly would break the enumeration.
            var items = m_PushpinLayer.Children.OfType<Image>().ToArray();
            foreach (var i in items)
            {
                m_PushpinLayer.Children.Remove(i);
            }

            var pp = Map.Children.OfType<Pushpin>().ToArray();
            foreach (var i in pp)
            {
                Map.Children.Remove(i);
            }

            var pl = Map.Children.OfType<MapPolyline>().ToArray();
            foreach (var i in pl)
            {
                Map.Children.Remove(i);
            }

            // Up to 26 pins each get an image lettered by position, so the third pin has index 2
            // and becomes 'C'. With more than 26 pins, every pin becomes a plain Pushpin, so
            // letters never run past Z.
            if (plots.GetPinns().Count() <= 26)
            {
                foreach (var o in plots.GetPinns().Select((pin, index) => new { pin = pin, index = index }))
                {
                    Image img = new Image();
                    img.Source = Util.GetAlphaPin((char)(o.index+'A'));
                    img.Width=40;
                    img.Height=40;
                    img.MouseLeftButtonDown += new MouseButtonEventHandler(pinn_MouseLeftButtonDown);
                    img.MouseLeftButtonUp += new MouseButtonEventHandler(pinn_MouseLeftButtonUp);
                    // Tag carries the pin object so the mouse handlers can tell which pin was
                    // pressed.
                    img.Tag = o.pin;

                    // The BottomLeft origin anchors the image's bottom-left corner at the pin's
                    // location.
                    m_PushpinLayer.AddChild(img, new Location(o.pin.Latitude,o.pin.Longitude), PositionOrigin.BottomLeft);
                }
            }
            else
            {
                foreach (var o in plots.GetPinns())
                {
                    Pushpin img = new Pushpin();
                    img.Location = new Location(o.Latitude, o.Longitude);
                    img.MouseLeftButtonDown += new MouseButtonEventHandler(pinn_MouseLeftButtonDown);
                    img.MouseLeftButtonUp += new MouseButtonEventHandler(pinn_MouseLeftButtonUp);
                    img.Tag = o;

                    // Plain pushpins go straight onto the map rather than into m_PushpinLayer,
                    // which is why the clearing step removes them from Map.Children.
                    Map.Children.Add(img);
                }
            }
            // The polyline joins the pins in the order GetPinns returns them.
            if (Params.Line)
            {
                var pline = new MapPolyline();
                pline.Stroke = new SolidColorBrush(Colors.Black);
                pline.StrokeThickness = 5.0;
                pline.Opacity = 0.7;
                pline.Locations = new LocationCollection();
                foreach (var pin in plots.GetPinns())
                {
                    pline.Locations.Add(new Location(pin.Latitude, pin.Longitude));
                }
                Map.Children.Add(pline);
            }
        }

        public void UpdateMapName()
        {
            // With no name, the title falls back to the description in parentheses, or to an empty
            // string.
            var name = plots.Name;
            if (name == null)
            {
                if (!String.IsNullOrEmpty(plots.Description ?? "".Trim()))
                    name = "(" + (plots.Description ?? "") + ")";
                else
                    name = "";
            }
            textBlockTitle.Text = name;
        }

        /// <summary>
        /// Ends a press on a pin. A release near the press point opens the property window; any
        /// other release is treated as a drag, and the pin may be moved to the release point.
        /// </summary>
        void pinn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var pin = fe.Tag as MySinglePinn;
            // Releases the capture taken on mouse-down so the map receives mouse input again.
            fe.ReleaseMouseCapture();
            if (Util.IsNear(downPosition, e.GetPosition(Map)))
            {
                // The read-only flag is passed through to the property window.
                var x = new ChildWindowProperty(pin, Params.ReadOnly);
                x.Show();
                
            }
            else
            {
                // A drag only moves the pin after the user confirms with OK.
                var m1 = MessageBox.Show("You wished "+pin.Name + " to move here. OK?",
                    pin.Name,
                    MessageBoxButton.OKCancel);
                if (m1 == MessageBoxResult.OK)
                {
                    Location l;
                    // The pin moves only if the release point converts to a map location; it is
                    // removed, updated and re-added to plots rather than edited while still in the
                    // collection.
                    if (Map.TryViewportPointToLocation(e.GetPosition(Map), out l))
                    {
                        plots.Remove(pin);
                        pin.Latitude = l.Latitude;
                        pin.Longitude = l.Longitude;
                        plots.Add(pin);
                        UpdatePins();
                    }
                }
            }
        }

        void pinn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Captures the mouse so the matching mouse-up reaches this element even if the pointer
            // leaves it during a drag.
            var fe = sender as FrameworkElement;
            downPosition = e.GetPosition(Map);
            fe.CaptureMouse();
        }

        private void buttonDownload_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            if (dialog.ShowDialog() == true)
            {
                // The stream from OpenFile is disposed by using once Save has written into it.
                using (var o = dialog.OpenFile())
                {
                    plots.Save(o);
                }
            }
        }

        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            var f = new ChildWindowNew();
            f.Show();
        }

        private void Map_MouseDoubleClick(object sender, MapMouseEventArgs e)
        {
            // The page ignores double-clicks when read-only; otherwise marking the event handled
            // stops the map's own double-click handling.
            if (Params.ReadOnly == true)
                return;
            e.Handled = true;
            Location l;
            if (Map.TryViewportPointToLocation(e.ViewportPoint, out l))
            {
                // New pins are named with a timestamp to the second, so two pins added within the
                // same second share a name.
                var n = new MySinglePinn
                {
                    Name = "ピン "+DateTime.Now.ToString("yyyyMMddHHmmss"),
                    Description = "",
                    Latitude = l.Latitude,
                    Longitude = l.Longitude,
                };
                plots.Add(n);
                UpdatePins();
            }
        }

        private void buttonExplain_Click(object sender, RoutedEventArgs e)
        {
            // The version of the executing assembly is appended to the help text.
            var assemblyFullName = Assembly.GetExecutingAssembly().FullName;
            var assemblyShortName = new AssemblyName(assemblyFullName);
            MessageBox.Show(
@"KMLは2.2のみ対応します。
KMLのポイントにのみ対応します。他のシェイプは無視されます。
セーブを行うとき、正しいKMLファイルを出力しないかも知れません。
一部独自情報が追加されます。
ロードしてセーブすると扱えない情報は欠落します。
編集可能のとき、ダブルクリックでポイントを追加できます。
GPS情報を埋め込まれたJPEGファイルを読み込ませると、自動的のその位置にピンを置きます。複数の画像ファイルを一度に指定できます。
サーバ側で動作するアプリケーションではないので、保存しないデータは一切保存されません。保存したいデータに対してSaveボタンは必ず使用して下さい。
各種サービスから保存したファイルを開く場合は、必ず安全のため元データを上書きしないで使用して下さい。
1000ポイント程度まで扱えます。
詳しい情報は、http://www.mapvendor.example/plotier/をご参照ください。
Plotier Version "+assemblyShortName.Version+@"
");
        }

        /// <summary>
        /// Imports pins from the GPS data of one or more chosen JPEGs on a background thread, so
        /// the UI stays responsive while a progress window is shown.
        /// </summary>
        private void buttonJpeg_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // Select Many
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == true)
            {

                this.Cursor = Cursors.Wait;

                // Files are copied to an array before the thread starts, so the worker has a fixed
                // list to index into.
                var files = ofd.Files.ToArray();
                var status = new ChildWindowProgress();
                status.Show();
                // Each iteration posts its UI work through the Dispatcher and then blocks until
                // that work or the error callback has run, so files are processed one at a time.
                var th = new System.Threading.Thread(() =>
                    {
                        for (int i = 0; i < files.Count(); i++)
                        {
                            Action<string> ExplainError=null;
                            var item = files[i];
                            // A stop request is checked once per file, so a file already started
                            // finishes before the loop ends.
                            if (status.StopRequested)
                                break;
                            this.Dispatcher.BeginInvoke(() =>
                            {
                                status.updateStetus(i + 1,
                                    files.Count() + 1,
                                    String.Format("{0}/{1}",
                                    i + 1, files.Count()));
                            });
                            // A new event for each file; both the success callback and
                            // ExplainError set it, releasing the WaitOne below.
                            System.Threading.AutoResetEvent autoEvent = new System.Threading.AutoResetEvent(false);
                            ExplainError = (message) =>
                            {
                                this.Dispatcher.BeginInvoke(() =>
                                {
                                    this.Cursor = Cursors.Arrow;
                                    MessageBox.Show(message);
                                    // The wait cursor is restored unless the failing file is the
                                    // last one.
                                    if (i != files.Count() - 1)
                                    {
                                        this.Cursor = Cursors.Wait;
                                    }
                                    autoEvent.Set();
                                });
                            };
                            try
                            {
                                byte[] b;
                                // The whole file is read into memory once, so two independent
                                // streams can be built from it: one for GPS parsing and one for
                                // image decoding.
                                using (var s = item.OpenRead())
                                {
                                    b = new byte[s.Length];
                                    s.Read(b, 0, b.Length);
                                }
                                var jpeg = new JpegGps();
                                // GPS data is parsed before decoding starts; the result is read
                                // later inside the decode callback.
                                jpeg.ProcessFile(new MemoryStream(b));
                                // A single timestamp per file is used both in the description and
                                // by ProcessJpeg.
                                var now = DateTime.Now;
                                Util.LoadJpeg(new MemoryStream(b), (pic) =>
                                    {

                                        // The thumbnail is resized with a size argument of 200
                                        // before it is handed to the UI thread.
                                        var small = Util.MyResize(pic, 200);
                                        this.Dispatcher.BeginInvoke(() =>
                                        {
                                            // Files lacking either latitude or longitude are
                                            // reported and skipped instead of being added.
                                            if (jpeg.ImageInfo == null ||
                                                jpeg.ImageInfo.GpsLat == null ||
                                                jpeg.ImageInfo.GpsLong == null)
                                            {
                                                MessageBox.Show("" + item.Name +" does not have location information.");
                                            }
                                            else
                                            {
                                                var desc = "" + String.Format("{0:yyyy年MM月dd日\r\nHH時mm分ss秒追加}", now) +
                                                    "\r\n" + jpeg.DigestResult2 +
                                                    "\r\n" + "";
                                                this.plots.Add(GPSInfoFromFile.ProcessJpeg(now, jpeg, small, desc));
                                            }
                                            // After the last file, the map is redrawn and centred
                                            // at close zoom on the last pin.
                                            if (i == files.Count() - 1)
                                            {
                                                this.UpdatePins();
                                                var pin = this.plots.GetPinns().LastOrDefault();
                                                if (pin != null)
                                                {
                                                    this.Map.Center = new Location(pin.Latitude, pin.Longitude);
                                                    this.Map.ZoomLevel = 18;
                                                }
                                                this.Cursor = Cursors.Arrow;
                                            }
                                            autoEvent.Set();
                                        });
                                    },ExplainError);
                                // Blocks the worker thread, not the UI thread, until this file's
                                // callback has signalled.
                                autoEvent.WaitOne();
                            }
                            catch (Exception ex)
                            {
                                // Errors from reading or parsing a file are shown, and the loop
                                // carries on with the next file.
                                this.Dispatcher.BeginInvoke(() =>
                                    {
                                        MessageBox.Show(ex.ToString(),textBlockTitle.Text,MessageBoxButton.OK);
                                    });
                                
                            }
                        }
                        // The final redraw, cursor reset and closing of the progress window run
                        // once after the loop, including after a stop request.
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            this.UpdatePins();
                            this.Cursor = Cursors.Arrow;
                            status.Close();
                        });
                    });
                th.Start();
            }
        }

        private void buttonList_Click(object sender, RoutedEventArgs e)
        {
            // The list window receives the current pins from GetPinns.
            var ch = new ChildWindowListOfPins(plots.GetPinns());
            ch.Show();
        }

        private void buttonAll_Click(object sender, RoutedEventArgs e)
        {
            // Fits the view to the bounding box of all pins.
            Map.SetView(new LocationRect(plots.GetUpperLeft(), plots.GetLowerRight()));
        }
    }
}
