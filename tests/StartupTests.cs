/*
 * Tests for StartupParams, which reads numbered marker slots and settings from a string
 * dictionary, and for how Plots turns those markers into pins, merges them with pins from a KML
 * document, and computes the bounds. The key spelling "Longtitude" is the one the parameters use.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Plotier001;
using Xunit;

namespace Plotier001.Tests
{
    public class StartupTests
    {
        [Fact]
        public void MarkersBecomeLetteredPinsForActiveSlotsOnly()
        {
            // Slot 2 has a latitude but no longitude, so it is inactive and makes no pin. The
            // letters follow the order of active slots only, so slot 3 becomes B, not C.
            var p = new StartupParams(new Dictionary<string, string>
            {
                { "Latitude1", "35.681" }, { "Longtitude1", "139.767" },
                { "Description1", "東京駅" }, { "Url1", "http://www.example.com/tokyo" },
                { "Latitude2", "34.7" },
                { "Latitude3", "34.702" }, { "Longtitude3", "135.495" },
            });
            var plots = new Plots();
            plots.LoadFromParams(p);

            var pins = plots.GetPinns().ToArray();
            Assert.Equal(new[] { "A", "B" }, pins.Select(c => c.Name));
            Assert.Equal(135.495, pins[1].Longitude);
            // The description and URL are joined with one space, so GetUrl finds the URL in the
            // description. A marker without either shows its letter as the description.
            Assert.Equal("東京駅 http://www.example.com/tokyo", pins[0].CoockedDescription);
            Assert.Equal("http://www.example.com/tokyo", pins[0].GetUrl());
            Assert.Equal("B", pins[1].CoockedDescription);
            Assert.Null(pins[1].GetUrl());
        }

        [Fact]
        public void ParamsReadWithInvariantCultureAndDefaultWhenAbsent()
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the comma is the decimal separator, so "12.5" parsed with the current
            // culture would not give 12.5. Passing here shows the values are read with the
            // invariant culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var p = new StartupParams(new Dictionary<string, string>
                {
                    { "Zoom", "12.5" }, { "ReadOnly", "True" }, { "Latitude", "35.5" },
                });
                Assert.Equal(12.5, p.Zoom);
                Assert.Equal(35.5, p.Latitude);
                Assert.True(p.ReadOnly);
                // Keys that are absent take defaults: false, null and 0.
                Assert.False(p.Line);
                Assert.Null(p.SourceUrl);
                Assert.Equal(0, p.Longtitude);
                // There are always 26 marker slots, and with no marker keys none of them is
                // active.
                Assert.Equal(26, p.Markers.Length);
                Assert.DoesNotContain(p.Markers, c => c.IsActive());
            }
            finally
            {
                // The culture is restored in finally so that later tests on this thread do not run
                // under de-DE.
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void SourceUrlStartJoinsMarkersAndFilePinsAndBoundsThemAll()
        {
            var p = new StartupParams(new Dictionary<string, string>
            {
                { "SourceUrl", "plots.kml" }, { "Latitude1", "35.0" }, { "Longtitude1", "139.0" },
            });
            var plots = new Plots();
            plots.LoadFromParams(p);
            // The KML document is loaded after the parameter markers. Its name replaces the map
            // name, its pins are added after marker pin A, and A is kept.
            plots.LoadFromXDocument(XDocument.Parse(
@"<kml xmlns='http://www.opengis.net/kml/2.2'><Document><name>旅行</name><description>二日目</description>
<Placemark><name>北</name><description>n</description><Point><coordinates>140.5,36.5,0</coordinates></Point></Placemark>
<Placemark><name>南</name><description>s</description><Point><coordinates>138.5,34.5,0</coordinates></Point></Placemark>
</Document></kml>"));

            Assert.Equal("旅行", plots.Name);
            Assert.Equal(new[] { "A", "北", "南" }, plots.GetPinns().Select(c => c.Name));
            // GetUpperLeft holds the smallest latitude and longitude, and GetLowerRight the
            // largest, taken over every pin. Marker A at 35, 139 lies inside the file pins' range,
            // so the bounds come from the 北 and 南 pins: 34.5 to 36.5 and 138.5 to 140.5.
            Assert.Equal(34.5, plots.GetUpperLeft().Latitude);
            Assert.Equal(138.5, plots.GetUpperLeft().Longitude);
            Assert.Equal(36.5, plots.GetLowerRight().Latitude);
            Assert.Equal(140.5, plots.GetLowerRight().Longitude);
        }
    }
}
