// Stand-in for the video-link extraction library's DownloadUrlResolver, written from its caller (YoutubeMediaProvider).
using System.Collections.Generic;
using UnityEngine;

namespace YoutubeExtractor
{
    /// <summary>Reads the stream links out of a watch page's player config.</summary>
    public static class DownloadUrlResolver
    {
        /// <summary>The itags it knows: resolution, container, audio codec.</summary>
        private static readonly Dictionary<int, (int resolution, VideoType video, AudioType audio)> Itags =
            new Dictionary<int, (int, VideoType, AudioType)>
            {
                [18] = (360, VideoType.Mp4, AudioType.Aac),
                [22] = (720, VideoType.Mp4, AudioType.Aac),
                [43] = (360, VideoType.WebM, AudioType.Vorbis),
            };

        /// <summary>
        /// One <see cref="VideoInfo"/> per entry of args.url_encoded_fmt_stream_map (in the
        /// page's <c>ytplayer.config = {...}</c>) whose itag is known, in page order; empty when
        /// the page has no player config. Signatures are not handled.
        /// </summary>
        public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl, string pageSource, bool decryptSignature)
        {
            var result = new List<VideoInfo>();
            string json = PlayerConfig(pageSource);
            if (json == null)
                return result;

            YoutubeInfo info = JsonUtility.FromJson<YoutubeInfo>(json);
            string map = info?.args?.url_encoded_fmt_stream_map;
            if (string.IsNullOrEmpty(map))
                return result;

            foreach (string entry in map.Split(','))
            {
                IDictionary<string, string> fields = HttpHelper.ParseQueryString(entry);
                if (fields.TryGetValue("itag", out string itag) && fields.TryGetValue("url", out string url)
                    && int.TryParse(itag, out int code) && Itags.TryGetValue(code, out var known))
                {
                    result.Add(new VideoInfo(known.resolution, known.video, known.audio, url));
                }
            }
            return result;
        }

        /// <summary>The JSON object after "ytplayer.config", braces matched outside strings.</summary>
        private static string PlayerConfig(string page)
        {
            int start = page == null ? -1 : page.IndexOf("ytplayer.config");
            start = start < 0 ? -1 : page.IndexOf('{', start);
            if (start < 0)
                return null;

            int depth = 0;
            bool inString = false;
            for (int i = start; i < page.Length; i++)
            {
                char c = page[i];
                if (inString)
                {
                    if (c == '\\')
                        i++;
                    else if (c == '"')
                        inString = false;
                }
                else if (c == '"')
                {
                    inString = true;
                }
                else if (c == '{')
                {
                    depth++;
                }
                else if (c == '}' && --depth == 0)
                {
                    return page.Substring(start, i - start + 1);
                }
            }
            return null;
        }
    }
}
