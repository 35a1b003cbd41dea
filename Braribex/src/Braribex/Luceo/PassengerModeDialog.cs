/*
 * Binds a toggle in the passenger-mode confirmation dialog to the app's
 * ignorePassengerModeConfirmDialog setting, and swaps visibility between this dialog's canvas and
 * a target canvas. Awake copies the current setting into the toggle and writes every later toggle
 * change back to the app. OnEnable re-reads the setting, so the toggle shows changes made while
 * the dialog was disabled. A handler on the static onPlayerPrefsCleared event resets the setting
 * to false; it is subscribed in Awake and removed in OnDestroy.
 */
using Braribex.ViveToolkit.UI;
using UnityEngine;

using UnityEngine.UI;

namespace Braribex.Luceo
{
    [DisallowMultipleComponent]
    public class PassengerModeDialog : MonoBehaviour
    {
        #region Control Targets

        [Header("Control Targets")]
        [SerializeField]
        private ViveVideo app;

        #endregion

        #region Components

        [Header("Components")]
        private CanvasStateController _selfCanvasStateController;
        
        public CanvasStateController targetCanvasStateController;
        
        [SerializeField]
        private Toggle ignoreConirmDialog;

        private CanvasStateController selfCanvasStateController
        {
            get
            {
                if (_selfCanvasStateController == null)
                {
                    _selfCanvasStateController = GetComponent<CanvasStateController>();
                }
                return _selfCanvasStateController;
            }
        }

        #endregion

        #region public method

        public void UpdatedControls()
        {
            if (ignoreConirmDialog != null)
            {
                ignoreConirmDialog.isOn = app.ignorePassengerModeConfirmDialog;
            }
        }

        /// <summary>
        /// Sets the target and this dialog to opposite states, so showing one hides the other.
        /// </summary>
        public void SetUIStatus(bool show)
        {
            targetCanvasStateController.shown = !show;
            selfCanvasStateController.shown = show;
        }

        #endregion

        #region unity funcitons

        private void Awake()
        {
            if (ignoreConirmDialog != null)
            {
                ignoreConirmDialog.isOn = app.ignorePassengerModeConfirmDialog;
                ignoreConirmDialog.onValueChanged.AddListener((value) => {
                    app.ignorePassengerModeConfirmDialog = value;
                });
            }

            // Because the event is static, it would keep calling a destroyed dialog without the
            // matching unsubscribe in OnDestroy.
            ViveVideo.onPlayerPrefsCleared += OnPlayerPrefsCleared;
        }

        private void OnPlayerPrefsCleared()
        {
            // Only the app setting is reset here. The toggle shows the new value the next time
            // UpdatedControls runs, for example in OnEnable.
            app.ignorePassengerModeConfirmDialog = false;
        }

        private void Start()
        {
        }

        private void OnEnable()
        {
            UpdatedControls();
        }

        private void OnDestroy()
        {
            ViveVideo.onPlayerPrefsCleared -= OnPlayerPrefsCleared;
        }

        #endregion
        
    }
}
