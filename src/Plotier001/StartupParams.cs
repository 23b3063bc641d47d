/*
 * Reads startup settings once, in the constructor, from the host's key/value init parameters into
 * read-only properties: a source URL, map centre and zoom, two flags and 26 markers. Missing keys
 * become null, 0 or false, so every property is set even when the dictionary is empty. Values that
 * are present but malformed make the constructor throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace Plotier001
{
    /// <summary>
    /// Silverlight の InitParams から読み取った起動パラメータ
    /// </summary>
    public class StartupParams
    {
        /// <summary>
        /// ピン A～Z に対応するマーカー
        /// </summary>
        public class Marker
        {
            public double Latitude { get; set; }
            public double Longtitude { get; set; }
            public string Description { get; set; }
            public string Url { get; set; }

            public bool IsActive()
            {
                // Both coordinates must be non-zero, so a marker whose Latitude or Longtitude key
                // is absent, and so read as 0, counts as inactive.
                return Latitude != 0 && Longtitude != 0;
            }
        }

        IDictionary<string, string> initParams;

        public StartupParams(IDictionary<string, string> initParams)
        {
            this.initParams=initParams;
            SourceUrl=getString("SourceUrl");
            Latitude=getDouble("Latitude");
            Longtitude=getDouble("Longtitude");
            Zoom=getDouble("Zoom");
            ReadOnly=getBool("ReadOnly");
            Line=getBool("Line");
            // Marker i reads keys suffixed with i: the third marker reads Latitude3, Longtitude3,
            // Description3 and Url3, and array index 0 holds marker 1.
            Markers=Enumerable.Range(1, 26).Select(i => new Marker
            {
                Latitude=getDouble("Latitude"+i),
                Longtitude=getDouble("Longtitude"+i),
                Description=getString("Description"+i),
                Url=getString("Url"+i),
            }).ToArray();
        }

        public string SourceUrl { get; private set; }
        public double Latitude { get; private set; }
        public double Longtitude { get; private set; }
        public double Zoom { get; private set; }
        public bool ReadOnly { get; private set; }
        public bool Line { get; private set; }
        public Marker[] Markers { get; private set; }

        string getString(string key)
        {
            string value;
            return initParams.TryGetValue(key, out value) ? value : null;
        }

        double getDouble(string key)
        {
            string value=getString(key);
            // Parsing with the invariant culture makes "35.68" read the same in every locale; a
            // missing key gives 0, and an unparsable value throws FormatException.
            return value == null ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }

        bool getBool(string key)
        {
            string value=getString(key);
            // A missing key gives false; otherwise bool.Parse accepts true or false in any letter
            // case and throws on anything else.
            return value != null && bool.Parse(value);
        }
    }
}
