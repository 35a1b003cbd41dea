/*
 * Provides an IBiTracker that does nothing, so callers can invoke it in any order without effect.
 * Every lifecycle, playback and screen-visit method is empty. The app, media player and video
 * surface properties return null, and the runtime is reported as "Unknown".
 */
using Braribex.ViveToolkit.Media;
using UnityEngine;

namespace Braribex.Luceo
{
    public class NullBiTracker : IBiTracker
    {

        #region Properties

        public string VRRuntime
        {
            get
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Stays null even after OnAwake, because OnAwake does not store the objects passed to it.
        /// </summary>
        public ViveVideo App
        {
            get
            {
                return null;
            }
        }

        public Braribex.ViveToolkit.Media.MediaPlayer MediaPlayer
        {
            get
            {
                return null;
            }
        }

        public VideoSurface VideoSurface
        {
            get
            {
                return null;
            }
        }
        #endregion


        /// <summary>
        /// Discards all three arguments.
        /// </summary>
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
