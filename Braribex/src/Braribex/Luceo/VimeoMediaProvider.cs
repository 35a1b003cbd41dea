/*
 * Fetches Vimeo channel, category and video metadata from the Vimeo REST API inside a coroutine
 * and turns the JSON replies into MediaItem objects. DoQuery picks a branch from the query path,
 * sends a GET with a bearer Authorization header, and then calls either sendResult or sendError.
 * An unrecognized path gets an error without any request being sent. Video JSON is read into the
 * nested serializable StreamInfo classes, and DataToMediaItem converts each entry: it orders the
 * stream and thumbnail links and maps the spatial fields to stereo and projection formats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Braribex.Luceo
{
    public class VimeoMediaProvider : MediaProvider
    {
        public const string Id = "vimeo";

        private const string BaseUrl = "https://api.vimeo.com";
        /// <summary>
        /// Limits the channel reply to uri and name, which are the only fields ChannelInfo reads.
        /// </summary>
        private const string ChannelFields = "?fields=uri,name";
        private const string VideoFields = "?fields=uri,name,content_rating,pictures.sizes,play.progressive.height,play.progressive.width,play.progressive.link,user.name,description,duration,spatial";
        /// <summary>
        /// Starts with '&amp;' rather than '?' because it is only appended after VideoFields, which
        /// already opens the query string.
        /// </summary>
        private const string ContentRatingFilter = "&filter=content_rating&filter_content_rating=safe";
        private const string AuthorizationToken = "YOUR_VIMEO_ACCESS_TOKEN";

        /// <summary>
        /// The {0} placeholder is filled with a thumbnail link by String.Format in DataToMediaItem.
        /// </summary>
        private const string StaffPicksBadgeUrl = "https://i.cloud.vimeo.com/filter/graph?src={0}&src=https://f.vimeocdn.com/p/images/badges/1.png&src=1_2,overlay(align=topleft:x=20:y=20)";

        public VimeoMediaProvider()
        {
        }

        public override string id
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// Serialized so it can be set on the component; only the video-list branch of DoQuery
        /// reads it.
        /// </summary>
        [SerializeField]
        private bool filterMatureContent;

        /// <summary>
        /// Routes by path prefix. "/channels/..." or "/categories/..." ending in "/videos" returns
        /// a list of videos, any other channel or category path returns one channel item,
        /// "/videos/..." returns one video, and anything else is rejected.
        /// </summary>
        protected override IEnumerator DoQuery(string query, Action<MediaItem[]> sendResult, Action<string> sendError)
        {
            // Channels
            if (query.StartsWith("/channels/") || query.StartsWith("/categories/"))
            {
                // Example: /channels/staffpicks/videos
                if (query.EndsWith("/videos"))
                {
                    string queryUrl = BaseUrl + query + VideoFields;
                    if (filterMatureContent)
                    {
                        queryUrl += ContentRatingFilter;
                    }

                    using var www = UnityWebRequest.Get(queryUrl);
                    www.SetRequestHeader("Authorization", "bearer " + AuthorizationToken);

                    yield return www.SendWebRequest();

                    // A request counts as successful only when it has finished and reports no
                    // error text; otherwise the error text goes to both the log and sendError.
                    if (www.isDone && string.IsNullOrEmpty(www.error))
                    {
                        StreamInfo info = JsonUtility.FromJson<StreamInfo>(www.downloadHandler.text);
                        // Only these two exact paths, compared ignoring case, get the badge drawn
                        // onto their thumbnails.
                        bool addBadge = query.Equals("/channels/staffpicks/videos", StringComparison.OrdinalIgnoreCase) || query.Equals("/channels/927/videos", StringComparison.OrdinalIgnoreCase);

                        List<MediaItem> mediaItems = new List<MediaItem>();
                        foreach (var data in info.data)
                        {
                            mediaItems.Add(DataToMediaItem(data, addBadge));
                        }
                        sendResult(mediaItems.ToArray());
                    }
                    else
                    {
                        Debug.LogError(www.error);
                        sendError(www.error);
                    }
                }
                else
                {
                    MediaItem[] items = new MediaItem[1];
                    using var www = UnityWebRequest.Get(BaseUrl + query + ChannelFields);
                    www.SetRequestHeader("Authorization", "bearer " + AuthorizationToken);

                    yield return www.SendWebRequest();

                    if (www.isDone && string.IsNullOrEmpty(www.error))
                    {
                        var channelInfo = JsonUtility.FromJson<ChannelInfo>(www.downloadHandler.text);
                        // The channel item is built with true where video items pass false, and
                        // its last argument is the channel uri plus "/videos", so a channel uri
                        // starting with "/channels/" or "/categories/" can be passed back to
                        // DoQuery to list that channel's videos.
                        items[0] = new MediaItem(id, channelInfo.uri, true, channelInfo.name, channelInfo.uri + "/videos");
                        sendResult(items);
                    }
                    else
                    {
                        Debug.LogError(www.error + ": " + BaseUrl + query);
                        sendError(www.error);
                    }
                }
            }
            else if (query.StartsWith("/videos/"))
            {
                using var www = UnityWebRequest.Get(BaseUrl + query + VideoFields);
                www.SetRequestHeader("Authorization", "bearer " + AuthorizationToken);

                yield return www.SendWebRequest();

                if (www.isDone && string.IsNullOrEmpty(www.error))
                {
                    // A single-video reply is one video object rather than a paged list, so it is
                    // parsed straight into StreamInfo.Data and wrapped in a one-element array,
                    // never badged.
                    var videoInfo = JsonUtility.FromJson<StreamInfo.Data>(www.downloadHandler.text);
                    List<MediaItem> mediaItems = new List<MediaItem>();
                    mediaItems.Add(DataToMediaItem(videoInfo, false));
                    sendResult(mediaItems.ToArray());
                }
                else
                {
                    Debug.LogError(www.error);
                    sendError(www.error);
                }
            }
            else
            {
                // No request is sent for paths outside the recognized prefixes.
                sendError("Unrecognized query: " + query);
            }
        }

        /// <summary>
        /// Builds one MediaItem from a parsed video entry. Stream paths come from play.progressive
        /// and thumbnail paths from pictures.sizes; duration, author and the spatial formats are
        /// then set on the item.
        /// </summary>
        private static MediaItem DataToMediaItem(StreamInfo.Data data, bool addStaffPicksBadge = false)
        {
            var normalPaths = new List<MediaItem.Path>();
            var thumbnailPaths = new List<MediaItem.Path>();

            // Sorts by descending height so the first path is the largest; heights 360, 1080, 720
            // come out as 1080, 720, 360.
            var orderedLinks = data.play.progressive.OrderByDescending(i => i.height);
            foreach (var link in orderedLinks)
            {
                normalPaths.Add(link.ToMediaItemPath());
            }

            // When pictures or its sizes list is absent, the item gets an empty thumbnail list.
            if (data.pictures != null && data.pictures.sizes != null)
            {
                // Thumbnails go the opposite way, smallest height first.
                var orderedThumbnails = data.pictures.sizes.OrderBy(i => i.height);
                foreach (var link in orderedThumbnails)
                {
                    if (addStaffPicksBadge)
                    {
                        // Rewrites the link on the parsed Link object itself, wrapping the
                        // original thumbnail URL inside the badge URL.
                        link.link = String.Format(StaffPicksBadgeUrl, link.link);
                    }

                    thumbnailPaths.Add(link.ToMediaItemPath());
                }
            }

            var item = new MediaItem(Id,
                data.uri,
                false,
                data.name,
                normalPaths,
                thumbnailPaths);

            item.duration = data.duration;
            item.author = data.user.name;
            // Comparison ignores case; any value other than "top-bottom" or "left-right",
            // including null, falls back to Mono.
            if (string.Equals(data.spatial.stereo_format, "top-bottom", StringComparison.OrdinalIgnoreCase))
            {
                item.stereoFormat = Braribex.ViveToolkit.StereoFormat.TopBottom;
            }
            else if (string.Equals(data.spatial.stereo_format, "left-right", StringComparison.OrdinalIgnoreCase))
            {
                item.stereoFormat = Braribex.ViveToolkit.StereoFormat.LeftRight;
            }
            else
            {
                item.stereoFormat = Braribex.ViveToolkit.StereoFormat.Mono;
            }

            // Only "equirectangular", ignoring case, maps to Sphere360; every other value,
            // including null, is treated as Planar.
            if (string.Equals(data.spatial.projection, "equirectangular", StringComparison.OrdinalIgnoreCase))
            {
                item.projectionFormat = Braribex.ViveToolkit.ProjectionFormat.Sphere360;
            }
            else
            {
                item.projectionFormat = Braribex.ViveToolkit.ProjectionFormat.Planar;
            }
            return item;
        }

        [Serializable]
        private class ChannelInfo
        {
            public string uri;
            public string name;
        }

        /// <summary>
        /// Field names mirror the JSON keys because JsonUtility matches by name; total, page and
        /// per_page are parsed but not read in this file.
        /// </summary>
        [Serializable]
        private class StreamInfo
        {
            public int total;
            public int page;
            public int per_page;

            public List<Data> data;
            [Serializable]
            public class Data
            {
                public string uri;
                public string name;
                public string description;
                public string[] content_rating;
                public int duration;
                public Pictures pictures;
                public User user;
                public Play play;
                public Spatial spatial;

                [Serializable]
                public class Link
                {
                    public int width;
                    public int height;
                    public string link;

                    /// <summary>
                    /// Carries the URL and pixel size into the path type MediaItem stores.
                    /// </summary>
                    public MediaItem.Path ToMediaItemPath()
                    {
                        return new MediaItem.Path(link, width, height);
                    }
                }

                [Serializable]
                public class Pictures
                {
                    public List<Link> sizes;
                }

                [Serializable]
                public class User
                {
                    public string name;
                }

                [Serializable]
                public class Play
                {
                    public List<Link> progressive;
                }

                [Serializable]
                public class Spatial
                {
                    public string projection;
                    public string stereo_format;
                }
            }
        }
    }
}
