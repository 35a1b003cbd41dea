/*
 * Turns directional move events from the UI event system into media commands. Up and down step the
 * volume, left and right seek, and a move with no direction toggles between play and pause. Each
 * direction is then broadcast through a static event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Braribex.ViveToolkit.Media;

namespace Braribex.Luceo
{
    public class PlaybackControls : MonoBehaviour, IMoveHandler
    {
        [SerializeField]
        private MediaPlayer _playbackControlsTarget;

        [SerializeField]
        private VolumeControl _volumeControlTarget;

        // Use this for initialization
        void Start ()
        {
            
        }
        
        // Update is called once per frame
        void Update ()
        {
            
        }

        public static event Action<MoveDirection> OnTrackPanelClick;

        public void OnMove(AxisEventData eventData)
        {
            // Without an assigned player nothing happens at all, not even a volume change or the
            // broadcast.
            if(_playbackControlsTarget != null)
            {
                switch (eventData.moveDir)
                {
                    case MoveDirection.Up:
                        // Each Up or Down move changes volume by 0.1; this method sets no limit of
                        // its own.
                        if(_volumeControlTarget != null)
                            _volumeControlTarget.volume += 0.1f;
                        break;
                    case MoveDirection.Down:
                        if (_volumeControlTarget != null)
                            _volumeControlTarget.volume -= 0.1f;
                        break;
                    case MoveDirection.Left:
                        // Seeking is uneven: a left move jumps back by 30 and a right move jumps
                        // forward by 10, both relative to the current position.
                        _playbackControlsTarget.SeekRelative(-30);
                        break;
                    case MoveDirection.Right:
                        _playbackControlsTarget.SeekRelative(10);
                        break;
                    case MoveDirection.None:
                        if(_playbackControlsTarget.isValid)
                        {
                            if (_playbackControlsTarget.isPlaying)
                                _playbackControlsTarget.Pause();
                            else
                                _playbackControlsTarget.Play();
                        }
                        break;
                }

                // Because the event is static, subscribers hear moves from every PlaybackControls
                // instance, for every direction including None.
                if (OnTrackPanelClick != null)
                {
                    OnTrackPanelClick(eventData.moveDir);
                }
            }
        }
    }
}
