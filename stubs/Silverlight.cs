// Stand-ins for the Silverlight types that Util and GPSInfoFromFile touch (Silverlight does not run here):
// used members only.
using System;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : System.Windows.Media.ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
        }
    }
}
