/*
 * Keeps one clamped volume value in sync with an optional slider, a mute button and its label.
 * Slider changes and button clicks both write the volume property, whose setter saves the old
 * level, refreshes the UI and raises onVolumeChanged. Muting is simply a volume of zero, and
 * unmuting restores the previous level with a minimum floor. When localization is on, a language
 * change updates the label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.Media
{
    public class VolumeControl : BaseBehaviour
    {
        #region Constants

        /// <summary>
        /// Lowest level restored on unmute: a previous volume of 0.1 comes back as 0.2, while 0.7
        /// comes back as 0.7.
        /// </summary>
        private const float MinUnmuteVolume = 0.2f;

        #endregion



        #region Properties

        [SerializeField]
        private Button muteButton = null;
        [SerializeField]
        private Text muteText = null;
        [SerializeField]
        private Slider volumeSlider = null;

        [SerializeField]
        private Sprite normalVolumeIcon = null;
        [SerializeField]
        private Sprite mutedVolumeIcon = null;

        [SerializeField]
        private string normalVolumeText = null;
        [SerializeField]
        private string mutedVolumeText = null;

        [SerializeField]
        private bool localizeText = false;

        private float _volume = 0f;
        public float volume
        {
            get
            {
                return _volume;
            }
            set
            {
                var clampedValue = Mathf.Clamp01(value); 
                // Skipping near-equal values ends the loop where UpdateUI writes the slider, the
                // slider reports the change back through SetVolume, and this setter runs again
                // with the same value.
                if (Mathf.Approximately(_volume, clampedValue))
                {
                    return;
                }

                // The level before this change is what unmuting restores, so muting from 0.7
                // leaves 0.7 here.
                prvsVolume = _volume;
                _volume = clampedValue;

                UpdateUI();

                onVolumeChanged.Invoke(volume);
            }
        }

        public bool muted
        {
            get
            {
                // Mute is not stored separately; any volume within float tolerance of zero counts
                // as muted.
                return Mathf.Approximately(volume, 0f);
            }
        }

        private float prvsVolume = 0f;

        [Space]
        [SerializeField]
        private UnityFloatEvent onVolumeChanged = new UnityFloatEvent();

        #endregion



        #region Functions

        private void SetVolume(float volume)
        {
            this.volume = volume;
        }

        private void UpdateUI()
        {
            if (volumeSlider != null)
            {
                volumeSlider.value = volume;
            }

            if (muteButton != null)
            {
                muteButton.image.sprite = muted ? mutedVolumeIcon : normalVolumeIcon;
            }
            
            if (muteText != null)
            {
                if (localizeText)
                {
                    muteText.text = muted ? Locale.GetText(mutedVolumeText, "Unmute") : 
                                            Locale.GetText(normalVolumeText, "Mute");
                }
                else
                {
                    muteText.text = muted ? mutedVolumeText : normalVolumeText;
                }
            }
        }

        private void OnMuteButtonClicked()
        {
            if (muted)
            {
                volume = prvsVolume > MinUnmuteVolume ? prvsVolume : MinUnmuteVolume;
                return;
            }

            volume = 0f;
        }

        /// <summary>
        /// Only the label depends on the language, so the icon and slider are left as they are.
        /// </summary>
        private void OnLanguageChanged()
        {
            if (muteText != null)
            {
                muteText.text = muted ? Locale.GetText(mutedVolumeText, "Unmute") :
                                        Locale.GetText(normalVolumeText, "Mute");
            }
        }

        #endregion
        
        #region MonoBehaviour's callbacks

        public void Awake()
        {
            if (localizeText)
            {
                Locale.languageChanged += OnLanguageChanged;
            }
            if (muteButton != null)
            {
                muteButton.onClick.AddListener(OnMuteButtonClicked);
            }
            if (volumeSlider != null)
            {
                // The slider's starting value seeds the volume before the listener is added, so
                // this write cannot echo back through SetVolume.
                volume = volumeSlider.value;
                volumeSlider.onValueChanged.AddListener(SetVolume);
            }
        }

        public void OnDestroy()
        {
            Locale.languageChanged -= OnLanguageChanged;
        }

        #endregion
    }
}
