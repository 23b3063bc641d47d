/*
 * Static helpers for the UI: converting between plain text and a small subset of HTML, decoding
 * images and scaling them to thumbnails, telling a click from a drag, and locating the lettered
 * pin images. No method keeps state between calls, and the regexes are built once and shared.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageTools;
using ImageTools.Filtering;


namespace Plotier001
{
    /// <summary>
    /// 画面と記述 (HTML) と画像の共通処理
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// クリックとみなすマウスの移動量 (ピクセル)
        /// </summary>
        const double nearDistance=4;

        static readonly Regex lineBreak=new Regex("\r\n|\r|\n");
        /// <summary>
        /// Group 1 is the slash of a closing tag, group 2 the tag name, group 3 its attributes, and
        /// group 4 an entity name or #39.
        /// </summary>
        static readonly Regex htmlToken=new Regex(@"<(/?)(\w*)([^>]*)>|&(#39|\w+);");
        static readonly Regex hrefAttribute=new Regex(@"href\s*=\s*[""']?([^""'\s>]*)", RegexOptions.IgnoreCase);

        /// <summary>
        /// 平文を HTML にする．改行は &lt;br/&gt; になる．
        /// </summary>
        public static string MakeHtml(string text)
        {
            // & is escaped first so the &lt; and &gt; added next are not escaped again; \r\n comes
            // first in lineBreak so it becomes a single <br/>, e.g. "a<b\r\nc" gives
            // "a&lt;b<br/>c".
            return lineBreak.Replace(text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"), "<br/>");
        }

        /// <summary>
        /// HTML を表示用の平文にする．リンクは文字列の後にその URL を残す．
        /// </summary>
        public static string ParseHtml(string html)
        {
            string href=null;
            return htmlToken.Replace(html, m => {
                string tag=m.Groups[2].Value.ToLowerInvariant();
                bool isEnd=m.Groups[1].Value == "/";
                switch(m.Groups[4].Value) {
                    case "amp": return "&";
                    case "lt": return "<";
                    case "gt": return ">";
                    case "quot": return "\"";
                    case "#39": return "'";
                    case "nbsp": return " ";
                    case "": break;
                    // Entities other than these six are left as written; an empty group 4 means
                    // the match is a tag.
                    default: return m.Value;
                }
                if(tag == "br" || (isEnd && (tag == "p" || tag == "div"))) {
                    return "\r\n";
                }
                if(tag != "a") {
                    return "";
                }
                if(!isEnd) {
                    Match h=hrefAttribute.Match(m.Groups[3].Value);
                    href=h.Success ? h.Groups[1].Value : null;
                    return "";
                }
                // A closing a tag emits a space and the href remembered from the opening tag, so
                // <a href="x">site</a> becomes "site x".
                string url=string.IsNullOrEmpty(href) ? "" : " "+href;
                href=null;
                return url;
            });
        }

        /// <summary>
        /// 画像を読み込み，LoadJpeg から戻る前に呼び出し元のスレッドで completed か failed を呼ぶ．
        /// </summary>
        public static void LoadJpeg(Stream stream, Action<ExtendedImage> completed, Action<string> failed)
        {
            ExtendedImage image=new ExtendedImage();
            string error=null;
            using(ManualResetEvent loaded=new ManualResetEvent(false)) {
                image.LoadingCompleted += (o, ea) => loaded.Set();
                image.LoadingFailed += (o, ea) => {
                    error=((Exception)ea.ExceptionObject).Message;
                    loaded.Set();
                };
                image.SetSource(stream);
                // The handlers only record the outcome and release the wait; completed or failed
                // then runs after WaitOne, on the calling thread.
                loaded.WaitOne();
            }
            if(error == null) {
                completed(image);
            } else {
                failed(error);
            }
        }

        /// <summary>
        /// 縦横比を保ち，長い方の辺を size ピクセルにした複製を返す．
        /// </summary>
        public static ExtendedImage MyResize(ExtendedImage image, int size)
        {
            int width=size;
            int height=size;
            // The longer side becomes size and the other side scales with integer division, e.g.
            // 800x600 at size 160 gives 160x120; a square image takes the else branch and stays
            // size by size.
            if(image.PixelWidth > image.PixelHeight) {
                height=image.PixelHeight*size/image.PixelWidth;
            } else {
                width=image.PixelWidth*size/image.PixelHeight;
            }
            return ExtendedImage.Resize(image, width, height, new BilinearResizer());
        }

        /// <summary>
        /// マウスを押した位置と離した位置が近ければクリック，遠ければドラッグ．
        /// </summary>
        public static bool IsNear(Point a, Point b)
        {
            // Each axis is checked separately, so the near area is a square of ±4 pixels,
            // inclusive: (10,10) and (14,13) are near, while (10,10) and (15,10) are not.
            return Math.Abs(a.X-b.X) <= nearDistance && Math.Abs(a.Y-b.Y) <= nearDistance;
        }

        /// <summary>
        /// A～Z の文字のピン画像
        /// </summary>
        public static ImageSource GetAlphaPin(char letter)
        {
            // The letter names a packaged resource, e.g. 'A' gives
            // /Plotier001;component/Images/A.png.
            return new BitmapImage(new Uri("/Plotier001;component/Images/"+letter+".png", UriKind.Relative));
        }
    }
}
