/*
 * Tests that read KML through Plots.Load from a temporary file and check a Save then Load round
 * trip of names, descriptions, coordinates and the optional thumbnail.
 */
using System.IO;
using System.Linq;
using Plotier001;
using Xunit;

namespace Plotier001.Tests
{
    public class KmlTests
    {
        // As MainPage.buttonUpload_Click opens the chosen file.
        static Plots load(string path)
        {
            var plots = new Plots();
            using (var stream = File.OpenRead(path))
            {
                // Load runs inside the using block, so the stream is closed before File.Delete. On
                // Windows, deleting a file that is still open would throw.
                plots.Load(stream);
            }
            File.Delete(path);
            return plots;
        }

        [Fact]
        public void LoadReadsPointPlacemarksAndSkipsOthers()
        {
            var path = Path.GetTempFileName();
            // KML coordinates are longitude, latitude, altitude. The padding around them inside
            // the element must not break parsing. The LineString placemark is there to show that
            // only Point placemarks become pins.
            File.WriteAllText(path,
@"<?xml version='1.0' encoding='utf-8'?>
<kml xmlns='http://www.opengis.net/kml/2.2'><Document><name>散歩</name><description>公園</description>
<Placemark><name>入口</name><description>&lt;b&gt;門&lt;/b&gt;</description><Point><coordinates>
  139.7,35.6,0
</coordinates></Point></Placemark>
<Placemark><name>道</name><description>line</description><LineString><coordinates>139.7,35.6,0 139.8,35.7,0</coordinates></LineString></Placemark>
</Document></kml>");
            var plots = load(path);

            Assert.Equal("散歩", plots.Name);
            Assert.Equal("公園", plots.Description);
            var pin = Assert.Single(plots.GetPinns());
            Assert.Equal("入口", pin.Name);
            Assert.Equal(35.6, pin.Latitude);
            Assert.Equal(139.7, pin.Longitude);
            // The escaped markup becomes <b>門</b> after XML decoding, and CoockedDescription
            // removes the tags.
            Assert.Equal("門", pin.CoockedDescription);
            // A placemark without the thumbnail extension element leaves smallJpegImage null.
            Assert.Null(pin.smallJpegImage);
        }

        [Fact]
        public void SavedFileLoadsBackWithPinsAndThumbnail()
        {
            var plots = new Plots { Name = "地図", Description = "説明" };
            // All the coordinates here are exact in binary (quarters and eighths), so the exact
            // equality checks after the round trip are reliable. The description keeps raw markup
            // to show it survives saving as text.
            plots.Add(new MySinglePinn { Name = "A", Description = "a<br/>b", Latitude = 35.25, Longitude = 139.5, smallJpegImage = new byte[] { 0xff, 0xd8, 0, 1, 2 } });
            plots.Add(new MySinglePinn { Name = "B", Description = "", Latitude = -33.75, Longitude = 151.125 });
            var path = Path.GetTempFileName();
            using (var stream = File.Create(path))
            {
                plots.Save(stream);
            }

            var loaded = load(path);

            Assert.Equal("地図", loaded.Name);
            Assert.Equal("説明", loaded.Description);
            var pins = loaded.GetPinns().ToArray();
            Assert.Equal(new[] { "A", "B" }, pins.Select(c => c.Name));
            Assert.Equal("a<br/>b", pins[0].Description);
            Assert.Equal(new byte[] { 0xff, 0xd8, 0, 1, 2 }, pins[0].smallJpegImage);
            // A pin saved without a thumbnail must load back with null rather than an empty array.
            Assert.Null(pins[1].smallJpegImage);
            Assert.Equal(-33.75, pins[1].Latitude);
            Assert.Equal(151.125, pins[1].Longitude);
        }
    }
}
