// Stands in for the web APIs the streaming providers call: the YouTube Data API and the watch page.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace WebApis
{
    /// <summary>
    /// <c>/youtube/v3/videos</c> (<c>id=a,b,</c> or <c>chart=mostPopular</c> with maxResults,
    /// default 5), <c>playlists</c> (<c>id</c> = folder name), <c>playlistItems</c>
    /// (<c>playlistId</c>, maxResults), and the watch page <c>/watch?v={id}</c>.
    /// </summary>
    internal static class YoutubeApi
    {
        /// <summary>Streams on the watch page: itag, and the quality label sent with it.</summary>
        private static readonly (int itag, string type, string quality)[] Streams =
        {
            (43, "video/webm", "medium"),
            (18, "video/mp4", "medium"),
            (22, "video/mp4", "hd720"),
        };

        /// <summary>
        /// No API key and no part parameter are read here; the real YouTube Data API rejects
        /// requests that lack a key or OAuth token, and it requires part.
        /// </summary>
        public static Reply Answer(string folder, string baseUrl, string resource, NameValueCollection query)
        {
            // Any maxResults value is taken as given. The real API accepts only 1 to 50 for videos
            // and 0 to 50 for playlistItems, and rejects other values.
            int max = int.TryParse(query["maxResults"], out int m) ? m : 5;
            switch (resource)
            {
                case "videos":
                    List<Video> videos;
                    if (query["chart"] == "mostPopular")
                    {
                        // The replies carry no nextPageToken or pageInfo, so a caller always gets
                        // a single page here. The real API pages its results.
                        videos = Library.Videos(folder).Take(max).ToList();
                    }
                    else
                    {
                        var all = Library.Videos(folder);
                        videos = (query["id"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                            .Select(id => all.FirstOrDefault(v => string.Equals(v.Id, id, StringComparison.OrdinalIgnoreCase)))
                            .Where(v => v != null).ToList();
                    }
                    return Reply.Json(new { items = videos.Select(v => VideoItem(v, baseUrl)) });

                case "playlists":
                    string playlist = Library.FindChannel(folder, query["id"] ?? "");
                    return Reply.Json(new
                    {
                        items = playlist == null ? new object[0] : new object[] { new { id = playlist, snippet = new { title = playlist } } },
                    });

                case "playlistItems":
                    string channel = Library.FindChannel(folder, query["playlistId"] ?? "");
                    if (channel == null)
                        return Reply.Error(404, "The playlist identified with the request's playlistId parameter cannot be found");
                    return Reply.Json(new
                    {
                        items = Library.Videos(folder, channel).Take(max).Select(v => new
                        {
                            id = channel + "." + v.Id,
                            snippet = new { title = v.Title, resourceId = new { kind = "youtube#video", videoId = v.Id } },
                        }),
                    });

                default:
                    return Reply.Error(404, "Not found");
            }
        }

        /// <summary>
        /// An HTML page with <c>ytplayer.config = {...};</c>: args.title and
        /// args.url_encoded_fmt_stream_map (comma-separated entries of url-encoded itag, url,
        /// type, quality; every url is the video file with <c>?itag=N</c>).
        /// </summary>
        public static Reply WatchPage(string folder, string baseUrl, string id)
        {
            Video v = id == null ? null : Library.Find(folder, id);
            if (v == null)
                return Html(404, "<html><body>This video is unavailable.</body></html>");

            string media = Links.Media(baseUrl, v);
            string map = string.Join(",", Streams.Select(s =>
                "itag=" + s.itag + "&url=" + WebUtility.UrlEncode(media + "?itag=" + s.itag)
                + "&type=" + WebUtility.UrlEncode(s.type) + "&quality=" + s.quality));
            string config = JsonSerializer.Serialize(new
            {
                args = new { title = v.Title, url_encoded_fmt_stream_map = map },
                assets = new { js = "/s/player/base.js" },
            });
            return Html(200, "<!DOCTYPE html><html><head><title>" + WebUtility.HtmlEncode(v.Title)
                + "</title></head><body><script>var ytplayer = ytplayer || {};ytplayer.config = "
                + config + ";</script></body></html>");
        }

        private static object VideoItem(Video v, string baseUrl)
        {
            object Thumb(int w, int h) => new { url = Links.Thumbnail(baseUrl, v, w, h), width = w, height = h };
            return new
            {
                id = v.Id,
                snippet = new
                {
                    title = v.Title,
                    channelTitle = v.Channel,
                    thumbnails = new Dictionary<string, object>
                    {
                        ["default"] = Thumb(120, 90),
                        ["medium"] = Thumb(320, 180),
                        ["high"] = Thumb(480, 360),
                        ["standard"] = Thumb(640, 480),
                        ["maxres"] = Thumb(1280, 720),
                    },
                },
                contentDetails = new
                {
                    duration = IsoDuration(v.Seconds),
                    dimension = v.Stereo != null ? "3d" : "2d",
                    projection = v.Projection == "360" ? "360" : "rectangular",
                },
            };
        }

        /// <summary>ISO 8601 duration, e.g. 253 s gives "PT4M13S".</summary>
        private static string IsoDuration(int seconds)
        {
            var s = new StringBuilder("PT");
            if (seconds >= 3600)
                s.Append(seconds / 3600).Append('H');
            if (seconds % 3600 >= 60)
                s.Append(seconds % 3600 / 60).Append('M');
            if (seconds % 60 != 0 || seconds == 0)
                s.Append(seconds % 60).Append('S');
            return s.ToString();
        }

        private static Reply Html(int status, string html)
        {
            return new Reply { Status = status, ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(html) };
        }
    }
}
