/*
 * Implements IBiTracker with no effect: the component properties return null, the runtime name is
 * "Unknown", and every method body is empty. Callers can use it without checks, and nothing is
 * recorded.
 */
namespace Braribex.Luceo
{
    public class DoNothingBiTracker : IBiTracker
    {
        /// <summary>
        /// A constant; no VR runtime is queried.
        /// </summary>
        public string VRRuntime => "Unknown";

        public ViveVideo App => null;

        public Braribex.ViveToolkit.Media.MediaPlayer MediaPlayer => null;

        public VideoSurface VideoSurface => null;

        public void OnAwake(ViveVideo inApp, Braribex.ViveToolkit.Media.MediaPlayer inMediaPlayer, VideoSurface inVideoSurface)
        {
        }

        public void OnStart()
        {
        }

        public void OnDestroy()
        {
        }

        public void SetEnabled(bool inEnabled)
        {
        }

        public void AppResume()
        {
        }

        public void AppPause()
        {
        }

        public void VideoStart()
        {
        }

        public void VideoFinish(AnalyticsTracker.VideoFinishType type)
        {
        }

        public void VideoError()
        {
        }

        public void ScreenVisit(string screenName)
        {
        }
    }
}
