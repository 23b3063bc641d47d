/*
 * Tests that take photos from the data folder through the same steps as the JPEG import: JpegGps
 * reads the EXIF GPS block, Util.LoadJpeg decodes the picture, Util.MyResize makes the thumbnail,
 * and GPSInfoFromFile.ProcessJpeg builds the pin. They cover photos in both hemispheres, photos
 * without a position, bytes that are not a JPEG, and a file cut short after its first segment.
 */
using System;
using System.IO;
using System.Text;
using Plotier001;
using SilverlightGPSInfo001;
using Xunit;

namespace Plotier001.Tests
{
    public class JpegImportTests
    {
        static byte[] data(string name)
        {
            return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", name));
        }

        // The steps of MainPage.buttonJpeg_Click for one file.
        static MySinglePinn import(byte[] b, JpegGps jpeg)
        {
            MySinglePinn pin = null;
            // A fixed clock keeps the pin name predictable: the first test expects it as
            // "fromJpeg" followed by this time written as yyyyMMddHHmmss.
            var now = new DateTime(2026, 12, 11, 9, 30, 0);
            // The helper returns pin right after this call, so it needs the success callback to
            // have run before LoadJpeg returns. Otherwise it would return null. The failure
            // callback throws, so a decode error fails the test instead of leaving pin null.
            Util.LoadJpeg(new MemoryStream(b), pic =>
            {
                // From gps.jpg this thumbnail comes out 200 by 150, which the first test checks
                // after decoding the stored bytes.
                var small = Util.MyResize(pic, 200);
                pin = GPSInfoFromFile.ProcessJpeg(now, jpeg, small, jpeg.DigestResult2);
            }, message => { throw new Exception(message); });
            return pin;
        }

        [Fact]
        public void JpegWithGpsBecomesPinAtPhotoPositionInItsHemisphereWithThumbnail()
        {
            var b = data("gps.jpg");
            var jpeg = new JpegGps();
            Assert.True(jpeg.ProcessFile(new MemoryStream(b)));
            var pin = import(b, jpeg);

            Assert.Equal("fromJpeg20261211093000", pin.Name);
            Assert.Equal(35.681, pin.Latitude, 6);
            Assert.Equal(139.767, pin.Longitude, 6);
            // The description shows degrees, minutes and seconds: 0.681 × 60 = 40.86 minutes, and
            // 0.86 × 60 = 51.6 seconds.
            Assert.StartsWith("N35d 40m 51.6", pin.CoockedDescription);
            int width = 0, height = 0;
            Util.LoadJpeg(new MemoryStream(pin.smallJpegImage), pic =>
            {
                width = pic.PixelWidth;
                height = pic.PixelHeight;
            }, message => { throw new Exception(message); });
            Assert.Equal(200, width);
            Assert.Equal(150, height);

            // S and W: the southern and western hemispheres.
            b = data("south_west.jpg");
            jpeg = new JpegGps();
            jpeg.ProcessFile(new MemoryStream(b));
            pin = import(b, jpeg);
            // S and W references make the decimal degrees negative: 22 + 54/60 + 30/3600 ≈
            // 22.908333, so the latitude is −22.908333.
            Assert.Equal(-(22 + 54 / 60.0 + 30 / 3600.0), pin.Latitude, 6);
            Assert.Equal(-(43 + 11 / 60.0 + 47 / 3600.0), pin.Longitude, 6);
        }

        [Fact]
        public void JpegWithoutGpsPositionHasNoDigest()
        {
            var jpeg = new JpegGps();
            Assert.True(jpeg.ProcessFile(new MemoryStream(data("nogps.jpg"))));
            // With no GPS directory at all, ImageInfo stays null, yet the digest still gives the
            // fixed placeholder text.
            Assert.Null(jpeg.ImageInfo);
            Assert.Equal("(no GPS info)", jpeg.DigestResult);

            // A GPS directory without latitude and longitude.
            jpeg = new JpegGps();
            Assert.True(jpeg.ProcessFile(new MemoryStream(data("no_position.jpg"))));
            // Here ImageInfo exists but GpsLat is null. Both digest forms fall back to the same
            // placeholder.
            Assert.Null(jpeg.ImageInfo.GpsLat);
            Assert.Equal("(no GPS info)", jpeg.DigestResult);
            Assert.Equal("(no GPS info)", jpeg.DigestResult2);
        }

        [Fact]
        public void FileThatIsNotJpegIsRefused()
        {
            var b = Encoding.ASCII.GetBytes("<kml>not a photo</kml>");
            Assert.False(new JpegGps().ProcessFile(new MemoryStream(b)));
            string failure = null;
            // For bytes that are not an image, only the failure callback may run, so the success
            // callback throws if it is reached.
            Util.LoadJpeg(new MemoryStream(b), pic => { throw new Exception("decoded"); }, message => failure = message);
            Assert.NotNull(failure);
        }

        [Fact]
        public void JpegThatEndsBeforeItsImageDataFailsInsteadOfHanging()
        {
            var b = data("gps.jpg");
            // By the JPEG layout, bytes 0–1 are the SOI marker, bytes 2–3 the first segment's
            // marker, and bytes 4–5 its big-endian length, which counts the length bytes
            // themselves. Keeping 4 + length bytes cuts the file right after that segment. For
            // example, a length of 0x0010 keeps 20 bytes.
            Array.Resize(ref b, 4 + (b[4] << 8 | b[5]));
            var read = System.Threading.Tasks.Task.Factory.StartNew(() => new JpegGps().ProcessFile(new MemoryStream(b)));
            // Wait rethrows a fault from the task as AggregateException. If reading hangs, Wait
            // returns false after 10 seconds without throwing, so the assertion fails.
            Assert.Throws<AggregateException>(() => read.Wait(10000));
        }
    }
}
