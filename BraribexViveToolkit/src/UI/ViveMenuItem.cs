using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// One item of ViveMenu: its entry's ToString in a label. It looks active only while it is
    /// selected and its row is the selected one.
    /// </summary>
    public class ViveMenuItem : LazyItem, ILazyItem
    {
        #region Properties

        [SerializeField]
        private Text _label;
        private Text label
        {
            get
            {
                if (_label == null)
                {
                    _label = GetComponentInChildren<Text>(true);
                }
                return _label;
            }
        }

        private bool _collectionSelected;
        public bool collectionSelected
        {
            get { return _collectionSelected; }
            set
            {
                if (_collectionSelected != value)
                {
                    _collectionSelected = value;
                    DoStateChange();
                }
            }
        }

        #endregion



        #region Functions

        void ILazyItem.Init(int index, object obj)
        {
            Init(index, obj);
            if (label != null)
            {
                label.text = obj != null ? obj.ToString() : string.Empty;
            }
        }

        protected override void DoStateChange()
        {
            if (targetView != null)
            {
                targetView.state = visible ?
                    active && collectionSelected ? CanvasStateController.State.Active : CanvasStateController.State.On :
                    CanvasStateController.State.Off;
            }
        }

        #endregion
    }
}
