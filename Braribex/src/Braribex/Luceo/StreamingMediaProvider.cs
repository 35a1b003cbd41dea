/*
 * Builds a root listing from the configured channel URIs. The first root query asks each channel
 * in turn, waiting for its callback before starting the next. It then caches the gathered items
 * and returns the cache on later root queries. Any other query gets null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Braribex.ViveToolkit;
using UnityEngine;

namespace Braribex.Luceo
{
    public class StreamingMediaProvider : MediaProvider
    {
        public const string Id = "streaming";

        [SerializeField]
        private string[] channels;

        private MediaItem[] rootItems;

        /// <summary>
        /// Set by either callback; the loop in DoQuery polls it each frame.
        /// </summary>
        private bool isDone;

        /// <summary>
        /// Exists only while the root list is being built.
        /// </summary>
        private List<MediaItem> tempRoot;

        public override string id => Id;

        public static MediaItem Root => GetRoot(Id);

        protected override IEnumerator DoQuery(string query, Action<MediaItem[]> sendResult, Action<string> sendError)
        {
            if (query == RootUrl)
            {
                // Built once; channels that failed are not retried later.
                if (rootItems == null)
                {
                    this.tempRoot = new List<MediaItem>();
                    foreach (string uri in channels)
                    {
                        isDone = false;
                        MediaProvider.Query(uri, OnResultReceived, OnResultError);
                        while (!isDone)
                        {
                            yield return null;
                        }
                    }
                    rootItems = this.tempRoot.ToArray();
                    this.tempRoot = null;
                }
                sendResult(rootItems);
            }
            else
            {
                sendResult(null);
            }
        }

        private void OnResultReceived(MediaItem[] items)
        {
            // Keeps a channel only when its query returns exactly one item; empty results, several
            // items or an error all skip it.
            if (items != null && items.Length == 1)
            {
                tempRoot.Add(items[0]);
            }
            isDone = true;
        }

        private void OnResultError(string message)
        {
            isDone = true;
        }
    }
}
