using System.Collections.Generic;
using System.Linq;
using Braribex.ViveToolkit.Input;
using Braribex.ViveToolkit.Media;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.XR;

namespace Braribex.Luceo
{
    /// <summary>
    /// Sends the Vive trackers' events through the engine's analytics service: the event name is
    /// their "ev" value and the fields keep their keys a0..a9. Country and ROM version are left
    /// out, as the service records the country itself and takes at most 10 fields per event.
    /// </summary>
    public class UnityAnalyticsBiTracker : IBiTracker
    {
        #region Private Variables

        private ViveVideo _app;
        private MediaPlayer _mediaPlayer;
        private VideoSurface _videoSurface;
        private bool _enabled = true;

        /// <summary>
        /// One session at a time, as in the Vive trackers: one end or fail event per start.
        /// </summary>
        private int videoCount = 0;
        private string videoProvider = string.Empty;
        private string videoId = string.Empty;
        private bool videoStarted = false;
        private float videoStartedTime;

        #endregion Private Variables

        #region Properties

        /// <summary>The engine's loaded VR device, or "Unknown".</summary>
        public string VRRuntime
        {
            get { return string.IsNullOrEmpty(XRSettings.loadedDeviceName) ? "Unknown" : XRSettings.loadedDeviceName; }
        }

        public ViveVideo App => _app;

        public MediaPlayer MediaPlayer => _mediaPlayer;

        public VideoSurface VideoSurface => _videoSurface;

        #endregion Properties

        #region IBiTracker Impl.

        public void OnAwake(ViveVideo inApp, MediaPlayer inMediaPlayer, VideoSurface inVideoSurface)
        {
            _app = inApp;
            _mediaPlayer = inMediaPlayer;
            _videoSurface = inVideoSurface;
        }

        public void OnStart()
        {
        }

        public void OnDestroy()
        {
        }

        /// <summary>While disabled, events are tracked but not sent.</summary>
        public void SetEnabled(bool inEnabled)
        {
            _enabled = inEnabled;
        }

        public void AppResume()
        {
            SendApp("app_start");
        }

        public void AppPause()
        {
            SendApp("app_end", videoCount);
        }

        /// <summary>
        /// Expects a current media item; a null item throws before any event is sent.
        /// </summary>
        public void VideoStart()
        {
            var item = App.currentMediaItem;
            videoProvider = item.provider;
            videoId = item.id;

            ++videoCount;
            SendVideo("video_start");
            videoStarted = true;
            videoStartedTime = Time.time;
        }

        public void VideoFinish(AnalyticsTracker.VideoFinishType type)
        {
            if (videoStarted)
            {
                SendVideo("video_end",
                    (int)type,
                    Mathf.RoundToInt(Time.time - videoStartedTime),
                    (double)((MediaPlayer.duration > 0) ? Mathf.Clamp01(MediaPlayer.time / MediaPlayer.duration) : 0f),
                    Mathf.RoundToInt(MediaPlayer.duration),
                    (int)VideoSurface.stereoFormat,
                    (int)VideoSurface.projectionFormat);
                videoStarted = false;
            }
        }

        public void VideoError()
        {
            if (videoStarted)
            {
                SendVideo("video_fail");
                videoStarted = false;
            }
        }

        public void ScreenVisit(string screenName)
        {
            Send("screen_visit", screenName);
        }

        #endregion IBiTracker Impl.

        #region Private Methods

        /// <summary>Device fields a1..a3, then the given ones.</summary>
        private void SendApp(string name, params object[] fields)
        {
            Send(name, new object[] { (int)DeviceManager.modelFamily, (int)DeviceManager.inputDevice, (int)DeviceManager.inputMode }.Concat(fields).ToArray());
        }

        /// <summary>Session fields a1..a3 (count, provider, id), then the given ones.</summary>
        private void SendVideo(string name, params object[] fields)
        {
            Send(name, new object[] { videoCount, videoProvider, videoId }.Concat(fields).ToArray());
        }

        /// <summary>Sends a0 = VRRuntime and the fields as a1, a2, ... in order.</summary>
        private void Send(string name, params object[] fields)
        {
            if (!_enabled)
                return;

            var data = new Dictionary<string, object> { { "a0", VRRuntime } };
            for (int i = 0; i < fields.Length; i++)
            {
                data.Add("a" + (i + 1), fields[i]);
            }
            Analytics.CustomEvent(name, data);
        }

        #endregion Private Methods
    }
}
