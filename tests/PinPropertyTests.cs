/*
 * Tests for how pin descriptions move between typed text, stored HTML and displayed text, how a
 * link is found, and how a pointer release is told apart as a click or a drag.
 */
using System.Windows;
using Plotier001;
using Xunit;

namespace Plotier001.Tests
{
    public class PinPropertyTests
    {
        [Fact]
        public void TypedDescriptionComesBackAsTyped()
        {
            // MakeHtml escapes &, < and >, and turns a lone \r or a lone \n into <br/>.
            // CoockedDescription reverses this: each <br/> becomes \r\n and the entities decode
            // back.
            var pin = new MySinglePinn { Name = "A", Description = Util.MakeHtml("1 < 2 & 3 > 0\r<b>\nend") };
            Assert.Equal("1 &lt; 2 &amp; 3 &gt; 0<br/>&lt;b&gt;<br/>end", pin.Description);
            Assert.Equal("1 < 2 & 3 > 0\r\n<b>\r\nend", pin.CoockedDescription);
        }

        [Fact]
        public void EmptyDescriptionShowsName()
        {
            // A description that is only whitespace counts as empty. The display falls back to the
            // name, and no URL is found.
            var pin = new MySinglePinn { Name = "ピン", Description = " " };
            Assert.Equal("ピン", pin.CoockedDescription);
            Assert.Null(pin.GetUrl());
        }

        [Fact]
        public void GetUrlFindsHttpAndHttpsLinks()
        {
            Assert.Equal("http://a.example/x?y=1", new MySinglePinn { Name = "A", Description = "見て http://a.example/x?y=1 ね" }.GetUrl());
            // Inside an href attribute, the link ends before the closing quote. In plain text it
            // ends at the next space.
            Assert.Equal("https://b.example/", new MySinglePinn { Name = "B", Description = "<a href=\"https://b.example/\">b</a>" }.GetUrl());
            Assert.Null(new MySinglePinn { Name = "C", Description = "<p>no link</p>" }.GetUrl());
        }

        [Fact]
        public void ParseHtmlBreaksLinesDropsTagsAndDecodesEntities()
        {
            // Closing p and div tags, and BR in any case, become \r\n, and no trailing break is
            // left after the last line.
            Assert.Equal("one\r\ntwo\r\nthree\r\nfour", Util.ParseHtml("<p>one</p><div>two</div>three<BR>four"));
            // Entities decode only once, so &amp;lt; ends as &lt; rather than <. &nbsp; becomes a
            // plain space.
            Assert.Equal("bold \"q\" 'r' &lt;", Util.ParseHtml("<b>bold</b>&nbsp;&quot;q&quot; &#39;r&#39; &amp;lt;"));
            Assert.Equal("text", Util.ParseHtml("<a name='x'>text</a>"));
            // Text that already contains \r\n passes through without its line breaks being
            // doubled.
            Assert.Equal("2026年\r\nN35d", Util.ParseHtml("2026年\r\nN35d"));
        }

        [Fact]
        public void MouseUpNearDownIsClickFarIsDrag()
        {
            // A release 3 pixels off on each axis counts as a click. One 30 pixels away counts as
            // a drag.
            Assert.True(Util.IsNear(new Point(100, 100), new Point(103, 97)));
            Assert.False(Util.IsNear(new Point(100, 100), new Point(100, 130)));
        }
    }
}
