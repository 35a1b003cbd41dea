/*
 * An IMediaPlayer that plays nothing. Its state queries report invalid, not ready and not playing,
 * with time and duration 0, no support for any optional feature, identity texture scale and
 * offset, and an aspect ratio of 1. Its lifecycle hooks are empty, so a host can call OnAwake,
 * OnUpdate and OnDestroy freely. Its texture getters, feature toggles and every playback, volume
 * and track method throw NotSupportedException. The events are declared for the interface but
 * never raised here, and the audio source properties store whatever is assigned.
 */
using System;
using UnityEngine;

namespace Braribex.ViveToolkit.Media
{
    public class NullMediaPlayer : IMediaPlayer
    {
        public NullMediaPlayer()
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

        /// <summary>
        /// Fixed at false, unlike EmtMediaPlayer, which sets it after Init, so code that checks
        /// isValid first skips the throwing methods.
        /// </summary>
        public bool isValid { get { return false; } }

        public bool isReady { get { return false; } }

        public bool isPlaying { get { return false; } }

        public bool supportAudioSelection { get { return false; } }

        public bool supportSubtitle { get { return false; } }

        public bool supportSubtitleSelection { get { return false; } }

        public bool supportVideoDominantColor { get { return false; } }

        public bool supportAudioSpatialization { get { return false; } }

        public float time { get { return 0; } }

        public float duration { get { return 0; } }

        /// <summary>
        /// Unlike EmtMediaPlayer, these throw instead of returning a fallback texture, so code that
        /// reads them must be ready for the exception.
        /// </summary>
        public Texture texture { get { throw new NotSupportedException(); } }

        public Texture subtitleTexture { get { throw new NotSupportedException(); } }

        public Vector2 textureScale { get { return Vector2.one; } }

        public Vector2 textureOffset { get { return Vector2.zero; } }

        public StereoFormat stereoFormat { get { return StereoFormat.Unknown; } }

        /// <summary>
        /// Returns 1 rather than MediaPlayer.DefaultAspectRatio.
        /// </summary>
        public float displayAspectRatio { get { return 1f; } }

        public AudioSource audioSource { get; set; }

        public SpatialAudioSource spatialAudioSource { get; set; }

        public bool enableVideoDominantColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public Color videoDominantColor { get { throw new NotSupportedException(); } }

        public bool enableAudioSpatialization { get { throw new NotSupportedException();} set { throw new NotSupportedException(); } }

        public void OnAwake(MonoBehaviour behaviour)
        {
        }

        public void OnUpdate()
        {
        }

        public void OnDestroy()
        {
        }

        /// <summary>
        /// Init throws as well, so this player cannot be made valid.
        /// </summary>
        public bool Init(string url, string name)
        {
            throw new NotSupportedException();
        }

        public void Play()
        {
            throw new NotSupportedException();
        }

        public void Pause()
        {
            throw new NotSupportedException();
        }

        public void Stop()
        {
            throw new NotSupportedException();
        }

        public void Seek(float time)
        {
            throw new NotSupportedException();
        }

        public void SeekRelative(float time)
        {
            throw new NotSupportedException();
        }

        public void SetVolume(float inVolume)
        {
            throw new NotSupportedException();
        }

        public float GetVolume()
        {
            throw new NotSupportedException();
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
            throw new NotSupportedException();
        }

        public int GetSelectedSubtitleTrackIndex()
        {
            throw new NotSupportedException();
        }

        public void SelectSubtitleTrack(int trackIndex)
        {
            throw new NotSupportedException();
        }

        public string GetSubtitleTrackName(int trackIndex)
        {
            throw new NotSupportedException();
        }

        public string GetSubtitleTrackLanguageCode(int trackIndex)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
