/*
 * Sends analytics events on Android through the static BiLogger builder. Each method starts a
 * record for a category, adds an event name and numbered fields, and sends it. OnAwake must run
 * first, since the video methods read the app, media player and surface it stores. VideoStart
 * opens a session by saving the current item's provider and id, bumping videoCount and noting the
 * start time. VideoFinish and VideoError each close the session with one event.
 */
using Braribex.ViveToolkit.Input;
using UnityEngine;

namespace Braribex.Luceo
{
public class ViveAndroidBiTracker : IBiTracker
{
    ViveVideo _app;
    Braribex.ViveToolkit.Media.MediaPlayer _mediaPlayer;
    VideoSurface _videoSurface;

    public string CountryCode {
        get {
            // The value is the SystemLanguage enum name, such as English.
            return UnityEngine.Application.systemLanguage.ToString();
        }
    }

    public string VRRuntime {
        get {
            return "WaveVR";
        }
    }

    string _romVersion = null;
    public string ROM_VERSION
    {
        get
        {
            // Read once through Java reflection and cached. SystemProperties.get returns its
            // second argument, none, when the property is unset. An AndroidJavaException is
            // logged, and the fallback string is cached in its place.
            if (_romVersion == null)
            {
                try
                {
                    AndroidJavaClass systemProperties = new AndroidJavaClass("android.os.SystemProperties");
                    _romVersion = systemProperties.CallStatic<string>("get", new object[] { "ro.product.version", "none" });
                }
                catch (AndroidJavaException ex)
                {
                    Debug.Log(ex);
                    _romVersion = "1.0.0.0";
                }
            }

            return _romVersion;
        }
        private set
        {
            _romVersion = value;
        }
    }

    public ViveVideo App
    {
        get
        {
            return _app;
        }
    }

    public Braribex.ViveToolkit.Media.MediaPlayer MediaPlayer
    {
        get
        {
            return _mediaPlayer;
        }
    }

    public VideoSurface VideoSurface
    {
        get
        {
            return _videoSurface;
        }
    }

    public void OnAwake(ViveVideo inApp, Braribex.ViveToolkit.Media.MediaPlayer inMediaPlayer, VideoSurface inVideoSurface)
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

    public void SetEnabled(bool inEnabled)
    {
    }

    public const string EVENT_KEY = "ev";
    public const string CATEGORY_APP_DATA = "app_data";
    public const string CATEGORY_VIDEO_SESSION = "video_session";
    public const string CATEGORY_SCREEN_VISIT = "screen_visit";

    public void AppResume()
    {
        // Fields a1 to a3 are the device enums cast to int.
        BiLogger.log(CATEGORY_APP_DATA)
            .addData(EVENT_KEY, "app_start")
            .addData("country", CountryCode)
            .addData("a0", VRRuntime)
            .addData("a1", (int)DeviceManager.modelFamily)
            .addData("a2", (int)DeviceManager.inputDevice)
            .addData("a3", (int)DeviceManager.inputMode)
            .addData("a31", ROM_VERSION)
            .send();
    }

    public void AppPause()
    {
        BiLogger.log(CATEGORY_APP_DATA)
            .addData(EVENT_KEY, "app_end")
            .addData("country", CountryCode)
            .addData("a0", VRRuntime)
            .addData("a1", (int)DeviceManager.modelFamily)
            .addData("a2", (int)DeviceManager.inputDevice)
            .addData("a3", (int)DeviceManager.inputMode)
            .addData("a4", videoCount)
            .addData("a31", ROM_VERSION)
            .send();
    }

    /// <summary>
    /// Per-session state shared by the video methods; videoCount counts VideoStart calls since this
    /// tracker was created and is reported as a4 at app end.
    /// </summary>
    int videoCount = 0;
    string videoProvider = string.Empty;
    string videoId = string.Empty;
    bool videoStarted = false;
    float videoStartedTime;

    public void VideoStart()
    {
        // currentMediaItem is dereferenced without a check, so a media item must be current when
        // this runs.
        var item = App.currentMediaItem;
        videoProvider = item.provider;
        videoId = item.id;

        // Counted before logging, so the first video reports a1 as 1.
        ++videoCount;
        BiLogger.log(CATEGORY_VIDEO_SESSION)
            .addData(EVENT_KEY, "video_start")
            .addData("country", CountryCode)
            .addData("a0", VRRuntime)
            .addData("a1", videoCount)
            .addData("a2", videoProvider)
            .addData("a3", videoId)
            .addData("a31", ROM_VERSION)
            .send();
        // Opens the session; VideoFinish and VideoError report only while this is set.
        videoStarted = true;
        videoStartedTime = Time.time;
    }

    public void VideoFinish(AnalyticsTracker.VideoFinishType type)
    {
        // Only the first close after a start reports; a second VideoFinish or VideoError does
        // nothing until the next VideoStart.
        if (videoStarted)
        {
            // a5 is whole seconds of Time.time since VideoStart. a6 is the played fraction: time
            // 30 of duration 120 gives 0.25, clamped to 0..1, and it is 0 when duration is not
            // positive, so nothing is divided by zero. a7 is the rounded duration, and a8 and a9
            // are the surface formats as ints.
            BiLogger.log(CATEGORY_VIDEO_SESSION)
                .addData(EVENT_KEY, "video_end")
                .addData("country", CountryCode)
                .addData("a0", VRRuntime)
                .addData("a1", videoCount)
                .addData("a2", videoProvider)
                .addData("a3", videoId)
                .addData("a4", (int)type)
                .addData("a5", Mathf.RoundToInt(Time.time - videoStartedTime))
                .addData("a6", (double)((MediaPlayer.duration > 0) ? Mathf.Clamp01(MediaPlayer.time / MediaPlayer.duration) : 0f))
                .addData("a7", Mathf.RoundToInt(MediaPlayer.duration))
                .addData("a8", (int)this.VideoSurface.stereoFormat)
                .addData("a9", (int)this.VideoSurface.projectionFormat)
                .addData("a31", ROM_VERSION)
                .send();
            videoStarted = false;
        }
    }

    public void VideoError()
    {
        if (videoStarted)
        {
            BiLogger.log(CATEGORY_VIDEO_SESSION)
                .addData(EVENT_KEY, "video_fail")
                .addData("country", CountryCode)
                .addData("a0", VRRuntime)
                .addData("a1", videoCount)
                .addData("a2", videoProvider)
                .addData("a3", videoId)
                .addData("a31", ROM_VERSION)
                .send();
            videoStarted = false;
        }
    }

    /// <summary>
    /// The event name is the category string itself.
    /// </summary>
    public void ScreenVisit(string screenName)
    {
        BiLogger.log(CATEGORY_SCREEN_VISIT)
            .addData(EVENT_KEY, CATEGORY_SCREEN_VISIT)
            .addData("country", CountryCode)
            .addData("a0", VRRuntime)
            .addData("a1", screenName)
            .addData("a31", ROM_VERSION)
            .send();
    }
}
}
