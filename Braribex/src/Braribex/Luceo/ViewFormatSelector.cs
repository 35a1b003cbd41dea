/*
 * Binds the video settings panel's toggles to a VideoSurface and the ViveVideo app in both
 * directions. Awake loads the curved-display and hide-environment flags from PlayerPrefs. It then
 * wires each toggle to write its choice to the surface, the app or PlayerPrefs. OnEnable pushes
 * the current surface and app state into the toggles, then listens for projection, stereo and
 * media item changes until OnDisable. Two passenger-mode flags let a programmatic change to the
 * passenger toggle take a different path through OnPassengerModeValueChanged.
 */
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.Input;
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.Luceo
{
    public class ViewFormatSelector : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs keys whose ints hold 1 for on and 0 for off; Awake reads any value above 0
        /// as on and a missing key as off.
        /// </summary>
        const string PlayerPrefsKey_CurvedDisplay = "CurvedDisplay";
        const string PlayerPrefsKey_HideEnvironment = "HideEnvironment";

        public ViveVideo app;
        public VideoSurface surface;
        public Toggle planarToggle;
        public Toggle sphere180Toggle;
        public Toggle sphere360Toggle;
        public Toggle monoToggle;
        public Toggle overUnderToggle;
        public Toggle SideBySideToggle;
        public Toggle curvedDisplayToggle;
        public Toggle hideEnvironmentToggle;
        public Braribex.ViveToolkit.UI.ControlAdapter ignorePositionToggle;
        public SettingsMenu settingsMenu;
        public PassengerModeDialog passengerModeDialog;

        /// <summary>
        /// Set just before a programmatic change to the passenger toggle. forceUpdatePassengerMode
        /// lets that change skip the confirmation dialog and is cleared once used.
        /// syncPassengerMode makes OnPassengerModeValueChanged drop the next callback entirely.
        /// </summary>
        bool forceUpdatePassengerMode;
        bool syncPassengerMode;

        ProjectionFormat projectionFormat;
        StereoFormat stereoFormat;

        /// <summary>
        /// Marks the change as forced, so OnPassengerModeValueChanged applies it even when it turns
        /// passenger mode on while the app would ask for confirmation.
        /// </summary>
        public void ForceUpdatePassengerMode(bool passengerMode)
        {
            if (ignorePositionToggle != null)
            {
                forceUpdatePassengerMode = true;
                var toggle = ignorePositionToggle.GetControl<Toggle>();
                toggle.isOn = passengerMode;
            }
        }

        /// <summary>
        /// Mirrors a value already applied elsewhere onto the toggle; the flag makes
        /// OnPassengerModeValueChanged drop the resulting callback, so app.ignorePosition and the
        /// settings menu are not written again.
        /// </summary>
        public void SyncPassengerMode(bool passengerMode)
        {
            if (ignorePositionToggle != null)
            {
                syncPassengerMode = true;
                var toggle = ignorePositionToggle.GetControl<Toggle>();
                toggle.isOn = passengerMode;
            }
        }

        /// <summary>
        /// Shows the surface's projection by switching its toggle on. Curving and hiding the
        /// environment are only offered for the planar screen, so both toggles are locked for the
        /// 180 and 360 spheres. Any other value changes nothing.
        /// </summary>
        void OnProjectionChanged(ProjectionFormat projectionFormat)
        {
            switch (projectionFormat)
            {
                case ProjectionFormat.Planar:
                    planarToggle.isOn = true;
                    curvedDisplayToggle.interactable = true;
                    hideEnvironmentToggle.interactable = true;
                    break;
                case ProjectionFormat.Sphere180:
                    sphere180Toggle.isOn = true;
                    curvedDisplayToggle.interactable = false;
                    hideEnvironmentToggle.interactable = false;
                    break;
                case ProjectionFormat.Sphere360:
                    sphere360Toggle.isOn = true;
                    curvedDisplayToggle.interactable = false;
                    hideEnvironmentToggle.interactable = false;
                    break;
            }
        }

        /// <summary>
        /// Unknown is shown as mono, and LeftRight is shown as side by side, which matches what the
        /// side-by-side toggle writes to the surface.
        /// </summary>
        void OnStereoChanged(StereoFormat stereoFormat)
        {
            switch (stereoFormat)
            {
                case StereoFormat.Mono:
                case StereoFormat.Unknown:
                    monoToggle.isOn = true;
                    break;
                case StereoFormat.TopBottom:
                    overUnderToggle.isOn = true;
                    break;
                case StereoFormat.LeftRight:
                    SideBySideToggle.isOn = true;
                    break;
            }
        }

        /// <summary>
        /// A null item, or one that disallows format changes, locks all six projection and stereo
        /// toggles; the curved-display and hide-environment toggles keep their state.
        /// </summary>
        void OnCurrentMediaItemChanged(MediaItem item)
        {
            var enabled = item != null && item.allowFormatChange;
            planarToggle.interactable = enabled;
            sphere180Toggle.interactable = enabled;
            sphere360Toggle.interactable = enabled;
            monoToggle.interactable = enabled;
            overUnderToggle.interactable = enabled;
            SideBySideToggle.interactable = enabled;
        }

        void OnPassengerModeValueChanged(bool value)
        {
            if (syncPassengerMode)
            {
                syncPassengerMode = false;
                return;
            }

            // Turning passenger mode on by hand while the app still asks for confirmation is
            // undone. The toggle goes back off, its false callback is swallowed through
            // syncPassengerMode, and the dialog opens. app.ignorePosition therefore keeps its old
            // value.
            if (!forceUpdatePassengerMode && value && !app.ignorePassengerModeConfirmDialog)
            {
                var toggle = ignorePositionToggle.GetControl<Toggle>();
                syncPassengerMode = true;
                toggle.isOn = false;
                passengerModeDialog.SetUIStatus(true);
                return;
            }
            if (forceUpdatePassengerMode)
            {
                forceUpdatePassengerMode = false;
            }
            
            app.ignorePosition = value;

            settingsMenu.SyncPassengerMode(value);
        }

        /// <summary>
        /// Resets the in-memory settings to the same values empty PlayerPrefs give on the next
        /// Awake; the toggles are not touched here and pick the values up in OnEnable.
        /// </summary>
        void OnPlayerPrefsCleared()
        {
            surface.planeIsCurved = false;
            app.hideEnvironmentWhilePlaying = false;
            app.ignorePosition = false;
            app.ignorePassengerModeConfirmDialog = false;
        }

        void Awake()
        {
            if (surface != null)
            {
                // A missing key reads as 0, so a first run starts with a flat screen and the
                // environment shown.
                surface.planeIsCurved = PlayerPrefs.GetInt(PlayerPrefsKey_CurvedDisplay, 0) > 0;
                app.hideEnvironmentWhilePlaying = PlayerPrefs.GetInt(PlayerPrefsKey_HideEnvironment, 0) > 0;
                
                //Set environment show flag back to default
                ViveVideo.onPlayerPrefsCleared += OnPlayerPrefsCleared;
                forceUpdatePassengerMode = false;
                syncPassengerMode = false;
                // Once surface is set, the passenger toggle is removed here, so the later null
                // checks find none and the passenger-mode code leaves the toggle alone.
                if (ignorePositionToggle != null)
                {
                    Destroy(ignorePositionToggle.gameObject);
                    ignorePositionToggle = null;
                }
                // Set before any listener is added, so loading the saved value does not write it
                // back to PlayerPrefs.
                hideEnvironmentToggle.isOn = app.hideEnvironmentWhilePlaying;
                
                // Only the switch-on event writes the format, so a toggle being switched off never
                // changes the surface.
                planarToggle.onValueChanged.AddListener(value =>
                {
                    if (value)
                    {
                        surface.projectionFormat = ProjectionFormat.Planar;
                    }
                });
                sphere180Toggle.onValueChanged.AddListener(value =>
                {
                    if (value)
                    {
                        surface.projectionFormat = ProjectionFormat.Sphere180;
                    }
                });
                sphere360Toggle.onValueChanged.AddListener(value =>
                {
                    if (value)
                    {
                        surface.projectionFormat = ProjectionFormat.Sphere360;
                    }
                });
                monoToggle.onValueChanged.AddListener(value =>
                {
                    if (value)
                    {
                        surface.stereoFormat = StereoFormat.Mono;
                    }
                });
                overUnderToggle.onValueChanged.AddListener(value =>
                {
                    if (value)
                    {
                        surface.stereoFormat = StereoFormat.TopBottom;
                    }
                });
                SideBySideToggle.onValueChanged.AddListener(value =>
                {
                    if (value)
                    {
                        surface.stereoFormat = StereoFormat.LeftRight;
                    }
                });
                // Unlike the format toggles, these two write on both values and save each change
                // to PlayerPrefs at once.
                curvedDisplayToggle.onValueChanged.AddListener(value =>
                {
                    surface.planeIsCurved = value;
                    PlayerPrefs.SetInt(PlayerPrefsKey_CurvedDisplay, value ? 1 : 0);
                });
                hideEnvironmentToggle.onValueChanged.AddListener(value =>
                {
                    app.hideEnvironmentWhilePlaying = value;
                    PlayerPrefs.SetInt(PlayerPrefsKey_HideEnvironment, value ? 1 : 0);
                });

            }
        }

        /// <summary>
        /// Copies the current state into the toggles before subscribing, so changes made while the
        /// panel was disabled are still shown.
        /// </summary>
        void OnEnable()
        {
            if (surface != null)
            {
                OnProjectionChanged(surface.projectionFormat);
                OnStereoChanged(surface.stereoFormat);
                OnCurrentMediaItemChanged(app.currentMediaItem);
                curvedDisplayToggle.isOn = surface.planeIsCurved;
                hideEnvironmentToggle.isOn = app.hideEnvironmentWhilePlaying;

                if (ignorePositionToggle != null)
                {
                    var toggle = ignorePositionToggle.GetControl<Toggle>();
                    toggle.isOn = app.ignorePosition;
                }
                
                surface.projectionFormatChanged += OnProjectionChanged;
                surface.stereoFormatChanged += OnStereoChanged;
                app.currentMediaItemChanged += OnCurrentMediaItemChanged;
            }
        }

        /// <summary>
        /// Removes the same three handlers OnEnable added, so a disabled panel gets no updates and
        /// re-enabling does not add them twice.
        /// </summary>
        void OnDisable()
        {
            if (surface != null)
            {
                surface.projectionFormatChanged -= OnProjectionChanged;
                surface.stereoFormatChanged -= OnStereoChanged;
                app.currentMediaItemChanged -= OnCurrentMediaItemChanged;
            }
        }

        /// <summary>
        /// onPlayerPrefsCleared is static and outlives this object, so the handler added in Awake
        /// is removed here; removing a handler that was never added is a no-op in C#.
        /// </summary>
        void OnDestroy()
        {
            ViveVideo.onPlayerPrefsCleared -= OnPlayerPrefsCleared;
        }
    }
}
