/*
 * Builds the player's scene over a storage folder holding two minimal MP4 files, then drives its
 * menu with move and submit events and waits with Until for results that arrive over later frames.
 * The tests cover the local tab and its preview, playback and the recent list, moving to the next
 * video after the end countdown, and view formats kept per file across a process restart. They
 * also cover upgrading version 1 settings files, keeping passenger mode, and playing Vimeo and
 * YouTube items served by a local web API server.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Braribex.Example;
using Braribex.Luceo;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;
using Xunit;

namespace Braribex.Tests
{
    /// <summary>
    /// The player's scene as the start program builds it, over a device storage folder holding
    /// two videos ("a", 3 s, then "b", 4 s).
    /// </summary>
    public abstract class AppSceneTest : EngineTest
    {
        protected readonly string videos;
        protected PlayerScene s;

        protected AppSceneTest()
        {
            // The videos lie in storage/Movies, and the device's storage path is set to the
            // storage folder above them.
            videos = Path.Combine(dataPath, "storage", "Movies");
            Directory.CreateDirectory(videos);
            // File "a" is 3 s at 640x360 and "b" is 4 s at 1280x720. Tests rely on this order and
            // on these lengths, for example the "00:04" shown in the preview.
            Mp4Header.WriteMinimal(Path.Combine(videos, "a.mp4"), 3, 640, 360);
            Mp4Header.WriteMinimal(Path.Combine(videos, "b.mp4"), 4, 1280, 720);
            AndroidDevice.Device.storagePath = Path.Combine(dataPath, "storage");
        }

        protected void Start(params string[] channels)
        {
            s = PlayerScene.Build(channels);
            // Three frames run before any test step, so tests start on a scene that has already
            // been updated.
            Frames(3);
        }

        /// <summary>Runs frames, with real time passing, until the condition holds (ten seconds at most).</summary>
        protected static bool Until(Func<bool> condition, float deltaTime = 0.05f)
        {
            // The deadline uses wall-clock time and each frame advances 0.05 s of engine time. The
            // 2 ms sleep gives work off the main loop real time to finish. The condition is
            // checked once more at the end, so false means the ten seconds ran out.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < end) { Engine.Frame(deltaTime); Thread.Sleep(2); }
            return condition();
        }

        protected void OpenLocal()
        {
            s.OpenTab(LocalMediaProvider.Id);
            Assert.True(Until(() => !s.menu.isLoading && s.menuView.itemCount > 0));
        }

        /// <summary>
        /// One frame runs after the move so that the new selection is processed before the caller
        /// checks it.
        /// </summary>
        protected void Move(MoveDirection direction) { s.menu.OnMove(new AxisEventData(null) { moveDir = direction }); Frames(1); }

        /// <summary>
        /// No frame runs here. Callers follow Submit with Until.
        /// </summary>
        protected void Submit() { s.menu.OnSubmit(new BaseEventData(null)); }

        /// <summary>Opens the local tab and plays the first video.</summary>
        protected void PlayFirst()
        {
            OpenLocal();
            Submit();
            Assert.True(Until(() => s.mediaPlayer.isPlaying));
        }

        /// <summary>Back to the menu, then plays the second video.</summary>
        protected void PlaySecond()
        {
            s.app.StopToShowMainMenu();
            // Sixty frames run before the move. Moving right from "a" selects "b", given the
            // a-then-b order that the first test asserts.
            Frames(60);
            Move(MoveDirection.Right);
            Submit();
            Assert.True(Until(() => s.mediaPlayer.isPlaying));
        }

        protected string Video(string name) { return Path.Combine(videos, name); }
    }

    public class AppTests : AppSceneTest
    {
        [Fact]
        public void LocalTabListsTheVideosAndTheSelectionShowsInThePreview()
        {
            Start();
            OpenLocal();
            // Items are listed by title in the order "a", "b".
            Assert.Equal(new[] { "a", "b" }, Enumerable.Range(0, s.menuView.itemCount).Select(i => s.menuView.GetItem<MediaItem>(i).title));
            Move(MoveDirection.Right);
            Assert.Equal("b", s.previewTitle.text);
            // The preview's description for a local file is its folder.
            Assert.Equal(videos, s.previewDescription.text);
            Assert.Equal("00:04", s.previewDuration.text);

            // A thumbnail still loading for an earlier selection never replaces the current one's.
            var thumbnail = (UnityEngine.UI.Image)PlayerScene.Get(s.preview, "thumbnail");
            var pictured = new MediaItem("local", "video:9", false, "Nine", Video("a.mp4"), Path.Combine(Application.streamingAssetsPath, "Environments", "thumbnail.png"));
            s.preview.SetMediaItem(pictured);
            Assert.True(Until(() => thumbnail.sprite != null));
            // Setting the same item again and then null starts a load and clears the preview
            // straight after. A full second of frames then shows that the late load does not put
            // the sprite back.
            s.preview.SetMediaItem(pictured);
            s.preview.SetMediaItem(null);
            for (var end = DateTime.UtcNow.AddSeconds(1); DateTime.UtcNow < end; Thread.Sleep(5)) Engine.Frame();
            Assert.Null(thumbnail.sprite);
        }

        [Fact]
        public void SubmitPlaysTheSelectedVideo()
        {
            Start();
            int played = 0;
            s.app.onPlayMediaItem += () => played++;
            PlayFirst();
            Assert.Equal("file://" + Video("a.mp4"), s.mediaPlayer.GetComponent<MediaPlayerCtrl>().m_strFileName);
            Assert.Equal("a", s.app.currentMediaItem.title);
            // onPlayMediaItem fires once per play.
            Assert.Equal(1, played);
            Assert.Equal(ProjectionFormat.Planar, s.surface.projectionFormat);
            Assert.True(Until(() => !s.menuPanel.shown && s.playerPanel.state == CanvasStateController.State.On));
            MediaItem[] recent = null;
            // The recent list is read through the provider query "<id>:<root url>". It holds only
            // "a", the one video played.
            MediaProvider.Query(RecentMediaProvider.Id + ":" + MediaProvider.RootUrl, r => recent = r);
            Assert.True(Until(() => recent != null));
            Assert.Equal("a", Assert.Single(recent).title);
        }

        [Fact]
        public void AtTheEndTheNextVideoPlaysAfterTheCountdownAndTheLastReturnsToTheMenu()
        {
            Start();
            PlayFirst();
            // When "a" (3 s) ends, the countdown offers "b". When "b" ends there is no next item,
            // so the app goes back to the menu and the countdown is off.
            Assert.True(Until(() => s.nextPlayingView.countDownStarted));
            Assert.Equal("b", s.nextPlayingView.item.title);
            Assert.NotEqual("", s.nextUpText.text);
            Assert.True(Until(() => s.app.currentMediaItem?.title == "b" && s.mediaPlayer.isPlaying));
            Assert.True(Until(() => s.app.currentMediaItem == null));
            Assert.True(s.menuPanel.shown);
            Assert.False(s.nextPlayingView.countDownStarted);
        }

        [Fact]
        public void ViewFormatsChosenForAFileShapeTheSurfaceAndComeBackAfterARestart()
        {
            Start();
            PlayFirst();
            // Choosing 360 and over/under gives a full 360x180 sweep. The material then shows half
            // the texture height, starting at its middle.
            s.formats.sphere360Toggle.OnPointerClick(new PointerEventData(null));
            s.formats.overUnderToggle.OnPointerClick(new PointerEventData(null));
            Frames(1);
            Assert.Equal(ProjectionFormat.Sphere360, s.surface.projectionFormat);
            Assert.Equal(StereoFormat.TopBottom, s.surface.stereoFormat);
            var sphere = s.surface.GetComponent<FlexibleSurface>();
            Assert.Equal(new Vector2(360, 180), sphere.sweepAngle);
            Assert.Equal(1f, sphere.curveY);
            var material = s.surfaceRenderer.material;
            Assert.Equal(new Vector2(1f, 0.5f), material.mainTextureScale);
            Assert.Equal(new Vector2(0f, 0.5f), material.mainTextureOffset);

            // After the restart "a" gets its saved formats back. "b" was never changed, so it
            // stays planar, and its unknown stereo shows as mono.
            Restart();
            PlayFirst();
            Assert.Equal(ProjectionFormat.Sphere360, s.surface.projectionFormat);
            Assert.Equal(StereoFormat.TopBottom, s.surface.stereoFormat);
            PlaySecond();
            Assert.Equal(ProjectionFormat.Planar, s.surface.projectionFormat);
            // A video whose stereo format is not known is shown as mono.
            Assert.True(s.formats.monoToggle.isOn);
            Assert.False(s.formats.overUnderToggle.isOn);
        }

        [Fact]
        public void VersionOneSettingsFilesAreUpgraded()
        {
            string folder = Path.Combine(Application.persistentDataPath, "MediaInfo");
            Directory.CreateDirectory(folder);
            // Settings files are named after the MD5 of the video's first 32 KiB, with ".xml"
            // added.
            string first = Path.Combine(folder, Md5(Video("a.mp4")) + ".xml");
            // Version 1 has viewType and spanAngle. "Spherical" with x = 180 becomes Sphere180,
            // while "Planar" with x = 360 stays Planar. LeftRight carries over to both.
            foreach (var (file, view, width) in new[] { (first, "Spherical", 180), (Path.Combine(folder, Md5(Video("b.mp4")) + ".xml"), "Planar", 360) })
                File.WriteAllText(file, "<MediaInfo version=\"1\"><stereoType>LeftRight</stereoType><viewType>" + view +
                    "</viewType><spanAngle><x>" + width + "</x><y>180</y></spanAngle></MediaInfo>");
            Start();
            PlayFirst();
            Assert.Equal(ProjectionFormat.Sphere180, s.surface.projectionFormat);
            Assert.Equal(StereoFormat.LeftRight, s.surface.stereoFormat);
            PlaySecond();
            Assert.Equal(ProjectionFormat.Planar, s.surface.projectionFormat);
            Assert.Equal(StereoFormat.LeftRight, s.surface.stereoFormat);
            Engine.Quit();
            // The upgraded file is written back with version 3 by the time the engine has quit.
            Assert.Contains("version=\"3\"", File.ReadAllText(first));
        }

        [Fact]
        public void PassengerModeIsKeptAndTheEnvironmentHidesWhileASphereVideoPlays()
        {
            Start();
            // Setting ignorePosition turns off positional tracking. Both settings still hold after
            // a restart.
            s.app.ignorePosition = true;
            Assert.True(InputTracking.disablePositionalTracking);
            Restart();
            Assert.True(s.app.ignorePosition);
            Assert.True(InputTracking.disablePositionalTracking);

            // The environment root appears a few frames after start. It is hidden while a 360
            // sphere video plays and shown again once the menu returns.
            Assert.True(Until(() => EnvironmentManager.environemntRoot != null));
            PlayFirst();
            s.formats.sphere360Toggle.OnPointerClick(new PointerEventData(null));
            Frames(1);
            Assert.False(EnvironmentManager.environemntRoot.activeSelf);
            s.app.StopToShowMainMenu();
            Frames(1);
            Assert.True(EnvironmentManager.environemntRoot.activeSelf);
        }

        [Fact]
        public void VimeoAndYoutubeVideosPlayFromTheStreamingTab()
        {
            // The server serves the "served" folder. Its staffpicks/clip.mp4 is 5 s long.
            string served = Path.Combine(dataPath, "served");
            Directory.CreateDirectory(Path.Combine(served, "staffpicks"));
            Mp4Header.WriteMinimal(Path.Combine(served, "staffpicks", "clip.mp4"), 5, 640, 360);
            string hostMap = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
            using (var server = WebApis.WebApiServer.Start(served))
            {
                // UNITY_HOST_MAP is set to the server's host map for this test only, and the
                // finally block restores the earlier value.
                Environment.SetEnvironmentVariable("UNITY_HOST_MAP", server.HostMap);
                try
                {
                    Start("vimeo:/channels/staffpicks", "youtube:/trending");
                    var player = s.mediaPlayer.GetComponent<MediaPlayerCtrl>();
                    foreach (var provider in new[] { VimeoMediaProvider.Id, YoutubeMediaProvider.Id })
                    {
                        s.OpenTab(StreamingMediaProvider.Id);
                        // The streaming tab lists the two channels given to Start, Vimeo first.
                        // Moving down selects the YouTube one.
                        Assert.True(Until(() => !s.menu.isLoading && s.menuView.itemCount == 2));
                        Frames(60);
                        if (provider == YoutubeMediaProvider.Id) Move(MoveDirection.Down);
                        Assert.True(Until(() => s.menu.selectedCollection != null && s.menu.selectedCollection.view.itemCount > 0));
                        Submit();
                        Assert.True(Until(() => s.mediaPlayer.isPlaying && s.mediaPlayer.time > 0));
                        Assert.Equal(provider, s.app.currentMediaItem.provider);
                        // StartsWith is used because YouTube stream URLs end in "?itag=N", added
                        // after the media path.
                        Assert.StartsWith(server.BaseUrl + "/media/staffpicks/clip", player.m_strFileName);
                    }
                }
                finally { Environment.SetEnvironmentVariable("UNITY_HOST_MAP", hostMap); }
            }
        }

        void Restart()
        {
            // The process restarts and the scene is built again, so only state saved to disk
            // carries over.
            RestartProcess();
            Start();
        }

        static string Md5(string file)
        {
            var bytes = File.ReadAllBytes(file);
            // Take copes with files shorter than 32768 bytes by hashing the whole file. Each byte
            // becomes two lower-case hex digits, giving 32 characters.
            return string.Concat(System.Security.Cryptography.MD5.HashData(bytes.Take(32 * 1024).ToArray()).Select(b => b.ToString("x2")));
        }
    }
}
