/*
 * Answers media queries against the YouTube Data API and turns the JSON responses into MediaItem
 * objects, delivered through the sendResult or sendError callbacks. DoQuery dispatches on the
 * query path. "/playlist/<id>" and "/trending" each return one folder item that points at the same
 * path plus "/videos". Those "/videos" paths fetch a list of video IDs and then a batch of video
 * details. "/video/<id>" fetches one video's details and then reads the watch page to find stream
 * URLs. GetVideoInfo maps an API entry to a MediaItem, and the nested serializable classes mirror
 * only the response fields that are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;

using YoutubeExtractor;

namespace Braribex.Luceo
{
    public class YoutubeMediaProvider : MediaProvider
    {
        #region Const Fields

        public const string Id = "youtube";

        private const string BaseUrl = "https://www.googleapis.com/youtube/v3/";
        private const string TrendingQueryParams = "videos?part=snippet,contentDetails&chart=mostPopular";
        private const string PlaylistQueryParams = "playlists?part=snippet&type=playlist";
        private const string PlaylistItemsQueryParams = "playlistItems?part=snippet";
        private const string VideoQueryParams = "videos?part=snippet,contentDetails&id=";
        private const string AuthorizationToken = "YOUR_YOUTUBE_API_KEY";

        #endregion

        #region Serialized Fields

        /// <summary>
        /// Sent as the maxResults parameter for both playlist and trending video listings.
        /// </summary>
        [SerializeField]
        private int MaxResults = 25;
        [SerializeField]
        private string TrendingTitle = "Trending On YouTube";

        #endregion

        public override string id
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// Results and errors are reported only through the two callbacks, after one or more web
        /// requests that the coroutine waits on in sequence.
        /// </summary>
        protected override IEnumerator DoQuery(string query, Action<MediaItem[]> sendResult, Action<string> sendError)
        {

            // These paths are handled in two stages. A bare path yields one folder item, and the
            // same path ending in /videos lists that folder's videos.
            if (query.StartsWith("/playlist/") || query.StartsWith("/trending"))
            {
                if (query.EndsWith("/videos"))
                {
                    string finalQuery = BaseUrl;
                    if (query.StartsWith("/playlist/"))
                    {
                        finalQuery += PlaylistItemsQueryParams;
                        // Splitting on '/' puts the ID at index 2. For "/playlist/PL1/videos" the
                        // parts are "", "playlist", "PL1" and "videos", so "PL1" is used.
                        finalQuery += "&playlistId=" + query.Split('/')[2];
                        finalQuery += "&maxResults=" + MaxResults;
                    }
                    else if (query.StartsWith("/trending"))
                    {
                        finalQuery += TrendingQueryParams;
                        finalQuery += "&maxResults=" + MaxResults;
                    }
                    else
                    {
                        //this case should have been covered in the outer
                        //enclosing if statement.
                        sendError("Unrecognized query: " + query);
                        yield break;
                    }
                    
                    //the authorization token is required for most queries
                    finalQuery += "&key=" + AuthorizationToken;

                    //get the videos in the playlist
                    using UnityWebRequest playlistItemsRequest = UnityWebRequest.Get(finalQuery);
                    
                    // The coroutine suspends here until the request completes. The using
                    // declaration disposes the request when the enclosing block exits.
                    yield return playlistItemsRequest.SendWebRequest();

                    List<string> videoIds = new List<string>();

                    // If this request fails, its error is sent and the details request does not
                    // run.
                    if (playlistItemsRequest.isDone && string.IsNullOrEmpty(playlistItemsRequest.error))
                    {
                        VideoInfo vidInfo = JsonUtility.FromJson<VideoInfo>(playlistItemsRequest.downloadHandler.text);
                        foreach (VideoInfo.Item item in vidInfo.items)
                        {
                            if (query.StartsWith("/playlist/"))
                            {
                                // A playlist item carries its video ID in snippet.resourceId,
                                // whereas a trending entry is itself a video and uses item.id.
                                videoIds.Add(item.snippet.resourceId.videoId);
                            }
                            else if (query.StartsWith("/trending"))
                            {
                                videoIds.Add(item.id);
                            }
                        }
                        
                        
                    }
                    else
                    {
                        Debug.LogError(playlistItemsRequest.error + ": " + finalQuery);
                        sendError(playlistItemsRequest.error);
                        yield break;
                    }

                    // The second request looks up full details for all the collected IDs at once.
                    finalQuery = BaseUrl;
                    finalQuery += VideoQueryParams;
                    // Each ID is followed by a comma, so two IDs give "a,b,". If no IDs were
                    // found, the id parameter is left empty.
                    foreach (string vidId in videoIds)
                    {
                        finalQuery += vidId + ",";
                    }
                    finalQuery += "&key=" + AuthorizationToken;
                    
                    //get info about the videos in the playlist
                    using UnityWebRequest videosRequest = UnityWebRequest.Get(finalQuery);
                    
                    yield return videosRequest.SendWebRequest();
                    
                    if (videosRequest.isDone && string.IsNullOrEmpty(videosRequest.error))
                    {
                        VideoInfo vidInfo = JsonUtility.FromJson<VideoInfo>(videosRequest.downloadHandler.text);
                        List<MediaItem> items = new List<MediaItem>();
                        foreach (VideoInfo.Item item in vidInfo.items)
                        {
                            // Passing true marks the entry as a reference. The "/video/" path
                            // added below is the form that the /video/ branch of DoQuery accepts,
                            // so the item can later be resolved to streams.
                            MediaItem mediaItem = GetVideoInfo(item, true);

                            //used for playlist item to refer to this video
                            mediaItem.contents.Add(new MediaItem.Path("/video/" + item.id, 0, 0));
                            items.Add(mediaItem);
                        }

                        sendResult(items.ToArray());
                    }
                    else
                    {
                        Debug.LogError(videosRequest.error);
                        sendError(videosRequest.error);
                    }
                }
                else
                {
                    //this is a request about a specific playlist or a category
                    //and what is needed is to get info about the playlist or the category
                    MediaItem[] items = new MediaItem[1];

                    // Among folder paths, only a playlist needs a request, to fetch its title.
                    string finalQuery = BaseUrl;
                    if (query.StartsWith("/playlist/"))
                    {
                        finalQuery += PlaylistQueryParams;
                        finalQuery += "&id=" + query.Split('/')[2];
                    }
                    else if (query.StartsWith("/trending"))
                    {
                        // Trending needs no request, because its title comes from the serialized
                        // TrendingTitle field.
                        items[0] = new MediaItem(Id, query, true, TrendingTitle, query + "/videos", null);

                        sendResult(items);
                        yield break;
                    }
                    else
                    {
                        //this case would be covered in the enclosing if above
                        sendError("Unrecognized query: " + query);
                        yield break;
                    }
                    
                    finalQuery += "&key=" + AuthorizationToken;

                    using UnityWebRequest playlistInfoRequest = UnityWebRequest.Get(finalQuery);

                    yield return playlistInfoRequest.SendWebRequest();

                    if (playlistInfoRequest.isDone && string.IsNullOrEmpty(playlistInfoRequest.error))
                    {
                        // Only the first returned playlist is read. An empty items list means
                        // the playlist does not exist.
                        PlaylistInfo playlistInfo = JsonUtility.FromJson<PlaylistInfo>(playlistInfoRequest.downloadHandler.text);
                        if (playlistInfo.items.Count == 0)
                        {
                            sendError("Playlist not found: " + query);
                            yield break;
                        }
                        items[0] = new MediaItem(Id, query, true, playlistInfo.items[0].snippet.title, query + "/videos", null);
                        sendResult(items);
                    }
                    else
                    {
                        Debug.LogError(playlistInfoRequest.error + ": " + finalQuery);
                        sendError(playlistInfoRequest.error);
                    }

                }
            }
            else if (query.StartsWith("/video/"))
            {
                Debug.Log("Loading YouTube page " + query);
                // For "/video/abc" index 2 is "abc". Any segments after a further slash are
                // ignored.
                string vidId = query.Split('/')[2];
                string finalQuery = BaseUrl;
                finalQuery += VideoQueryParams;
                finalQuery += vidId;
                finalQuery += "&key=" + AuthorizationToken;
                using UnityWebRequest videoInfoRequest = UnityWebRequest.Get(finalQuery);

                yield return videoInfoRequest.SendWebRequest();

                MediaItem item = null;
                if (videoInfoRequest.isDone && string.IsNullOrEmpty(videoInfoRequest.error))
                {
                    VideoInfo vidInfo = JsonUtility.FromJson<VideoInfo>(videoInfoRequest.downloadHandler.text);
                    // Only the first item is read, since the query names a single ID; none
                    // means the video does not exist.
                    if (vidInfo.items.Count == 0)
                    {
                        sendError("Video not found: " + vidId);
                        yield break;
                    }
                    // Passing false marks this entry as the playable video itself. Its stream URLs
                    // are appended to its contents further down.
                    item = GetVideoInfo(vidInfo.items[0], false);
                }
                else
                {
                    Debug.LogError(videoInfoRequest.error + ": " + finalQuery);
                    sendError(videoInfoRequest.error);
                    yield break;
                }

                // The watch page HTML is downloaded so that DownloadUrlResolver can extract stream
                // URLs from its source.
                string url = "https://www.youtube.com/watch?v=" + vidId;

                using WWW www = new WWW(url);

                yield return www;

                // If the page download fails, the query ends with that error, and the video
                // details fetched above are discarded.
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError(www.error + ": " + url);
                    sendError(www.error);
                    yield break;
                }
                
                // Null means that no MP4 stream with AAC audio remained after filtering.
                List<MediaItem.Path> urls = FindYoutubeURLs(url, www.text);
                if (urls == null)
                {
                    sendError("No playable stream found: " + url);
                    yield break;
                }

                // The paths are added in the order FindYoutubeURLs returns them, highest
                // resolution first.
                foreach (var path in urls)
                {
                    Debug.Log("Found Youtube URL: " + path.url);
                    item.contents.Add(path);
                }

                List<MediaItem> items = new List<MediaItem>();
                items.Add(item);
                sendResult(items.ToArray());
            }
            else
            {
                sendError("Unrecognized query: " + query);
            }
        }

        #region Parse YouTube API response

        /// <summary>
        /// Builds a MediaItem from one API video entry. Its contents start empty, and its
        /// thumbnails are whichever of the five sizes have a URL, kept in the order default,
        /// medium, high, standard and maxres.
        /// </summary>
        private MediaItem GetVideoInfo(VideoInfo.Item item, bool isReference)
        {
            VideoInfo.Item.Snippet snippet = item.snippet;
            List<MediaItem.Path> contentPaths = new List<MediaItem.Path>();
            List<MediaItem.Path> thumbnailPaths = new List<MediaItem.Path>();

            //the API response has some predefined sizes
            AddThumb(thumbnailPaths, snippet.thumbnails.@default.ToMediaItemPath());
            AddThumb(thumbnailPaths, snippet.thumbnails.medium.ToMediaItemPath());
            AddThumb(thumbnailPaths, snippet.thumbnails.high.ToMediaItemPath());
            AddThumb(thumbnailPaths, snippet.thumbnails.standard.ToMediaItemPath());
            AddThumb(thumbnailPaths, snippet.thumbnails.maxres.ToMediaItemPath());

            MediaItem ret = new MediaItem(Id, item.id, false, snippet.title, contentPaths, thumbnailPaths);

            ret.isReference = isReference;

            // contentDetails.duration is an ISO 8601 duration, which XmlConvert parses. For
            // example, "PT1M30S" becomes 90 seconds, and any fraction of a second is dropped by
            // the int cast.
            ret.duration = (int)XmlConvert.ToTimeSpan(item.contentDetails.duration).TotalSeconds;
            ret.author = snippet.channelTitle;

            // Only the exact value "3d" selects left-right stereo. Any other value, including
            // null, gives mono.
            if (string.Equals(item.contentDetails.dimension, "3d"))
            {
                ret.stereoFormat = ViveToolkit.StereoFormat.LeftRight;
            } else {
                ret.stereoFormat = ViveToolkit.StereoFormat.Mono;
            }

            // Only the exact value "360" selects spherical projection. Anything else is treated as
            // planar.
            if (string.Equals(item.contentDetails.projection, "360"))
            {
                ret.projectionFormat = ViveToolkit.ProjectionFormat.Sphere360;
            } else {
                ret.projectionFormat = ViveToolkit.ProjectionFormat.Planar;
            }

            return ret;
        }

        /// <summary>
        /// Drops thumbnails for which ToMediaItemPath returned null because their URL was empty.
        /// </summary>
        private void AddThumb(List<MediaItem.Path> list, MediaItem.Path path)
        {
            if (path != null)
            {
                list.Add(path);
            }
        }

        #endregion

        /// <summary>
        /// Sorts the streams by descending resolution and then keeps only MP4 video with AAC audio,
        /// so the first path returned is the highest-resolution match. Returns null, rather than an
        /// empty list, when nothing matches.
        /// </summary>
        private List<MediaItem.Path> FindYoutubeURLs(string url, string pageSource)
        {         
            var videoInfos = DownloadUrlResolver.GetDownloadUrls(url, pageSource, false).ToList();

            // Order by resolution, highest first.
            videoInfos.Sort((a, b) => b.Resolution.CompareTo(a.Resolution));

            // Remove all our undesired video types.
            videoInfos.RemoveAll(a => a.VideoType != VideoType.Mp4 || a.AudioType != YoutubeExtractor.AudioType.Aac);

            if (videoInfos.Count == 0)
            {
                Debug.LogError("Youtube URI likely age or region restricted, no videos found for " + url);
                return null;
            }

            List<MediaItem.Path> output = new List<MediaItem.Path>();
            foreach (YoutubeExtractor.VideoInfo info in videoInfos)
            {
                output.Add(new MediaItem.Path(info.DownloadUrl, 0, 0));
            }

            return output;
        }

        #region Partial YouTube response schema objects

        /// <summary>
        /// These classes hold only the response fields read here. JsonUtility ignores any other
        /// JSON fields and leaves missing ones at their defaults.
        /// </summary>
        [Serializable]
        public class PlaylistInfo
        {
            public List<ItemInfo> items;

            [Serializable]
            public class ItemInfo
            {
                public SnippetInfo snippet;

                [Serializable]
                public class SnippetInfo
                {
                    public string title;
                }
            }
        }

        [Serializable]
        public class VideoInfo
        {
            public List<Item> items;

            [Serializable]
            public class Item
            {
                public string id;
                public Snippet snippet;
                public ContentDetails contentDetails;

                [Serializable]
                public class Snippet
                {
                    public string title;
                    public Thumbnails thumbnails;
                    public string channelTitle;
                    public ResourceId resourceId;

                    [Serializable]
                    public class Thumbnails
                    {
                        /// <summary>
                        /// The @ prefix lets the JSON key "default", which is a C# keyword, map to
                        /// this field.
                        /// </summary>
                        public Thumb @default;
                        public Thumb medium;
                        public Thumb high;
                        public Thumb standard;
                        public Thumb maxres;

                        [Serializable]
                        public class Thumb
                        {
                            public string url;
                            public int width;
                            public int height;

                            public MediaItem.Path ToMediaItemPath()
                            {
                                // Returns null for a missing or empty URL so that AddThumb can
                                // skip the thumbnail.
                                return string.IsNullOrEmpty(url) ? null : new MediaItem.Path(url, width, height);
                            }
                        }
                    }

                    [Serializable]
                    public class ResourceId
                    {
                        /// <summary>
                        /// Present only in playlist item responses. GetVideoInfo never reads it;
                        /// DoQuery uses it only to collect playlist video IDs.
                        /// </summary>
                        public string videoId;
                    }
                }

                [Serializable]
                public class ContentDetails
                {
                    /// <summary>
                    /// An ISO 8601 duration string that GetVideoInfo converts to whole seconds.
                    /// </summary>
                    public string duration;
                    public string dimension;
                    public string projection;
                }
            }
        }

        #endregion
    }
}
