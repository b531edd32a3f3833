/*
 * Unit tests for the library's text, HTML, query-string, image-resize, serialization and date
 * helpers are followed by host-driven tests that run inside the library example app. Those tests
 * exercise the user chooser with its auto-complete tokens, the image and PDF viewers, the error
 * pages, a timeline feed, several controls, a non-scrolling list and the throttled navigation
 * helpers. The host tests pump the UI loop with settle or WaitFor after each step, because taps
 * and loads finish asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidHost;
using Common.Core.Controls;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Common.Core.Tools.XamFormsImageResize;
using Common.Core.View;
using Common.Core.ViewModel;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using LibraryExample;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ImageButton = Common.Core.Controls.ImageButton;
using Strings = Common.Core.Properties.Resources;

namespace ForumReg.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void TextReplacesSplitsAndSqueezes()
        {
            // With true, case is ignored, so both "aB" and "Ab" become "x"; with false, only the
            // exact "Ab" is replaced.
            Assert.Equal("x-x-X", Text.Replace("aB-Ab-X", "ab", "x", true));
            Assert.Equal("aB-x-X", Text.Replace("aB-Ab-X", "Ab", "x", false));
            // "\r\n", "\n" and a lone "\r" each end a line. With true, the blank line between
            // "\r\n" and "\n" is kept as ""; with false, it is dropped.
            Assert.Equal(new[] { "a", "", "b", "c" }, Text.SplitToLines("a\r\n\nb\rc", true));
            Assert.Equal(new[] { "a", "b", "c" }, Text.SplitToLines("a\r\n\nb\rc", false));
            // Every run of spaces, tabs or line breaks becomes one space, and the leading and
            // trailing runs become single spaces rather than being removed.
            Assert.Equal(" a b c ", Text.RemoveExtraSpaces("  a \t b\r\nc  "));
        }

        [Fact]
        public void HtmlTurnsIntoTextAndBack()
        {
            var packed = "<html><body><p>a &amp; b</p>c<br/>d&nbsp; &nbsp; e</body></html><!--Attachments_Start\r\n[1]\r\nAttachments_End-->";
            // The trailing attachments comment block is split off from the HTML before it.
            HtmlContent.SplitAttachments(packed, out var html, out var attachments);
            Assert.Equal("<!--Attachments_Start\r\n[1]\r\nAttachments_End-->", attachments);
            // Entities are decoded, paragraph and <br/> ends become "\r\n", and the "&nbsp; &nbsp;
            // " run comes out as one tab.
            Assert.Equal("a & b\r\nc\r\nd\te", HtmlContent.ToText(packed));
            // Each line becomes a <p>. A blank line becomes "&nbsp;", the second of two spaces
            // becomes "&nbsp;", and < and > are escaped.
            Assert.Equal("<p>a &nbsp;b</p>\r\n<p>&nbsp;</p>\r\n<p>&lt;c&gt;</p>\r\n",
                HtmlContent.TextToFormatedText("a  b\n\n<c>", false));
            // With true, the space inside <b> becomes "&nbsp;" and the tab becomes "&nbsp; &nbsp;
            // ".
            Assert.Equal("<p><b>&nbsp;x</b>&nbsp; &nbsp; </p>\r\n", HtmlContent.HtmlBody2FormatedText("<b> x</b>\t", true));
            // The quick form only strips the tags: "&amp;" stays encoded, block ends add nothing
            // (giving "bcd"), and the nbsp run collapses to one space.
            Assert.Equal("a &amp; bcd e", HtmlContent.Html2TextQuick(html));
        }

        [Fact]
        public void QueryStringIsSplitThenDecoded()
        {
            // The leading '?' is skipped, and the string is split on '&' before decoding, so "%26"
            // stays inside b. Only the first '=' splits a pair, so c keeps "d=e". "&amp;f" still
            // yields key f, and %D0%AF decodes as UTF-8.
            var query = HttpUtility.ParseQueryString("?a=1&b=x%26y&c=d=e&amp;f=%D0%AF");
            Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "x&y" }, { "c", "d=e" }, { "f", "Я" } }, query);
            // ToString joins the decoded values back without re-encoding them.
            Assert.Equal("a=1&b=x&y&c=d=e&f=Я", query.ToString());
            Assert.Empty(HttpUtility.ParseQueryString("?"));
            // A pair without '=' and an empty piece after the final '&' are dropped, and a
            // repeated key keeps its last value.
            Assert.Equal(new Dictionary<string, string> { { "a", "2" } }, HttpUtility.ParseQueryString("a=1&flag&a=2&"));
            Assert.Throws<ArgumentNullException>(() => HttpUtility.ParseQueryString(null));
        }

        [Fact]
        public async System.Threading.Tasks.Task ResizedImageIsJpegOfTheAskedSize()
        {
            byte[] png;
            // The input is a 40×20 red PNG built in memory with SkiaSharp.
            using (var bitmap = new SKBitmap(40, 20))
            {
                bitmap.Erase(SKColors.Red);
                png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }

            // The asked 10×8 does not keep the 2:1 ratio, and the codec check shows that the
            // output is exactly 10×8 and JPEG-encoded.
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
            // Null serializes to null, and an empty string deserializes to null instead of
            // throwing.
            Assert.Null(SerializationHelper.Serialize(null));
            Assert.Null(SerializationHelper.Deserialize<object>(""));

            var date = new DateTime(2020, 5, 6, 7, 8, 9);
            // Timestamp to string to date round-trips to the same second; an empty string gives
            // DateTime.MinValue.
            Assert.Equal(date, date.ToUnixTimestamp().ToString().UnixTimestampToDate());
            Assert.Equal(DateTime.MinValue, "".UnixTimestampToDate());
            Assert.Equal("1-b", "{0}-{1}".Fmt(1, "b"));
        }
    }

    /// <summary>The library's pages, controls and feeds on the host, inside the library example's app.</summary>
    [Collection("App")]
    public class LibraryAppTests
    {
        /// <summary>
        /// The host runs the library example's activity instead of the ForumReg app.
        /// </summary>
        static AppHost start() => AppHost.Start(typeof(ExampleActivity).Assembly);

        static void settle(AppHost host) => host.Pump(() => host.IsSettled);

        /// <summary>Taps the list row that shows the name.</summary>
        static void tapRow(AppHost host, string name)
        {
            var lines = host.Screen().Split(Environment.NewLine);
            // If the name is not shown, FindIndex gives -1, Take(-1) yields nothing, and Last
            // throws.
            var row = lines.Take(Array.FindIndex(lines, l => l.Trim() == name)).Last(l => l.Contains("] row")).Trim();
            Assert.Null(host.Do("tap " + row.Substring(1, row.IndexOf(']') - 1)));
            settle(host);
        }

        static void choose(AppHost host, params string[] names)
        {
            host.Tap("button Choose users");
            // Carla Diaz appearing marks the user list as loaded before any row is tapped.
            Assert.True(host.WaitFor("Carla Diaz"), host.Screen());
            foreach (var name in names)
                tapRow(host, name);
        }

        [Fact]
        public void DoneReturnsTheUsersPickedByRowOrAutoComplete()
        {
            using (var host = start())
            {
                choose(host, "Anna Smith");
                // Typing "car" into the auto-complete filters the rows until Boris is gone.
                host.Type("entry " + Strings.NotSpecifiedM, "car");
                Assert.True(host.Pump(() => !host.Screen().Contains("Boris")), host.Screen());
                tapRow(host, "Carla Diaz");
                // The chosen user shows as a token in the short "Anna S." form, and choosing Carla
                // brings the full list back with Boris in it.
                Assert.Contains("button Anna S. ×", host.Screen());
                Assert.Contains("Boris Ivanov", host.Screen());

                host.Tap("toolbar " + Strings.Done);

                Assert.True(host.WaitFor("Chosen: Anna Smith, Carla Diaz"), host.Screen());
                Assert.Empty(host.Looper.Crashes);
            }
        }

        [Fact]
        public void ChosenUsersComeBackTickedAndTokensOrRowsDropThem()
        {
            using (var host = start())
            {
                choose(host, "Anna Smith", "Boris Ivanov");
                host.Tap("toolbar " + Strings.Done);
                Assert.True(host.WaitFor("Chosen: Anna Smith, Boris Ivanov"), host.Screen());

                choose(host);
                var page = (ChooseUsersPage)host.Platform.TopPage;
                // Reopening ticks the two users chosen before (check.png) and leaves the third
                // unticked (null).
                Assert.Equal(new[] { "check.png", "check.png", null }, page.ViewModel.AllUsers.Select(u => u.CheckImage));
                // Removing Anna's token leaves only Boris (Id "2") selected.
                host.Tap("button Anna S. ×");
                settle(host);
                Assert.Equal(new[] { "2" }, page.ViewModel.AllUsers.Where(u => u.IsSelected).Select(u => u.Id));
                tapRow(host, "Boris Ivanov");
                // Unticking the last user leaves SelectedObjects null rather than empty, and Done
                // then lists nobody.
                Assert.Null(page.ViewModel.SelectedObjects);

                host.Tap("toolbar " + Strings.Done);
                Assert.True(host.WaitFor("Chosen: " + Environment.NewLine), host.Screen());
            }
        }

        [Fact]
        public async Task ViewersSaveTheEditedCopyUnderTheTempName()
        {
            using (var host = start())
            {
                var temp = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
                var source = Path.Combine(Path.GetTempPath(), "library-in.png");
                // A 3-byte source file is enough, since the stub editor reads bytes and reports
                // the size without decoding an image.
                File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
                // Earlier outputs are removed so the File.Exists polls below see only this run's
                // saves.
                File.Delete(Path.Combine(temp, "saved.png"));
                File.Delete(Path.Combine(temp, "Doc.pdf"));
                var navigation = host.Platform.Application.MainPage.Navigation;

                await navigation.PushModalAsync(new ImageViewerPage("Photo", "saved.png", source));
                Assert.True(host.WaitFor("3 bytes"), host.Screen());
                host.Tap("button Save");
                // Save writes the copy into the temp folder under the name given to the page and
                // points ImagePath at it.
                Assert.True(host.Pump(() => File.Exists(Path.Combine(temp, "saved.png"))));
                Assert.Equal(Path.Combine(temp, "saved.png"), ((ImageViewerPage)host.Platform.TopPage).ViewModel.ImagePath);
                host.Tap("toolbar " + Strings.Done);
                Assert.True(host.Pump(() => navigation.ModalStack.Count == 0));

                await navigation.PushModalAsync(new PdfViewerPage("Doc.pdf", null, source));
                Assert.True(host.WaitFor("3 bytes"), host.Screen());
                host.Tap("button Save");
                Assert.True(host.Pump(() => File.Exists(Path.Combine(temp, "Doc.pdf"))));
                // The PDF copy keeps the source bytes unchanged.
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(temp, "Doc.pdf")));
            }
        }

        [Fact]
        public async Task ErrorPageShowsItsMessageAndRepeatClosesExceptionPage()
        {
            using (var host = start())
            {
                var navigation = host.Platform.Application.MainPage.Navigation;
                await navigation.PushAsync(new ErrorPage("Disk is full"));
                Assert.True(host.WaitFor("Disk is full"), host.Screen());

                await navigation.PushModalAsync(new ExceptionPage());
                Assert.True(host.WaitFor(Strings.ExceptionInfoText), host.Screen());
                host.Tap("button " + Strings.Repeat);
                // Repeat closes only the modal exception page, leaving the pushed ErrorPage on
                // top.
                Assert.True(host.Pump(() => navigation.ModalStack.Count == 0 && host.Platform.TopPage is ErrorPage));
            }
        }

        class Post : ITimeEntity
        {
            public DateTime Time { get; set; }
        }

        class Feed : TimelineViewModelBase<Post>
        {
            public readonly List<Post> Posts = new List<Post>();
            /// <summary>
            /// LoadNext returns every post newer than the key, while LoadPrevious returns at most
            /// two older posts, newest first.
            /// </summary>
            protected override Task<IEnumerable<Post>> LoadNext(DateTime key) => Task.FromResult(Posts.Where(p => p.Time > key));
            protected override Task<IEnumerable<Post>> LoadPrevious(DateTime key)
                => Task.FromResult(Posts.Where(p => p.Time < key).OrderByDescending(p => p.Time).Take(2));
        }

        [Fact]
        public void FeedRefreshesLoadsPreviousAndRereads()
        {
            using (var host = start())
            {
                var feed = new Feed();
                // Posts sit 1, 2 and 3 minutes after t, and minutes() reads the shown elements
                // back as those offsets.
                var t = DateTime.Now.AddHours(-1);
                feed.Posts.AddRange(new[] { 1, 2, 3 }.Select(m => new Post { Time = t.AddMinutes(m) }));
                int[] minutes() => feed.Elements.Select(p => (int)(p.Time - t).TotalMinutes).ToArray();
                // The step's task is not awaited; settle pumps the host until the load has
                // finished.
                void run(Func<Task> step) { step(); settle(host); }

                run(feed.RefreshElements);
                // The first refresh shows only the two newest posts, newest first.
                Assert.Equal(new[] { 3, 2 }, minutes());
                Assert.False(feed.RefreshElementsCommand.CanExecute(null));
                feed.Posts.Add(new Post { Time = t.AddMinutes(4) });
                run(feed.RefreshElements);
                // After a refresh, the new post at minute 4 is added on top.
                Assert.Equal(new[] { 4, 3, 2 }, minutes());
                run(feed.LoadPrevious);
                run(feed.LoadPrevious);
                // The first LoadPrevious brings in minute 1, and the second finds nothing older
                // while the state stays Normal.
                Assert.Equal(new[] { 4, 3, 2, 1 }, minutes());
                Assert.Equal(FeedViewModelBase<DateTime, Post>.HubsState.Normal, feed.State);

                run(feed.ReReadFeed);
                // A reread drops the list and loads it again as just the two newest posts.
                Assert.Equal(new[] { 4, 3 }, minutes());
                feed.Posts.Clear();
                run(feed.ReReadFeed);
                Assert.Empty(feed.Elements);
                // A reread of an empty source leaves no elements and sets the NoData state.
                Assert.Equal(FeedViewModelBase<DateTime, Post>.HubsState.NoData, feed.State);
            }
        }

        class LinkReplacer : ILinkReplacer
        {
            /// <summary>
            /// Bare http or https addresses are wrapped in anchors. The lookbehind skips addresses
            /// right after a quote or '&gt;', so existing href values and anchor text are not
            /// wrapped again.
            /// </summary>
            public string Exec(string text) => Regex.Replace(text, "(?<![\"'>])(https?://[^\\s<\"']+)", "<a href=\"$1\">$1</a>");
        }

        class Tap : System.Windows.Input.ICommand
        {
            public int Taps;
            public event EventHandler CanExecuteChanged;
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => Taps++;
        }

        [Fact]
        public void ControlsFollowTheirValues()
        {
            using (start())
            {
                var avatar = new AvatarCircle { AvatarName = "mary  ann. lee", AvatarColor = "#FF0000", ImageCode = "profile.png" };
                var image = (CachedImage)((Grid)avatar.Content).Children[0];
                var label = (Label)((Grid)avatar.Content).Children[1];
                // "mary  ann. lee" gives "MA", so the double space does not produce an empty word.
                Assert.Equal("MA", label.Text);
                // The profile image code is drawn as profile_background.png, with a tint that
                // follows AvatarColor.
                Assert.Equal("profile_background.png", ((FileImageSource)image.Source).File);
                avatar.AvatarColor = "#00FF00";
                Assert.Equal("#00FF00", image.Transformations.OfType<TintTransformation>().Single().HexColor);
                avatar.ImageCode = "photo.jpg";
                // Any other image hides the initials and keeps only the circle transformation.
                Assert.False(label.IsVisible);
                Assert.IsType<CircleTransformation>(image.Transformations.Single());
                var tap = new Tap();
                avatar.TapCommand = tap;
                ((TapGestureRecognizer)image.GestureRecognizers.Single()).SendTapped(image);
                Assert.Equal(1, tap.Taps);

                var badge = new BadgeView { Text = "123", BadgeColor = Color.Blue };
                // A three-character badge is 16 × 1.66 wide, checked to three decimals.
                Assert.Equal(16 * 1.66, badge.WidthRequest, 3);
                Assert.Equal(Color.Blue, badge.Children[0].BackgroundColor);
                Assert.Equal(new CornerRadius(16), ((CircleCorner)badge.Children[0]).CornerRadius);
                // Empty text hides the badge.
                badge.Text = "";
                Assert.False(badge.IsVisible);

                var picker = new NullableTimePicker { Format = "HH:mm" };
                picker.NullableTime = null;
                // A null time shows "..." in place of the format, and setting a time brings
                // "HH:mm" back.
                Assert.Equal("...", picker.Format);
                picker.NullableTime = new TimeSpan(9, 30, 0);
                Assert.Equal(("HH:mm", new TimeSpan(9, 30, 0)), (picker.Format, picker.Time));
                picker.Time = new TimeSpan(10, 0, 0);
                // Setting Time directly also updates NullableTime.
                Assert.Equal(new TimeSpan(10, 0, 0), picker.NullableTime);

                DependencyService.Register<ILinkReplacer, LinkReplacer>();
                // HtmlView passes its Text through the registered ILinkReplacer.
                Assert.Equal("see <a href=\"http://a.b\">http://a.b</a>", new HtmlView { Text = "see http://a.b" }.Text);
            }
        }

        [Fact]
        public void ListViewAddsAndRemovesViewsWithItsItems()
        {
            using (start())
            {
                var items = new ObservableCollectionFast<string> { "b" };
                var list = new NonScrollableListView
                {
                    ItemTemplate = new DataTemplate(() => { var label = new Label(); label.SetBinding(Label.TextProperty, "."); return label; }),
                    ItemsSource = items
                };
                string shown() => string.Join(",", ((StackLayout)list.Content).Children.Select(v => ((Label)v).Text));

                // AddRangeTop puts the items at the head in their given order, and each change to
                // the collection adds or removes a matching Label.
                items.AddRangeTop(new List<string> { "a0", "a1" }, false);
                Assert.Equal("a0,a1,b", shown());
                items.Remove("a1");
                Assert.Equal("a0,b", shown());
                items.AddRangeBottom(new List<string> { "c", "d" }, true);
                Assert.Equal("a0,b,c,d", shown());

                list.ItemsSource = new ObservableCollectionFast<string> { "x" };
                items.Add("e");
                // After ItemsSource is replaced, changes to the old collection no longer reach the
                // list.
                Assert.Equal("x", shown());
            }
        }

        class Subscriber : ContentPage, ISubscriber
        {
            public int Unsubscribed;
            public void UnsubscribeFromMessages() => Unsubscribed++;
        }

        [Fact]
        public void SmartNavigationOpensOncePerTapAndUnsubscribesWhatLeaves()
        {
            using (var host = start())
            {
                var navigation = host.Platform.Application.MainPage.Navigation;
                Subscriber first = new Subscriber(), second = new Subscriber(), third = new Subscriber();
                navigation.SmartPush(first);
                navigation.SmartPush(new Subscriber());
                // The push right after first was dropped: the stack ends as root, first and
                // second, and the 1000 ms pump lets second through.
                host.Pump(1000);
                navigation.SmartPush(second);
                host.Pump(600);
                Assert.Equal(3, navigation.NavigationStack.Count);
                navigation.SmartPopToRoot();
                settle(host);
                // Popping to root unsubscribes each page that left the stack exactly once.
                Assert.Equal((1, 1, 1), (navigation.NavigationStack.Count, first.Unsubscribed, second.Unsubscribed));
                navigation.SmartPush(third);
                host.Pump(600);
                navigation.SmartPop();
                // SmartPop unsubscribes the popped page, but only once the pop completes, so the
                // count is polled.
                Assert.True(host.Pump(() => third.Unsubscribed == 1));

                var menu = new BaseMasterDetailPage { Master = new ContentPage { Title = "Menu" }, Detail = new NavigationPage(new ContentPage()), IsPresented = true };
                host.Platform.Application.MainPage = menu;
                settle(host);
                menu.NavigateToPage(new Subscriber());
                host.Pump(1000);
                menu.NavigateToPage(new Subscriber());
                host.Pump(600);
                // After two NavigateToPage calls 1000 ms apart, the detail stack holds two pages
                // and the menu is closed.
                Assert.Equal((2, false), (menu.Detail.Navigation.NavigationStack.Count, menu.IsPresented));
            }
        }
    }
}
