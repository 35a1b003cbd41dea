// Stand-in for the video-link extraction library's AudioType enum, written from its caller (YoutubeMediaProvider).
namespace YoutubeExtractor
{
    /// <summary>Audio codec of a stream.</summary>
    public enum AudioType
    {
        Unknown,
        Aac,
        Vorbis,
    }
}
