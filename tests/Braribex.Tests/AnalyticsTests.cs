/*
 * Checks what the player scene's AnalyticsTracker records into the static events list: app_start,
 * video_start and video_end for a played video, app_end when the engine pauses, and a screen_visit
 * when the settings dialog opens. A second tracker marked localTestOnly is wired into the same
 * scene to show that it adds no events of its own.
 */
using System.Collections.Generic;
using System.Linq;
using Braribex.Luceo;
using UnityEngine;
using Xunit;
using static UnityEngine.Analytics.Analytics;

namespace Braribex.Tests
{
    public class AnalyticsTests : AppSceneTest
    {
        /// <summary>
        /// Assert.Single fails when no event has this name or when more than one does, so each call
        /// also proves that the event was recorded exactly once.
        /// </summary>
        static IDictionary<string, object> Single(string name) { return Assert.Single(events, e => e.Key == name).Value; }

        [Fact]
        public void TheTrackerInTheAppSceneRecordsPlaybackPauseAndScreens()
        {
            Start();
            Single("app_start");
            PlayFirst();
            var item = s.app.currentMediaItem;
            var start = Single("video_start");
            Assert.Equal(LocalMediaProvider.Id, start["a2"]);
            Assert.Equal(item.id, start["a3"]);
            // The countdown only starts after the 3 s video has ended, so video_end is known to
            // exist by the next line.
            Assert.True(Until(() => s.nextPlayingView.countDownStarted));
            var end = Single("video_end");
            Assert.Equal(item.id, end["a3"]);
            Assert.Equal((int)AnalyticsTracker.VideoFinishType.End, end["a4"]);
            // Pausing the engine is what produces app_end here.
            Engine.Pause(true);
            Assert.Equal(1, Single("app_end")["a4"]);
            s.analytics.SettingsDialogOpened();
            Assert.Equal("Settings", events.Last().Value["a1"]);
            Assert.Equal("screen_visit", events.Last().Key);
        }

        [Fact]
        public void ATrackerForLocalTestsOnlyRecordsNothing()
        {
            Start();
            var quiet = Make<AnalyticsTracker>("Quiet");
            // All fields are set while the object is still inactive, and only then is it
            // activated.
            Set(quiet, "app", s.app);
            Set(quiet, "mediaPlayer", s.mediaPlayer);
            Set(quiet, "videoSurface", s.surface);
            Set(quiet, "localTestOnly", true);
            quiet.gameObject.SetActive(true);
            PlayFirst();
            Engine.Pause(true);
            quiet.SettingsDialogOpened();
            // Only the scene's own tracker records the app's events.
            Single("video_start");
            Single("app_end");
            Assert.DoesNotContain(events, e => e.Value.Values.Contains("Settings"));
        }
    }
}
