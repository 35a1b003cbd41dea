/*
 * Tests the Vimeo, YouTube and combined streaming providers against a local web API server that
 * serves a folder of minimal MP4 files. The constructor writes the videos, starts the server and
 * publishes its host map in UNITY_HOST_MAP. Dispose clears that variable before stopping the
 * server. Each test activates the providers it needs, then follows uris from query to query with
 * Ask: channel or playlist, its videos, and for YouTube each referenced video. Error cases point
 * the host map, for one host or all, at a listener on a free port that answers single requests
 * with a chosen status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Braribex.Luceo;
using Braribex.ViveToolkit;
using WebApis;
using Xunit;
using static Braribex.Tests.ProviderTests;

namespace Braribex.Tests
{
    /// <summary>The streaming providers against the replacement web APIs over a folder of videos.</summary>
    public class StreamingTests : EngineTest
    {
        readonly string web;
        readonly WebApiServer server;

        public StreamingTests()
        {
            web = Path.Combine(dataPath, "web");
            // Folder names become channel or playlist names; the .360.tb suffix sets the
            // projection and stereo layout the tests expect, and titles drop it.
            Mp4Header.WriteMinimal(Path.Combine(web, "Nature", "City.mp4"), 10, 1280, 720);
            Mp4Header.WriteMinimal(Path.Combine(web, "Nature", "Ocean.360.tb.mp4"), 12, 3840, 1920);
            Mp4Header.WriteMinimal(Path.Combine(web, "staffpicks", "Pick.mp4"), 5, 640, 360);
            server = WebApiServer.Start(web);
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", server.HostMap);
        }

        public override void Dispose()
        {
            // Cleared before the server stops, so later code finds no map pointing at a stopped
            // server.
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
            server.Dispose();
            base.Dispose();
        }

        static T Provider<T>(Action<T> configure = null) where T : MediaProvider
        {
            // Named after the type; configure runs before activation.
            var provider = Make<T>(typeof(T).Name);
            configure?.Invoke(provider);
            provider.gameObject.SetActive(true);
            return provider;
        }

        static List<MediaItem.Path> Thumbnails(MediaItem item)
        {
            // Reads the private thumbnail list, since GetThumbnailPath returns only one size.
            return (List<MediaItem.Path>)typeof(MediaItem).GetField("_thumbnails", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item);
        }

        [Fact]
        public void Streaming_VimeoChannelListsItsVideos()
        {
            Provider<VimeoMediaProvider>();

            // The channel query returns one collection whose contentUrl is the path that lists its
            // videos.
            var channel = Assert.Single(Ask("vimeo:/channels/Nature").items);
            Assert.True(channel.isCollection);
            Assert.Equal("Nature", channel.title);

            var videos = Ask("vimeo:" + channel.contentUrl).items;
            Assert.Equal(new[] { "City", "Ocean" }, videos.Select(v => v.title));
            var ocean = videos[1];
            string media = server.BaseUrl + "/media/Nature/Ocean.360.tb.mp4";
            // Each video offers the full file first, then a half-quality variant of the same url.
            Assert.Equal(new[] { media, media + "?quality=half" }, ocean.contents.Select(p => p.url));
            Assert.Equal(1920, ocean.contents[0].height);
            // Three thumbnail sizes, smallest first.
            Assert.Equal(new[] { 75, 166, 360 }, Thumbnails(ocean).Select(p => p.height));
            Assert.Equal(12, ocean.duration);
            // The author is the folder name, that is, the channel.
            Assert.Equal("Nature", ocean.author);
            Assert.Equal((ProjectionFormat.Sphere360, StereoFormat.TopBottom), (ocean.projectionFormat, ocean.stereoFormat));
            Assert.Equal((ProjectionFormat.Planar, StereoFormat.Mono), (videos[0].projectionFormat, videos[0].stereoFormat));
            Assert.Equal("vimeo:/videos/Ocean", ocean.uri);
        }

        [Fact]
        public void Streaming_VimeoStaffPicksBadgeAndErrors()
        {
            Provider<VimeoMediaProvider>();

            var pick = Assert.Single(Ask("vimeo:/channels/staffpicks/videos").items);
            // The staff pick's thumbnail is a composed url that starts with the server's 100x75
            // image.
            Assert.StartsWith("https://i.cloud.vimeo.com/filter/graph?src=" + server.BaseUrl + "/thumbnails/Pick_100x75.png&src=",
                pick.GetThumbnailPath(0).url);

            Assert.Equal("Unrecognized query: /users/someone", Ask("vimeo:/users/someone").error);

            // The token is a constant the server accepts; a server rejecting it stands on the host.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // A port from binding to port 0 and releasing it, for the listener below.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var rejecting = new HttpListener())
            {
                rejecting.Prefixes.Add("http://127.0.0.1:" + port + "/");
                rejecting.Start();
                // Answers only the first request, with 401; the host map then sends every service
                // host to this port.
                rejecting.GetContextAsync().ContinueWith(t => { t.Result.Response.StatusCode = 401; t.Result.Response.Close(); });
                Environment.SetEnvironmentVariable("UNITY_HOST_MAP", WebApiServer.HostMapFor(port));
                var (items, error) = Ask("vimeo:/channels/Nature");
                Assert.Null(items);
                // The unauthorized answer becomes an error naming the status, with no items.
                Assert.Contains("401", error);
            }
        }

        [Fact]
        public void Streaming_YoutubeTrendingResolvesStreamsAndPlaylistTitle()
        {
            Provider<YoutubeMediaProvider>();

            var trending = Assert.Single(Ask("youtube:/trending").items);
            Assert.Equal("Trending On YouTube", trending.title);

            var videos = Ask("youtube:" + trending.contentUrl).items;
            Assert.Equal(new[] { "City", "Ocean", "Pick" }, videos.Select(v => v.title));
            // Trending entries are references; their contentUrl must be queried again to get
            // streams.
            Assert.All(videos, v => Assert.True(v.isReference));
            Assert.Equal("/video/Ocean", videos[1].contentUrl);

            var ocean = Assert.Single(Ask("youtube:" + videos[1].contentUrl).items);
            string media = server.BaseUrl + "/media/Nature/Ocean.360.tb.mp4";
            // Two itag variants of the same file, 22 first.
            Assert.Equal(new[] { media + "?itag=22", media + "?itag=18" }, ocean.contents.Select(p => p.url));
            Assert.Equal(12, ocean.duration);
            // The same .360.tb file is expected as left-right stereo here, while Vimeo reports
            // top-bottom.
            Assert.Equal((ProjectionFormat.Sphere360, StereoFormat.LeftRight), (ocean.projectionFormat, ocean.stereoFormat));

            var playlist = Assert.Single(Ask("youtube:/playlist/staffpicks").items);
            Assert.Equal("staffpicks", playlist.title);
            Assert.Equal("Pick", Assert.Single(Ask("youtube:" + playlist.contentUrl).items).title);

            Assert.Equal("Ocean", ocean.id);
            Assert.Equal("Playlist not found: /playlist/Gone", Ask("youtube:/playlist/Gone").error);
            Assert.Equal("Video not found: Gone", Ask("youtube:/video/Gone").error);

            // The watch page fails, then offers no MP4 stream with AAC audio: both are reported.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var watch = new HttpListener())
            {
                watch.Prefixes.Add("http://127.0.0.1:" + port + "/");
                watch.Start();
                // Only the YouTube watch host is moved to the new listener; the other hosts stay
                // on the server.
                Environment.SetEnvironmentVariable("UNITY_HOST_MAP", server.HostMap.Replace("www.youtube.com=127.0.0.1:" + server.Port, "www.youtube.com=127.0.0.1:" + port));
                foreach (int status in new[] { 404, 200 })
                {
                    // One answer is queued per round: first 404, then an empty 200 page, each
                    // giving its own error.
                    watch.GetContextAsync().ContinueWith(t => { t.Result.Response.StatusCode = status; t.Result.Response.Close(); });
                    string error = Ask("youtube:/video/Ocean").error;
                    Assert.Contains(status == 404 ? "404" : "No playable stream found", error);
                }
            }
        }

        [Fact]
        public void Streaming_RootListsAnsweringChannelsFromItsCache()
        {
            Provider<VimeoMediaProvider>();
            Provider<YoutubeMediaProvider>();
            // Three configured channels; Gone has no folder behind it, so it gives no items.
            Provider<StreamingMediaProvider>(p => Set(p, "channels", new[] { "vimeo:/channels/Nature", "vimeo:/channels/Gone", "youtube:/playlist/staffpicks" }));

            var root = Ask(StreamingMediaProvider.Root.uri).items;
            // Only channels that answered are listed, in the configured order.
            Assert.Equal(new[] { "Nature", "staffpicks" }, root.Select(i => i.title));

            // With the served files deleted, the root must come back equal, so it is answered from
            // the provider's cache.
            Directory.Delete(web, true);
            Assert.Equal(root, Ask(StreamingMediaProvider.Root.uri).items);
        }
    }
}
