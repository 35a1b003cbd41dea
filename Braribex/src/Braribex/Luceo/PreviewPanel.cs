/*
 * Fills a details panel from a MediaItem: the title, a description, a duration label, a hover icon
 * chosen by item kind, a partner notice and a thumbnail loaded through TextureLoader. The
 * description is a folder path for local items and the author otherwise. SetMediaItem drives all
 * of it and keeps the pending load id in getTexId, so a later call or OnDestroy can abort that
 * load. OnThumbnailLoaded finishes the thumbnail when the texture arrives. Passing null, as Start
 * does, blanks every field.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.UI;
using Braribex.ViveToolkit.Media;

namespace Braribex.Luceo
{
    /**
     * Shows details of a given MediaItem.
     */
    public class PreviewPanel : MonoBehaviour
    {
        [SerializeField]
        private Image thumbnail = null;

        [SerializeField]
        private Text title = null;

        [SerializeField]
        private Text description = null;

        [SerializeField]
        private TextAdapter duration = null;

        [SerializeField]
        protected Image hoverIcon = null;

        [SerializeField]
        protected Sprite itemHoverIcon = null;

        [SerializeField]
        protected Sprite collectionHoverIcon = null;

        [SerializeField]
        protected GameObject partnerMessage = null;

        private MediaItem item;
        /// <summary>
        /// Id of the thumbnail request that can still be aborted; -1 means no request is recorded.
        /// </summary>
        private int getTexId = -1;

        /// <summary>
        /// Stereo sprite built from the most recently loaded thumbnail; it is replaced on each
        /// load.
        /// </summary>
        public StereoSprite thumbnailSprite;

        public void SetMediaItem(MediaItem item)
        {
            this.item = item;
            // A load still pending for the previous item is aborted, so its late callback cannot
            // overwrite this item's thumbnail.
            AbortThumbnailLoad();
            if (item != null)
            {
                // show title
                if(title != null)
                    title.text = item.title;

                // show description
                if(description != null)
                {
                    // Local items show the directory that holds their content instead of an
                    // author.
                    if (item.provider.Equals(LocalMediaProvider.Id, StringComparison.Ordinal))
                    {
                        description.text = LocalMediaProvider.GetParentDirPath(item.contentUrl);
                    }
                    else
                    {
                        description.text = item.author;
                    }
                }

                // show duration
                if (duration != null)
                {
                    // The label is hidden for collections and for zero or negative durations,
                    // though its text is still formatted.
                    duration.gameObject.SetActive(!item.isCollection && item.duration > 0);
                    duration.text = FormatTime(item.duration);
                }

                // show thumbnail
                if (thumbnail != null)
                {
                    // The thumbnail shows black until the texture arrives, so the previous item's
                    // image does not linger during the load.
                    thumbnail.sprite = null;
                    thumbnail.color = Color.black;

                    MediaItem.Path thumbnailPath = item.GetThumbnailPath(720);
                    // If the item has no thumbnail path, no request is made and the panel stays
                    // black.
                    if (thumbnailPath != null)
                    {
                        getTexId = TextureLoader.Get(thumbnailPath.url, OnThumbnailLoaded);
                    }
                }

                if(hoverIcon != null)
                {
                    hoverIcon.sprite = item.isCollection ? collectionHoverIcon : itemHoverIcon;
                    hoverIcon.color = Color.white;
                }

                // The partner notice appears only for Vimeo items.
                if (partnerMessage != null)
                    partnerMessage.SetActive(item.provider == VimeoMediaProvider.Id);
            }
            else
            {
                if(title != null)
                    title.text = string.Empty;

                if(description != null)
                    description.text = string.Empty;

                if (duration != null)
                {
                    duration.gameObject.SetActive(false);
                    duration.text = string.Empty;
                }

                if(thumbnail != null)
                {
                    thumbnail.sprite = null;
                    thumbnail.color = Color.black;
                }

                if(hoverIcon != null)
                {
                    hoverIcon.sprite = null;
                    hoverIcon.color = Color.clear;
                }

                if(partnerMessage != null)
                    partnerMessage.SetActive(false);
            }
        }

        /// <summary>
        /// Reads the current item at callback time, the item the request was made for.
        /// </summary>
        private void OnThumbnailLoaded(Texture2D texture)
        {
            // on Android, thumbnails of "local" items are downsampled
            bool downsampled = Application.platform == RuntimePlatform.Android
                && item != null && string.Equals(item.provider, LocalMediaProvider.Id, StringComparison.Ordinal);

            // Thumbnails are read as top-bottom stereo images; a null result from Create falls
            // back to black and logs a warning.
            thumbnailSprite = StereoSprite.Create(texture, StereoFormat.TopBottom, downsampled);
            if(thumbnailSprite != null)
            {
                thumbnail.sprite = thumbnailSprite.sprite;
                thumbnail.color = Color.white;
            }
            else
            {
                thumbnail.sprite = null;
                thumbnail.color = Color.black;
                Debug.LogWarning("Thumbnail not available", this);
            }
        }

        /// <summary>
        /// Formats seconds as MM:SS and prefixes unpadded hours when there are any: 65 gives 01:05,
        /// and 3725 gives 1:02:05.
        /// </summary>
        private static string FormatTime(float time)
        {
            System.TimeSpan t = System.TimeSpan.FromSeconds(time);
            string res = t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");
            if(t.Hours > 0)
            {
                res = t.Hours + ":" + res;
            }
            return res;
        }

        /// <summary>
        /// Start runs once before the first frame, so an item set on this panel before Start is
        /// cleared by this call.
        /// </summary>
        void Start()
        {
            // show empty data by default
            SetMediaItem(null);
        }

        private void AbortThumbnailLoad()
        {
            // Only positive ids are aborted, so the -1 value is skipped.
            if(getTexId > 0)
            {
                TextureLoader.Abort(getTexId);
                getTexId = -1;
            }
        }

        void OnDestroy()
        {
            // Stops a pending load from calling back into the destroyed panel.
            AbortThumbnailLoad();
        }
    }
}
