/*
 * Drives a menu shown through a LazyListView in one of two layouts: a vertical list of rows
 * (ViveMenuCollection), each holding its own inner list, or a flat grid of items. SetCollections
 * or SetItems fills the view and picks the layout. Selection changes from the outer view and from
 * every row are funnelled into OnSelectionChanged, which stores the current indices and raises
 * selectionChanged. Move, submit, cancel, drag and scroll input is routed to the outer view or to
 * the selected row depending on mode and direction. Scroll deltas are turned into discrete steps
 * by a per-gesture swipe detector that Update closes when scrolling stops for a frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Braribex.ViveToolkit.UI
{
    public class ViveMenu : BaseUIBehaviour, IMoveHandler, ISubmitHandler, ICancelHandler, IScrollHandler
    {
        public enum Mode
        {
            Collections,
            Items
        }

        public enum SubmitOnClick
        {
            Always,
            SelectedItemOnly,
            Never
        }

        /// <summary>
        /// Set only through SetCollections or SetItems, which also swap the view's prototype and
        /// page size to match.
        /// </summary>
        [SerializeField]
        Mode _mode;

        [SerializeField]
        LazyListView view;

        [SerializeField]
        ViveMenuCollection collectionPrototype;

        [SerializeField]
        ViveMenuItem itemPrototype;

        /// <summary>
        /// Number of visible rows per page in both modes; columns is used only in Items mode.
        /// </summary>
        [SerializeField]
        int rows;

        [SerializeField]
        int columns;

        [SerializeField]
        CanvasStateController loadingIndicator;

        [SerializeField]
        CanvasStateController emptyIndicator;

        [SerializeField]
        bool naturalScrolling;

        /// <summary>
        /// Applied to rows as OnInstantiateItem creates them, and to existing rows by the property
        /// setter.
        /// </summary>
        bool _showCollectionTitles = true;
        /// <summary>
        /// Minimum accumulated scroll magnitude before one step is taken; for example deltas of (0,
        /// 0.2) three times reach 0.6 and give a single step, after which the sum restarts at zero.
        /// </summary>
        float scrollThreshold = 0.5f;

        Action backAction;
        /// <summary>
        /// Captured at drag start so the rest of the drag keeps going to the same row even if the
        /// outer selection moves meanwhile.
        /// </summary>
        ViveMenuCollection draggingRow;
        /// <summary>
        /// Frame number of the last real selection change; OnItemClicked compares it to tell a
        /// click on the already-selected item from a click that just selected it.
        /// </summary>
        int selectionChangedFrame;
        bool _isLoading;

        [SerializeField]
        SubmitOnClick submitOnClick;

        public Mode mode
        {
            get
            {
                return _mode;
            }
            private set
            {
                _mode = value;
            }
        }

        public bool hasBackAction
        {
            get
            {
                return backAction != null;
            }
        }

        public int itemCount
        {
            get
            {
                return view != null ? view.itemCount : 0;
            }
        }

        public int selectedCollectionIndex { get; private set; }

        public int selectedItemIndex { get; private set; }

        public ViveMenuCollection selectedCollection
        {
            get
            {
                // Null when the view is missing or in Items mode, where the selected view is not a
                // ViveMenuCollection.
                return view != null ? view.selectedItemView as ViveMenuCollection : null;
            }
        }

        public object selectedItem { get; private set; }

        public string[] collectionTitles { get; private set; }

        public bool isLooping
        {
            get
            {
                return view != null ? view.isLooping : false;
            }
            set
            {
                if (view != null)
                {
                    view.isLooping = value;
                }
            }
        }

        public bool showCollectionTitles
        {
            get { return _showCollectionTitles; }
            // Rows created later get the value through OnInstantiateItem, so only rows that
            // already exist are updated here.
            set
            {
                _showCollectionTitles = value;
                if (mode == Mode.Collections)
                {
                    foreach (var i in view.lazyItems)
                    {
                        (i as ViveMenuCollection).showTitle = value;
                    }
                }
            }
        }

        public bool isLoading
        {
            get { return _isLoading; }
            // Refreshes the indicators at once, so the empty indicator hides while loading and
            // shows again once loading ends with no items.
            set
            {
                _isLoading = value;
                UpdateIndicators();
            }
        }

        public delegate void EventHandler(int collectionIndex, int itemIndex, object item);

        public static event Action<MoveDirection> OnTrackPanelClick;

        public event EventHandler selectionChanged;
        public event EventHandler onSubmit;
        public event EventHandler itemRemoved;

        public event Action contentChanged;
        public event Action<bool> onShowBackButtonHandler;

        /// <summary>
        /// Each entry becomes a row; its ToString() becomes the row title. Null items gives an
        /// empty menu.
        /// </summary>
        public void SetCollections(object[] items)
        {
            mode = Mode.Collections;
            view.itemPrototype = collectionPrototype;
            view.itemsPerPage = new IntVector2(1, rows);
            List<ViveMenuCollection.Data> data = new List<ViveMenuCollection.Data>();
            List<string> titles = new List<string>();
            if (items != null)
            {
                int i = 0;
                foreach (var item in items)
                {
                    ViveMenuCollection.Data d = new ViveMenuCollection.Data();
                    d.data = item;
                    // Only the row at the old selected collection keeps its old item position; for
                    // example with collection 2 and item 5 selected, the new row 2 starts at item
                    // 5 and every other row at 0. This reads the previous indices, so it must run
                    // before they are reset below.
                    d.selectedItemIndex = (i == selectedCollectionIndex) ? selectedItemIndex : 0;
                    // Routes each row's own selection changes into the shared handler, so moves
                    // inside a row are reported like moves between rows.
                    d.selectionChanged += (int x) => OnSelectionChanged();
                    data.Add(d);
                    titles.Add(item.ToString());
                    ++i;
                }
            }
            // Reset to -1 before filling the view, so the selection the view reports next differs
            // from the stored one and selectionChanged fires for the new content.
            selectedCollectionIndex = -1;
            selectedItemIndex = -1;
            view.SetItems(data.ToArray());
            collectionTitles = titles.ToArray();
            UpdateIndicators();
            if (contentChanged != null)
            {
                contentChanged();
            }
        }

        public void SetItems(object[] items, string title = null)
        {
            if (title == null)
            {
                // Null becomes an empty string so collectionTitles never holds null.
                title = string.Empty;
            }
            mode = Mode.Items;
            view.itemPrototype = itemPrototype;
            // Unlike Collections mode, which shows one row per line, items are laid out in a
            // columns by rows grid.
            view.itemsPerPage = new IntVector2(columns, rows);
            selectedCollectionIndex = -1;
            selectedItemIndex = -1;
            view.SetItems(items);
            collectionTitles = new string[] { title };
            UpdateIndicators();
            if (contentChanged != null)
            {
                contentChanged();
            }
        }

        public void SetBackAction(Action action)
        {
            backAction = action;
            // Listeners learn whether a back action now exists; passing null reports false.
            if(onShowBackButtonHandler != null)
            {
                onShowBackButtonHandler(action != null);
            }
        }

        /// <summary>
        /// In Collections mode collectionIndex chooses the row and itemIndex the position inside
        /// it; in Items mode collectionIndex is ignored.
        /// </summary>
        public void SelectItem(int collectionIndex, int itemIndex, bool moveImmediately = false)
        {
            if (view != null)
            {
                if (mode == Mode.Collections)
                {
                    if (view.IsIndexValid(collectionIndex))
                    {
                        view.SelectItem(collectionIndex, moveImmediately);
                        ViveMenuCollection row = view.selectedItemView as ViveMenuCollection;
                        // If the row has no items yet or the index is out of range, a non-negative
                        // index is handed to PreSelectItem; a negative one leaves the row's
                        // selection as it is.
                        if (row.itemCount > 0 && row.view.IsIndexValid(itemIndex))
                        {
                            row.SelectItem(itemIndex, moveImmediately);
                        }
                        else if (itemIndex >= 0)
                        {
                            row.PreSelectItem(itemIndex);
                        }
                    }
                    else
                    {
                        Debug.LogError("Invalid collection index: " + collectionIndex);
                    }
                }
                else
                {
                    if (view.IsIndexValid(itemIndex))
                    {
                        view.SelectItem(itemIndex, moveImmediately);
                    }
                    else
                    {
                        Debug.LogError("Invalid item index: " + itemIndex);
                    }
                }
            }
        }

        public void SelectAdjacentItem(MoveDirection moveDir)
        {
            if (isActiveAndEnabled && groupsAllowInteraction && view != null)
            {
                LazyListView lv = null;
                // Left and Right move inside the selected row; Up and Down move between rows. In
                // Items mode every direction goes to the grid.
                if (mode == Mode.Collections && (moveDir == MoveDirection.Left || moveDir == MoveDirection.Right))
                {
                    ViveMenuCollection row = view.selectedItemView as ViveMenuCollection;
                    lv = row != null ? row.view : null;
                }
                else
                {
                    lv = view;
                }

                // Nothing happens when the target list is empty or, in Collections mode, when no
                // row is selected.
                if (lv != null && lv.itemCount > 0)
                {
                    lv.SelectAdjacentItem(moveDir);
                }
            }
        }

        public bool HasPreviousItem()
        {
            if (isActiveAndEnabled && groupsAllowInteraction && view != null)
            {
                LazyListView lv = null;
                // Unlike SelectAdjacentItem, Collections mode always checks the selected row's
                // inner list here, regardless of direction.
                if (mode == Mode.Collections)
                {
                    ViveMenuCollection row = view.selectedItemView as ViveMenuCollection;
                    lv = row != null ? row.view : null;
                }
                else
                {
                    lv = view;
                }
                // True only when there are at least two items and either looping is on or the
                // selection is not at the first index.
                return lv != null && lv.itemCount > 1 && (lv.isLooping || lv.selectedItemIndex > 0);
            }
            return false;
        }

        public bool HasNextItem()
        {
            if (isActiveAndEnabled && groupsAllowInteraction && view != null)
            {
                LazyListView lv = null;
                if (mode == Mode.Collections)
                {
                    ViveMenuCollection row = view.selectedItemView as ViveMenuCollection;
                    lv = row != null ? row.view : null;
                }
                else
                {
                    lv = view;
                }
                // Mirror of HasPreviousItem: needs at least two items and either looping or a
                // selection before the last index.
                return lv != null && lv.itemCount > 1 && (lv.isLooping || lv.selectedItemIndex < lv.itemCount - 1);
            }
            return false;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (view != null)
            {
                view.OnBeginDrag(eventData);
                if (mode == Mode.Collections)
                {
                    draggingRow = view.selectedItemView as ViveMenuCollection;
                    if (draggingRow != null)
                    {
                        draggingRow.OnBeginDrag(eventData);
                    }
                }
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (view != null)
            {
                view.OnDrag(eventData);
                if (draggingRow != null)
                {
                    draggingRow.OnDrag(eventData);
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (view != null)
            {
                view.OnEndDrag(eventData);
                if (draggingRow != null)
                {
                    draggingRow.OnEndDrag(eventData);
                }
                // Cleared even when no row was dragging, so the next drag starts without a stale
                // row.
                draggingRow = null;
            }
        }

        /// <summary>
        /// Swipe state: scrolledLastFrame and scrolledThisFrame mark a gesture as the scroll events
        /// that arrive frame after frame without a gap, isEligibleForScroll lets later input cancel
        /// the rest of it, and firstScrollDirection locks the gesture to one axis.
        /// </summary>
        bool scrolledLastFrame = false;
        bool scrolledThisFrame = false;
        bool isEligibleForScroll = false;
        MoveDirection firstScrollDirection = MoveDirection.None;
        Vector2 swipeSpeed = Vector2.zero;
        Vector2 scrollDelta = Vector2.zero;
        public void OnScroll(PointerEventData eventData)
        {
            if (isActiveAndEnabled && groupsAllowInteraction && view != null)
            {
                // A scroll with no scroll event in the previous frame starts a new gesture and
                // clears the accumulated delta and axis lock.
                if (!scrolledLastFrame)
                {
                    BeginSwipeDetection();
                }

                UpdateSwipeDetection(eventData.scrollDelta);
                scrolledThisFrame = true;
            }
        }

        public void OnMove(AxisEventData eventData)
        {
            // Key or axis navigation makes the rest of the current scroll gesture do nothing;
            // scrolling resumes only after a frame without scroll events.
            isEligibleForScroll = false;
            SelectAdjacentItem(eventData.moveDir);
        }

        /// <summary>
        /// Reports the indices and item stored by the last OnSelectionChanged, which are -1, -1 and
        /// null right after new content is set until a selection is reported.
        /// </summary>
        public void Submit()
        {
            if (onSubmit != null)
            {
                onSubmit(selectedCollectionIndex, selectedItemIndex, selectedItem);
            }
        }

        public void Back()
        {
            if (backAction != null)
            {
                backAction();
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            isEligibleForScroll = false;
            if (isActiveAndEnabled && groupsAllowInteraction)
            {
                Submit();
            }
        }

        public void OnCancel(BaseEventData eventData)
        {
            isEligibleForScroll = false;
            if (isActiveAndEnabled && groupsAllowInteraction)
            {
                Back();
            }
        }

        public T GetCollectionData<T>(int collectionId) where T : class
        {
            // collectionId is an index into the outer view; the result is null when there is no
            // row data or its data is not of type T.
            var row = view.GetItem<ViveMenuCollection.Data>(collectionId);
            return row != null ? row.data as T : null;
        }

        protected override void Awake()
        {
            base.Awake();

            if (view != null)
            {
                // Subscribes once at startup; in Items mode this is the only source of selection
                // updates, since rows add their own handlers in SetCollections.
                view.selectionChanged += (x1, x2) => OnSelectionChanged();
                view.itemClicked += OnItemClicked;
                view.itemRemoved += OnItemRemoved;
                view.onInstantiateItem += OnInstantiateItem;
            }

            // One empty title so collectionTitles is never null before content is set.
            collectionTitles = new string[] { string.Empty };
        }

        protected override void Start()
        {
            UpdateIndicators();
        }

        protected void Update()
        {
            // A frame in which no scroll event arrived after one that had them closes the gesture;
            // the flags then shift so the next frame starts clean.
            if (scrolledLastFrame && !scrolledThisFrame)
            {
                EndSwipeDetection();
            }
            scrolledLastFrame = scrolledThisFrame;
            scrolledThisFrame = false;
        }

        void BeginSwipeDetection()
        {
            isEligibleForScroll = true;
            scrollDelta = Vector2.zero;
            firstScrollDirection = MoveDirection.None;
        }

        void UpdateSwipeDetection(Vector2 delta)
        {
            // Input after a move, submit or cancel in the same gesture is dropped until a new
            // gesture begins.
            if (!isEligibleForScroll)
            {
                return;
            }

            scrollDelta += delta;
            // Once a gesture has produced its first step, the other axis is zeroed, so a
            // horizontal swipe cannot drift into vertical steps and the reverse.
            if (firstScrollDirection == MoveDirection.Left || firstScrollDirection == MoveDirection.Right)
            {
                scrollDelta.y = 0;
            }
            else if (firstScrollDirection == MoveDirection.Up || firstScrollDirection == MoveDirection.Down)
            {
                scrollDelta.x = 0;
            }

            if (scrollDelta.magnitude > scrollThreshold)
            {
                MoveDirection dir = MoveDirection.None;
                // The angle is shifted by 45 so each of the four directions gets a 90-wide band;
                // values below -90 and values of 180 or more fall to the same direction pair.
                float angle = Vector2Ex.Angle(scrollDelta) + 45;
                if (angle < -90)
                {
                    // naturalScrolling gives each band the opposite direction.
                    dir = naturalScrolling ? MoveDirection.Right : MoveDirection.Left;
                }
                else if (angle < 0)
                {
                    dir = naturalScrolling ? MoveDirection.Up : MoveDirection.Down;
                }
                else if (angle < 90)
                {
                    dir = naturalScrolling ? MoveDirection.Left : MoveDirection.Right;
                }
                else if (angle < 180)
                {
                    dir = naturalScrolling ? MoveDirection.Down : MoveDirection.Up;
                }
                else
                {
                    dir = naturalScrolling ? MoveDirection.Right : MoveDirection.Left;
                }

                // The grid in Items mode only reacts to Up and Down steps, but the direction still
                // sets the axis lock below, so a gesture that starts sideways in Items mode stays
                // locked to the ignored axis and takes no steps.
                if (mode == Mode.Collections || dir == MoveDirection.Up || dir == MoveDirection.Down)
                {
                    SelectAdjacentItem(dir);
                }

                // Clearing the sum makes every further threshold's worth of movement give one more
                // step.
                scrollDelta = Vector2.zero;
                if (firstScrollDirection == MoveDirection.None)
                {
                    firstScrollDirection = dir;
                }
            }
        }

        void EndSwipeDetection()
        {
        }

        void UpdateIndicators()
        {
            if (loadingIndicator)
            {
                loadingIndicator.shown = isLoading;
            }

            if (emptyIndicator)
            {
                // Shown only when not loading and there are no items; a missing view counts as
                // zero items.
                emptyIndicator.shown = !isLoading && itemCount == 0;
            }
        }

        void OnSelectionChanged()
        {
            int collectionIndex = -1;
            int itemIndex = -1;
            object item = null;
            if (mode == Mode.Collections)
            {
                ViveMenuCollection row = view.selectedItemView as ViveMenuCollection;
                if (row != null)
                {
                    collectionIndex = row.index;
                    itemIndex = row.view.selectedItemIndex;
                    item = row.view.selectedItem;
                }
            }
            else
            {
                // Items mode always reports collection 0.
                collectionIndex = 0;
                itemIndex = view.selectedItemIndex;
                item = view.selectedItem;
            }

            // Only index changes count; a different item at the same indices neither updates
            // selectedItem nor raises the event.
            if (selectedCollectionIndex != collectionIndex || selectedItemIndex != itemIndex)
            {
                selectedCollectionIndex = collectionIndex;
                selectedItemIndex = itemIndex;
                selectedItem = item;
                if (selectionChanged != null)
                {
                    selectionChanged(selectedCollectionIndex, selectedItemIndex, selectedItem);
                }

                selectionChangedFrame = Time.frameCount;
            }
        }

        void OnItemClicked(int index, object item)
        {
            switch (submitOnClick)
            {
                case SubmitOnClick.Always:
                    Submit();
                    break;

                case SubmitOnClick.SelectedItemOnly:
                    // A click that also changed the selection in this frame is taken as a
                    // selection only, so only a click on the item that was already selected
                    // submits. Never has no case and does nothing.
                    if (selectionChangedFrame != Time.frameCount)
                    {
                        Submit();
                    }
                    break;
            }
        }

        void OnItemRemoved(int index, object item)
        {
            // Recomputes the selection first, because removal may have moved it, then updates the
            // indicators since the list may now be empty.
            OnSelectionChanged();
            UpdateIndicators();
            if (itemRemoved != null)
            {
                // The collection index is always reported as 0.
                itemRemoved(0, index, item);
            }
            if (contentChanged != null)
            {
                contentChanged();
            }
        }

        void OnInstantiateItem(int index, object entry, object item)
        {
            // Rows get the current title setting; plain items are always created with
            // collectionSelected set to true.
            if (mode == Mode.Collections)
            {
                (item as ViveMenuCollection).showTitle = showCollectionTitles;
            }
            else
            {
                (item as ViveMenuItem).collectionSelected = true;
            }
        }
    }
}
