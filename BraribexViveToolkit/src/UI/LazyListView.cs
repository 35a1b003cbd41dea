/*
 * Keeps a selection over a LazyList of entries and creates item views only for a window of lines
 * around it, placing each view in a grid that scrolls smoothly to the selection's page. Every
 * selection change (keys, clicks, drags, SelectItem) goes through Move, which advances an
 * unbounded cursor and a wrapped index together. UpdateViews then moves the page so the cursor's
 * line is visible, destroys and creates views for the window, and lays them out. Update eases
 * scroll towards firstLine and relays out while it moves. Removing an entry through a view
 * renumbers the later views and shifts the selection to match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// A grid of item views over a LazyList: only the rows of the page that holds the selection,
    /// and one row either side, have views. A page of a single row lays its items along x.
    /// </summary>
    public class LazyListView : BaseBehaviour, ILazyListView
    {
        #region Types

        /// <summary>
        /// The size of one cell and the gap between cells.
        /// </summary>
        [Serializable]
        public class LayoutParams
        {
            public Vector2 cellSize = new Vector2(100, 100);
            public Vector2 spacing = Vector2.zero;
        }

        #endregion



        #region Properties

        [SerializeField]
        private LazyItem _itemPrototype;
        public LazyItem itemPrototype
        {
            get { return _itemPrototype; }
            set { _itemPrototype = value; }
        }

        [SerializeField]
        private IntVector2 _itemsPerPage = new IntVector2(1, 1);
        /// <summary>
        /// Columns by rows of one page.
        /// </summary>
        public IntVector2 itemsPerPage
        {
            get { return _itemsPerPage; }
            set { _itemsPerPage = value; }
        }

        [SerializeField]
        private bool _isLooping;
        public bool isLooping
        {
            get { return _isLooping; }
            set
            {
                _isLooping = value;
                // Any wrap offset in the cursor is dropped here, and the page snaps to the
                // selection.
                cursor = Mathf.Max(_selectedItemIndex, 0);
                UpdateViews(true);
            }
        }

        [SerializeField]
        private LayoutParams _layoutParams = new LayoutParams();
        public LayoutParams layoutParams
        {
            get { return _layoutParams; }
        }

        private const float scrollSpeed = 10f;

        private LazyList _list;
        private LazyList list
        {
            get
            {
                if (_list == null)
                {
                    // Views are created by InstantiateItem and destroyed by DestroyItem.
                    _list = new LazyList(InstantiateItem, item => { DestroyItem((ILazyItem)item); return true; });
                }
                return _list;
            }
        }

        public int itemCount
        {
            get { return list.count; }
        }

        private int _selectedItemIndex = -1;
        /// <summary>
        /// -1 when there are no items.
        /// </summary>
        public int selectedItemIndex
        {
            get { return _selectedItemIndex; }
        }

        public object selectedItem
        {
            get { return IsIndexValid(_selectedItemIndex) ? list.Get(_selectedItemIndex) : null; }
        }

        public ILazyItem selectedItemView
        {
            // Null also when the selected entry has no view.
            get { return IsIndexValid(_selectedItemIndex) ? list.GetInstantiated(_selectedItemIndex) as ILazyItem : null; }
        }

        /// <summary>
        /// The views that exist now.
        /// </summary>
        public List<ILazyItem> lazyItems
        {
            get
            {
                // A fresh copy each call, so callers can destroy views through list while looping
                // over the result.
                var views = new List<ILazyItem>();
                foreach (var item in list.items.Values)
                {
                    views.Add((ILazyItem)item);
                }
                return views;
            }
        }

        private int columns { get { return Mathf.Max(1, itemsPerPage.x); } }
        /// <summary>
        /// A single row of two or more columns counts as horizontal: each line then holds one item,
        /// and a page holds `columns` lines. With 4 by 1 that gives perLine 1 and linesPerPage 4;
        /// with 3 by 2 it gives perLine 3 and linesPerPage 2.
        /// </summary>
        private bool horizontal { get { return itemsPerPage.y <= 1 && columns > 1; } }
        private int perLine { get { return horizontal ? 1 : columns; } }
        private int linesPerPage { get { return horizontal ? columns : Mathf.Max(1, itemsPerPage.y); } }

        // The selection's place along the list; with looping it runs on past either end, so the
        // items keep their order across the wrap.
        private int cursor;
        /// <summary>
        /// The first line of the current page; scroll eases towards it.
        /// </summary>
        private int firstLine;
        /// <summary>
        /// The first list position that has a view, one line before the page. With looping it can
        /// be negative.
        /// </summary>
        private int headIndex;
        private float scroll;
        private bool layoutDirty;
        /// <summary>
        /// The part of the drag, in pixels, not yet used up as whole cells.
        /// </summary>
        private float dragged;

        public event Action<int, object> selectionChanged;
        public event Action<int, object> itemClicked;
        public event Action<int, object> itemRemoved;
        public event Action<int, object, object> onInstantiateItem;

        #endregion



        #region Functions

        public bool IsIndexValid(int index)
        {
            return list.IsIndexValid(index);
        }

        /// <summary>
        /// The entry at index as T, null when absent.
        /// </summary>
        public T GetItem<T>(int index) where T : class
        {
            return IsIndexValid(index) ? list.Get(index) as T : null;
        }

        /// <summary>
        /// Replaces the entries, selects the first one (none when empty) and raises
        /// selectionChanged.
        /// </summary>
        public void SetItems(object[] items)
        {
            list.Clear();
            if (items != null)
            {
                list.AddRange(items);
            }
            _selectedItemIndex = itemCount > 0 ? 0 : -1;
            cursor = firstLine = 0;
            UpdateViews(true);
            RaiseSelectionChanged();
        }

        public void SelectItem(int index, bool moveImmediately)
        {
            if (!IsIndexValid(index))
            {
                return;
            }
            int step = index - _selectedItemIndex;
            if (isLooping && _selectedItemIndex >= 0)
            {
                // The nearer way round.
                step = Mod(step, itemCount);
                // With 10 items, going from 1 to 9 gives step 8, which becomes -2. A step of
                // exactly half (5) stays forward.
                if (step > itemCount / 2)
                {
                    step -= itemCount;
                }
            }
            Move(step, moveImmediately);
        }

        /// <summary>
        /// Moves by one column (Left/Right) or one row (Up/Down); at an end it stays, or wraps
        /// when looping.
        /// </summary>
        public void SelectAdjacentItem(MoveDirection moveDir)
        {
            int step = moveDir == MoveDirection.Left ? -1 : moveDir == MoveDirection.Right ? 1 :
                moveDir == MoveDirection.Up ? -columns : moveDir == MoveDirection.Down ? columns : 0;
            if (step != 0 && itemCount > 0 && (isLooping || IsIndexValid(_selectedItemIndex + step)))
            {
                Move(step, false);
            }
        }

        private void Move(int step, bool moveImmediately)
        {
            int old = _selectedItemIndex;
            // Without a selection, both the cursor and the index start from 0.
            cursor = (old < 0 ? 0 : cursor) + step;
            // Past either end the index wraps. The cursor does not, so with looping a full turn
            // leaves the index equal and raises no event.
            _selectedItemIndex = Mod((old < 0 ? 0 : old) + step, itemCount);
            UpdateViews(moveImmediately);
            if (old != _selectedItemIndex)
            {
                RaiseSelectionChanged();
            }
        }

        private void RaiseSelectionChanged()
        {
            if (selectionChanged != null)
            {
                selectionChanged(_selectedItemIndex, selectedItem);
            }
        }

        /// <summary>
        /// Scrolls the page to the selection, keeps views for the page and one row either side
        /// only, and sets each view's selected/active.
        /// </summary>
        private void UpdateViews(bool moveImmediately)
        {
            int count = itemCount;
            // FloorDiv, not /, because a looping cursor can be negative.
            int line = FloorDiv(cursor, perLine);
            if (line < firstLine)
            {
                firstLine = line;
            }
            else if (line >= firstLine + linesPerPage)
            {
                // Moves the page only as far as needed to bring the cursor's line in at its
                // bottom.
                firstLine = line - linesPerPage + 1;
            }
            if (!isLooping)
            {
                // For example, 10 items, 3 per line and 2 lines per page give 4 lines, so
                // firstLine is at most 2.
                firstLine = Mathf.Clamp(firstLine, 0, Mathf.Max(0, (count + perLine - 1) / perLine - linesPerPage));
            }

            headIndex = (firstLine - 1) * perLine;
            // One spare line either side of the page. With firstLine 2, perLine 3 and 2 lines per
            // page, views cover positions 3 to 14, cut to 3 to 9 for 10 items.
            int end = (firstLine + linesPerPage + 1) * perLine;
            if (!isLooping)
            {
                headIndex = Mathf.Max(headIndex, 0);
                end = Mathf.Min(end, count);
            }
            foreach (ILazyItem item in lazyItems)
            {
                // Compares positions, not raw indices, so that a looping view just past the wrap
                // is kept.
                int at = Unwrap(item.index);
                if (at < headIndex || at >= end)
                {
                    list.DestroyAt(item.index);
                }
            }
            if (count > 0)
            {
                // With looping, the start is wrapped into 0..count-1 while the length stays end -
                // headIndex.
                list.InstantiateRange(isLooping ? Mod(headIndex, count) : headIndex, end - headIndex, isLooping);
            }

            foreach (ILazyItem item in lazyItems)
            {
                bool isSelected = item.index == _selectedItemIndex;
                item.active = isSelected;
                item.selected = isSelected;
            }

            if (moveImmediately)
            {
                // Snaps instead of easing. Otherwise Update moves scroll over the next frames.
                scroll = firstLine;
            }
            Layout();
        }

        /// <summary>
        /// The place of an item along the list, within the range that has views.
        /// </summary>
        private int Unwrap(int index)
        {
            // Maps index into headIndex .. headIndex + count - 1, the same range the cursor uses.
            // With headIndex -3 and 10 items, index 8 becomes position -2.
            return isLooping && itemCount > 0 ? headIndex + Mod(index - headIndex, itemCount) : index;
        }

        private void Layout()
        {
            layoutDirty = false;
            Vector2 cell = layoutParams.cellSize + layoutParams.spacing;
            foreach (ILazyItem item in lazyItems)
            {
                var c = item as Component;
                if (!c)
                {
                    continue;
                }
                int at = Unwrap(item.index);
                int line = FloorDiv(at, perLine);
                // Lines after the page's first are placed one cell further on, and a fractional
                // scroll places them part way between.
                float offset = line - scroll;
                c.transform.localPosition = horizontal ? new Vector3(offset * cell.x, 0, 0) :
                    new Vector3((at - line * perLine) * cell.x, -offset * cell.y, 0);
            }
        }

        public void MarkLayoutForRebuild()
        {
            // Layout runs in the next Update instead of now.
            layoutDirty = true;
        }

        protected void Update()
        {
            if (scroll != firstLine)
            {
                // Eases towards the page of the selection.
                scroll = Mathf.Lerp(scroll, firstLine, Mathf.Min(1f, Time.deltaTime * scrollSpeed));
                // The lerp alone would not end exactly on firstLine, so it snaps at the last step.
                if (Mathf.Abs(scroll - firstLine) < 0.001f)
                {
                    scroll = firstLine;
                }
                layoutDirty = true;
            }
            if (layoutDirty)
            {
                Layout();
            }
        }

        public ILazyItem InstantiateItem(int index, object entry)
        {
            if (itemPrototype == null)
            {
                return null;
            }
            LazyItem view = Instantiate(itemPrototype, transform);
            // The view is activated here, so the prototype can be kept inactive.
            view.gameObject.SetActive(true);
            ILazyItem item = view;
            item.Init(index, entry);
            item.visible = true;
            // The callbacks capture the view, not the index, so they read the view's index as it
            // is when they fire, after any renumbering.
            item.SetClickCallback(() => OnItemClicked(item));
            item.SetRemoveCallback(() => OnItemRemoved(item));
            if (onInstantiateItem != null)
            {
                onInstantiateItem(index, entry, item);
            }
            return item;
        }

        public void DestroyItem(ILazyItem item)
        {
            var c = item as Component;
            if (c)
            {
                // The game object goes at the end of the frame, not at once.
                Destroy(c.gameObject);
            }
        }

        private void OnItemClicked(ILazyItem item)
        {
            int index = item.index;
            if (IsIndexValid(index))
            {
                SelectItem(index, false);
                if (itemClicked != null)
                {
                    itemClicked(index, list.Get(index));
                }
            }
        }

        /// <summary>
        /// Takes the entry out; the views after it get their new index, and the selection stays
        /// on the same entry or, if that one went, on the one in its place.
        /// </summary>
        private void OnItemRemoved(ILazyItem item)
        {
            int index = item.index;
            if (!IsIndexValid(index))
            {
                return;
            }
            object entry = list.Get(index);
            int old = _selectedItemIndex;
            list.RemoveAt(index);
            for (int i = index; i < itemCount; ++i)
            {
                // Each remaining view from the removed place on is told its new index, one lower.
                var view = list.GetInstantiated(i) as LazyList.IItem;
                if (view != null)
                {
                    view.IndexChanged(i);
                }
            }
            // Selection 4 with 2 removed becomes 3. Selection 2 with 2 removed stays on 2, now the
            // next entry, unless that was the last entry. Removing the only entry leaves -1.
            if (_selectedItemIndex > index || _selectedItemIndex >= itemCount)
            {
                --_selectedItemIndex;
            }
            // The cursor restarts from the plain index, so any looping wrap is lost and the page
            // snaps.
            cursor = Mathf.Max(_selectedItemIndex, 0);
            UpdateViews(true);
            // An equal index still counts as a change when the selected entry itself went.
            if (old != _selectedItemIndex || old == index)
            {
                RaiseSelectionChanged();
            }
            if (itemRemoved != null)
            {
                itemRemoved(index, entry);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragged = 0;
        }

        /// <summary>
        /// Moves the selection by the whole cells dragged along the list.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            Vector2 cell = layoutParams.cellSize + layoutParams.spacing;
            float size = horizontal ? cell.x : cell.y;
            if (size <= 0)
            {
                return;
            }
            // Dragging the content up or left brings the next items in.
            dragged += horizontal ? -eventData.delta.x : eventData.delta.y;
            // The cast truncates towards zero and the remainder is kept. With a cell of 110, a
            // drag of 250 moves two cells and keeps 30.
            int cells = (int)(dragged / size);
            dragged -= cells * size;
            var dir = horizontal ? (cells > 0 ? MoveDirection.Right : MoveDirection.Left) :
                (cells > 0 ? MoveDirection.Down : MoveDirection.Up);
            // Each step goes through SelectAdjacentItem, so without looping a drag stops at the
            // ends.
            for (int i = Mathf.Abs(cells); i > 0; --i)
            {
                SelectAdjacentItem(dir);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            dragged = 0;
        }

        private static int Mod(int a, int n)
        {
            // Always in 0..n-1, and 0 for n of 0 or less. For example, Mod(-1, 5) is 4.
            return n > 0 ? ((a % n) + n) % n : 0;
        }

        private static int FloorDiv(int a, int n)
        {
            // Rounds down for negative values too: FloorDiv(-1, 3) is -1 and FloorDiv(-4, 3) is
            // -2. n must be positive.
            return a >= 0 ? a / n : -((-a + n - 1) / n);
        }

        #endregion
    }
}
