/*
 * Declares what a tracker must provide: OnAwake hands it the app, player and surface that the App,
 * MediaPlayer and VideoSurface properties then expose, and the other methods report app, video and
 * screen activity.
 */
using Braribex.ViveToolkit.Media;

namespace Braribex.Luceo
{
    /// <summary>
    /// Receives the app's lifecycle, playback and screen events from AnalyticsTracker.
    /// </summary>
    public interface IBiTracker
    {
        string VRRuntime { get; }
        ViveVideo App { get; }
        MediaPlayer MediaPlayer { get; }
        VideoSurface VideoSurface { get; }

        void OnAwake(ViveVideo inApp, MediaPlayer inMediaPlayer, VideoSurface inVideoSurface);
        void OnStart();
        void OnDestroy();
        void SetEnabled(bool inEnabled);

        void AppResume();
        void AppPause();
        void VideoStart();
        void VideoFinish(AnalyticsTracker.VideoFinishType type);
        void VideoError();
        void ScreenVisit(string screenName);
    }
}
