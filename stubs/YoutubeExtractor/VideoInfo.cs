// Stand-in for the video-link extraction library's VideoInfo, written from its caller (YoutubeMediaProvider).
namespace YoutubeExtractor
{
    /// <summary>One downloadable stream of a video.</summary>
    public class VideoInfo
    {
        /// <summary>Vertical resolution in pixels (e.g. 720).</summary>
        public int Resolution { get; }
        public VideoType VideoType { get; }
        public AudioType AudioType { get; }
        public string DownloadUrl { get; }

        public VideoInfo(int resolution, VideoType videoType, AudioType audioType, string downloadUrl)
        {
            Resolution = resolution;
            VideoType = videoType;
            AudioType = audioType;
            DownloadUrl = downloadUrl;
        }
    }
}
