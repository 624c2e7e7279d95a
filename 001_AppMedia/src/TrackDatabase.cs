using System;
using System.Collections.Generic;
using System.IO;
using WelteVio.Media;

namespace App.Media {
    /// <summary>
    /// The device's binary track database as a source of track records. Its tracks are the records
    /// of its tracks block, keyed by their 64-bit id (PersistentId). Every answer is read from the
    /// live record tree, so the changes TrackConverter makes to it show at once.
    /// </summary>
    internal sealed class TrackDatabase : ICacheSource {
        private Library library;

        internal TrackDatabase(Library library) {
            this.library = library;
        }

        /// <summary>
        /// Reads a whole database file. A file whose content starts with a zlib header right after
        /// the root's header is deflated, and is read as a CompressedAtom so it is written back
        /// deflated.
        /// </summary>
        internal static TrackDatabase Read(byte[] bytes) {
            int headerSize = bytes.Length >= 12 ? BitConverter.ToInt32(bytes, 4) : 0;
            Library library = headerSize >= 12 && headerSize < bytes.Length && bytes[headerSize] == 0x78 ? new CompressedAtom() : new Library();
            library.Read(new MemoryStream(bytes));
            return new TrackDatabase(library);
        }

        public Dictionary<long, IMediaItem> GetRecordMap() {
            Dictionary<long, IMediaItem> result = new Dictionary<long, IMediaItem>();
            foreach (TrackRecord record in GetTracks(library, false)) {
                result[record.PersistentId] = new RecordTrack(record);
            }
            return result;
        }

        public IMediaItem GetEntry(long persistentId) {
            TrackRecord record = FindTrack(library, persistentId);
            return record != null ? new RecordTrack(record) : null;
        }

        /// <summary>
        /// The database keeps no mark of a track waiting to leave the device, so no id is marked.
        /// </summary>
        public bool ContainsKey(long persistentId) {
            return false;
        }

        /// <summary>
        /// The root record carries no id or version: -1, no value.
        /// </summary>
        public long Id {
            get { return -1; }
        }

        public long Version {
            get { return -1; }
        }

        /// <summary>
        /// The number of track records.
        /// </summary>
        public long Size {
            get { return GetTracks(library, false).Count; }
        }

        /// <summary>
        /// The record tree itself, not a copy: what is changed in it is what gets written.
        /// </summary>
        public Library TakeSnapshot() {
            return library;
        }

        /// <summary>
        /// The records of the database's first tracks block. Without one, an empty list, or with
        /// create a new block at the end whose list it is.
        /// </summary>
        internal static List<TrackRecord> GetTracks(Library library, bool create) {
            foreach (ListBlock block in library.Blocks) {
                TrackListSection section = block.Content as TrackListSection;
                if (block.Kind == ListBlock.ListBlockType.Tracks && section != null) {
                    return section.Tracks;
                }
            }
            if (!create) {
                return new List<TrackRecord>();
            }
            ListBlock tracks = new ListBlock();
            tracks.Kind = ListBlock.ListBlockType.Tracks;
            tracks.Content = new TrackListSection();
            library.Blocks.Add(tracks);
            return ((TrackListSection)tracks.Content).Tracks;
        }

        internal static TrackRecord FindTrack(Library library, long persistentId) {
            return GetTracks(library, false).Find(record => record.PersistentId == persistentId);
        }

        internal static string GetText(TrackRecord record, DataAtom.DataObjectType type) {
            DataAtom atom = record.Children.Find(child => child.DataType == type);
            TextAtom text = atom != null ? atom.Value as TextAtom : null;
            return text != null ? text.Text : null;
        }

        /// <summary>
        /// An empty text removes the record's atom of that type.
        /// </summary>
        internal static void SetText(TrackRecord record, DataAtom.DataObjectType type, string text) {
            DataAtom atom = record.Children.Find(child => child.DataType == type);
            if (string.IsNullOrEmpty(text)) {
                if (atom != null) {
                    record.Children.Remove(atom);
                }
                return;
            }
            if (atom == null) {
                atom = new DataAtom();
                atom.DataType = type;
                record.Children.Add(atom);
            }
            TextAtom value = new TextAtom();
            value.Text = text;
            atom.Value = value;
        }

        /// <summary>
        /// One track record as a track: its id, texts, kind, number, byte size (TotalLength) and
        /// date. What the record has no field for is null.
        /// </summary>
        internal sealed class RecordTrack : IMediaItem {
            private TrackRecord record;

            internal RecordTrack(TrackRecord record) {
                this.record = record;
            }

            public long GetPersistentId() { return record.PersistentId; }
            public string GetTitle() { return GetText(record, DataAtom.DataObjectType.Title); }
            public string GetArtist() { return GetText(record, DataAtom.DataObjectType.Artist); }
            public string GetAlbum() { return GetText(record, DataAtom.DataObjectType.Album); }
            public string GetGenre() { return GetText(record, DataAtom.DataObjectType.Genre); }
            public string GetComment() { return GetText(record, DataAtom.DataObjectType.Comment); }
            public string GetCodec() { return null; }
            public string GetFormat() { return GetText(record, DataAtom.DataObjectType.Filetype); }
            public string GetPath() { return GetText(record, DataAtom.DataObjectType.Location); }
            public string GetFileName() { return null; }
            public string GetCopyright() { return null; }
            public string GetLyrics() { return null; }
            public int GetTrackNumber() { return record.TrackIndex; }
            public TracksSectionType GetTracksSection() { return TrackConverter.GetSectionType(record.Kind); }
            public string GetUrl() { return GetPath(); }
            public long GetSize() { return record.TotalLength; }
            public DateTime GetModifiedTime() { return record.ModifiedDate; }
        }
    }
}
