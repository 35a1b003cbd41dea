/*
 * Keeps at most one modal view on screen and hides the other views while it is up. Whenever a
 * modal's state changes, UpdateViews picks the first shown entry of modalViews. It hides the other
 * shown modals and other views and records them in hiddenViews. When no modal is shown, it shows
 * the recorded views again. onModalShown fires only when the group moves between having a modal
 * and having none.
 */
using System.Collections.Generic;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.Luceo
{
    public class ViewGroup : MonoBehaviour
    {
        public CanvasStateController[] modalViews;
        public CanvasStateController[] otherViews;
        public CanvasStateSelfController embeddedMediaBrowser;
        public Toggle embeddedMediaBrowserToggle;

        [Space]
        [SerializeField] UnityBoolEvent _onModalShown = new UnityBoolEvent();

        /// <summary>
        /// Views hidden for the current modal, kept so they can be shown again once no modal
        /// remains; the embedded media browser is not recorded, and its toggle decides whether it
        /// returns.
        /// </summary>
        List<CanvasStateController> hiddenViews = new List<CanvasStateController>();

        public UnityBoolEvent onModalShown { get { return _onModalShown; } }
        public CanvasStateController modalView { get; private set; }

        void UpdateViews()
        {
            CanvasStateController modalView = null;
            if (modalViews != null)
            {
                // Array order is priority: if A and B in modalViews are both shown, A stays, and B
                // is hidden and recorded.
                foreach (var item in modalViews)
                {
                    if (item != null && item.shown)
                    {
                        modalView = item;
                        break;
                    }
                }
            }

            if (modalView != null)
            {
                if (modalViews != null)
                {
                    foreach (var item in modalViews)
                    {
                        if (item != null && item != modalView && item.shown)
                        {
                            hiddenViews.Add(item);
                            item.shown = false;
                        }
                    }
                }
                if (otherViews != null)
                {
                    foreach (var item in otherViews)
                    {
                        if (item != null && item.shown)
                        {
                            hiddenViews.Add(item);
                            item.shown = false;
                        }
                    }
                    if (embeddedMediaBrowser != null && embeddedMediaBrowser.shown)
                    {
                        embeddedMediaBrowser.shown = false;
                    }
                }
            }
            else
            {
                // Restoring and clearing the list only happens when otherViews is set. The list
                // is emptied first: a restored modal re-enters here and records what it hides.
                if (otherViews != null)
                {
                    var restoredViews = hiddenViews.ToArray();
                    hiddenViews.Clear();
                    foreach (var item in restoredViews)
                    {
                        item.shown = true;
                    }

                    // A restored modal is the modal now; one more pass hides the views restored
                    // after it.
                    if (this.modalView != null && this.modalView.shown)
                    {
                        UpdateViews();
                        // Returning keeps this call's null local from overwriting the modal that
                        // the nested call has just set, and from firing a false onModalShown.
                        return;
                    }

                    if (embeddedMediaBrowser != null && embeddedMediaBrowserToggle.isOn)
                    {
                        embeddedMediaBrowser.shown = true;
                    }
                }
            }

            // Switching straight from one modal to another does not fire. For example, going from
            // no modal to A fires true, and going from A to none fires false.
            if ((this.modalView == null) != (modalView == null))
            {
                onModalShown.Invoke(modalView != null);
            }

            this.modalView = modalView;
        }

        /// <summary>
        /// The first pass applies the rule to the views as loaded; listeners are added afterwards,
        /// so each later modal state change reruns UpdateViews.
        /// </summary>
        void Start()
        {
            UpdateViews();

            if (modalViews != null)
            {
                foreach (var item in modalViews)
                {
                    item.onStateChanged.AddListener(x =>
                    {
                        UpdateViews();
                    });
                }
            }
        }
    }
}
