using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// Shows and hides a panel through the CanvasGroup on its object (added if missing). Off leaves
    /// it transparent and neither interactable nor blocking raycasts; On and Active leave it opaque
    /// with both. With a duration above 0 a change of alpha runs as a fade, during which the state
    /// is Tween.
    /// </summary>
    public class CanvasStateController : BaseBehaviour
    {
        public enum State
        {
            Off,
            On,
            Active,
            Tween,
        }

        [Serializable]
        public class StateChangedEvent : UnityEvent<State> { }

        #region Properties

        [SerializeField]
        private State _state = State.On;

        [Tooltip("Fade time in seconds; 0 switches at once")]
        [SerializeField]
        private float _duration = 0.2f;

        [Space]
        [SerializeField]
        private StateChangedEvent _onStateChanged = new StateChangedEvent();

        /// <summary>
        /// The state that the current fade ends in.
        /// </summary>
        private State targetState;

        private Coroutine fade;

        private CanvasGroup _canvasGroup;
        private CanvasGroup canvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }

        /// <summary>
        /// Raised on every change of state, Tween included.
        /// </summary>
        public StateChangedEvent onStateChanged
        {
            get { return _onStateChanged; }
        }

        /// <summary>
        /// Tween while fading. Setting it starts a fade to the new state, or switches at once when
        /// the alpha stays, the duration is 0 or the object is inactive.
        /// </summary>
        public State state
        {
            get { return _state; }
            set
            {
                if (value == (fade != null ? targetState : _state))
                {
                    return;
                }

                targetState = value;
                if (_duration > 0 && isActiveAndEnabled && canvasGroup.alpha != TargetAlpha())
                {
                    canvasGroup.interactable = false;
                    canvasGroup.blocksRaycasts = false;
                    SetState(State.Tween);
                    if (fade == null)
                    {
                        fade = StartCoroutine(Fade());
                    }
                }
                else
                {
                    Finish();
                }
            }
        }

        /// <summary>
        /// True unless Off; setting it picks On or Off.
        /// </summary>
        public bool shown
        {
            get { return state != State.Off; }
            set { state = value ? State.On : State.Off; }
        }

        #endregion



        #region Functions

        public void Show(bool value)
        {
            shown = value;
        }

        private float TargetAlpha()
        {
            return targetState == State.Off ? 0f : 1f;
        }

        private void SetState(State value)
        {
            if (_state != value)
            {
                _state = value;
                onStateChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Ends any fade and puts the group at the target state.
        /// </summary>
        private void Finish()
        {
            if (fade != null)
            {
                StopCoroutine(fade);
                fade = null;
            }

            bool on = targetState != State.Off;
            canvasGroup.alpha = on ? 1f : 0f;
            canvasGroup.interactable = on;
            canvasGroup.blocksRaycasts = on;
            SetState(targetState);
        }

        /// <summary>
        /// Moves alpha at 1 / duration per second, so a fade reversed half way takes half the time.
        /// </summary>
        private IEnumerator Fade()
        {
            while (canvasGroup.alpha != TargetAlpha())
            {
                yield return null;
                canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, TargetAlpha(), Time.deltaTime / _duration);
            }

            fade = null;
            Finish();
        }

        #endregion



        #region MonoBehaviour's callbacks

        private void Awake()
        {
            targetState = _state;
            Finish();
        }

        /// <summary>
        /// A fade cut short by disabling ends at its target at once.
        /// </summary>
        private void OnDisable()
        {
            if (fade != null)
            {
                Finish();
            }
        }

        #endregion
    }
}
