/*
 * Builds a minimal app by hand: a media player, a video surface, a recent provider, the ViveVideo
 * app, two canvas controllers and an AnalyticsTracker whose _impl is the tracker under test. It
 * plays a 10 s 360 top-bottom clip for two seconds and goes back to the menu. It then checks the
 * three records each tracker produces, app_start, video_start and video_end. The desktop tracker's
 * records are read as JSON lines from bilog.jsonl, and the Android tracker's from the Java
 * BiLogger's sent list.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Braribex.Luceo;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using Xunit;
using JavaBiLogger = AndroidDevice.com.braribex.vr.bilog.BiLogger;

namespace Braribex.Tests
{
    /// <summary>The Vive trackers joined to the app through AnalyticsTracker, for the app's start and one played and exited video.</summary>
    public class BiTrackerTests : EngineTest
    {
        /// <summary>Plays a 10 s 360 top-bottom video for 2 s and goes back to the menu.</summary>
        void PlayAndExit(IBiTracker tracker)
        {
            // Every component is created and wired before any is activated, and then all are
            // activated in one pass.
            var player = Make<MediaPlayer>("Player");
            var surface = Make<VideoSurface>("Surface");
            Set(surface, "mediaPlayer", player);
            var recent = Make<RecentMediaProvider>("Recent");
            var app = Make<ViveVideo>("App");
            Set(app, "mediaPlayer", player);
            Set(app, "surface", surface);
            Set(app, "recentProvider", recent);
            var menu = Make<CanvasStateController>("Menu");
            var panel = Make<CanvasStateController>("PlayerPanel");
            Set(app, "menuPanel", menu);
            Set(app, "playerPanel", panel);
            var analytics = Make<AnalyticsTracker>("Analytics");
            // The tracker under test replaces the AnalyticsTracker's implementation, so both tests
            // go through the same AnalyticsTracker calls.
            Set(analytics, "_impl", tracker);
            Set(analytics, "app", app);
            Set(analytics, "mediaPlayer", player);
            Set(analytics, "videoSurface", surface);
            foreach (Component c in new Component[] { player, surface, recent, menu, panel, app, analytics }) c.gameObject.SetActive(true);
            Frames(1);

            string file = Path.Combine(dataPath, "clip.mp4");
            // The clip is 10 s long at 1920x960, which gives the 10 checked later in a7.
            Mp4Header.WriteMinimal(file, 10, 1920, 960);
            app.PlayMediaItem(new MediaItem("vimeo", "/videos/42", false, "Clip", file)
            {
                projectionFormat = ProjectionFormat.Sphere360,
                stereoFormat = StereoFormat.TopBottom,
            });
            // Two seconds of engine time pass. The end record then holds 2 in a5 and 0.2 in a6,
            // which is 2 of the 10 seconds.
            Engine.Run(2f);
            Assert.True(player.isPlaying);
            app.StopToShowMainMenu();
        }

        [Fact]
        public void BiTracker_DesktopWritesStartAndExitRecords()
        {
            string cwd = Environment.CurrentDirectory;
            // The desktop tracker's bilog.jsonl is read from dataPath, so the current directory is
            // switched there for the run. The finally block restores it even if playback fails.
            Environment.CurrentDirectory = dataPath;
            try
            {
                PlayAndExit(new ViveDesktopBiTracker());
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            var records = File.ReadAllLines(Path.Combine(dataPath, "bilog.jsonl")).Select(l => JsonDocument.Parse(l).RootElement).ToArray();
            // The first line is app_start. Only the two video lines are checked for the
            // video_session category.
            Assert.Equal(3, records.Length);
            Assert.Equal("app_start", records[0].GetProperty("data").GetProperty("ev").GetString());
            Assert.All(records.Skip(1), r => Assert.Equal("video_session", r.GetProperty("category").GetString()));
            var start = records[1].GetProperty("data");
            // a0 is "SteamVR" on the desktop and "WaveVR" on Android. a2 and a3 are the item's
            // provider and id.
            Assert.Equal(("video_start", "SteamVR", 1, "vimeo", "/videos/42"),
                (start.GetProperty("ev").GetString(), start.GetProperty("a0").GetString(), start.GetProperty("a1").GetInt32(),
                 start.GetProperty("a2").GetString(), start.GetProperty("a3").GetString()));
            var end = records[2].GetProperty("data");
            Assert.Equal("video_end", end.GetProperty("ev").GetString());
            Assert.Equal("/videos/42", end.GetProperty("a3").GetString());
            Assert.Equal((int)AnalyticsTracker.VideoFinishType.Exit, end.GetProperty("a4").GetInt32());
            Assert.Equal(2, end.GetProperty("a5").GetInt32());
            // The 0.2 is compared to two decimal places.
            Assert.Equal(0.2, end.GetProperty("a6").GetDouble(), 2);
            Assert.Equal(10, end.GetProperty("a7").GetInt32());
            Assert.Equal((int)StereoFormat.TopBottom, end.GetProperty("a8").GetInt32());
            Assert.Equal((int)ProjectionFormat.Sphere360, end.GetProperty("a9").GetInt32());
            Assert.Equal("Windows", end.GetProperty("a31").GetString());
        }

        [Fact]
        public void BiTracker_AndroidSendsStartAndExitThroughBiLogger()
        {
            // The sent list is static, so it is cleared first and records from earlier tests are
            // not counted.
            JavaBiLogger.sent.Clear();

            PlayAndExit(new ViveAndroidBiTracker());

            Assert.Equal(3, JavaBiLogger.sent.Count);
            Assert.Equal("app_start", JavaBiLogger.sent[0].fields["ev"]);
            // Both video records carry BiLogger.PACKAGENAME as their appId.
            Assert.All(JavaBiLogger.sent.Skip(1), r => Assert.Equal(("video_session", BiLogger.PACKAGENAME), (r.category, r.appId)));
            var start = JavaBiLogger.sent[1].fields;
            Assert.Equal(new object[] { "video_start", "WaveVR", 1, "vimeo", "/videos/42" }, new[] { "ev", "a0", "a1", "a2", "a3" }.Select(k => start[k]));
            var end = JavaBiLogger.sent[2].fields;
            Assert.Equal(new object[] { "video_end", "/videos/42", (int)AnalyticsTracker.VideoFinishType.Exit, 2, 10, (int)StereoFormat.TopBottom, (int)ProjectionFormat.Sphere360 },
                new[] { "ev", "a3", "a4", "a5", "a7", "a8", "a9" }.Select(k => end[k]));
            // a6 is compared on its own, as a double to two decimal places, unlike the exact
            // values above.
            Assert.Equal(0.2, (double)end["a6"], 2);
        }
    }
}
