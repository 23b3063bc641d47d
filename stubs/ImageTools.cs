// Stand-in for ImageTools for Silverlight, which no registry serves: only the members
// that Util and GPSInfoFromFile use, decoding, resizing and writing through SixLabors.ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace ImageTools
{
    public class ExtendedImage
    {
        internal Image<Rgba32> pixels;

        public event EventHandler LoadingCompleted;
        public event EventHandler<UnhandledExceptionEventArgs> LoadingFailed;

        public int PixelWidth { get { return pixels.Width; } }
        public int PixelHeight { get { return pixels.Height; } }

        public void SetSource(Stream stream)
        {
            try
            {
                pixels = Image.Load<Rgba32>(stream);
            }
            catch (Exception e)
            {
                LoadingFailed(this, new UnhandledExceptionEventArgs(e, false));
                return;
            }
            LoadingCompleted(this, EventArgs.Empty);
        }

        public static ExtendedImage Resize(ExtendedImage source, int width, int height, IImageResizer resizer)
        {
            return new ExtendedImage { pixels = source.pixels.Clone(c => c.Resize(width, height, KnownResamplers.Triangle)) };
        }
    }

    public interface IImageResizer
    {
    }

    public static class ImageExtensions
    {
        // The thumbnail is kept as MySinglePinn.smallJpegImage and saved as the Jpeg element: a JPEG.
        public static void WriteToStream(this ExtendedImage image, Stream stream)
        {
            image.pixels.SaveAsJpeg(stream);
        }
    }
}

namespace ImageTools.Filtering
{
    public class BilinearResizer : ImageTools.IImageResizer
    {
    }
}

// The codec namespaces that GPSInfoFromFile imports; decoding is ImageSharp's.
namespace ImageTools.IO.Png { }
namespace ImageTools.IO.Bmp { }
namespace ImageTools.IO.Jpeg { }
namespace ImageTools.IO.Gif { }
