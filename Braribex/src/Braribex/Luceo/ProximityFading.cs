/*
 * Each frame, keeps a CanvasGroup shown and interactive with its alpha mapped through a curve, and
 * reports show and hide changes through a bool event. Alpha is always 1 in Update, so the view
 * stays visible unless forceClose freezes it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Braribex.Luceo
{

    public class ProximityFading : MonoBehaviour
    {
		public CanvasGroup targetView;

        public float effectDistance = 100f;

        public AnimationCurve alphaMapping = AnimationCurve.Linear(0f,0f,1f,1f);

        private bool _visible = false;

		[Space]
        [SerializeField]
		private Braribex.ViveToolkit.UnityBoolEvent _onVisibilityChanged = new Braribex.ViveToolkit.UnityBoolEvent();
		public Braribex.ViveToolkit.UnityBoolEvent onVisibilityChanged
		{
			get
			{
				return _onVisibilityChanged;
			}
		}

        public bool visible
        {
            get
            {
                return _visible;
            }

            private set
            {
                // Only a real change toggles the view's GameObject and raises the event, so the
                // first Update with a view switches it on once and later frames stay silent.
                if(_visible != value)
                {
                    _visible = value;
                    targetView.gameObject.SetActive(value);
                    onVisibilityChanged.Invoke(value);
                }
            }
        }

        public bool forceVisible { get; set; }

        public bool forceClose { get; set; }

        private bool isHovered { get; set; }
        private int _pointerEnterCalledFrame = 0;
        private bool pointerEnterAlreadyCalled
        {
            get
            {
                // True only during the frame in which it was set; assigning false leaves the
                // stored frame as it was.
                return _pointerEnterCalledFrame == Time.frameCount;
            }
            set
            {
                if(value)
                    _pointerEnterCalledFrame = Time.frameCount;
            }
        }

        // Update is called once per frame
        void Update()
        {
            float alpha = 1f;
            if (forceClose == true)
            {
                // Returns before touching the view, so alpha, interactivity and raycast blocking
                // stay as the last frame set them.
                return;
            }

            if (targetView != null)
            {
                if (forceVisible)
                {
                    alpha = 1f;
                }

                visible = alpha > 0f;
                targetView.alpha = alphaMapping.Evaluate(alpha);
                targetView.interactable = visible;
                targetView.blocksRaycasts = visible;
            }
        }
    }
}
