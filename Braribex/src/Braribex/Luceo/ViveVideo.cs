using System;
using UnityEngine;
using UnityEngine.XR;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.UI;

namespace Braribex.Luceo
{
    /// <summary>
    /// The app controller: plays the items the browser submits, switches between the menu and the
    /// player panels, counts down to the next item at the end of a video and keeps the app's
    /// settings.
    /// </summary>
    public class ViveVideo : MonoBehaviour
    {
        const string PlayerPrefsKey_IgnorePosition = "IgnorePosition";
        const string PlayerPrefsKey_IgnorePassengerModeConfirmDialog = "IgnorePassengerModeConfirmDialog";

        #region Serialized References

        [SerializeField]
        private MediaPlayer mediaPlayer;

        [SerializeField]
        private VideoSurface surface;

        [SerializeField]
        private MediaBrowser browser;

        [SerializeField]
        private RecentMediaProvider recentProvider;

        [SerializeField]
        private NextPlayingView nextPlayingView;

        [SerializeField]
        private CanvasStateController menuPanel;

        [SerializeField]
        private CanvasStateController playerPanel;

        [SerializeField]
        [Tooltip("Seconds counted down before the next item plays")]
        private float nextUpDelay = 5f;

        #endregion

        #region Events

        public event Action onPlayMediaItem;
        public event Action onStopToShowMainMenu;
        public event Action onStopToPlayAnotherItem;
        public event Action onPlayError;
        public event Action<MediaItem> currentMediaItemChanged;

        /// <summary>
        /// Raised by ClearUserData once every PlayerPrefs key is gone, so each owner resets its
        /// values to their defaults.
        /// </summary>
        public static event Action onPlayerPrefsCleared;

        #endregion

        #region Properties

        /// <summary>
        /// The item being played, or counted down from at its end; null while the menu shows.
        /// </summary>
        public MediaItem currentMediaItem { get; private set; }

        /// <summary>
        /// While set, the environment also hides for planar videos.
        /// </summary>
        public bool hideEnvironmentWhilePlaying { get; set; }

        private bool _ignorePosition;
        /// <summary>
        /// Passenger mode: positional tracking is off. Kept in PlayerPrefs.
        /// </summary>
        public bool ignorePosition
        {
            get { return _ignorePosition; }
            set
            {
                _ignorePosition = value;
                InputTracking.disablePositionalTracking = value;
                PlayerPrefs.SetInt(PlayerPrefsKey_IgnorePosition, value ? 1 : 0);
            }
        }

        private bool _ignorePassengerModeConfirmDialog;
        /// <summary>
        /// Turning passenger mode on skips its confirmation dialog. Kept in PlayerPrefs.
        /// </summary>
        public bool ignorePassengerModeConfirmDialog
        {
            get { return _ignorePassengerModeConfirmDialog; }
            set
            {
                _ignorePassengerModeConfirmDialog = value;
                PlayerPrefs.SetInt(PlayerPrefsKey_IgnorePassengerModeConfirmDialog, value ? 1 : 0);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Plays the item in place of any other. A reference item is first resolved by querying its
        /// provider, and the first result is played.
        /// </summary>
        public void PlayMediaItem(MediaItem item)
        {
            if (item.isReference)
            {
                MediaProvider.Query(item.provider + ":" + item.contentUrl, result =>
                {
                    if (result != null && result.Length > 0)
                        PlayMediaItem(result[0]);
                    else
                        OnError("Nothing to play for " + item.uri);
                }, OnError);
                return;
            }

            // The event comes before the stop, so its handlers still see the old playback.
            if (mediaPlayer.isValid)
            {
                onStopToPlayAnotherItem?.Invoke();
                mediaPlayer.Stop();
            }

            // A local file takes the view settings stored for its content, so they come back
            // after a restart.
            if (item.provider == LocalMediaProvider.Id)
            {
                LocalMediaInfo info = LocalMediaProvider.GetInfoNow(item.contentUrl);
                if (info != null)
                {
                    item.privateData = info;
                    item.projectionFormat = info.projectionFormat;
                    item.stereoFormat = info.stereoFormat;
                }
            }

            // No item is current while the surface takes the item's formats, so they are not
            // stored back.
            currentMediaItem = null;
            surface.projectionFormat = item.projectionFormat;
            surface.stereoFormat = item.stereoFormat;
            SetCurrentMediaItem(item);
            if (!mediaPlayer.Init(item.contentUrl, item.title))
            {
                OnError("Unable to open " + item.contentUrl);
                return;
            }
            recentProvider.Add(item);
            onPlayMediaItem?.Invoke();
            menuPanel.shown = false;
            playerPanel.shown = true;
        }

        /// <summary>
        /// The event comes before the stop, so its handlers still see the playback position.
        /// </summary>
        public void StopToShowMainMenu()
        {
            onStopToShowMainMenu?.Invoke();
            ShowMainMenu();
        }

        public void ClearUserData()
        {
            PlayerPrefs.DeleteAll();
            onPlayerPrefsCleared?.Invoke();
        }

        #endregion

        #region Private Methods

        private void SetCurrentMediaItem(MediaItem item)
        {
            currentMediaItem = item;
            currentMediaItemChanged?.Invoke(item);
        }

        private void ShowMainMenu()
        {
            if (nextPlayingView != null && nextPlayingView.countDownStarted)
                nextPlayingView.CancelCountDown();
            mediaPlayer.Stop();
            SetCurrentMediaItem(null);
            playerPanel.shown = false;
            menuPanel.shown = true;
        }

        private void OnError(string message)
        {
            Debug.LogWarning("Playback failed: " + message, this);
            onPlayError?.Invoke();
            ShowMainMenu();
        }

        /// <summary>
        /// Counts down to the next playable item of the browser's list, or goes back to the menu
        /// after the last one.
        /// </summary>
        private void OnEndReached()
        {
            MediaItem next = browser != null && currentMediaItem != null ? browser.GetNextPlayableItem(currentMediaItem) : null;
            if (next == null || nextPlayingView == null)
            {
                ShowMainMenu();
                return;
            }
            nextPlayingView.item = next;
            nextPlayingView.StartCountDown(nextUpDelay, () => PlayMediaItem(next));
        }

        /// <summary>
        /// A format chosen while an item plays is kept on the item and in its per-file settings,
        /// which LocalMediaProvider saves.
        /// </summary>
        private void StoreFormats()
        {
            MediaItem item = currentMediaItem;
            if (item == null)
                return;
            item.projectionFormat = surface.projectionFormat;
            item.stereoFormat = surface.stereoFormat;
            LocalMediaInfo info = item.privateData as LocalMediaInfo;
            if (info != null)
            {
                info.projectionFormat = item.projectionFormat;
                info.stereoFormat = item.stereoFormat;
                info.SetDirty();
            }
        }

        #endregion

        #region Unity Messages

        private void Awake()
        {
            _ignorePosition = PlayerPrefs.GetInt(PlayerPrefsKey_IgnorePosition, 0) > 0;
            InputTracking.disablePositionalTracking = _ignorePosition;
            _ignorePassengerModeConfirmDialog = PlayerPrefs.GetInt(PlayerPrefsKey_IgnorePassengerModeConfirmDialog, 0) > 0;

            mediaPlayer.initCompleted += mediaPlayer.Play;
            mediaPlayer.endReached += OnEndReached;
            mediaPlayer.errorReceived += OnError;
            surface.projectionFormatChanged += format => StoreFormats();
            surface.stereoFormatChanged += format => StoreFormats();
        }

        /// <summary>
        /// The environment hides while a sphere video plays, or any video when
        /// hideEnvironmentWhilePlaying is set. Checked each frame, so a newly loaded environment
        /// follows too.
        /// </summary>
        private void Update()
        {
            GameObject root = EnvironmentManager.environemntRoot;
            if (root != null)
            {
                bool hide = currentMediaItem != null && (hideEnvironmentWhilePlaying || surface.projectionFormat != ProjectionFormat.Planar);
                if (root.activeSelf == hide)
                    root.SetActive(!hide);
            }
        }

        #endregion
    }
}
