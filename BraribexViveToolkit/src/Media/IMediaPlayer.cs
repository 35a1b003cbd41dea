/*
 * Contract for a video player backend that a hosting MonoBehaviour drives: OnAwake hands it the
 * host, OnUpdate runs each frame and OnDestroy at teardown. Init loads a url under a name and
 * reports success as a bool, and Play, Pause, Stop and the seek methods control playback
 * afterward. Events report init completion, end of media, stop completion, new video and subtitle
 * textures, subtitle text and errors. The support flags report which optional features the backend
 * offers, such as audio track selection, subtitles, dominant colour and audio spatialization.
 */
using System;
using UnityEngine;

namespace Braribex.ViveToolkit.Media
{
  public interface IMediaPlayer
  {
    event Action initCompleted;
    event Action endReached;
    event Action stopCompleted;
    event Action<Texture, float> textureChanged;

    event Action<Texture, float> subtitleTextureChanged;
    event Action<string> subtitleUIChanged;
    event Action<string> errorReceived;

    bool isValid { get; }
    bool isReady { get; }
    bool isPlaying { get; }

    bool supportAudioSelection { get; }
    bool supportSubtitle { get; }
    bool supportSubtitleSelection { get; }
    bool supportVideoDominantColor { get; }
    bool supportAudioSpatialization { get; }

    float time { get; }
    float duration { get; }
    Texture texture { get; }
    Texture subtitleTexture { get; }
    Vector2 textureScale { get; }
    Vector2 textureOffset { get; }
    StereoFormat stereoFormat { get; }
    float displayAspectRatio { get; }
    AudioSource audioSource { get; set; }

    SpatialAudioSource spatialAudioSource { get; set; }

    bool enableVideoDominantColor { get; set; }
    Color videoDominantColor { get; }
    bool enableAudioSpatialization { get; set; }
    void OnAwake(MonoBehaviour behaviour);

    void OnUpdate();
    void OnDestroy();

    bool Init(string url, string name);
    void Play();
    void Pause();
    void Stop();
    void Seek(float time);
    void SeekRelative(float time);
    void SetVolume(float volume);
    float GetVolume();

    int GetAudioTrackCount();
    int GetSelectedAudioTrackIndex();
    void SelectAudioTrack(int trackIndex);
    string GetAudioTrackName(int trackIndex);
    string GetAudioTrackLanguageCode(int trackIndex);
    int GetSubtitleTrackCount();
    int GetSelectedSubtitleTrackIndex();
    void SelectSubtitleTrack(int trackIndex);
    string GetSubtitleTrackName(int trackIndex);
    string GetSubtitleTrackLanguageCode(int trackIndex);
  }
}
