/*
 * Adapts a MediaPlayerCtrl component to IMediaPlayer. OnAwake must run first, because it finds or
 * adds the control on the host object, hooks the control's first-frame, end and error callbacks,
 * and creates the subtitle manager that time, duration and most other members rely on. Init turns
 * a local path into a file URL and loads it. OnUpdate, called each frame, polls the control's
 * state to load subtitle files that sit beside a local video and to push the current subtitle line
 * through subtitleUIChanged. Reaching the end and stopping both go through OnStop, which resets
 * the flags and restores the default background texture.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Braribex.ViveToolkit.TrackParser;

namespace Braribex.ViveToolkit.Media
{
    public class EmtMediaPlayer : IMediaPlayer
    {
        private SubtitleManager _subtitleManager;

        private MediaPlayerCtrl ctrl;

        public EmtMediaPlayer()
        {
        }

        #region IMediaPlayer Implementation

        public event Action initCompleted;

        public event Action endReached;

        public event Action stopCompleted;

        public event Action<Texture, float> textureChanged;

        public event Action<Texture, float> subtitleTextureChanged;

        public event Action<string> errorReceived;

        public event Action<string> subtitleUIChanged;

        public bool isValid { get; private set; }

        /// <summary>
        /// True only after the first frame has arrived and while the control is not buffering; the
        /// bare ctrl test uses Unity's object truth, which is false when the component is missing
        /// or destroyed.
        /// </summary>
        public bool isReady { get { return isControlReady && ctrl && ! ctrl.buffering; } }

        public bool isPlaying { get; private set; }

        public bool supportAudioSelection { get { return false; } }

        public bool supportSubtitle { get { return true; } }

        public bool supportSubtitleSelection { get { return true; } }

        public bool supportVideoDominantColor { get { return false; } }

        public bool supportAudioSpatialization { get { return false; } }

        /// <summary>
        /// The control reports milliseconds, so 12500 becomes 12.5 seconds; duration below converts
        /// the same way.
        /// </summary>
        public float time { get { return ctrl.GetSeekPosition()/1000f; } }

        public float duration { get { return ctrl.GetDuration()/1000f; } }

        /// <summary>
        /// Falls back to the shared default background when there is no control or the control has
        /// no video texture yet, so consumers get a texture even before the first frame.
        /// </summary>
        public Texture texture { get { return ctrl != null && ctrl.GetVideoTexture() ? ctrl.GetVideoTexture() : MediaPlayer.DefaultBackground; } }

        public Texture subtitleTexture { get; private set; }

        public Vector2 textureScale { get { return Vector2.one; } }

        public Vector2 textureOffset { get { return Vector2.zero; } }

        public StereoFormat stereoFormat { get { return StereoFormat.Unknown; } }

        /// <summary>
        /// Width over height, so 1920 by 1080 gives about 1.778; a zero height falls back to
        /// MediaPlayer.DefaultAspectRatio.
        /// </summary>
        public float displayAspectRatio { get { return ctrl.GetVideoHeight() > 0 ? (float)ctrl.GetVideoWidth() / (float)ctrl.GetVideoHeight() : MediaPlayer.DefaultAspectRatio; } }

        public AudioSource audioSource { get; set; }

        public SpatialAudioSource spatialAudioSource { get; set; }

        /// <summary>
        /// These throw, like the audio-track methods; the matching support flags above return
        /// false, so callers can check those first.
        /// </summary>
        public bool enableVideoDominantColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public Color videoDominantColor { get { throw new NotSupportedException(); } }

        public bool enableAudioSpatialization { get { throw new NotSupportedException();} set { throw new NotSupportedException(); } }

        public void OnAwake(MonoBehaviour behaviour)
        {
            // Reuses a control that is already on the host object and adds one only when it is
            // missing.
            ctrl = behaviour.GetComponent<MediaPlayerCtrl>();
            if (ctrl == null)
            {
                ctrl = behaviour.gameObject.AddComponent<MediaPlayerCtrl>();
            }

            // Each OnAwake call adds these handlers again, so OnAwake should run once per control.
            ctrl.OnVideoFirstFrameReady += OnVideoFirstFrameReady;
            ctrl.OnEnd += OnEnd;
            ctrl.OnVideoError += OnVideoError;

            // subtitleTexture starts as the shared transparent texture rather than null.
            this.subtitleTexture = MediaPlayer.TransparantBackground;
            this._subtitleManager = new SubtitleManager();
        }

        public void OnUpdate()
        {
            // Polled every frame; only READY and PLAYING are handled, and other states do nothing.
            switch (ctrl.GetCurrentState())
            {
                case MediaPlayerCtrl.MEDIAPLAYER_STATE.READY:
                    // Each pass in READY drops the previous tracks first, so the list holds only
                    // the files found in this scan.
                    _subtitleManager.Clear();

                    string filename = ctrl.m_strFileName.Replace("file://", string.Empty);
                    if (File.Exists(filename))
                    {
                        string[] extensions = new string[] { ".srt", ".vtt" };
                        string dirname = Path.GetDirectoryName(filename);
                        string basename = Path.GetFileNameWithoutExtension(filename);
                        // Matches every file whose name starts with the video's base name; for
                        // /v/movie.mp4 that is movie.mp4, movie.srt and movie.en.vtt. The
                        // extension check keeps only .srt and .vtt, ignoring case, and each match
                        // is added under its full path.
                        string[] candicates = Directory.GetFiles(dirname, basename + "*");
                        foreach (var filepath in candicates)
                        {
                            if (extensions.Contains(Path.GetExtension(filepath), StringComparer.OrdinalIgnoreCase))
                            {
                                var text = TrackFileSystem.GetTextFile(filepath);
                                _subtitleManager.Add(filepath, text);
                            }
                        }

                        // Blanks the on-screen subtitle text once the track list has been rebuilt.
                        subtitleUIChanged?.Invoke(string.Empty);
                    }
                    break;
                case MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING:
                    // Text is looked up only when tracks exist and a parser is selected. When no
                    // block covers the current time, nothing is sent, so the last text shown stays
                    // until the next block arrives or a stop clears it.
                    if (_subtitleManager.Count > 0 && supportSubtitleSelection && _subtitleManager.subtitleParser != null)
                    {
                        SubtitleBlock block = _subtitleManager.subtitleParser.GetForTime(time);
                        if (block != null)
                        {
                            subtitleUIChanged?.Invoke(block.Text);
                        }
                    }

                    break;
            }
        }

        public void OnDestroy()
        {
        }

        public bool Init(string url, string name)
        {
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogError("Input url is empty");
                return false;
            }

            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("rtsp://", StringComparison.OrdinalIgnoreCase))
            {
                url = "file://" + url;
            }

            ctrl.Load(url);

            // isValid becomes true as soon as loading is requested, before any frame arrives;
            // readiness is tracked separately by isReady.
            this.isValid = true;
            return true;
        }

        public void Play()
        {
            ctrl.Play();
            // isPlaying mirrors the last Play or Pause call, not the control's own state.
            this.isPlaying = true;
        }

        public void Pause()
        {
            ctrl.Pause();
            this.isPlaying = false;
        }

        public void Stop()
        {
            ctrl.Stop();
            // Stop runs the same reset as reaching the end, but without the endReached event.
            OnStop();
        }

        public void Seek(float time)
        {
            // Converts seconds to whole milliseconds by truncation, so 1.2345 becomes 1234.
            ctrl.SeekTo((int)(time * 1000f));
        }

        public void SeekRelative(float difftime)
        {
            // Seeks relative to the current position; at 10.5 seconds, a difftime of -3 seeks to
            // 7500 ms.
            ctrl.SeekTo((int)((time + difftime) * 1000f));
        }

        public void SetVolume(float inVolume)
        {
            // The value is stored even when there is no control. GetVolume returns this stored
            // value rather than asking the control, and it is 0 until first set.
            this.volume = inVolume;
            if (ctrl != null)
            {
                ctrl.SetVolume(this.volume);
            }
        }

        public float GetVolume()
        {
            return this.volume;
        }

        public int GetAudioTrackCount()
        {
            throw new NotSupportedException();
        }

        public int GetSelectedAudioTrackIndex()
        {
            throw new NotSupportedException();
        }

        public void SelectAudioTrack(int trackIndex)
        {
            throw new NotSupportedException();
        }

        public string GetAudioTrackName(int trackIndex)
        {
            throw new NotSupportedException();
        }

        public string GetAudioTrackLanguageCode(int trackIndex)
        {
            throw new NotSupportedException();
        }

        public int GetSubtitleTrackCount()
        {
            return _subtitleManager.Count;
        }

        public int GetSelectedSubtitleTrackIndex()
        {
            return _subtitleManager.selectedIndex;
        }

        public void SelectSubtitleTrack(int trackIndex)
        {
            Debug.Log("Select on SubtitleTrack index " + trackIndex);
            SubtitleParser subtitleParser = _subtitleManager.Select(trackIndex, select: true);
            // A null parser from the manager means there is no usable track, so the subtitle text
            // is cleared.
            if (subtitleParser == null)
            {
                subtitleUIChanged?.Invoke(string.Empty);
            }
        }

        public string GetSubtitleTrackName(int trackIndex)
        {
            // Passes select: false here and in the language lookup, unlike SelectSubtitleTrack.
            return _subtitleManager.Select(trackIndex, select: false).name;
        }

        public string GetSubtitleTrackLanguageCode(int trackIndex)
        {
            return _subtitleManager.Select(trackIndex, select: false).language;
        }

        private bool isControlReady { get; set; }

        private float volume { get; set; }

        /// <summary>
        /// The first decoded frame marks the control ready; subscribers then learn that init is
        /// complete and receive the live video texture with its aspect ratio.
        /// </summary>
        private void OnVideoFirstFrameReady()
        {
            isControlReady = true;

            if (initCompleted != null)
            {
                initCompleted.Invoke();
            }

            if (textureChanged != null)
            {
                textureChanged.Invoke(texture, displayAspectRatio);
            }
        }

        private void OnEnd()
        {
            if (endReached != null)
            {
                endReached.Invoke();
            }

            // endReached fires before OnStop, so its handlers still see isValid and isPlaying as
            // they were.
            OnStop();
        }

        /// <summary>
        /// Resets every state flag and clears the subtitles before notifying, then hands renderers
        /// the default background at the default aspect ratio.
        /// </summary>
        private void OnStop()
        {
            isValid = false;
            isControlReady = false;
            isPlaying = false;
            _subtitleManager.Clear();
            subtitleUIChanged?.Invoke(string.Empty);
            if(stopCompleted!=null)
            {
                stopCompleted.Invoke();
            }
            if(textureChanged != null)
            {
                textureChanged.Invoke(MediaPlayer.DefaultBackground, MediaPlayer.DefaultAspectRatio);
            }
        }

        private void OnVideoError(MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode, MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra)
        {
            if(errorReceived != null)
            {
                // Only the primary code is forwarded, as its enum name; errorCodeExtra is not
                // passed on.
                errorReceived.Invoke(errorCode.ToString());
            }
        }

        #endregion
    }
}
