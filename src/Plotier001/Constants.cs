using System;
using System.Xml.Linq;


namespace Plotier001
{
    /// <summary>
    /// KML の名前空間
    /// </summary>
    public static class Constants
    {
        public static readonly XNamespace Kml22ns="http://www.opengis.net/kml/2.2";

        /// <summary>
        /// Placemark に追加する独自情報 (Jpeg サムネイル) の名前空間
        /// </summary>
        public static readonly XNamespace MyExtns="http://www.mapvendor.example/plotier/ext";
    }
}
