/*
 * Turns GPS values from a JPEG into a map pin. The degree, minute and second values for each axis,
 * plus a hemisphere letter, become one signed decimal degree. An optional small image is written
 * into a byte array for the pin. ProcessJpeg drives the flow: it calls convert once per axis, then
 * reads DecimalDegrees.
 */
using System;
using System.Linq;
using SilverlightGPSInfo001;
using System.IO;
using System.Windows.Media.Imaging;
using ImageTools.IO.Png;
using ImageTools.IO.Bmp;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Gif;
using ImageTools;

namespace Plotier001
{
    public class GPSInfoFromFile
    {
        static void sample(string fn)
        {
            Point pLat = new Point();
            Point pLong = new Point();

            BitmapImage originalBitmapImage = new BitmapImage(new Uri(fn));
        }

        /// <summary>
        /// src must hold degrees, minutes and seconds at indexes 0, 1 and 2; a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        static void convert( Point dst, char srcref, double[] src )
        {
            dst.r = srcref.ToString();
            dst.ss = src[2];
            dst.mm = src[1];
            dst.dd = src[0];
        }

        internal static MySinglePinn ProcessJpeg(DateTime dateTime, JpegGps jpeg, ExtendedImage small=null, string description=null)
        {
            byte[] imageData=null;
            if( small!=null ){
                using (MemoryStream stream = new MemoryStream())
                {
                    small.WriteToStream(stream);
                    stream.Close();
                    // MemoryStream.ToArray still returns the data after Close, so closing first
                    // loses nothing.
                    imageData = stream.ToArray();
                }
            }

            Point pLat = new Point();
            Point pLong = new Point();

            convert(pLat, jpeg.ImageInfo.GpsLatRef, jpeg.ImageInfo.GpsLat);
            convert(pLong, jpeg.ImageInfo.GpsLongRef, jpeg.ImageInfo.GpsLong);

            MySinglePinn mySinglePinn = new MySinglePinn()
            {
                Latitude = pLat.DecimalDegrees,
                Longitude = pLong.DecimalDegrees,
                Name = "fromJpeg" + dateTime.ToString("yyyyMMddHHmmss"),
                Description = description ?? "",
                smallJpegImage=imageData,
            };

            return mySinglePinn;
        }

        public class Point
        {
            public string r { get; set; }
            public double dd { get; set; }
            public double mm { get; set; }
            public double ss { get; set; }

            public double DecimalDegrees
            {
                get
                {
                    // For example, dd 40, mm 30, ss 36 with r "S" gives -(40 + 0.5 + 0.01) =
                    // -40.51. Any other letter, or null, counts as positive.
                    return (r == "S" || r == "W" ? -1 : 1) * (dd + mm / 60.0 + ss / 3600.0);
                }
            }
        }
    }
}
