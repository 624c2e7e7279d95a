#pragma warning disable 1591

namespace WelteVio.Media
{
    /// <summary>
    /// Describes the type of track in the Tracks table
    /// </summary>
    public enum TracksSectionType
    {
        /// <summary>
        /// Values are set explicitly, so reordering members keeps each number, and Unknown is the
        /// default.
        /// </summary>
        Unknown         = 0,
        Audio           = 1,
        Video           = 2,
        AudioAndVideo   = 3,
        Podcast         = 4,
        VideoPodcast    = 5,
        TVShow          = 6,
        Book            = 7,
        Audiobook       = 8,
        Ringtone        = 9,
        ItunesU         = 10,
        VoiceMemo       = 11,
    }
}
