using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Common.Core.Helpers;
using Common.Core.Tools;
using Common.Core.Tools.XamFormsImageResize;
using SkiaSharp;
using Xunit;

namespace ForumReg.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void RangesAreAnnouncedOnceEach()
        {
            var items = new ObservableCollectionFast<int>(new[] { 3 });
            var events = new List<NotifyCollectionChangedEventArgs>();
            items.CollectionChanged += (s, e) => events.Add(e);

            items.AddRangeTop(new List<int> { 1, 2 }, false);
            items.AddRangeBottom(new List<int> { 4, 5 }, true);
            items.Reset(items.Where(i => i % 2 == 1));

            Assert.Equal(new[] { 1, 3, 5 }, items);
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset },
                events.Select(e => e.Action));
            Assert.Equal(0, events[0].NewStartingIndex);
            Assert.Equal(new[] { 1, 2 }, events[0].NewItems.Cast<int>());
        }

        [Fact]
        public void TextReplacesSplitsAndSqueezes()
        {
            Assert.Equal("x-x-X", Text.Replace("aB-Ab-X", "ab", "x", true));
            Assert.Equal("aB-x-X", Text.Replace("aB-Ab-X", "Ab", "x", false));
            Assert.Equal(new[] { "a", "", "b", "c" }, Text.SplitToLines("a\r\n\nb\rc", true));
            Assert.Equal(new[] { "a", "b", "c" }, Text.SplitToLines("a\r\n\nb\rc", false));
            Assert.Equal(" a b c ", Text.RemoveExtraSpaces("  a \t b\r\nc  "));
        }

        [Fact]
        public void HtmlTurnsIntoTextAndBack()
        {
            var packed = "<html><body><p>a &amp; b</p>c<br/>d&nbsp; &nbsp; e</body></html><!--Attachments_Start\r\n[1]\r\nAttachments_End-->";
            HtmlContent.SplitAttachments(packed, out var html, out var attachments);
            Assert.Equal("<!--Attachments_Start\r\n[1]\r\nAttachments_End-->", attachments);
            Assert.Equal("a & b\r\nc\r\nd\te", HtmlContent.ToText(packed));
            Assert.Equal("<p>a &nbsp;b</p>\r\n<p>&nbsp;</p>\r\n<p>&lt;c&gt;</p>\r\n",
                HtmlContent.TextToFormatedText("a  b\n\n<c>", false));
            Assert.Equal("<p><b>&nbsp;x</b>&nbsp; &nbsp; </p>\r\n", HtmlContent.HtmlBody2FormatedText("<b> x</b>\t", true));
            Assert.Equal("a &amp; bcd e", HtmlContent.Html2TextQuick(html));
        }

        [Fact]
        public void QueryStringIsSplitThenDecoded()
        {
            var query = HttpUtility.ParseQueryString("?a=1&b=x%26y&c=d=e&amp;f=%D0%AF");
            Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "x&y" }, { "c", "d=e" }, { "f", "Я" } }, query);
            Assert.Equal("a=1&b=x&y&c=d=e&f=Я", query.ToString());
            Assert.Empty(HttpUtility.ParseQueryString("?"));
            Assert.Throws<ArgumentNullException>(() => HttpUtility.ParseQueryString(null));
        }

        [Fact]
        public async System.Threading.Tasks.Task ResizedImageIsJpegOfTheAskedSize()
        {
            byte[] png;
            using (var bitmap = new SKBitmap(40, 20))
            {
                bitmap.Erase(SKColors.Red);
                png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }

            var jpeg = await ImageResizer.ResizeImage(png, 10, 8);

            using (var codec = SKCodec.Create(new SKMemoryStream(jpeg)))
            {
                Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
                Assert.Equal(new SKSizeI(10, 8), codec.Info.Size);
            }
        }

        [Fact]
        public void HelpersRoundTrip()
        {
            var json = SerializationHelper.Serialize(new Dictionary<string, int> { { "A", 1 } });
            Assert.Equal("{\"A\":1}", json);
            Assert.Equal(1, SerializationHelper.Deserialize<Dictionary<string, int>>(json)["A"]);
            Assert.Null(SerializationHelper.Serialize(null));
            Assert.Null(SerializationHelper.Deserialize<object>(""));

            var date = new DateTime(2020, 5, 6, 7, 8, 9);
            Assert.Equal(date, date.ToUnixTimestamp().ToString().UnixTimestampToDate());
            Assert.Equal(DateTime.MinValue, "".UnixTimestampToDate());
            Assert.Equal("1-b", "{0}-{1}".Fmt(1, "b"));
        }
    }
}
