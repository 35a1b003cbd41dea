using UnityEngine;
using Braribex.ViveToolkit.Media;

namespace Braribex.Luceo
{
    /// <summary>
    /// Dynamic lighting: while on, the light takes the video's dominant colour each frame, where
    /// the player supports it. Turned off, the light gets its own colour back.
    /// </summary>
    [RequireComponent(typeof(Light))]
    public class VideoLight : MonoBehaviour
    {
        [SerializeField]
        private MediaPlayer mediaPlayer;

        [SerializeField]
        private bool _isOn = true;

        private Color defaultColor;

        private Light _targetLight;
        private Light targetLight
        {
            get
            {
                if (_targetLight == null)
                {
                    _targetLight = GetComponent<Light>();
                }
                return _targetLight;
            }
        }

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                _isOn = value;
                if (!value)
                {
                    targetLight.color = defaultColor;
                }
            }
        }

        private void Awake()
        {
            defaultColor = targetLight.color;
        }

        private void Update()
        {
            if (mediaPlayer.supportVideoDominantColor)
            {
                mediaPlayer.enableVideoDominantColor = isOn;
                if (isOn)
                {
                    targetLight.color = mediaPlayer.videoDominantColor;
                }
            }
        }
    }
}
