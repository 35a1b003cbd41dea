/*
 * Switches a list of canvas state controllers between a hovered state and a normal state as the
 * pointer enters and leaves this object, each switch after its own delay. Enter and exit cancel
 * any pending switch before scheduling their own, so the latest event wins. The normal state is
 * applied at start and whenever the component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Braribex.ViveToolkit.UI
{
    public class HoverStateDriver : BaseBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        #region Properties

        [SerializeField]
        private CanvasStateController.State normalState = CanvasStateController.State.Off;
        [SerializeField]
        private List<CanvasStateController> targetViews = new List<CanvasStateController>();
        [SerializeField]
        private CanvasStateController.State hoveredState;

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
            // Invoke finds In by its name, so renaming the method stops the scheduled switch.
            Invoke("In", inDelay);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // An exit reported in the same frame as an enter is ignored, so the hover switch that
            // was just scheduled is not cancelled.
            if (pointerEnterAlreadyCalled)
            {
                return;
            }

            CancelInvoke();
            Invoke("Out", outDelay);
        }

        private void In()
        {
            foreach (var targetView in targetViews)
            {
                targetView.state = hoveredState;
            }
        }

        public void Out()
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

        void OnDisable()
        {
            Out();
        }

        #endregion
    }
}
