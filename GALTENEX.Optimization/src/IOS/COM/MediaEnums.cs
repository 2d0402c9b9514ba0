/*
 * Numeric codes for media kinds and two file extensions. MediaType has no Flags attribute, yet
 * some values are sums of others, as TVShowEx 96 is MusicVideo 32 plus TVShow 64.
 */
namespace GALTENEX.Optimization.IOS.COM
{
    public enum MediaType
    {
        All = 0,

        Music = 1,

        Movie = 2,

        Podcast = 4,

        VideoPodcast = 6,

        Audiobook = 8,

        MusicVideo = 32,

        TVShow = 64,

        TVShowEx = 96,

        Unknown = 8196,

        VideoPodcastEx = 8198,

        Unknown1 =  2105345,

        Epub = 4194304,

        PDF = 8388608,

        Ringtones = 16384
    };

    public enum MediaExtension
    {
        MP3 = 1297101600,

        MP4 = 1297101856
    }
}
