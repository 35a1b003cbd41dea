// Stands in for the web APIs the streaming providers call: the folder of videos they answer from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WebApis
{
    /// <summary>One MP4 file of the served folder.</summary>
    internal sealed class Video
    {
        public string Id;
        public string Title;
        /// <summary>Name of the subfolder (channel, category or playlist).</summary>
        public string Channel;
        public string FileName;
        public string FullPath;
        public long DurationMs;
        public int Width;
        public int Height;
        /// <summary>"360", "180" or null (planar), from the file name's tags.</summary>
        public string Projection;
        /// <summary>"tb", "lr" or null (mono), from the file name's tags.</summary>
        public string Stereo;

        /// <summary>Whole seconds, rounded.</summary>
        public int Seconds => (int)((DurationMs + 500) / 1000);
    }

    /// <summary>
    /// Scans the folder on each request: each subfolder is a channel, each MP4 in it a video.
    /// File "Title.tag.tag.mp4": tags 360/180 give the projection, tb/lr the stereo format; the
    /// id is the title with characters other than letters, digits, '-' and '_' replaced by '-'
    /// (a repeated id gets "-2", "-3", ...). Files that are not MP4 are skipped.
    /// </summary>
    internal static class Library
    {
        public static List<string> Channels(string root)
        {
            if (!Directory.Exists(root))
                return new List<string>();
            return Directory.GetDirectories(root).Select(Path.GetFileName)
                .OrderBy(n => n, StringComparer.Ordinal).ToList();
        }

        public static string FindChannel(string root, string name)
        {
            return Channels(root).FirstOrDefault(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>All videos, channel by channel, each sorted by file name.</summary>
        public static List<Video> Videos(string root)
        {
            var list = new List<Video>();
            var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string channel in Channels(root))
            {
                var files = Directory.GetFiles(Path.Combine(root, channel))
                    .Where(f => f.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    if (!Mp4Header.TryRead(file, out long ms, out int w, out int h))
                        continue;
                    var video = new Video
                    {
                        Channel = channel,
                        FileName = Path.GetFileName(file),
                        FullPath = file,
                        DurationMs = ms,
                        Width = w,
                        Height = h,
                    };
                    ReadTags(video);
                    string id = video.Id;
                    for (int n = 2; !ids.Add(video.Id); n++)
                        video.Id = id + "-" + n;
                    list.Add(video);
                }
            }
            return list;
        }

        public static List<Video> Videos(string root, string channel)
        {
            return Videos(root).Where(v => string.Equals(v.Channel, channel, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public static Video Find(string root, string id)
        {
            return Videos(root).FirstOrDefault(v => string.Equals(v.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        private static void ReadTags(Video video)
        {
            string[] parts = Path.GetFileNameWithoutExtension(video.FileName).Split('.');
            var title = new List<string> { parts[0] };
            for (int i = 1; i < parts.Length; i++)
            {
                switch (parts[i].ToLowerInvariant())
                {
                    case "360": video.Projection = "360"; break;
                    case "180": video.Projection = "180"; break;
                    case "tb": video.Stereo = "tb"; break;
                    case "lr": video.Stereo = "lr"; break;
                    default: title.Add(parts[i]); break;
                }
            }
            video.Title = string.Join(".", title);
            var id = new StringBuilder();
            foreach (char c in video.Title)
                id.Append(char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_' ? c : '-');
            video.Id = id.Length > 0 ? id.ToString() : "video";
        }
    }
}
