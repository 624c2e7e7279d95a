using System;
using WelteVio.Media;

namespace App.Media {
    /// <summary>
    /// Joins the device's track database and media library into a TrackLibrary, and applies the
    /// results of a sync back to them.
    /// </summary>
    internal static class TrackConverter {
        internal static TrackLibrary CreateArtworkEntry(AfcFileStream database, string libraryPath, string name) {
            throw new NotImplementedException();
        }

        internal static bool TryMoveTrackToPlaylist(ICacheSource source, long id) {
            throw new NotImplementedException();
        }

        internal static IMediaItem CreateTrackFromItem(ICacheSource source, MediaItem item) {
            throw new NotImplementedException();
        }

        internal static IMediaItem UpdateTrackTitles(ICacheSource source, MediaItem item) {
            throw new NotImplementedException();
        }

        internal static bool TryWriteHexPayload(AfcFileStream stream, ICacheSource source, out bool rewritten) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The section type of a file by its extension, leading dot included, in any case.
        /// Unknown for any other.
        /// </summary>
        internal static TracksSectionType ParseTracksSectionType(string kindName) {
            switch (kindName == null ? null : kindName.ToLowerInvariant()) {
                case ".mp3":
                case ".m4a":
                case ".aac":
                case ".wav":
                case ".aif":
                case ".aiff":
                    return TracksSectionType.Audio;
                case ".m4b":
                    return TracksSectionType.Audiobook;
                case ".m4r":
                    return TracksSectionType.Ringtone;
                case ".mp4":
                case ".m4v":
                case ".mov":
                    return TracksSectionType.Video;
                case ".epub":
                case ".pdf":
                    return TracksSectionType.Book;
                default:
                    return TracksSectionType.Unknown;
            }
        }

        /// <summary>
        /// The name of the kind of media a file of this extension holds: its section's name, null
        /// for an unknown extension.
        /// </summary>
        internal static string GetMediaKindName(string kindName) {
            return TracksSection.GetSectionName(ParseTracksSectionType(kindName));
        }
    }
}
