/*
 * Drives a ViveMenu through its items and collections modes. Build assembles the menu in fields
 * the tests share: a view laid out as three columns by two rows, an item prototype, a row
 * prototype with its own four-item view, and empty and loading indicators. It records every
 * selectionChanged call as a (collection, item, object) tuple in changes, so each test checks the
 * latest selection with changes.Last(). Move, OnScroll, OnSubmit and OnCancel feed the menu the
 * events an input module would send.
 */
using System.Collections.Generic;
using System.Linq;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Braribex.Tests
{
    public class ViveMenuTests : EngineTest
    {
        ViveMenu menu;
        LazyListView view;
        CanvasStateController empty, loading;
        readonly List<(int, int, object)> changes = new List<(int, int, object)>();

        static T Child<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>The menu as a scene holds it: view, prototypes and indicators set while inactive.</summary>
        void Build()
        {
            var item = Make<ViveMenuItem>("Item");
            Child<Text>("Label", item.transform);
            var row = Make<ViveMenuCollection>("Row");
            Child<Text>("Title", row.transform);
            var rowView = Child<LazyListView>("Items", row.transform);
            rowView.itemPrototype = item;
            rowView.itemsPerPage = new IntVector2(4, 1);

            menu = Make<ViveMenu>("Menu");
            view = Child<LazyListView>("View", menu.transform);
            empty = Child<CanvasStateController>("Empty", menu.transform);
            loading = Child<CanvasStateController>("Loading", menu.transform);
            // A zero duration lets the indicators' shown state be asserted with no frames in
            // between.
            Set(empty, "_duration", 0f);
            Set(loading, "_duration", 0f);
            Set(menu, "view", view);
            Set(menu, "itemPrototype", item);
            Set(menu, "collectionPrototype", row);
            Set(menu, "columns", 3);
            Set(menu, "rows", 2);
            Set(menu, "emptyIndicator", empty);
            Set(menu, "loadingIndicator", loading);
            menu.gameObject.SetActive(true);
            menu.selectionChanged += (c, i, o) => changes.Add((c, i, o));
            Frames(1);
        }

        void Move(MoveDirection dir) { menu.OnMove(new AxisEventData(null) { moveDir = dir }); }

        [Fact]
        public void ItemsMode_MoveSwipeSubmitBack_AndIndicators()
        {
            Build();
            // With no items yet the empty indicator shows; the loading indicator replaces it while
            // isLoading is true.
            Assert.True(empty.shown);
            Assert.False(loading.shown);
            menu.isLoading = true;
            Assert.True(loading.shown);
            Assert.False(empty.shown);
            menu.isLoading = false;

            var entries = new object[] { "A", "B", "C", "D", "E", "F", "G" };
            menu.SetItems(entries, "Videos");
            Assert.False(empty.shown);
            Assert.Equal((0, 0, (object)"A"), changes.Last());

            // With three columns, moving down from index 0 lands on index 3, the first item of the
            // second row.
            Move(MoveDirection.Down);
            Assert.Equal((0, 3, (object)"D"), changes.Last());

            // A swipe down in deltas of 0.2 a frame: the third passes 0.5 and moves one row; the
            // next two (0.4) do not move again.
            for (int i = 0; i < 5; i++)
            {
                menu.OnScroll(new PointerEventData(null) { scrollDelta = new Vector2(0, -0.2f) });
                Frames(1);
                // The scroll deltas add up to 0.2, 0.4, then 0.6; only the third crosses 0.5, so
                // the index stays 3 for two frames and becomes 6 after.
                Assert.Equal(i < 2 ? 3 : 6, menu.selectedItemIndex);
            }
            Assert.Equal("G", ((Component)view.selectedItemView).GetComponentInChildren<Text>().text);

            // Index 6 is the last of the seven items, so without looping a move right stays there;
            // once isLooping is set, it wraps to index 0.
            Move(MoveDirection.Right);
            Assert.Equal(6, menu.selectedItemIndex);
            menu.isLooping = true;
            Move(MoveDirection.Right);
            Assert.Equal((0, 0, (object)"A"), changes.Last());

            var submits = new List<(int, int, object)>();
            menu.onSubmit += (c, i, o) => submits.Add((c, i, o));
            // One step right from A selects B, so the single submit reports (0, 1, B).
            Move(MoveDirection.Right);
            menu.OnSubmit(new BaseEventData(null));
            Assert.Equal(new[] { (0, 1, (object)"B") }, submits);

            int backs = 0;
            menu.SetBackAction(() => backs++);
            menu.OnCancel(new BaseEventData(null));
            Assert.Equal(1, backs);
        }

        [Fact]
        public void CollectionsMode_RowsAndItems_PreSelectedItemAppliedOnSetItems()
        {
            Build();
            menu.SetCollections(new object[] { "Row 0", "Row 1", "Row 2" });
            // Rows are ordered by their index before being read by position.
            var rows = view.lazyItems.Cast<ViveMenuCollection>().OrderBy(r => r.index).ToArray();
            Assert.Equal(3, rows.Length);
            Assert.Equal("Row 1", rows[1].GetComponentInChildren<Text>().text);

            // Filling row 0 selects its first item.
            rows[0].SetItems(new object[] { "a0", "a1", "a2" });
            Assert.Equal((0, 0, (object)"a0"), changes.Last());

            // Row 1 has no items yet: the index is kept and selected when they arrive.
            menu.SelectItem(1, 2);
            rows[1].SetItems(new object[] { "b0", "b1", "b2", "b3" });
            Assert.Equal((1, 2, (object)"b2"), changes.Last());
            Assert.Equal("b2", rows[1].view.selectedItem);

            Move(MoveDirection.Left);
            Assert.Equal((1, 1, (object)"b1"), changes.Last());
            // Only the items in the row holding the selection are marked collectionSelected.
            Assert.All(rows[0].view.lazyItems, i => Assert.False(((ViveMenuItem)i).collectionSelected));
            Assert.All(rows[1].view.lazyItems, i => Assert.True(((ViveMenuItem)i).collectionSelected));

            // Moving up lands on row 0's own last selection, index 0, not on the same column;
            // moving down later returns to row 1 at index 1, so each row keeps its own selected
            // index.
            Move(MoveDirection.Up);
            Assert.Equal((0, 0, (object)"a0"), changes.Last());
            Move(MoveDirection.Right);
            Assert.Equal((0, 1, (object)"a1"), changes.Last());
            Move(MoveDirection.Down);
            Assert.Equal((1, 1, (object)"b1"), changes.Last());
        }
    }
}
