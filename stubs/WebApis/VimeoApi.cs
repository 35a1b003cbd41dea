// Stands in for the web APIs the streaming providers call: the Vimeo API (channels, categories, videos).
using System;
using System.Linq;

namespace WebApis
{
    /// <summary>
    /// <c>/channels/{name}</c> and <c>/categories/{name}</c> (uri, name), the same plus
    /// <c>/videos</c> (total, page, per_page, data), and <c>/videos/{id}</c> (one data object).
    /// The fields and filter parameters are accepted and ignored (every video is rated safe).
    /// </summary>
    internal static class VimeoApi
    {
        public static Reply Answer(string folder, string baseUrl, string[] path)
        {
            if (path.Length == 2 && path[0] == "videos")
            {
                Video video = Library.Find(folder, path[1]);
                return video == null ? Reply.Error(404, "No such video") : Reply.Json(Data(video, baseUrl));
            }
            if (path[0] == "videos" || path.Length < 2 || path.Length > 3 || (path.Length == 3 && path[2] != "videos"))
                return Reply.Error(404, "Not found");

            string channel = Library.FindChannel(folder, path[1]);
            if (channel == null)
                return Reply.Error(404, "Not found: " + path[1]);
            if (path.Length == 2)
                return Reply.Json(new { uri = "/" + path[0] + "/" + Uri.EscapeDataString(channel), name = channel });

            var data = Library.Videos(folder, channel).Select(v => Data(v, baseUrl)).ToList();
            return Reply.Json(new { total = data.Count, page = 1, per_page = data.Count, data });
        }

        /// <summary>
        /// Progressive links: half size then full size (both the same file); thumbnails largest
        /// first; spatial from the file name's tags.
        /// </summary>
        private static object Data(Video v, string baseUrl)
        {
            string media = Links.Media(baseUrl, v);
            return new
            {
                uri = "/videos/" + v.Id,
                name = v.Title,
                description = v.FileName,
                content_rating = new[] { "safe" },
                duration = v.Seconds,
                pictures = new
                {
                    sizes = new[] { (640, 360), (295, 166), (100, 75) }
                        .Select(s => new { width = s.Item1, height = s.Item2, link = Links.Thumbnail(baseUrl, v, s.Item1, s.Item2) }),
                },
                user = new { name = v.Channel },
                play = new
                {
                    progressive = new[]
                    {
                        new { width = v.Width / 2, height = v.Height / 2, link = media + "?quality=half" },
                        new { width = v.Width, height = v.Height, link = media },
                    },
                },
                spatial = new
                {
                    projection = v.Projection == "360" ? "equirectangular" : v.Projection == "180" ? "dome" : null,
                    stereo_format = v.Stereo == "tb" ? "top-bottom" : v.Stereo == "lr" ? "left-right" : "mono",
                },
            };
        }
    }

    /// <summary>The links handed out, all under the server's base URL.</summary>
    internal static class Links
    {
        public static string Media(string baseUrl, Video v)
        {
            return baseUrl + "/media/" + Uri.EscapeDataString(v.Channel) + "/" + Uri.EscapeDataString(v.FileName);
        }

        public static string Thumbnail(string baseUrl, Video v, int width, int height)
        {
            return baseUrl + "/thumbnails/" + v.Id + "_" + width + "x" + height + ".png";
        }
    }
}
