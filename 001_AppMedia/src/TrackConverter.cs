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

        internal static TracksSectionType ParseTracksSectionType(string kindName) {
            throw new NotImplementedException();
        }

        internal static string GetMediaKindName(string kindName) {
            throw new NotImplementedException();
        }
    }
}
