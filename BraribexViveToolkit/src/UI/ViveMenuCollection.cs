using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// One row of ViveMenu in Collections mode: a title and its own one-row view of items, which
    /// its owner fills with SetItems.
    /// </summary>
    public class ViveMenuCollection : LazyItem, ILazyItem
    {
        #region Types

        /// <summary>
        /// The row's entry in the menu's view: the collection's object and the row's selection.
        /// </summary>
        public class Data
        {
            public object data;
            public int selectedItemIndex;
            public event Action<int> selectionChanged;

            internal void SetSelectedItemIndex(int index)
            {
                selectedItemIndex = index;
                if (selectionChanged != null)
                {
                    selectionChanged(index);
                }
            }
        }

        #endregion



        #region Properties

        [SerializeField]
        private LazyListView _view;
        public LazyListView view
        {
            get
            {
                if (_view == null)
                {
                    _view = GetComponentInChildren<LazyListView>(true);
                }
                return _view;
            }
        }

        [SerializeField]
        private Text _title;
        private Text title
        {
            get
            {
                if (_title == null)
                {
                    _title = GetComponentInChildren<Text>(true);
                }
                return _title;
            }
        }

        private bool _showTitle = true;
        public bool showTitle
        {
            get { return _showTitle; }
            set
            {
                _showTitle = value;
                if (title != null)
                {
                    title.enabled = value;
                }
            }
        }

        public int itemCount
        {
            get { return view != null ? view.itemCount : 0; }
        }

        private Data rowData
        {
            get { return data as Data; }
        }

        /// <summary>
        /// The row's items are collectionSelected while the row is selected.
        /// </summary>
        public override bool selected
        {
            get { return base.selected; }
            set
            {
                base.selected = value;
                if (view != null)
                {
                    foreach (var item in view.lazyItems)
                    {
                        SetCollectionSelected(item);
                    }
                }
            }
        }

        private int preSelectedIndex = -1;
        private bool settingItems;

        #endregion



        #region Functions

        void ILazyItem.Init(int index, object obj)
        {
            Init(index, obj);
            if (title != null)
            {
                title.text = rowData != null && rowData.data != null ? rowData.data.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Shows the items and selects the index kept by PreSelectItem, else the stored one.
        /// </summary>
        public void SetItems(object[] items)
        {
            int index = preSelectedIndex >= 0 ? preSelectedIndex : rowData != null ? rowData.selectedItemIndex : 0;
            preSelectedIndex = -1;
            // The view's own reports are held back, so the row reports its selection once.
            settingItems = true;
            view.SetItems(items);
            view.SelectItem(index, true);
            settingItems = false;
            OnViewSelectionChanged(view.selectedItemIndex, view.selectedItem);
        }

        public void SelectItem(int index, bool moveImmediately)
        {
            view.SelectItem(index, moveImmediately);
        }

        /// <summary>
        /// Keeps index until SetItems brings the items.
        /// </summary>
        public void PreSelectItem(int index)
        {
            preSelectedIndex = index;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            view.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            view.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            view.OnEndDrag(eventData);
        }

        private void OnViewSelectionChanged(int index, object item)
        {
            if (!settingItems && rowData != null)
            {
                rowData.SetSelectedItemIndex(index);
            }
        }

        private void SetCollectionSelected(object item)
        {
            var menuItem = item as ViveMenuItem;
            if (menuItem != null)
            {
                menuItem.collectionSelected = selected;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (view != null)
            {
                view.selectionChanged += OnViewSelectionChanged;
                view.onInstantiateItem += (index, entry, item) => SetCollectionSelected(item);
            }
        }

        #endregion
    }
}
