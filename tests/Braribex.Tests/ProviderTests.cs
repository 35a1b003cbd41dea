/*
 * Tests media providers through the same asynchronous query the app uses, running engine frames
 * until a success or error callback fires. Storage builds a fake Android storage tree of minimal
 * MP4 headers plus one non-video file. AddLocalProvider configures and activates a local provider.
 * Each test prepares storage and a fresh permission requester before adding providers, then
 * queries root and item uris. The persistence checks save, restart the process or the world, add
 * the providers again and query once more.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Braribex.Luceo;
using UnityEngine;
using Xunit;

namespace Braribex.Tests
{
    public class ProviderTests : EngineTest
    {
        /// <summary>
        /// Permission the first test expects to be granted once the local root has been queried.
        /// </summary>
        const string StoragePermission = "android.permission.READ_EXTERNAL_STORAGE";

        /// <summary>Queries a uri as the app does and runs frames until it answers.</summary>
        internal static (MediaItem[] items, string error) Ask(string uri)
        {
            MediaItem[] items = null;
            string error = null;
            bool done = false;
            // Each callback sets only its own variable, so on a success the error stays null, and
            // on a failure the items stay null.
            MediaProvider.Query(uri, r => { items = r; done = true; }, e => { error = e; done = true; });
            // Polls for up to ten seconds of real time, running one frame and sleeping 1 ms per
            // round, because the answer arrives during frames.
            for (var clock = Stopwatch.StartNew(); !done && clock.ElapsedMilliseconds < 10000; Thread.Sleep(1)) Frames(1);
            // Fails the test, naming the uri, when no callback came before the timeout.
            Assert.True(done, "no answer to " + uri);
            return (items, error);
        }

        /// <summary>The device's storage holds the given videos; a local provider as the scene has it.</summary>
        string[] Storage(params (string name, double seconds)[] videos)
        {
            // Makes the code take its Android path, with device storage under the test's own data
            // folder.
            Application.platform = RuntimePlatform.Android;
            AndroidDevice.Device.storagePath = Path.Combine(dataPath, "storage");
            // Each video becomes storage/Movies/<name>.mp4 at 640x360 with the given duration.
            foreach (var v in videos) Mp4Header.WriteMinimal(Path.Combine(dataPath, "storage", "Movies", v.name + ".mp4"), v.seconds, 640, 360);
            // A non-video file at the storage root, which the mp4 extension filter must keep out
            // of listings.
            File.WriteAllText(Path.Combine(dataPath, "storage", "notes.txt"), "not a video");
            // Full paths in the order given, matching the contentUrl the provider reports for each
            // item.
            return videos.Select(v => Path.GetFullPath(Path.Combine(dataPath, "storage", "Movies", v.name + ".mp4"))).ToArray();
        }

        static void AddLocalProvider()
        {
            // Only mp4 files pass the filter, with at most two info tasks running and four info
            // results handled per frame.
            var local = Make<LocalMediaProvider>("Local");
            Set(local, "extensionFilter", new List<string> { "mp4" });
            Set(local, "useExtensionFilter", true);
            local.maxRunningInfoTasks = 2;
            local.maxInfoResultsPerFrame = 4;
            // Activated last, after its settings are in place.
            local.gameObject.SetActive(true);
        }

        [Fact]
        public void Provider_LocalRootListsVideosAfterAskingPermission()
        {
            string[] paths = Storage(("Beach", 90.5), ("Alps", 3));
            GvrPermissionsRequester.Instance = new GvrPermissionsRequester();
            AddLocalProvider();

            var (items, error) = Ask(LocalMediaProvider.Root.uri);

            Assert.Null(error);
            // Querying the local root has asked for, and been granted, storage read permission.
            Assert.True(GvrPermissionsRequester.Instance.IsPermissionGranted(StoragePermission));
            var beach = items.Single(i => i.title == "Beach");
            // Listing order is not asserted, so the titles are sorted before comparing, and
            // notes.txt is absent.
            Assert.Equal(new[] { "Alps", "Beach" }, items.Select(i => i.title).OrderBy(t => t));
            Assert.Equal(paths[0], beach.contentUrl);
            // A 90.5 s video is reported as a whole 90.
            Assert.Equal(90, beach.duration);
            Assert.Equal(3, items.Single(i => i.title == "Alps").duration);

            // An item's own uri resolves back to exactly that item.
            var one = Ask(beach.uri).items;
            Assert.Equal(beach.contentUrl, Assert.Single(one).contentUrl);
            Assert.Equal(beach.uri, one[0].uri);
            // A well-formed local uri with an unknown id gives an error, not an empty list.
            Assert.Equal("Item not found", Ask("local:video:123456789012").error);
            // The provider is the text before the first colon, here nowhere, and an unregistered
            // one is reported by name.
            Assert.Equal("Unknown provider: nowhere", Ask("nowhere:/").error);

            // Settings saved for a media store video come back, with their id, when it is listed after a restart.
            var info = (LocalMediaInfo)beach.privateData;
            info.projectionFormat = Braribex.ViveToolkit.ProjectionFormat.Sphere180;
            info.SetDirty();
            // SetDirty marks the changed projection format so that SaveAll writes it before the
            // restart.
            LocalMediaProvider.SaveAll();
            RestartProcess();
            // The restart leaves only saved state, so the provider is added again before asking.
            AddLocalProvider();
            var again = Ask(LocalMediaProvider.Root.uri).items.Single(i => i.title == "Beach");
            Assert.Equal(Braribex.ViveToolkit.ProjectionFormat.Sphere180, again.projectionFormat);
            // The same md5Hash shows the reloaded settings are the record saved for this file.
            Assert.Equal(info.md5Hash, ((LocalMediaInfo)again.privateData).md5Hash);
        }

        [Fact]
        public void Provider_RecentKeepsNewestFirstAndReloadsAfterRestart()
        {
            Storage(("A", 2), ("B", 2), ("C", 2));
            GvrPermissionsRequester.Instance = new GvrPermissionsRequester();
            AddLocalProvider();
            var recent = Make<RecentMediaProvider>("Recent");
            // Caps the recent list at two entries.
            Set(recent, "maxItemCount", 2);
            recent.gameObject.SetActive(true);
            var videos = Ask(LocalMediaProvider.Root.uri).items.ToDictionary(i => i.title);

            // Trace: A gives [A], B gives [B, A], the repeated A moves to the front as [A, B], and
            // C pushes B out, giving [C, A].
            foreach (string title in new[] { "A", "B", "A", "C" }) recent.Add(videos[title]);
            Frames(2);
            Assert.Equal(new[] { "C", "A" }, Ask(RecentMediaProvider.Root.uri).items.Select(i => i.title));

            // A new world keeps only what was persisted, so the new recent provider must reload
            // both entries and resolve them through the local provider added again.
            Engine.Quit();
            Engine.NewWorld();
            AddLocalProvider();
            Make<RecentMediaProvider>("Recent").gameObject.SetActive(true);
            var reloaded = Ask(RecentMediaProvider.Root.uri).items;
            Assert.Equal(new[] { videos["C"].uri, videos["A"].uri }, reloaded.Select(i => i.uri));
            Assert.Equal(new[] { "C", "A" }, reloaded.Select(i => i.title));
        }

        [Fact]
        public void Provider_MediaItemRules()
        {
            // Heights are 90 (s), 720 (l) and 360 (m), given out of order.
            var sizes = new List<MediaItem.Path> { new MediaItem.Path("s", 120, 90), new MediaItem.Path("l", 1280, 720), new MediaItem.Path("m", 480, 360) };
            var item = new MediaItem("vimeo", "/videos/7", false, "Seven", new List<MediaItem.Path>(), sizes);
            // The chosen thumbnail is the smallest one at least as tall as the request: 100 and
            // 360 give m (360), 10 gives s (90), and 2000, above all of them, falls back to the
            // largest, l.
            Assert.Equal("m", item.GetThumbnailPath(100).url);
            Assert.Equal("m", item.GetThumbnailPath(360).url);
            Assert.Equal("s", item.GetThumbnailPath(10).url);
            Assert.Equal("l", item.GetThumbnailPath(2000).url);
            // Built from an empty content list, the item has no content url.
            Assert.Null(item.contentUrl);

            // A local item with one thumbnail string returns it at any size; without one,
            // GetThumbnailPath gives null.
            var local = new MediaItem("local", "video:1", false, "One", "/m/one.mp4", "thumb");
            Assert.Equal("thumb", local.GetThumbnailPath(256).url);
            Assert.Null(new MediaItem("local", "video:2", false, "Two", "/m/two.mp4").GetThumbnailPath(256));

            // An item's uri is its provider, a colon, then its path; GetProviderFromUri keeps only
            // the text before the first colon, so local:video:1 gives local.
            Assert.Equal("vimeo:/videos/7", item.uri);
            Assert.Equal("local", MediaItem.GetProviderFromUri("local:video:1"));
            Assert.Equal("local", MediaItem.GetProviderFromUri(local.uri));
            // ToString gives the title.
            Assert.Equal("Seven", item.ToString());
        }
    }
}
