/*
 * Keeps two lists of shortcut entries, favorites and recent collections, both as child objects
 * under their container transforms and as URI arrays in PlayerPrefs. Awake clears the containers
 * and builds the two ItemList records; Start reloads the saved URIs, keeping only local ones the
 * media provider resolves to exactly one item. Each add or remove rewrites the whole stored array
 * for that list. A favorite toggle mirrors whether the browser's current collection is a favorite
 * and edits that list when the user flips it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.UI;

namespace Braribex.Luceo
{
    public class ShortcutList : MonoBehaviour
    {
        public MediaBrowser browser;

        public Transform favoriteList;

        public Transform recentList;

        public ShortcutItem itemPrototype;

        public Toggle favoriteToggle;

        public CanvasStateController view;

        private ItemList favoriteDirs;

        private ItemList recentDirs;

        private const string PlayerPrefsKey_FavoriteDirList = "FavoriteDirList";

        private const string PlayerPrefsKey_RecentDirList = "RecentDirList";

        /// <summary>
        /// Pairs the entries of one list with the container that parents their objects and the
        /// PlayerPrefs key the list is saved under; the order of items is the saved order.
        /// </summary>
        private class ItemList
        {
            public ItemList(Transform transform, string key)
            {
                this.transform = transform;
                this.key = key;
                items = new List<ShortcutItem>();
            }

            public List<ShortcutItem> items { get; private set; }

            public readonly string key;

            public readonly Transform transform;
        }

        public void Show(bool value)
        {
            if (view != null)
            {
                view.Show(value);
            }
        }

        /// <summary>
        /// Appends and saves only when no entry has this uri, so repeated calls leave a single
        /// entry.
        /// </summary>
        public void AddFavorite(MediaItem item)
        {
            var existed = GetItem(favoriteDirs, item.uri);
            if (existed == null)
            {
                AddItem(favoriteDirs, item, -1);
                SaveList(favoriteDirs);
            }
        }

        /// <summary>
        /// Moves an item to the front: any entry with the same uri is removed first. Example:
        /// recents B, A and adding A gives A, B. No limit is placed on the list length.
        /// </summary>
        public void AddRecent(MediaItem item)
        {
            RemoveItem(recentDirs, item.uri);
            AddItem(recentDirs, item, 0);
            SaveList(recentDirs);
        }

        /// <summary>
        /// Builds an entry from the prototype; a click opens the collection in the browser, and the
        /// remove button drops every entry with this uri from the same list and saves it. A
        /// non-negative insertPos is used both as list index and as sibling index, keeping the two
        /// orders aligned while the container holds only this list's entries; -1 appends.
        /// </summary>
        private ShortcutItem AddItem(ItemList itemList, MediaItem mediaItem, int insertPos = -1)
        {
            var item = Instantiate(itemPrototype);
            item.name = "Shortcut Item";
            item.text = mediaItem.title;
            item.uri = mediaItem.uri;
            item.onClick.AddListener(() =>
            {
                browser.ShowCollection(mediaItem, ViveMenu.Mode.Items);
            });
            item.onRemove.AddListener(() =>
            {
                RemoveItem(itemList, item.uri);
                SaveList(itemList);
            });
            // Passing false keeps the prototype's local position, rotation and scale under the new
            // parent.
            item.transform.SetParent(itemList.transform, false);
            if (insertPos >= 0)
            {
                itemList.items.Insert(insertPos, item);
                item.transform.SetSiblingIndex(insertPos);
            }
            else
            {
                itemList.items.Add(item);
            }
            return item;
        }

        /// <summary>
        /// Linear scan returning the first entry whose uri is exactly equal, or null when none
        /// matches.
        /// </summary>
        private ShortcutItem GetItem(ItemList itemList, string uri)
        {
            foreach (var i in itemList.items)
            {
                if (i.uri == uri)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Destroys and removes every matching entry, then refreshes the favorite toggle. If that
        /// refresh turns the toggle off, its handler calls RemoveItem again, which finds nothing
        /// and sets the same toggle value, so no further event is raised.
        /// </summary>
        private void RemoveItem(ItemList itemList, string uri)
        {
            itemList.items.RemoveAll((i) =>
            {
                if (i.uri == uri)
                {
                    // Uses Unity's null check, which also reports destroyed objects as null.
                    if (i.gameObject != null)
                    {
                        Destroy(i.gameObject);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            });
            UpdateFavoriteToggle();
        }

        /// <summary>
        /// Disables the toggle when the browser has no current collection and turns it on only when
        /// that collection's uri is among the favorites.
        /// </summary>
        private void UpdateFavoriteToggle()
        {
            if (favoriteToggle != null)
            {
                var current = browser.currentCollection;
                favoriteToggle.interactable = current != null;
                favoriteToggle.isOn = current != null && (GetItem(favoriteDirs, current.uri) != null);
            }
        }

        /// <summary>
        /// Turning on goes through AddFavorite, which ignores duplicates; turning off removes and
        /// saves. With no current collection the change is ignored.
        /// </summary>
        private void OnFavoriteToggleValueChanged(bool value)
        {
            var current = browser.currentCollection;
            if (current != null)
            {
                if (value)
                {
                    AddFavorite(current);
                }
                else
                {
                    RemoveItem(favoriteDirs, current.uri);
                    SaveList(favoriteDirs);
                }
            }
        }

        /// <summary>
        /// On makes the toggle visible and usable, Tween shows it but blocks input, Off hides it.
        /// </summary>
        private void OnViewStateChanged(CanvasStateController.State state)
        {
            if (favoriteToggle != null)
            {
                switch (state)
                {
                    case CanvasStateController.State.On:
                        favoriteToggle.gameObject.SetActive(true);
                        favoriteToggle.interactable = true;
                        break;
                    case CanvasStateController.State.Tween:
                        favoriteToggle.gameObject.SetActive(true);
                        favoriteToggle.interactable = false;
                        break;
                    case CanvasStateController.State.Off:
                        favoriteToggle.gameObject.SetActive(false);
                        favoriteToggle.interactable = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Only URIs whose provider is exactly "local" are queried again; others are not loaded, so
        /// the next SaveList of that list drops them. A query result is added only when it holds
        /// exactly one non-null item, appended in the order the callbacks run.
        /// </summary>
        private void LoadList(ItemList itemList)
        {
            var uriArray = PlayerPrefsEx.GetStringArray(itemList.key);
            if (uriArray != null)
            {
                foreach (var uri in uriArray)
                {
                    if (MediaItem.GetProviderFromUri(uri).Equals("local", StringComparison.Ordinal))
                    {
                        MediaProvider.Query(uri, (result) =>
                        {
                            if (result.Length == 1 && result[0] != null)
                            {
                                AddItem(itemList, result[0]);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole list in its current order, replacing the stored array.
        /// </summary>
        private void SaveList(ItemList itemList)
        {
            var uriList = new List<string>();
            foreach (var item in itemList.items)
            {
                uriList.Add(item.uri);
            }
            PlayerPrefsEx.SetStringArray(itemList.key, uriList);
        }

        /// <summary>
        /// Destroys every entry and empties both lists without calling SaveList, then refreshes the
        /// toggle.
        /// </summary>
        private void OnPlayerPrefsCleared()
        {
            foreach (var favorite in favoriteDirs.items)
            {
                if (favorite.gameObject != null)
                {
                    Destroy(favorite.gameObject);
                }
            }
            favoriteDirs.items.Clear();
            foreach (var recent in recentDirs.items)
            {
                if (recent.gameObject != null)
                {
                    Destroy(recent.gameObject);
                }
            }
            recentDirs.items.Clear();
            UpdateFavoriteToggle();
        }

        /// <summary>
        /// Subscribes to menu changes, empties the containers and builds both ItemList records; the
        /// records exist only from the end of this method, so UpdateFavoriteToggle and the list
        /// methods rely on Awake having run.
        /// </summary>
        private void Awake()
        {
            if (browser != null)
            {
                browser.onMenuChanged.AddListener(UpdateFavoriteToggle);
            }

            if (favoriteList != null)
            {
                foreach (Transform i in favoriteList)
                {
                    Destroy(i.gameObject);
                }
            }

            if (recentList != null)
            {
                foreach (Transform i in recentList)
                {
                    Destroy(i.gameObject);
                }
            }

            if (favoriteToggle != null)
            {
                favoriteToggle.onValueChanged.AddListener(OnFavoriteToggleValueChanged);
            }

            // Applies the current view state at once, then follows changes; Start repeats both
            // steps, so the handler is registered twice and runs twice per change, which gives the
            // same result since it only sets toggle state.
            var canvasStateController = GetComponent<CanvasStateController>();
            if (canvasStateController != null)
            {
                OnViewStateChanged(canvasStateController.state);
                canvasStateController.onStateChanged.AddListener(OnViewStateChanged);
            }

            favoriteDirs = new ItemList(favoriteList, PlayerPrefsKey_FavoriteDirList);
            recentDirs = new ItemList(recentList, PlayerPrefsKey_RecentDirList);
        }

        /// <summary>
        /// Loads both saved lists, then subscribes to the clear event; OnDestroy removes that
        /// subscription.
        /// </summary>
        private void Start()
        {
            var canvasStateController = GetComponent<CanvasStateController>();
            if (canvasStateController != null)
            {
                OnViewStateChanged(canvasStateController.state);
                canvasStateController.onStateChanged.AddListener(OnViewStateChanged);
            }

            LoadList(favoriteDirs);
            LoadList(recentDirs);
            ViveVideo.onPlayerPrefsCleared += OnPlayerPrefsCleared;
        }

        private void OnDestroy()
        {
            ViveVideo.onPlayerPrefsCleared -= OnPlayerPrefsCleared;
        }
    }
}
