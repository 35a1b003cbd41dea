using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Braribex.ViveToolkit.UI;

namespace Braribex.Luceo
{
    /// <summary>
    /// Fills the ViveMenu with a collection's children: a grid of items, or one row per child
    /// collection whose own children are queried when the row is selected. Submitting a
    /// collection opens it, and submitting a video plays it.
    /// </summary>
    public class MediaBrowser : MonoBehaviour
    {
        [SerializeField]
        private ViveVideo app;

        [SerializeField]
        private ViveMenu menu;

        [SerializeField]
        private PreviewPanel previewPanel;

        [SerializeField]
        private ShortcutList shortcutList;

        [SerializeField]
        private UnityEvent _onMenuChanged = new UnityEvent();

        private ViveMenu.Mode currentMode;
        private readonly List<KeyValuePair<MediaItem, ViveMenu.Mode>> history = new List<KeyValuePair<MediaItem, ViveMenu.Mode>>();
        /// <summary>
        /// Children of the collections shown now, by collection: the menu's list and the rows'.
        /// </summary>
        private readonly Dictionary<MediaItem, MediaItem[]> children = new Dictionary<MediaItem, MediaItem[]>();

        public UnityEvent onMenuChanged { get { return _onMenuChanged; } }

        public MediaItem currentCollection { get; private set; }

        /// <summary>
        /// Opening a provider's root starts a new history; any other collection can go back to
        /// the one shown before it.
        /// </summary>
        public void ShowCollection(MediaItem collection, ViveMenu.Mode mode)
        {
            if (collection.id == MediaProvider.RootUrl)
                history.Clear();
            else if (currentCollection != null)
                history.Add(new KeyValuePair<MediaItem, ViveMenu.Mode>(currentCollection, currentMode));
            Show(collection, mode);
        }

        /// <summary>
        /// The first video after the given item (matched by uri) in a list shown now, or null.
        /// </summary>
        public MediaItem GetNextPlayableItem(MediaItem item)
        {
            foreach (MediaItem[] list in children.Values)
            {
                int index = Array.FindIndex(list, i => i != null && i.uri == item.uri);
                if (index >= 0)
                {
                    int next = Array.FindIndex(list, index + 1, i => i != null && !i.isCollection);
                    return next >= 0 ? list[next] : null;
                }
            }
            return null;
        }

        private void Show(MediaItem collection, ViveMenu.Mode mode)
        {
            currentCollection = collection;
            currentMode = mode;
            children.Clear();
            menu.SetBackAction(history.Count > 0 ? (Action)Back : null);
            if (shortcutList != null && collection.provider == LocalMediaProvider.Id && collection.id != MediaProvider.RootUrl)
                shortcutList.AddRecent(collection);

            menu.isLoading = true;
            GetChildren(collection, items =>
            {
                // A later ShowCollection wins over a query still running.
                if (collection != currentCollection)
                    return;
                menu.isLoading = false;
                if (mode == ViveMenu.Mode.Items)
                    menu.SetItems(items, collection.title);
                else
                    menu.SetCollections(items);
                onMenuChanged.Invoke();
            });
        }

        private void Back()
        {
            KeyValuePair<MediaItem, ViveMenu.Mode> previous = history[history.Count - 1];
            history.RemoveAt(history.Count - 1);
            Show(previous.Key, previous.Value);
        }

        /// <summary>
        /// Queries provider:contentUrl of the collection once while it is shown; an error gives
        /// no children.
        /// </summary>
        private void GetChildren(MediaItem collection, Action<MediaItem[]> sendResult)
        {
            MediaItem[] items;
            if (children.TryGetValue(collection, out items))
            {
                sendResult(items);
                return;
            }
            MediaProvider.Query(collection.provider + ":" + collection.contentUrl, result =>
            {
                children[collection] = result ?? new MediaItem[0];
                sendResult(children[collection]);
            }, error =>
            {
                Debug.LogWarning("Unable to list " + collection.uri + ": " + error, this);
                sendResult(new MediaItem[0]);
            });
        }

        private void OnSelectionChanged(int collectionIndex, int itemIndex, object item)
        {
            if (previewPanel != null)
                previewPanel.SetMediaItem(item as MediaItem);

            // A row gets its items when it is selected; rows are made and dropped as the
            // selection moves, so a row made again gets them again from the shown lists.
            ViveMenuCollection row = menu.selectedCollection;
            if (menu.mode == ViveMenu.Mode.Collections && row != null && row.itemCount == 0)
            {
                MediaItem collection = menu.GetCollectionData<MediaItem>(collectionIndex);
                if (collection != null)
                {
                    GetChildren(collection, items =>
                    {
                        if (row != null && row.itemCount == 0)
                            row.SetItems(items);
                    });
                }
            }
        }

        private void OnSubmit(int collectionIndex, int itemIndex, object item)
        {
            MediaItem mediaItem = item as MediaItem;
            if (mediaItem == null)
                return;
            if (mediaItem.isCollection)
                ShowCollection(mediaItem, ViveMenu.Mode.Items);
            else
                app.PlayMediaItem(mediaItem);
        }

        private void Awake()
        {
            menu.selectionChanged += OnSelectionChanged;
            menu.onSubmit += OnSubmit;
        }
    }
}
