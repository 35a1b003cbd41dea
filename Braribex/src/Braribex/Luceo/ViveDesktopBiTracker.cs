/*
 * Sends the same analytics events and fields as the Android tracker, but through a BiLoggerDesktop
 * handler owned by this object rather than a static logger. OnStart initialises the handler, and
 * OnDestroy flushes and releases it. OnAwake must run before the video methods, since they read
 * the stored app, player and surface. Each event is built from AddData calls inside a using block
 * on a BILogScope for its category. videoStarted pairs each VideoStart with at most one
 * VideoFinish or VideoError.
 */
using Braribex.ViveToolkit.Input;
using UnityEngine;

namespace Braribex.Luceo
{
public class ViveDesktopBiTracker : IBiTracker
{
    /// <summary>
    /// Created with the object, so it exists before OnStart initialises it; every event method
    /// writes to it.
    /// </summary>
    IBIHandler _biHandler = new BiLoggerDesktop();
    ViveVideo _app;
    Braribex.ViveToolkit.Media.MediaPlayer _mediaPlayer;
    VideoSurface _videoSurface;
    
    public string CountryCode
    {
        get
        {
            // The value is the SystemLanguage enum name, such as English.
            return UnityEngine.Application.systemLanguage.ToString();
        }
    }
    
    public string ROM_VERSION
    {
        get
        {
            // Fixed platform label reported as a31, in place of the ROM property read on Android.
            return "Windows";
        }
    }
    
    public string VRRuntime
    {
        get
        {
            return "SteamVR";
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
        // A failed Init is only logged; the event methods still write to the handler afterwards.
        if (false == _biHandler.Init(1, string.Empty))
        {
            Debug.Log("Fail to init BiLoggerDesktop !");
        }
    }

    public void OnDestroy()
    {
        // Pending records are flushed before the handler is shut down.
        _biHandler.FlushAll();
        _biHandler.DeInit();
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
        // The scope is disposed at the end of the block, so every AddData for this event must stay
        // inside it.
        using (new BILogScope(_biHandler, CATEGORY_APP_DATA))
        {
            _biHandler.AddData(EVENT_KEY, "app_start");
            _biHandler.AddData("country", CountryCode);
            _biHandler.AddData("a0", VRRuntime);
            _biHandler.AddData("a1", (int)DeviceManager.modelFamily);
            _biHandler.AddData("a2", (int)DeviceManager.inputDevice);
            _biHandler.AddData("a3", (int)DeviceManager.inputMode);
            _biHandler.AddData("a31", ROM_VERSION);
        }
    }

    public void AppPause()
    {
        using (new BILogScope(_biHandler, CATEGORY_APP_DATA))
        {
            _biHandler.AddData(EVENT_KEY, "app_end");
            _biHandler.AddData("country", CountryCode);
            _biHandler.AddData("a0", VRRuntime);
            _biHandler.AddData("a1", (int)DeviceManager.modelFamily);
            _biHandler.AddData("a2", (int)DeviceManager.inputDevice);
            _biHandler.AddData("a3", (int)DeviceManager.inputMode);
            _biHandler.AddData("a4", videoCount);
            _biHandler.AddData("a31", ROM_VERSION);
        }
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
        using (new BILogScope(_biHandler, CATEGORY_VIDEO_SESSION))
        {
            _biHandler.AddData(EVENT_KEY, "video_start");
            _biHandler.AddData("country", CountryCode);
            _biHandler.AddData("a0", VRRuntime);
            _biHandler.AddData("a1", videoCount);
            _biHandler.AddData("a2", videoProvider);
            _biHandler.AddData("a3", videoId);
            _biHandler.AddData("a31", ROM_VERSION);
        }

        // Opens the session; Time.time is in seconds, which a5 later rounds.
        videoStarted = true;
        videoStartedTime = Time.time;
    }

    public void VideoFinish(AnalyticsTracker.VideoFinishType type)
    {
        // Only the first close after a start reports; a repeat call does nothing until the next
        // VideoStart.
        if (videoStarted)
        {
            using (new BILogScope(_biHandler, CATEGORY_VIDEO_SESSION))
            {
                _biHandler.AddData(EVENT_KEY, "video_end");
                _biHandler.AddData("country", CountryCode);
                _biHandler.AddData("a0", VRRuntime);
                _biHandler.AddData("a1", videoCount);
                _biHandler.AddData("a2", videoProvider);
                _biHandler.AddData("a3", videoId);
                _biHandler.AddData("a4", (int)type);
                // Elapsed seconds rounded to an int; a start at 10.2 and a finish at 95.9 give 86.
                _biHandler.AddData("a5", Mathf.RoundToInt(Time.time - videoStartedTime));
                // Played fraction: time 45 of duration 90 gives 0.5. A time past the duration
                // clamps to 1, and a duration of 0 or less gives 0 without dividing.
                _biHandler.AddData("a6", (double)((MediaPlayer.duration > 0) ? Mathf.Clamp01(MediaPlayer.time / MediaPlayer.duration) : 0f));
                _biHandler.AddData("a7", Mathf.RoundToInt(MediaPlayer.duration));
                // The surface formats are read at finish time, so a format changed during playback
                // reports the final choice.
                _biHandler.AddData("a8", (int)this.VideoSurface.stereoFormat);
                _biHandler.AddData("a9", (int)this.VideoSurface.projectionFormat);
                _biHandler.AddData("a31", ROM_VERSION);
            }

            videoStarted = false;
        }
    }

    /// <summary>
    /// Reports a failure instead of an end event and closes the session, so a later VideoFinish for
    /// the same video is dropped.
    /// </summary>
    public void VideoError()
    {
        if (videoStarted)
        {
            using (new BILogScope(_biHandler, CATEGORY_VIDEO_SESSION))
            {
                _biHandler.AddData(EVENT_KEY, "video_fail");
                _biHandler.AddData("country", CountryCode);
                _biHandler.AddData("a0", VRRuntime);
                _biHandler.AddData("a1", videoCount);
                _biHandler.AddData("a2", videoProvider);
                _biHandler.AddData("a3", videoId);
                _biHandler.AddData("a31", ROM_VERSION);
            }

            videoStarted = false;
        }
    }

    public void ScreenVisit(string screenName)
    {
        using (new BILogScope(_biHandler, CATEGORY_SCREEN_VISIT))
        {
            // The event name is the category string itself.
            _biHandler.AddData(EVENT_KEY, CATEGORY_SCREEN_VISIT);
            _biHandler.AddData("country", CountryCode);
            _biHandler.AddData("a0", VRRuntime);
            _biHandler.AddData("a1", screenName);
            _biHandler.AddData("a31", ROM_VERSION);
        }
    }
}
}
