/*
 * Connects app, player and UI events to an IBiTracker. Awake hands the tracker the scene
 * components, enables it unless localTestOnly is set, and subscribes its video callbacks to the
 * app and media player. Start, pause, resume and destroy are passed on from Unity's lifecycle.
 */
using UnityEngine;
using Braribex.ViveToolkit.Media;

namespace Braribex.Luceo
{
    public class AnalyticsTracker : MonoBehaviour
    {
        public enum VideoFinishType
        {
            End,
            Exit,
            PlayAnother
        }

        public enum SelectionSource
        {
            Browser = 0,
            Local,
            Recent
        }

        [Header("Target Components")]
        [SerializeField]
        private ViveVideo app;

        [SerializeField]
        private MediaPlayer mediaPlayer;

        [SerializeField]
        private VideoSurface videoSurface;

        [Header("Settings")]
        [SerializeField]
        private bool localTestOnly = false;

        private IBiTracker _impl;
        /// <summary>
        /// Created lazily on first access, so Awake and any earlier caller get the same instance.
        /// </summary>
        public IBiTracker Impl
        {
            get
            {
                if(_impl == null)
                {
                    _impl = new UnityAnalyticsBiTracker();
                }
                return _impl;
            }
            private set
            {
                _impl = value;
            }
        }

        public void SettingsDialogOpened()
        {
            this.Impl.ScreenVisit("Settings");
        }

        public void EnvironmentsDialogOpened()
        {
            this.Impl.ScreenVisit("EnvironmentsDialog");
        }

        public void ContentTabClicked(string tabName)
        {
            this.Impl.ScreenVisit(tabName);
        }

        void Awake()
        {
            this.Impl.OnAwake(this.app, this.mediaPlayer, this.videoSurface);

            // localTestOnly turns tracking off while the callbacks below still get wired.
            this.Impl.SetEnabled(!localTestOnly);

            if(app != null)
            {
                // Method-group subscriptions bind to the tracker instance that exists now, while
                // the lambdas below read Impl again on each event.
                app.onPlayMediaItem += this.Impl.VideoStart;
                app.onStopToShowMainMenu += () => this.Impl.VideoFinish(VideoFinishType.Exit);
                app.onStopToPlayAnotherItem += () => this.Impl.VideoFinish(VideoFinishType.PlayAnother);
                app.onPlayError += this.Impl.VideoError;

                // The player's end event is hooked only when the app reference is also set.
                if(mediaPlayer != null)
                {
                    mediaPlayer.endReached += () => this.Impl.VideoFinish(VideoFinishType.End);
                }
            } 
        }

        void Start()
        {
            this.Impl.OnStart();
        }

        void OnApplicationQuit()
        {
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Unity passes true when the app is paused and false when it resumes.
            if(pauseStatus)
            {
                this.Impl.AppPause();
            }
            else
            {
                this.Impl.AppResume();
            }
        }

        void OnDestroy()
        {
            this.Impl.OnDestroy();
        }
    }
}
