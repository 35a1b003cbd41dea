using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Braribex.Luceo
{
    /// <summary>
    /// Base of the media sources. Each provider registers under its id and answers queries of the
    /// form "id:query"; an item's uri is such a query and gives the item back.
    /// </summary>
    public abstract class MediaProvider : MonoBehaviour
    {
        #region Public Constants

        /// <summary>The query of a provider's root collection.</summary>
        public const string RootUrl = "/";

        #endregion Public Constants

        #region Private Static Variables

        private static Dictionary<string, MediaProvider> providers = new Dictionary<string, MediaProvider>();

        #endregion Private Static Variables

        #region Public Properties

        public abstract string id { get; }

        public virtual string rootName
        {
            get { return id; }
        }

        #endregion Public Properties

        #region Public Static Methods

        /// <summary>
        /// The root collection of a provider; its title is the provider's rootName, or the id
        /// when no such provider is loaded.
        /// </summary>
        public static MediaItem GetRoot(string id)
        {
            MediaProvider provider;
            string title = providers.TryGetValue(id, out provider) && provider != null ? provider.rootName : id;
            return new MediaItem(id, RootUrl, true, title, RootUrl);
        }

        /// <summary>
        /// Runs the named provider's DoQuery as a coroutine on that provider. An unknown provider
        /// is reported through sendError at once.
        /// </summary>
        public static void Query(string uri, Action<MediaItem[]> sendResult, Action<string> sendError = null)
        {
            string id = MediaItem.GetProviderFromUri(uri);
            string query = uri.Length > id.Length ? uri.Substring(id.Length + 1) : string.Empty;
            MediaProvider provider;
            if (providers.TryGetValue(id, out provider) && provider != null)
            {
                provider.StartCoroutine(provider.DoQuery(query, sendResult, sendError ?? (error => { })));
            }
            else if (sendError != null)
            {
                sendError("Unknown provider: " + id);
            }
        }

        #endregion Public Static Methods

        #region Protected Methods

        protected abstract IEnumerator DoQuery(string query, Action<MediaItem[]> sendResult, Action<string> sendError);

        /// <summary>
        /// Applies the stored view settings of a local file (privateData) to the item.
        /// </summary>
        protected void AssignProjectorType(MediaItem item)
        {
            var info = item.privateData as LocalMediaInfo;
            if (info != null)
            {
                item.projectionFormat = info.projectionFormat;
                item.stereoFormat = info.stereoFormat;
            }
        }

        #endregion Protected Methods

        #region Unity Messages

        protected virtual void Awake()
        {
            providers[id] = this;
        }

        #endregion Unity Messages
    }
}
