/*
 * A list item component that holds an index and a data object and reflects its state on an
 * optional CanvasStateController. Init sets the index and data, Awake finds the controller if none
 * was assigned, and OnEnable pushes the current state to it. Changes to visible or active update
 * the view and then raise stateChanged. Changes to selected only raise onSelectionChanged. Click
 * and Remove forward to single callbacks set by the owner.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// Represents a item in the list on UI.
    /// </summary>
    [DisallowMultipleComponent]
    public class LazyItem : BaseBehaviour, ILazyItem, LazyList.IItem
    {
        [SerializeField]
        protected CanvasStateController targetView;

        [SerializeField]
        private UnityBoolEvent _onSelectionChanged = new UnityBoolEvent();
        public UnityBoolEvent onSelectionChanged
        {
            get { return _onSelectionChanged; }
        }

        public int index { get; set; }

        protected object _data { get; set; }
        public virtual object data
        {
            get { return _data; }
        }

        private bool _visible = false;
        public bool visible
        {
            get { return _visible; }
            set
            {
                // Assigning the current value does nothing, so no view update or event fires.
                if (_visible != value)
                {
                    _visible = value;
                    OnStateChanged();
                }
            }
        }

        private bool _active = false;
        public bool active
        {
            get { return _active; }
            set
            {
                if (_active != value)
                {
                    _active = value;
                    OnStateChanged();
                }
            }
        }

        protected bool _selected = false;
        public virtual bool selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    // Selection does not go through OnStateChanged, so it never changes the view
                    // state or raises stateChanged.
                    onSelectionChanged.Invoke(value);
                }
            }
        }

        public event Action stateChanged;

        /// <summary>
        /// Init raises no events and does not refresh the view.
        /// </summary>
        public void Init(int index, object data)
        {
            this.index = index;
            this._data = data;
        }

        /// <summary>
        /// Set by assignment in SetClickCallback, so a new callback replaces the old one and null
        /// clears it.
        /// </summary>
        private event Action clickCallback;
        public void Click()
        {
            if (clickCallback != null)
            {
                clickCallback.Invoke();
            }
        }

        private event Action removeCallback;
        public void Remove()
        {
            if (removeCallback != null)
            {
                removeCallback.Invoke();
            }
        }

        private void OnStateChanged()
        {
            // The view is updated before stateChanged listeners run, so they observe the new view
            // state.
            DoStateChange();

            if (stateChanged != null)
            {
                stateChanged.Invoke();
            }
        }

        protected virtual void DoStateChange()
        {
            if(targetView != null)
            {
                // Hidden maps to Off whatever the active flag says; a visible item shows
                // Active when active and On otherwise.
                targetView.state = visible ?
                    active ? CanvasStateController.State.Active : CanvasStateController.State.On :
                    CanvasStateController.State.Off;
            }
        }

        protected virtual void Awake()
        {
            if (targetView == null)
            {
                // Falls back to a controller on the same GameObject; if there is none, targetView
                // stays null and DoStateChange does nothing.
                targetView = GetComponent<CanvasStateController>();
            }
        }

        protected virtual void OnEnable()
        {
            // The setters only react to changes, so this applies the state on each enable; with
            // the initial false/false flags the view goes Off.
            OnStateChanged();
        }

        public void SetAsFirstSibling()
        {
            // `!this` is Unity's destroyed-object check, so a destroyed item returns without
            // touching its transform.
            if (!this) { return; }
            transform.SetAsFirstSibling();
        }

        public void SetAsLastSibling()
        {
            if (!this) { return; }
            transform.SetAsLastSibling();
        }

        /// <summary>
        /// Only the index changes; data is kept and no events fire.
        /// </summary>
        public void IndexChanged(int index)
        {
            this.index = index;
        }

        public void SetClickCallback(Action callback)
        {
            clickCallback = callback;
        }

        public void SetRemoveCallback(Action callback)
        {
            removeCallback = callback;
        }
    }
}
