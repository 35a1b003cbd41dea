/*
 * Keeps the background, UI and video volumes in sync with PlayerPrefs and applies them. The
 * background and UI values go to exposed AudioMixer parameters after conversion to decibels, and
 * the video value goes straight to the media player. It also switches between two mixer snapshots
 * as video playback starts and stops, and resets all three volumes when preferences are cleared.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using Braribex.ViveToolkit.Media;

namespace Braribex.Luceo
{
    [DisallowMultipleComponent]
    public class AudioMixerController: MonoBehaviour
    {
        /// <summary>
        /// These names serve both as PlayerPrefs keys and as exposed mixer parameter names.
        /// </summary>
        const string VideoVolume = "VideoVolume";
        const string BgmVolume = "BgmVolume";
        const string UIVolume = "UIVolume";

        [Header("Event Sources")]
        [SerializeField]
        private MediaPlayer videoPlayer;

        [Header("Components")]
        [SerializeField]
        private AudioMixer audioMixer;

        [SerializeField]
        private AudioMixerSnapshot videoPlayingSnapshot;

        [SerializeField]
        private AudioMixerSnapshot videoNotPlayingSnapshot;

        [Header("Settings")]
        [SerializeField]
        [Range(0, 15)]
        private float startupTransitionTime = 2.3f;

        [SerializeField]
        [Range(0, 5)]
        private float videoPlayingTransitionTime = 0.1f;

        [SerializeField]
        [Range(0, 5)]
        private float videoNotPlayingTransitionTime = 5.0f;

        /// <summary>
        /// Reads back from the mixer, not from PlayerPrefs, so it reports what is actually applied.
        /// </summary>
        public float bgmVolume
        {
            get
            {
                return GetLoudness(BgmVolume);
            }
            set
            {
                SetLoudness(BgmVolume, value);
            }
        }

        public float uiVolume
        {
            get
            {
                return GetLoudness(UIVolume);
            }
            set
            {
                SetLoudness(UIVolume, value);
            }
        }

        public float videoVolume
        {
            get
            {
                return videoPlayer.GetVolume();
            }
            set
            {
                // The preference is saved even when no player is attached.
                PlayerPrefs.SetFloat(VideoVolume, value);
                if (videoPlayer != null)
                {
                    videoPlayer.SetVolume(value);
                }
            }
        }

        private void SetLoudness(string name, float loudness)
        {
            PlayerPrefs.SetFloat(name, loudness);
            // Loudness is converted to a linear level and then to decibels, the unit mixer
            // parameters take; GetLoudness runs the same chain in reverse.
            audioMixer.SetFloat(name, AudioScale.LevelToDB(AudioScale.LoudnessToLevel(loudness)));
        }

        private float GetLoudness(string name)
        {
            float dB;
            audioMixer.GetFloat(name, out dB);
            return AudioScale.LevelToLoudness(AudioScale.DBToLevel(dB));
        }

        void OnPlayerPrefsCleared()
        {
            this.bgmVolume = 1.0f;
            this.uiVolume = 1.0f;
            this.videoVolume = 1.0f;
        }

        void Awake()
        {
            // Restores the saved values, using 1.0 as the default when a key does not exist yet.
            bgmVolume = PlayerPrefs.GetFloat(BgmVolume, 1.0f);
            uiVolume = PlayerPrefs.GetFloat(UIVolume, 1.0f);
            videoVolume = PlayerPrefs.GetFloat(VideoVolume, 1.0f);

            // This is a static event, so OnDestroy removes the handler to keep it from calling a
            // destroyed component.
            ViveVideo.onPlayerPrefsCleared += OnPlayerPrefsCleared;

            if (videoPlayer != null)
            {
                // Playback start fades in the playing snapshot quickly (0.1 s by default); stop
                // returns to the not-playing snapshot over 5 s.
                videoPlayer.initCompleted += () => videoPlayingSnapshot.TransitionTo(videoPlayingTransitionTime);
                videoPlayer.stopCompleted += () => videoNotPlayingSnapshot.TransitionTo(videoNotPlayingTransitionTime);
            }
            else
            {
                Debug.LogWarning("Video Player not attached", this);
            }
        }

        void Start()
        {
            videoNotPlayingSnapshot.TransitionTo(startupTransitionTime);
        }

        void OnDestroy()
        {
            ViveVideo.onPlayerPrefsCleared -= OnPlayerPrefsCleared;
        }
    }
}
