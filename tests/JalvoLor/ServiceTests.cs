/*
 * Covers the non-visual services. Localization is checked for English text and sprite-sheet
 * lookup. The isolated-storage cache is checked for XML state and JPEG images. A form-encoded POST
 * request is checked, along with the parser for a JSON video feed, and the per-thread random
 * generator. The network tests go through Serve, which answers exactly one request from a local
 * HttpListener on a background task. Each test then waits a bounded time on an event-driven
 * TaskCompletionSource or ManualResetEventSlim.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BunnyIntermediateRuntime;
using BunnyIntermediateRuntime.Storage;
using BunnyIntermediateRuntime.Storage.Moves;
using BunnyIntermediateRuntime.Storage.Unlocks;
using JalvoLor.Localization;
using JalvoLor.Storage;
using JalvoLor.Utils;
using JalvoLor.Utils.Youtube;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Xunit;

namespace Bunny.Tests.JalvoLor
{
    [Collection("Game")]
    public class ServiceTests
    {
        private readonly GameFixture game;

        public ServiceTests(GameFixture game) => this.game = game;

        /// <summary>Serves one request on 127.0.0.1 with the given status and body; returns its URL and the request body it got.</summary>
        static (string url, Task<string> received) Serve(int status, string body)
        {
            // Binding a TcpListener to port 0 makes the system choose a free port. The listener is
            // stopped at once so that HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var url = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var received = Task.Run(() =>
            {
                var context = listener.GetContext();
                // The recorded request is the request body, a space, and then the content type, so
                // one string checks both.
                var request = new StreamReader(context.Request.InputStream).ReadToEnd() + " " + context.Request.ContentType;
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                listener.Stop();
                return request;
            });
            // The URL carries a path and a query string. The listener's root prefix still matches
            // it.
            return (url + "feed?x=1", received);
        }

        [Fact]
        public void LocalizationGivesTheShippedEnglishTextAndSpriteRectangles()
        {
            // The culture is set before Localization.Instance is read, and the test expects it to
            // report English.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            var localization = Localization.Instance;

            Assert.Equal(CurrentLanguage.English, localization.Language);
            Assert.Equal("Yes", localization.GetLocalizedText(LocalizationHelper.Elements.Yes));
            // Every element other than Count and None must have non-blank text.
            foreach (LocalizationHelper.Elements element in Enum.GetValues<LocalizationHelper.Elements>().Where(e => e != LocalizationHelper.Elements.Count && e != LocalizationHelper.Elements.None))
                Assert.False(string.IsNullOrWhiteSpace(localization.GetLocalizedText(element)));
            var sheet = new SpriteSheet(new Dictionary<string, Rectangle> { ["Title_English"] = new Rectangle(1, 2, 3, 4), ["Title_French"] = new Rectangle(5, 6, 7, 8) });
            // Asking for "Title" must return the rectangle stored under "Title_English".
            Assert.Equal(new Rectangle(1, 2, 3, 4), Localization.GetSourceRectangle("Title", sheet));
        }

        static void Near(Color expected, Color actual) =>
            Assert.True(Math.Abs(expected.R - actual.R) < 40 && Math.Abs(expected.G - actual.G) < 40 && Math.Abs(expected.B - actual.B) < 40, $"{expected} != {actual}");

        static Color[] Pixels(Texture2D texture)
        {
            var pixels = new Color[texture.Width * texture.Height];
            texture.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void IsolatedStorageKeepsStatesAndImages()
        {
            var state = InteractionSaveState.InitializeDefault();
            state.StatesList[3] = true;
            IsolatedStorageCacheManager.Store("moves.xml", state);
            Assert.Equal(state.StatesList, IsolatedStorageCacheManager.Retrieve<InteractionSaveState>("moves.xml").StatesList);
            // A missing file gives null.
            Assert.Null(IsolatedStorageCacheManager.Retrieve<InteractionSaveState>("missing.xml"));
            IsolatedStorageCacheManager.Store("unlocks.xml", new WallpapersUnlockState());
            // A file written from another type and read back as InteractionSaveState also gives
            // null.
            Assert.Null(IsolatedStorageCacheManager.Retrieve<InteractionSaveState>("unlocks.xml"));

            var image = new Texture2D(game.Device, 40, 20);
            // In the 40x20 image, columns 0 to 19 are red and columns 20 to 39 are blue.
            image.SetData(Enumerable.Range(0, 800).Select(i => i % 40 < 20 ? Color.Red : Color.Blue).ToArray());
            IsolatedStorageCacheManager.Texture2DAsJpeg("shot.jpg", image);

            var loaded = IsolatedStorageCacheManager.GetTexture2DFromFile("shot.jpg", game.Device);
            Assert.Equal((40, 20), (loaded.Width, loaded.Height));
            Near(Color.Red, Pixels(loaded)[10 * 40 + 5]);
            Near(Color.Blue, Pixels(loaded)[10 * 40 + 35]);

            var cropped = IsolatedStorageCacheManager.GetTexture2DFromFile("shot.jpg", 10, 10, true, game.Device);
            Assert.Equal((10, 10), (cropped.Width, cropped.Height));
            // Cropping to 10x10 keeps both colours, red at column 1 and blue at column 8.
            Near(Color.Red, Pixels(cropped)[5 * 10 + 1]);
            Near(Color.Blue, Pixels(cropped)[5 * 10 + 8]);
            var fitted = IsolatedStorageCacheManager.GetTexture2DFromFile("shot.jpg", 10, 10, false, game.Device);
            // Without cropping, the 2:1 image is fitted into 10x10 as 10x5.
            Assert.Equal((10, 5), (fitted.Width, fitted.Height));
            Near(Color.Red, Pixels(fitted)[2 * 10 + 1]);
            Assert.Null(IsolatedStorageCacheManager.GetTexture2DFromFile("missing.jpg", 10, 10, true, game.Device));

            using (var stream = IsolatedStorageCacheManager.GetFileStream("shot.jpg"))
                Assert.True(stream.Length > 0);
            IsolatedStorageCacheManager.DeleteFile("shot.jpg");
            // After deletion, both the stream and the texture lookups give null.
            Assert.Null(IsolatedStorageCacheManager.GetFileStream("shot.jpg"));
            Assert.Null(IsolatedStorageCacheManager.GetTexture2DFromFile("shot.jpg", game.Device));
        }

        [Fact]
        public void RemoteRequestPostsItsFormAndHandsOnTheBody()
        {
            var (url, received) = Serve(200, "done!");
            var request = new RemoteURLRequest(url);
            request.AddParameter("a", 1);
            request.AddParameter("b", "x");
            // This value tests the form encoding. The expected body shows a space sent as +, & as
            // %26, = as %3D and + as %2B.
            request.AddParameter("c", "a b&c=d+");
            var loaded = new TaskCompletionSource<(string, string)>();
            // Both the Response property and the stream passed to the handler must hold the served
            // body.
            request.DataLoadedSuccess += (s, e) => loaded.TrySetResult((request.Response, new StreamReader(e.Data).ReadToEnd()));
            request.DataLoadedFailure += () => loaded.TrySetResult((null, null));

            request.SendPost();

            Assert.True(loaded.Task.Wait(10000));
            Assert.Equal(("done!", "done!"), loaded.Task.Result);
            Assert.Equal("a=1&b=x&c=a+b%26c%3Dd%2B application/x-www-form-urlencoded", received.Result);

            (url, _) = Serve(500, "broken");
            var failing = new RemoteURLRequest(url);
            var failed = new ManualResetEventSlim();
            failing.DataLoadedFailure += failed.Set;
            failing.SendPost();
            Assert.True(failed.Wait(10000));
        }

        /// <summary>
        /// The string is a string.Format template where {0} is the entry number and doubled braces
        /// are literal braces. Each entry has a published value, a title, content, a player URL and
        /// a thumbnail.
        /// </summary>
        const string Entry = @"{{""published"":{{""$t"":""2012-0{0}-01""}},""title"":{{""$t"":""Video {0}""}},""content"":{{""$t"":""About {0}""}},
            ""media$group"":{{""media$player"":[{{""url"":""http://127.0.0.1/watch?v=id{0}&feature=youtube_gdata""}}],""media$thumbnail"":[{{""url"":""http://127.0.0.1/{0}.jpg"",""time"":""00:00:0{0}""}}]}}}}";

        static Task<(List<YoutubeVideoMetadata>, bool)> Load(int status, string feed)
        {
            var (url, _) = Serve(status, feed);
            var result = new TaskCompletionSource<(List<YoutubeVideoMetadata>, bool)>();
            var loader = new YoutubeMetadataLoader();
            loader.DataLoadedSuccess += (s, e) => result.TrySetResult((e.Data, true));
            loader.DataLoadedFailure += (s, e) => result.TrySetResult((null, false));
            // Started off xunit's context, which would otherwise wait for the WebClient and resume the next tests on its thread.
            Task.Run(() => loader.GetYoutubeChannelMetadata(new Uri(url))).Wait();
            return result.Task;
        }

        [Fact]
        public void VideoFeedIsReadIntoMetadata()
        {
            // The third entry has no feature suffix on its player URL, and its VideoID must still
            // come out as "id3".
            var feed = Load(200, "{\"feed\":{\"entry\":[" + string.Format(Entry, 1) + "," + string.Format(Entry, 2) + "," + string.Format(Entry.Replace("&feature=youtube_gdata", ""), 3) + "]}}");
            Assert.True(feed.Wait(10000));
            var (videos, ok) = feed.Result;
            Assert.True(ok);
            Assert.Equal(3, videos.Count);
            Assert.Equal("id3", videos[2].VideoID);
            var second = videos[1];
            Assert.Equal(("id2", "Video 2", "2012-02-01", "About 2"), (second.VideoID, second.Title, second.PublishingDate, second.Description));
            Assert.Equal(("http://127.0.0.1/2.jpg", "00:00:02", "http://127.0.0.1/watch?v=id2&feature=youtube_gdata"), (second.ThumbnailURL, second.Duration, second.VideoURL));

            var malformed = Load(200, "{\"feed\":{}}");
            Assert.True(malformed.Wait(10000));
            // A feed with no entry array and a 404 response must both end in DataLoadedFailure.
            Assert.False(malformed.Result.Item2);
            var missing = Load(404, "none");
            Assert.True(missing.Wait(10000));
            Assert.False(missing.Result.Item2);
        }

        [Fact]
        public void EachThreadHasItsOwnGenerator()
        {
            Random mine = RandomHelper.Instance;
            Random other = null;
            int otherFirst = 0;
            var thread = new Thread(() => { other = RandomHelper.Instance; otherFirst = other.Next(); });
            thread.Start();
            thread.Join();

            // Reading the instance twice on one thread gives the same generator, and another
            // thread gets a different one.
            Assert.Same(mine, RandomHelper.Instance);
            Assert.NotSame(mine, other);
            Random third = null;
            var thread2 = new Thread(() => third = RandomHelper.Instance);
            thread2.Start();
            thread2.Join();
            // A third thread's first number differs from the second thread's first number, so
            // their generators do not produce the same sequence.
            Assert.NotEqual(otherFirst, third.Next());
        }
    }
}
