/*
 * Binds settings controls to the video app, media player, audio mixer and video light in both
 * directions. Awake restores the spatial audio choice from PlayerPrefs and, when a media player is
 * assigned, removes the passenger-mode toggle. Start removes controls for features the media
 * player lacks and then attaches listeners to the controls that remain. OnEnable pulls current
 * values back into the controls. Change handlers write control values to their targets, and two
 * flags let code set the passenger toggle without its handler taking the usual confirm-dialog
 * path.
 */
using UnityEngine;
using UnityEngine.UI;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.UI;

namespace Braribex.Luceo
{
    [DisallowMultipleComponent]
    public class SettingsMenu : MonoBehaviour
    {
        [Header("Control Targets")]
        [SerializeField]
        private ViveVideo app;

        [SerializeField]
        private MediaPlayer mediaPlayer;

        [SerializeField]
        private AudioMixerController audioMixerController;

        [SerializeField]
        private VideoLight videoLight;

        [Header("Components")]
        [SerializeField]
        private ControlAdapter passengerModeToggle;

        [SerializeField]
        private ControlAdapter dynamicLightingToggle;

        [SerializeField]
        private ControlAdapter clearAllDataButton;

        [SerializeField]
        private ControlAdapter bgmVolumeSlider;

        [SerializeField]
        private ControlAdapter uiVolumeSlider;

        [SerializeField]
        private ControlAdapter spatializationToggle;

        [SerializeField]
        private ControlAdapter reverbSlider;

        [SerializeField]
        private Text versionText;

        [SerializeField]
        private PassengerModeDialog passengerModeDialog;

        /// <summary>
        /// Stored as 1 for spatialized and 0 for normal; Awake reads it with a default of 1, so a
        /// missing key means spatialized.
        /// </summary>
        private const string PlayerPrefsKey_SpatializedAudio = "SpatializedAudio";

        /// <summary>
        /// Set by ForceUpdatePassengerMode so the next change event applies the value even when
        /// turning on, skipping the confirm dialog; that event clears it.
        /// </summary>
        private bool forceUpdatePassengerMode;
        /// <summary>
        /// When set, the next passenger-toggle change event returns early and clears the flag, so a
        /// value set by code reaches neither the app nor the dialog.
        /// </summary>
        private bool syncPassengerMode;

        [SerializeField]
        private ViewFormatSelector viewFormatSelector;

        /// <summary>
        /// Copies current target state into each control that still exists, and makes a control
        /// non-interactable when its target is missing. Setting isOn or value raises the control's
        /// change event when the value differs, so once Start has attached listeners the handlers
        /// write the same value back; the first call, from OnEnable, runs before Start, so no
        /// listener fires then.
        /// </summary>
        public void UpdatedControls()
        {
            if (passengerModeToggle != null)
            {
                var toggle = passengerModeToggle.GetControl<Toggle>();
                toggle.isOn = app.ignorePosition;
            }

            if (dynamicLightingToggle != null)
            {
                var toggle = dynamicLightingToggle.GetControl<Toggle>();
                if (videoLight != null)
                {
                    toggle.isOn = videoLight.isOn;
                }
                else
                {
                    toggle.interactable = false;
                }
            }

            if (audioMixerController != null)
            {
                if (bgmVolumeSlider != null)
                {
                    bgmVolumeSlider.GetControl<Slider>().value = audioMixerController.bgmVolume;
                }

                if (uiVolumeSlider != null)
                {
                    uiVolumeSlider.GetControl<Slider>().value = audioMixerController.uiVolume;
                }
            }
            else
            {
                Debug.LogWarning("AudioManager not attached", this);

                if (bgmVolumeSlider != null)
                {
                    bgmVolumeSlider.GetControl<Slider>().interactable = false;
                }

                if (uiVolumeSlider != null)
                {
                    uiVolumeSlider.GetControl<Slider>().interactable = false;
                }
            }

            if (spatializationToggle != null)
            {
                var toggle = spatializationToggle.GetControl<Toggle>();
                if (mediaPlayer != null)
                {
                    toggle.isOn = mediaPlayer.audioMode == MediaPlayer.AudioMode.Spatialized;
                }
                else
                {
                    toggle.interactable = false;
                }
            }
        }

        /// <summary>
        /// Sets the toggle with the force flag so the change bypasses the confirm dialog and is
        /// applied to the app and the view format selector. Unity raises no change event when the
        /// toggle already holds the value, and then the flag stays set for the next change. With no
        /// toggle, as when Awake has removed it, nothing happens.
        /// </summary>
        public void ForceUpdatePassengerMode(bool passengerMode)
        {
            if (passengerModeToggle != null)
            {
                forceUpdatePassengerMode = true;
                var toggle = passengerModeToggle.GetControl<Toggle>();
                toggle.isOn = passengerMode;
            }
        }

        /// <summary>
        /// Sets the toggle without anything reaching the app, because the flag makes the resulting
        /// change event return early. As with ForceUpdatePassengerMode, an unchanged value raises
        /// no event and leaves the flag set for the next change.
        /// </summary>
        public void SyncPassengerMode(bool passengerMode)
        {
            if (passengerModeToggle != null)
            {
                syncPassengerMode = true;
                var toggle = passengerModeToggle.GetControl<Toggle>();
                toggle.isOn = passengerMode;
            }
        }

        private void OnDynamicLightingToggleValueChanged(bool value)
        {
            videoLight.isOn = value;
        }

        /// <summary>
        /// Clears data through the app, then refreshes this menu and the passenger dialog so their
        /// controls show the reset values.
        /// </summary>
        private void OnClearAllDataButtonClicked()
        {
            app.ClearUserData();
            UpdatedControls();
            passengerModeDialog.UpdatedControls();

        }

        private void OnBgmVolumeSliderValueChanged(float value)
        {
            audioMixerController.bgmVolume = value;
        }

        private void OnUIVolumeSliderValueChanged(float value)
        {
            audioMixerController.uiVolume = value;
        }

        /// <summary>
        /// Updates both the spatialization switch and the audio mode on the player, and persists
        /// the choice under the key Awake reads.
        /// </summary>
        private void OnSpatializationToggleValueChanged(bool value)
        {
            mediaPlayer.enableAudioSpatialization = value;
            mediaPlayer.audioMode = value ? MediaPlayer.AudioMode.Spatialized : MediaPlayer.AudioMode.Normal;
            PlayerPrefs.SetInt(PlayerPrefsKey_SpatializedAudio, value ? 1 : 0);
        }

        private void OnReverbSliderValueChanged(float value)
        {
        }

        /// <summary>
        /// Decides whether a passenger-mode change is applied. Example: the user turns it on while
        /// the confirm dialog is enabled; the handler sets the sync flag and turns the toggle back
        /// off, the nested event for false returns early on that flag, and the dialog is shown
        /// instead. Turning off, a forced change or a disabled dialog goes to the apply branch.
        /// </summary>
        private void OnPassengerModeValueChanged(bool value)
        {
            if (syncPassengerMode)
            {
                syncPassengerMode = false;
                return;
            }

            if (!forceUpdatePassengerMode && value && !app.ignorePassengerModeConfirmDialog)
            {
                var toggle = passengerModeToggle.GetControl<Toggle>();
                syncPassengerMode = true;
                // The sync flag must be set before this line, otherwise the nested event for false
                // would reach the apply branch and write it to the app.
                toggle.isOn = false;

                passengerModeDialog.SetUIStatus(true);
            }
            else
            {
                if (forceUpdatePassengerMode)
                {
                    forceUpdatePassengerMode = false;
                }

                // Written to the app and mirrored in the view format selector so both hold the
                // same value.
                app.ignorePosition = value;
                viewFormatSelector.SyncPassengerMode(value);
            }
        }

        /// <summary>
        /// Restores the values Awake picks when PlayerPrefs are empty: spatialized audio,
        /// ignorePosition off and the passenger confirm dialog shown again on the next turn-on.
        /// </summary>
        private void OnPlayerPrefsCleared()
        {
            mediaPlayer.audioMode = MediaPlayer.AudioMode.Spatialized;
            app.ignorePosition = false;
            app.ignorePassengerModeConfirmDialog = false;
        }

        /// <summary>
        /// Runs before OnEnable and Start. The subscription happens only when a media player is
        /// assigned, while OnDestroy always unsubscribes; removing a handler that was never added
        /// leaves the event unchanged.
        /// </summary>
        private void Awake()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.audioMode = PlayerPrefs.GetInt(PlayerPrefsKey_SpatializedAudio, 1) > 0 ? MediaPlayer.AudioMode.Spatialized : MediaPlayer.AudioMode.Normal;
                forceUpdatePassengerMode = false;
                syncPassengerMode = false;

                if (passengerModeToggle != null)
                {
                    // Destroying the toggle's object and nulling the field turns every
                    // passengerModeToggle check in this class into a skip.
                    Destroy(passengerModeToggle.gameObject);
                    passengerModeToggle = null;
                }

                ViveVideo.onPlayerPrefsCleared += OnPlayerPrefsCleared;
            }
        }

        /// <summary>
        /// Removes unsupported controls before attaching listeners, so handlers go only to controls
        /// that remain.
        /// </summary>
        private void Start()
        {
            if (!mediaPlayer.supportVideoDominantColor)
            {
                if (dynamicLightingToggle != null)
                {
                    Destroy(dynamicLightingToggle.gameObject);
                    dynamicLightingToggle = null;
                }
                videoLight = null;
            }

            if (!mediaPlayer.supportAudioSpatialization)
            {
                if (spatializationToggle != null)
                {
                    Destroy(spatializationToggle.gameObject);
                    spatializationToggle = null;
                }
            }

            if (versionText != null)
            {
                versionText.text = Application.version;
            }

            if (dynamicLightingToggle != null)
            {
                var toggle = dynamicLightingToggle.GetControl<Toggle>();
                toggle.onValueChanged.AddListener(OnDynamicLightingToggleValueChanged);
            }

            if (clearAllDataButton != null)
            {
                var button = clearAllDataButton.GetControl<Button>();
                button.onClick.AddListener(OnClearAllDataButtonClicked);
            }

            if (bgmVolumeSlider != null)
            {
                var slider = bgmVolumeSlider.GetControl<Slider>();
                slider.onValueChanged.AddListener(OnBgmVolumeSliderValueChanged);
            }

            if (uiVolumeSlider != null)
            {
                var slider = uiVolumeSlider.GetControl<Slider>();
                slider.onValueChanged.AddListener(OnUIVolumeSliderValueChanged);
            }

            if (spatializationToggle != null)
            {
                var toggle = spatializationToggle.GetControl<Toggle>();
                toggle.onValueChanged.AddListener(OnSpatializationToggleValueChanged);
            }

            if (reverbSlider != null)
            {
                var slider = reverbSlider.GetControl<Slider>();
                slider.onValueChanged.AddListener(OnReverbSliderValueChanged);
            }
        }

        /// <summary>
        /// Refreshes each time the menu is enabled so the controls reflect changes made elsewhere
        /// while it was hidden.
        /// </summary>
        private void OnEnable()
        {
            UpdatedControls();
        }

        /// <summary>
        /// Paired with the subscription in Awake so the static event keeps no handler of a
        /// destroyed menu.
        /// </summary>
        private void OnDestroy()
        {
            ViveVideo.onPlayerPrefsCleared -= OnPlayerPrefsCleared;
        }
    }
}
