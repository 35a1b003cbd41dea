// Stand-in for the video-link extraction library's VideoType enum, written from its caller (YoutubeMediaProvider).
namespace YoutubeExtractor
{
    /// <summary>Container of a stream.</summary>
    public enum VideoType
    {
        Unknown,
        Mp4,
        WebM,
    }
}
