/*
 * Holds GPS latitude, longitude and altitude arrays plus reference characters, defaulting to null
 * and '?'.
 */
namespace SilverlightGPSInfo001
{
    public class ImageInfo_t
    {
        public double[] GpsLat = null;
        public double[] GpsLong = null;
        public double[] GpsAltt = null;
        public char GpsLatRef = '?';
        public char GpsLongRef = '?';
        public char GpsAltRef = '?';
    }
}
