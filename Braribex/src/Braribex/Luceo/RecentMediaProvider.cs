/*
 * Keeps a newest-first list of recently used media items and stores their URIs in PlayerPrefs. On
 * Start, each saved URI is queried again through MediaProvider.Query. The results go into slots
 * that follow the saved order, and once every query has succeeded or failed, the found items fill
 * the list and the provider is marked initialized. Add, Remove and DoQuery are coroutines that
 * wait for that flag, so calls made during loading take effect afterwards. Clearing PlayerPrefs
 * empties the in-memory list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Braribex.ViveToolkit;
using UnityEngine;

namespace Braribex.Luceo
{
    public class RecentMediaProvider : MediaProvider
    {
        public const string Id = "recent";

        public const string TitleTextId = "recent_root_name";

        private const string PlayerPrefsKey_RecentVideos = "RecentVideos";

        [SerializeField]
        private int maxItemCount = 10;

        /// <summary>
        /// Set once loading ends, or at once when nothing was saved; every coroutine here polls it
        /// each frame.
        /// </summary>
        private bool initialized = false;

        private List<MediaItem> items = new List<MediaItem>();

        /// <summary>
        /// One slot per saved URI, indexed by saved position, so answers arriving out of order
        /// still rebuild the saved order; slots left null had no result.
        /// </summary>
        private MediaItem[] queryResult;

        /// <summary>
        /// When the count of returned queries reaches this count, loading is finished.
        /// </summary>
        private int queriesExpected;

        private int queriesReturned;

        public static string RootName
        {
            get
            {
                return Locale.GetText(TitleTextId, "Recent");
            }
        }

        public override string id
        {
            get
            {
                return Id;
            }
        }

        public override string rootName
        {
            get
            {
                return RootName;
            }
        }

        public static MediaItem Root
        {
            get
            {
                return GetRoot(Id);
            }
        }

        public void Add(MediaItem item)
        {
            StartCoroutine(DelayAdd(item));
        }

        public void Remove(MediaItem item)
        {
            StartCoroutine(DelayRemove(item));
        }

        private IEnumerator DelayAdd(MediaItem item)
        {
            while (!initialized)
            {
                yield return null;
            }
            // Items without a title are not recorded.
            if (!string.IsNullOrEmpty(item.title))
            {
                // StartCoroutine runs DelayRemove at once up to its first yield, and initialized
                // is already true, so any entry with the same URI is removed before the insert and
                // no duplicates build up.
                Remove(item);
                items.Insert(0, item);
                while (items.Count > maxItemCount)
                {
                    items.RemoveAt(items.Count - 1);
                }
                Save();
            }
        }

        private IEnumerator DelayRemove(MediaItem item)
        {
            while (!initialized)
            {
                yield return null;
            }
            if (item != null)
            {
                // Matches by URI, not by reference, so a freshly queried copy of the same media
                // still counts as the same item.
                items.RemoveAll((MediaItem i) => i.uri == item.uri);
            }
            // Saves even when item is null.
            Save();
        }

        protected override IEnumerator DoQuery(string query, Action<MediaItem[]> sendResult, Action<string> sendError)
        {
            while (!initialized)
            {
                yield return null;
            }
            // The query string is ignored; every call returns the whole list as a new array, with
            // projector types assigned first.
            foreach (MediaItem current in items)
            {
                if (current != null)
                {
                    AssignProjectorType(current);
                }
            }
            sendResult(items.ToArray());
        }

        private void Init()
        {
            items.Clear();
            Debug.Log("Loading recent items...", this);
            string[] savedUris = PlayerPrefsEx.GetStringArray(PlayerPrefsKey_RecentVideos);
            // Unsubscribed in OnDestroy.
            ViveVideo.onPlayerPrefsCleared += OnPlayerPrefsCleared;
            if (savedUris != null && savedUris.Length > 0)
            {
                queriesExpected = savedUris.Length;
                queriesReturned = 0;
                queryResult = new MediaItem[savedUris.Length];
                int nextIndex = 0;
                foreach (string uri in savedUris)
                {
                    Debug.Log("Loading recent item: " + uri, this);
                    // Copied per iteration so each callback writes into its own slot.
                    int index = nextIndex++;
                    MediaProvider.Query(uri, delegate (MediaItem[] results)
                    {
                        OnQuerySuccess(index, results);
                    }, OnQueryError);
                }
            }
            else
            {
                Debug.Log("No recent items available", this);
                // No queries are made here, so no callback would ever set the flag.
                initialized = true;
            }
        }

        private void OnPlayerPrefsCleared()
        {
            items.Clear();
        }

        private void OnQuerySuccess(int index, MediaItem[] results)
        {
            if (results != null && results.Length > 0)
            {
                // Only the first result of each query is kept.
                queryResult[index] = results[0];
            }
            OnQueryReturned();
        }

        private void OnQueryError(string errorMsg)
        {
            OnQueryReturned();
        }

        private void OnQueryReturned()
        {
            // Pre-increment: with 3 saved URIs, the third return makes 3 == 3 and completes
            // loading.
            if (queriesExpected == ++queriesReturned)
            {
                foreach (MediaItem mediaItem in queryResult)
                {
                    if (mediaItem != null)
                    {
                        items.Add(mediaItem);
                    }
                }
                queryResult = null;
                initialized = true;
            }
        }

        private void Save()
        {
            List<string> list = new List<string>();
            foreach (MediaItem item in items)
            {
                // Writes URIs in list order, newest first, which is the order Init restores.
                list.Add(item.uri);
            }
            PlayerPrefsEx.SetStringArray(PlayerPrefsKey_RecentVideos, list);
        }

        private void Start()
        {
            Init();
        }

        private void OnApplicationQuit()
        {
            Save();
        }

        private void OnDestroy()
        {
            ViveVideo.onPlayerPrefsCleared -= OnPlayerPrefsCleared;
        }
    }
}
