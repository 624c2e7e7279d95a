using System;
using System.Collections.Generic;
using System.IO;
using WelteVio.Media;

namespace App.Media {
    /// <summary>
    /// One track of a device library, grouped under its section's albums, artists, genres and
    /// composers. Its names, size and type come from its source; a track without one is a file
    /// still to be sent. Each change raises its event, so the nodes holding the track follow it.
    /// </summary>
    public sealed class MediaTrack {
        private IMediaItem source;
        private string path;
        private bool loaded;
        private bool released;
        private bool titled;
        private int flag;
        private string albumName;
        private string artistName;
        private string genreName;
        private string composerName;
        private string sortTitle;
        private uint trackNumber;
        private long size;
        private DateTime dateAdded;
        private TracksSectionType sectionType;
        private LabeledItem album;
        private ArtistNode artist;
        private GenreNode genre;
        private ComposerNode composer;
        private TrackNode sourceFile;

        internal MediaTrack(string url, IMediaItem item) {
            this.path = url;
            this.Source = item;
        }

        /// <summary>
        /// Setting a source takes its values; setting null keeps the ones the track has.
        /// </summary>
        internal IMediaItem Source {
            get { return this.source; }
            set {
                this.source = value;
                if (value == null) {
                    return;
                }
                this.Rename(value.GetAlbum(), value.GetArtist(), value.GetGenre(), this.composerName, value.GetTitle(), (uint)value.GetTrackNumber());
                this.Change(ref this.size, value.GetSize(), this.SizeChanged);
                this.dateAdded = value.GetModifiedTime();
                this.Change(ref this.sectionType, value.GetTracksSection(), this.SectionTypeChanged);
            }
        }

        /// <summary>
        /// The source's id, null without a source.
        /// </summary>
        public long? SourceId {
            get { return this.source != null ? this.source.GetPersistentId() : (long?)null; }
        }

        public bool HasNoSource { get { return this.source == null; } }
        public bool IsLoaded { get { return this.loaded; } }
        public bool IsTitled { get { return this.titled; } }

        public string Path {
            get { return this.path; }
            set { this.path = value; }
        }

        /// <summary>
        /// The source's file name, else the name in the track's path.
        /// </summary>
        public string SortKey {
            get {
                string name = this.source != null ? this.source.GetFileName() : null;
                return name ?? System.IO.Path.GetFileName(this.path);
            }
        }

        public long Size { get { return this.size; } }
        public DateTime DateAdded { get { return this.dateAdded; } }
        public TracksSectionType SectionType { get { return this.sectionType; } }
        public string AlbumName { get { return this.albumName; } }
        public string ArtistName { get { return this.artistName; } }
        public string GenreName { get { return this.genreName; } }
        public string ComposerName { get { return this.composerName; } }
        public string SortTitle { get { return this.sortTitle; } }
        public uint TrackNumber { get { return this.trackNumber; } }

        public LabeledItem Album {
            get { return this.album; }
            internal set { this.album = this.Relink(this.album, value); }
        }

        public ArtistNode Artist {
            get { return this.artist; }
            internal set { this.artist = this.Relink(this.artist, value); }
        }

        public GenreNode Genre {
            get { return this.genre; }
            internal set { this.genre = this.Relink(this.genre, value); }
        }

        public ComposerNode Composer {
            get { return this.composer; }
            internal set { this.composer = this.Relink(this.composer, value); }
        }

        public TrackNode SourceFile {
            get { return this.sourceFile; }
            internal set { this.sourceFile = this.Relink(this.sourceFile, value); }
        }

        /// <summary>
        /// The track leaves the group it was in and joins the new one, unless they are the same.
        /// </summary>
        private T Relink<T>(T current, T value) where T : FileNode {
            if (current == value) {
                return current;
            }
            if (current != null) {
                current.RemoveChild(this);
            }
            if (value != null) {
                value.AddChild(this);
            }
            return value;
        }

        /// <summary>
        /// Names are set before their events are raised, since the handlers read the others.
        /// </summary>
        private void Rename(string album, string artist, string genre, string composer, string title, uint number) {
            this.Change(ref this.albumName, album, this.AlbumChanged);
            this.Change(ref this.artistName, artist, this.ArtistChanged);
            this.Change(ref this.genreName, genre, this.GenreChanged);
            this.Change(ref this.composerName, composer, this.ComposerChanged);
            this.Change(ref this.sortTitle, title, this.SortTitleChanged);
            this.Change(ref this.trackNumber, number, this.TrackNumberChanged);
        }

        private void Change<T>(ref T field, T value, PropertyChangedHandler<MediaTrack, T, T> handler) {
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return;
            }
            T old = field;
            field = value;
            if (handler != null) {
                handler(this, value, old);
            }
        }

        /// <summary>
        /// Marks the track to leave the device; the first mark raises Loading.
        /// </summary>
        internal void MarkLoaded() {
            if (this.loaded) {
                return;
            }
            this.loaded = true;
            Action<MediaTrack> handler = this.Loading;
            if (handler != null) {
                handler(this);
            }
        }

        /// <summary>
        /// Counts a change waiting to be sent; CheckFlag is true until a sync of the track succeeds.
        /// </summary>
        internal void IncrementFlag() {
            this.flag++;
        }

        internal bool CheckFlag() {
            return this.flag > 0;
        }

        /// <summary>
        /// True once for a marked track, so its removal is sent only once; a failed sync lets it
        /// be sent again.
        /// </summary>
        internal bool ReleaseSource() {
            if (!this.loaded || this.released) {
                return false;
            }
            this.released = true;
            return true;
        }

        /// <summary>
        /// Reports how a sync of the track ended. Success clears its pending changes.
        /// </summary>
        internal void NotifyState(bool state) {
            if (state) {
                this.flag = 0;
            }
            else {
                this.released = false;
            }
            AppEventHandler<MediaTrack, bool> handler = this.StateChanged;
            if (handler != null) {
                handler(this, state);
            }
        }

        internal void NotifyCommitted(bool committed) {
            if (committed) {
                this.titled = false;
            }
            this.NotifyState(committed);
        }

        /// <summary>
        /// The tags of the track's file, for a track still to be sent; null when the file cannot
        /// be read.
        /// </summary>
        internal TrackMetadata CreateSnapshot() {
            try {
                using (FileStream stream = File.OpenRead(this.path))
                using (TagLib.File file = TagLib.File.Create(new StreamFileAbstraction(this.path, stream))) {
                    TrackMetadata metadata = new TrackMetadata(file);
                    metadata.FileSize = stream.Length;
                    return metadata;
                }
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Only the title and its sort name; null for a track without a title.
        /// </summary>
        internal TrackMetadata CreateTitleOnlySnapshot() {
            if (this.sortTitle == null) {
                return null;
            }
            TrackMetadata metadata = new TrackMetadata();
            metadata.SetTitle(this.sortTitle);
            return metadata;
        }

        /// <summary>
        /// A snapshot the device took gives the track its values, the composer among them, which
        /// no source carries.
        /// </summary>
        internal void ApplySnapshot(bool applied, TrackMetadata metadata) {
            if (applied && metadata != null) {
                this.Rename(metadata.Album, metadata.Artist, metadata.Genre, metadata.Composer, metadata.Title, metadata.TrackNumber);
            }
            this.NotifyState(applied);
        }

        public event PropertyChangedHandler<MediaTrack, TracksSectionType, TracksSectionType> SectionTypeChanged;
        public event Action<MediaTrack> Loading;
        public event AppEventHandler<MediaTrack, bool> StateChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> AlbumChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> ArtistChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> SortTitleChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> GenreChanged;
        public event PropertyChangedHandler<MediaTrack, string, string> ComposerChanged;
        public event PropertyChangedHandler<MediaTrack, uint, uint> TrackNumberChanged;
        public event PropertyChangedHandler<MediaTrack, long, long> SizeChanged;
    }
}
