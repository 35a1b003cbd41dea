// Stand-in for the video decoder component (not the decoder): it decodes nothing and plays a file in
// engine time. Load reads the duration and the video size from the MP4 header (a file:// url, a plain
// path, or http(s) read over the network with the engine stand-in's host map); state changes take
// effect in its Update, so each state, READY included, lasts at least one frame.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, PLAYING, PAUSED, STOPPED, END, ERROR }

    public enum MEDIAPLAYER_ERROR { NONE, NOT_FOUND, NOT_SUPPORTED, NETWORK }

    #region Fields

    static readonly HttpClient client = new HttpClient();

    /// <summary>The url given to the last Load.</summary>
    public string m_strFileName;

    MEDIAPLAYER_STATE _state = MEDIAPLAYER_STATE.NOT_READY;
    MEDIAPLAYER_STATE? _next;
    Task<(MEDIAPLAYER_ERROR, long, int, int)> _loading;
    int _loadFrame;
    long _duration;
    int _width, _height;
    double _position;
    float _volume = 1f;
    Texture _texture;

    #endregion

    #region Events

    public event Action OnVideoFirstFrameReady;
    public event Action OnEnd;
    public event Action<MEDIAPLAYER_ERROR, MEDIAPLAYER_ERROR> OnVideoError;

    #endregion

    #region Properties

    /// <summary>True while the header is being read.</summary>
    public bool buffering { get { return _loading != null; } }

    #endregion

    #region Control

    /// <summary>Starts reading the header; READY (or ERROR) comes at an Update of a later frame.</summary>
    public void Load(string strFileName)
    {
        m_strFileName = strFileName;
        _state = MEDIAPLAYER_STATE.NOT_READY;
        _next = null;
        _position = _duration = _width = _height = 0;
        _texture = null;
        _loadFrame = Time.frameCount;
        _loading = strFileName.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || strFileName.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? Task.Run(() => ReadHttp(strFileName))
            : Task.FromResult(ReadFile(strFileName.StartsWith("file://") ? strFileName.Substring(7) : strFileName));
    }

    public void Play() { _next = MEDIAPLAYER_STATE.PLAYING; }
    public void Pause() { _next = MEDIAPLAYER_STATE.PAUSED; }
    public void Stop() { _next = MEDIAPLAYER_STATE.STOPPED; }

    /// <summary>Moves the position at once, clamped to 0..duration.</summary>
    public void SeekTo(int iSeek) { _position = Math.Clamp(iSeek, 0, _duration); }

    public void SetVolume(float fVolume) { _volume = fVolume; }

    public MEDIAPLAYER_STATE GetCurrentState() { return _state; }
    public int GetSeekPosition() { return (int)_position; }
    public int GetDuration() { return (int)_duration; }
    public int GetVideoWidth() { return _width; }
    public int GetVideoHeight() { return _height; }

    /// <summary>A blank texture of the video's size once READY, else null.</summary>
    public Texture GetVideoTexture() { return _texture; }

    #endregion

    #region Loading

    /// <summary>The error (NONE when read), duration in ms, width and height of a header.</summary>
    static (MEDIAPLAYER_ERROR, long, int, int) Read(Stream s)
    {
        return Mp4Header.TryRead(s, out long duration, out int width, out int height)
            ? (MEDIAPLAYER_ERROR.NONE, duration, width, height) : (MEDIAPLAYER_ERROR.NOT_SUPPORTED, 0, 0, 0);
    }

    static (MEDIAPLAYER_ERROR, long, int, int) ReadFile(string path)
    {
        if (!File.Exists(path)) return (MEDIAPLAYER_ERROR.NOT_FOUND, 0, 0, 0);
        using (var s = File.OpenRead(path)) return Read(s);
    }

    static async Task<(MEDIAPLAYER_ERROR, long, int, int)> ReadHttp(string url)
    {
        try
        {
            using (var response = await client.GetAsync(UnityWebRequest.Map(url), HttpCompletionOption.ResponseHeadersRead))
            {
                if (response.StatusCode == HttpStatusCode.NotFound) return (MEDIAPLAYER_ERROR.NOT_FOUND, 0, 0, 0);
                if (!response.IsSuccessStatusCode) return (MEDIAPLAYER_ERROR.NETWORK, 0, 0, 0);
                using (var s = await response.Content.ReadAsStreamAsync()) return Read(s);
            }
        }
        catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException || e is TaskCanceledException)
        {
            return (MEDIAPLAYER_ERROR.NETWORK, 0, 0, 0);
        }
    }

    #endregion

    #region Unity Messages

    void Update()
    {
        if (_loading != null)
        {
            if (!_loading.IsCompleted || Time.frameCount <= _loadFrame) return;
            MEDIAPLAYER_ERROR error;
            (error, _duration, _width, _height) = _loading.Result;
            _loading = null;
            if (error != MEDIAPLAYER_ERROR.NONE)
            {
                _state = MEDIAPLAYER_STATE.ERROR;
                if (OnVideoError != null) OnVideoError(error, MEDIAPLAYER_ERROR.NONE);
                return;
            }
            _texture = new RenderTexture(_width, _height, 0);
            _state = MEDIAPLAYER_STATE.READY;
            if (OnVideoFirstFrameReady != null) OnVideoFirstFrameReady();
            return;
        }
        if (_state == MEDIAPLAYER_STATE.NOT_READY || _state == MEDIAPLAYER_STATE.ERROR) return;

        if (_next != null)
        {
            var next = _next.Value;
            _next = null;
            if (next == MEDIAPLAYER_STATE.STOPPED) _position = 0;
            if (next == MEDIAPLAYER_STATE.PLAYING && _position >= _duration) _position = 0;
            if (next != MEDIAPLAYER_STATE.PAUSED || _state == MEDIAPLAYER_STATE.PLAYING) _state = next;
            return;
        }
        if (_state != MEDIAPLAYER_STATE.PLAYING) return;
        _position = Math.Min(_position + Time.deltaTime * 1000.0, _duration);
        if (_position < _duration) return;
        _state = MEDIAPLAYER_STATE.END;
        if (OnEnd != null) OnEnd();
    }

    #endregion
}
