/*
 * Sets a list of self-managed canvas controllers to a normal state at start and whenever the
 * component is disabled, and keeps a hovered state for the same list. Pointer enter, pointer exit
 * and OnVideoInitialized each cancel every method call scheduled on this component through Invoke.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Braribex.ViveToolkit.UI
{
    public class HoverStateSelfDriver : BaseBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        #region Properties

        /// <summary>
        /// Defaults to Inactive, the state that Out applies at start and on disable.
        /// </summary>
        [SerializeField]
        private CanvasStateSelfController.State normalState = CanvasStateSelfController.State.Inactive;
        [SerializeField]
        private List<CanvasStateSelfController> targetViews = new List<CanvasStateSelfController>();
        [SerializeField]
        private CanvasStateSelfController.State hoveredState;

        [Tooltip("Time delay in seconds to show the canvas")]
        [SerializeField, Range(0.0f, 3.0f)]
        protected float inDelay = 0.0f;
        [Tooltip("Time delay in seconds to hide the canvas")]
        [SerializeField, Range(0.0f, 3.0f)]
        protected float outDelay = 0.0f;

        /// <summary>
        /// True only during the frame in which pointer enter last ran; setting false is ignored,
        /// and the flag clears itself on the next frame.
        /// </summary>
        private bool pointerEnterAlreadyCalled
        {
            get
            {
                return _pointerEnterCalledFrame == Time.frameCount;
            }
            set
            {
                if (value)
                {
                    _pointerEnterCalledFrame = Time.frameCount;
                }
            }
        }

        private int _pointerEnterCalledFrame = 0;

        #endregion



        #region Functions

        public void OnPointerEnter(PointerEventData eventData)
        {
            pointerEnterAlreadyCalled = true;
            CancelInvoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // An exit in the same frame as an enter returns before cancelling anything.
            if (pointerEnterAlreadyCalled)
            {
                return;
            }

            CancelInvoke();
        }

        public void OnVideoInitialized()
        {
            CancelInvoke();
        }

        private void In()
        {
            foreach (var targetView in targetViews)
            {
                targetView.state = hoveredState;
            }
        }

        private void Out()
        {
            foreach (var targetView in targetViews)
            {
                targetView.state = normalState;
            }
        }

        #endregion



        #region Monobehaviour's callbacks

        void Start()
        {
            Out();
        }

        /// <summary>
        /// Disabling resets every target to the normal state rather than leaving the hovered one in
        /// place.
        /// </summary>
        void OnDisable()
        {
            Out();
        }

        #endregion
    }
}
