using System;
using WelteVio.Media;

namespace App.Media {
    /// <summary>
    /// One track of a device library, grouped under its section's albums, artists, genres and
    /// composers.
    /// </summary>
    public sealed class MediaTrack {
        internal MediaTrack(string url, IMediaItem item) {
            throw new NotImplementedException();
        }

        internal IMediaItem Source {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public long? SourceLength { get { throw new NotImplementedException(); } }
        public bool HasNoSource { get { throw new NotImplementedException(); } }
        public bool IsLoaded { get { throw new NotImplementedException(); } }
        public bool IsTitled { get { throw new NotImplementedException(); } }

        public string Path {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public string SortKey { get { throw new NotImplementedException(); } }
        public long Duration { get { throw new NotImplementedException(); } }
        public DateTime DateAdded { get { throw new NotImplementedException(); } }
        public TracksSectionType SectionType { get { throw new NotImplementedException(); } }
        public string AlbumName { get { throw new NotImplementedException(); } }
        public string ArtistName { get { throw new NotImplementedException(); } }
        public string GenreName { get { throw new NotImplementedException(); } }
        public string ComposerName { get { throw new NotImplementedException(); } }
        public string SortTitle { get { throw new NotImplementedException(); } }
        public uint TrackNumber { get { throw new NotImplementedException(); } }

        public LocalizedException Album {
            get { throw new NotImplementedException(); }
            internal set { throw new NotImplementedException(); }
        }

        public LabeledItem Artist {
            get { throw new NotImplementedException(); }
            internal set { throw new NotImplementedException(); }
        }

        public ValidationException Genre {
            get { throw new NotImplementedException(); }
            internal set { throw new NotImplementedException(); }
        }

        public ParseException Composer {
            get { throw new NotImplementedException(); }
            internal set { throw new NotImplementedException(); }
        }

        public ParsedValue SourceFile {
            get { throw new NotImplementedException(); }
            internal set { throw new NotImplementedException(); }
        }

        internal void MarkLoaded() { throw new NotImplementedException(); }
        internal void IncrementFlag() { throw new NotImplementedException(); }
        internal bool CheckFlag() { throw new NotImplementedException(); }
        internal bool ReleaseSource() { throw new NotImplementedException(); }
        internal void NotifyState(bool state) { throw new NotImplementedException(); }
        internal void NotifyCommitted(bool committed) { throw new NotImplementedException(); }
        internal TrackMetadata CreateSnapshot() { throw new NotImplementedException(); }
        internal TrackMetadata CreateTitleOnlySnapshot() { throw new NotImplementedException(); }
        internal void ApplySnapshot(bool applied, TrackMetadata metadata) { throw new NotImplementedException(); }

        public event PropertyChangedHandler<MediaTrack, TracksSectionType, TracksSectionType> SectionTypeChanged;
        public event Action<MediaTrack> Loading;
        public event AppEventHandler<MediaTrack, bool> StateChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> AlbumChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> ArtistChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> SortTitleChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> GenreChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> ComposerChanged;
        public event PropertyChangedHandler<MediaTrack, uint, uint> TrackNumberChanged;
        public event PropertyChangedHandler<MediaTrack, long, long> DurationChanged;
    }
}
