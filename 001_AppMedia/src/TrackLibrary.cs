/*
 * Holds the media tracks read from a cache source, groups tracks that are not yet loaded into
 * sections by type, and pushes pending changes for them to a device. The constructor creates the
 * sections that exist up front and one track per cache record that has a URL, all through
 * AddChild. AddChild subscribes to each track's events, so a type change moves the track between
 * sections and its loading and state events surface as TrackAdded and TrackFiltered. ScanTracks,
 * run directly or on a background thread by StartScan, walks the flagged children under the
 * children lock and turns each into an insert, update or delete record. It then sends the records
 * through the device's sync session and either commits the results into the cache and writes a
 * database file or reverts every track. The children lock guards the track list and sections,
 * while syncLock keeps two scans from talking to the device at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WelteVio.Media;

namespace App.Media
{
    /// <summary>
    /// Root of the track tree: FindRootNode returns the library itself.
    /// </summary>
    public sealed class TrackLibrary : FileNode
    {
        /// <summary>
        /// Held for the whole device exchange in ScanTracks, so only one scan at a time sends
        /// records and applies results. When both locks are held, syncLock is taken first and the
        /// children lock inside it.
        /// </summary>
        private object syncLock = new object();

        private ICacheSource _cacheSource;
        /// <summary>
        /// Next artwork id for an insert record. ScanTracks takes and increments it for every new
        /// track, even one without pictures, so each insert in this instance gets a higher value
        /// than the one before.
        /// </summary>
        private long nextArtworkId;
        /// <summary>
        /// Sections keyed by the name from TracksSection.GetSectionName(kind, true); TryGetSection
        /// relies on that key.
        /// </summary>
        private KeyedItemList<TracksSection> _sections;
        /// <summary>
        /// The six types whose sections are created only when a track of that type is added; every
        /// other type gets an empty section up front in the constructor.
        /// </summary>
        private List<TracksSectionType> _sectionTypes;

        /// <summary>
        /// Needs a non-null cacheSource, since its Size and record map are read at once.
        /// </summary>
        internal TrackLibrary(string name, ICacheSource cacheSource) : base(name)
        {
            _sections = new KeyedItemList<TracksSection>();

            _sectionTypes = new List<TracksSectionType>
                                 {
                                     TracksSectionType.Book,
                                     TracksSectionType.ItunesU,
                                     TracksSectionType.Podcast,
                                     TracksSectionType.TVShow,
                                     TracksSectionType.VideoPodcast,
                                     TracksSectionType.VoiceMemo
                                 };

            _cacheSource = cacheSource;

            // Example: a cache Size of 40 gives 101 and a Size of 500 gives 501, so artwork ids
            // start above both 100 and the cache's current size.
            nextArtworkId = Math.Max(101L, cacheSource.Size + 1L);

            TracksSectionType[] values = (TracksSectionType[])Enum.GetValues(typeof(TracksSectionType));

            for (int n = 0; n < values.Length; n++)
            {
                // Only enum values outside _sectionTypes get a section now. AddSection returns an
                // existing section, so a repeated value would not add a second one.
                if (_sectionTypes.Contains(values[n]))
                    continue;

                AddSection(values[n]);

            }

            var records = cacheSource.GetRecordMap();

            foreach (var record in records)
            {

                // Each record is handled on its own: any exception while building or adding its
                // track is swallowed, and only that record is skipped.
                try
                {
                    var item = record.Value;

                    var url = item.GetUrl();

                    // Records without a URL produce no track.
                    if (url == null)
                    {
                        continue;
                    }

                    var track = new MediaTrack(url, item);

                    // A track whose SourceId is a key in the cache starts loaded. Its flag is
                    // bumped so ScanTracks can pick it up through CheckFlag.
                    if (track.SourceId.HasValue && cacheSource.ContainsKey(track.SourceId.Value))
                    {
                        track.MarkLoaded();

                        track.IncrementFlag();

                    }

                    // Goes through the overridden AddChild, so the track's events are wired and,
                    // if it is not loaded, it is placed in a section.
                    AddChild(track);
                }
                catch
                {

                }

            }
        }

        /// <summary>
        /// Shared result for Tracks when no section is selected. Being an array it is fixed-size,
        /// so callers cannot add to it.
        /// </summary>
        private static IList<MediaTrack> emptyTracks = new MediaTrack[0];

        public KeyedItemList<TracksSection> Sections
        {
            get
            {
                return _sections;
            }
        }

        public List<TracksSectionType> SectionTypes
        {
            get { return _sectionTypes; }
        }

        /// <summary>
        /// Adds the track to the children and subscribes this library to its events, all under the
        /// children lock, so ScanTracks never sees a track that is only half registered. Loaded
        /// tracks stay out of every section. Others go into the section of their current type,
        /// which is created if missing.
        /// </summary>
        internal override void AddChild(MediaTrack track)
        {
            lock (children)
            {
                base.AddChild(track);

                track.SectionTypeChanged += new PropertyChangedHandler<MediaTrack, TracksSectionType, TracksSectionType>(track_SectionTypeChanged);
                track.Loading += new Action<MediaTrack>(track_Loading);
                track.StateChanged += new AppEventHandler<MediaTrack, bool>(track_StateChanged);

                if (track.IsLoaded)
                    return;

                // Every track that is not yet loaded belongs to the section of its type
                TracksSection section = AddSection(track.SectionType);
                section.AddChild(track);
            }
        }

        /// <summary>
        /// Returns the section for kind. When none exists, it creates one, parents it to this
        /// library and registers it under its name. It takes no lock itself: callers in this class
        /// either hold the children lock or run in the constructor.
        /// </summary>
        private TracksSection AddSection(TracksSectionType kind)
        {
            TracksSection section;
            if (TryGetSection(kind, out section))
                return section;

            var newSection = new TracksSection(kind);
            newSection.Parent = this;

            section = newSection;

            _sections.Add(section);
            return section;
        }

        /// <summary>
        /// Moves a track when its type changes. It removes the track from the old type's section if
        /// that section exists, then adds it to the new type's section, creating that section the
        /// same way AddSection does. It takes no lock and runs on whatever thread raises the event.
        /// </summary>
        void track_SectionTypeChanged(MediaTrack track, TracksSectionType newType, TracksSectionType oldType)
        {
            TracksSection section;
            if (TryGetSection(oldType, out section))
                section.RemoveChild(track);

            if (!TryGetSection(newType, out section))
            {
                var newSection = new TracksSection(newType);
                newSection.Parent = this;
                section = newSection;
                _sections.Add(section);
            }

            section.AddChild(track);
        }

        /// <summary>
        /// Removes the track and undoes what AddChild did. Unsubscribing with new delegate
        /// instances works because delegates that point at the same method on the same target
        /// compare equal. ScanTracks calls this while already holding the children lock; Monitor
        /// locks are re-entrant on the same thread, so that does not block.
        /// </summary>
        internal override bool RemoveChild(MediaTrack track)
        {
            bool removed;
            lock (children)
            {
                removed = base.RemoveChild(track);

                if (removed)
                {
                    track.SectionTypeChanged -= new PropertyChangedHandler<MediaTrack, TracksSectionType, TracksSectionType>(track_SectionTypeChanged);
                    track.Loading -= new Action<MediaTrack>(track_Loading);
                    track.StateChanged -= new AppEventHandler<MediaTrack, bool>(track_StateChanged);

                    TracksSection section;
                    // The lookup uses the track's current type, which is the section
                    // track_SectionTypeChanged last moved it into.
                    if (TryGetSection(track.SectionType, out section))
                        section.RemoveChild(track);
                }
            }
            return removed;
        }

        /// <summary>
        /// Looks a section up by its name, so any two kinds that map to the same name share one
        /// section.
        /// </summary>
        public bool TryGetSection(TracksSectionType kind, out TracksSection section)
        {

            string sectionName = TracksSection.GetSectionName(kind, true);

            return Sections.TryGetValue(sectionName, out section);
        }

        /// <summary>
        /// Returns the tracks of the first selected section only, not all children. Loaded tracks
        /// are in no section and so never appear here.
        /// </summary>
        public IList<MediaTrack> Tracks
        {
            get
            {
                FileNode node = _sections.FindFirstSelected();
                if (node == null)
                    return emptyTracks;
                return node.Children;
            }
        }

        /// <summary>
        /// Uses the same selection rule as Tracks: it searches only the first selected section and
        /// returns null when none is selected.
        /// </summary>
        public MediaTrack FindTrack(Predicate<MediaTrack> match)
        {
            FileNode node = _sections.FindFirstSelected();
            if (node == null)
                return null;
            return node.FindChild(match);
        }

        /// <summary>
        /// Returns a new empty list when nothing is selected, so callers may add to the result.
        /// </summary>
        public List<MediaTrack> FindTracks(Predicate<MediaTrack> match)
        {
            FileNode node = _sections.FindFirstSelected();
            if (node == null)
                return new List<MediaTrack>();
            return node.FindAllChildren(match);
        }

        internal override TrackLibrary FindRootNode()
        {
            return this;
        }

        /// <summary>
        /// Runs ScanTracks on a background thread, so an unfinished scan does not keep the process
        /// alive. The boolean result is dropped; the gate is completed at the end of ScanTracks.
        /// </summary>
        public void StartScan(AfcClient client, SyncGate gate, int delay = 0)
        {
            var scanThread = new Thread(
                () =>
                    {
                        ScanTracks(client, gate, delay);
                    }
                );

            scanThread.IsBackground = true;
            scanThread.Name = StringTable.Get(24648);
            scanThread.Start();
        }

        /// <summary>
        /// Returns true when there was nothing to send or the device exchange succeeded. Returns
        /// false when cancelled before sending or when any step of the exchange failed.
        /// gate.Complete is called before every normal return.
        /// </summary>
        public bool ScanTracks(AfcClient client, SyncGate gate, int delay = 0)
        {
            bool result = false;

            // delay is in milliseconds; with 0 the thread gives up the rest of its time slice.
            Thread.Sleep(delay);

            if (!gate.IsCancelled)
            {
                var items = new List<MediaItem>();
                var recordsByKind = new Dictionary<DataInfo, List<Dictionary<string, object>>>();
                bool hasChanges = false;

                lock (children)
                {
                    // The header record goes first in the Music list, so music records are
                    // appended after it; other kinds get their own lists without a header.
                    var headerRecords = new List<Dictionary<string, object>>();
                    headerRecords.Add(CreateHeaderRecord());
                    recordsByKind.Add(DataInfo.Music, headerRecords);

                    // Cancellation stops the walk between tracks, and tracks whose CheckFlag
                    // returns false are passed over.
                    for (int i = 0; i < children.Count && !gate.IsCancelled; i++)
                    {
                        MediaTrack track = children[i];
                        MediaItem item = null;
                        Dictionary<string, object> record = null;

                        if (track == null || !track.CheckFlag())
                            continue;

                        // Loaded tracks are candidates for removal. A delete record is built when
                        // the source can be released and the track has an id. Without an id, no
                        // record is built and the track is dropped locally at once.
                        if (track.IsLoaded)
                        {
                            if (track.ReleaseSource())
                            {
                                long? sourceId = track.SourceId;
                                if (sourceId.HasValue)
                                {
                                    var removedItem = new MediaItem();
                                    removedItem.Track = track;
                                    removedItem.Id = sourceId.Value;
                                    removedItem.Kind = GetDataKind(track.SectionType);
                                    removedItem.SourcePath = track.Path;
                                    removedItem.TargetPath = null;
                                    item = removedItem;
                                    record = CreateDeleteRecord(item.Id);
                                }
                                else
                                {
                                    track.NotifyState(true);
                                    // Step back so the track shifted into index i is scanned too.
                                    if (RemoveChild(track))
                                        i--;
                                }
                            }
                        }
                        else if (track.HasNoSource)
                        {
                            // A track with no source is new. CreateNewItem picks a free id and
                            // target path, checking items built earlier in this loop too, so two
                            // new tracks in one batch cannot collide.
                            TrackMetadata metadata = track.CreateSnapshot();
                            if (metadata != null)
                            {
                                CreateNewItem(metadata, items, out item);
                                item.Track = track;
                                long id = item.Id;
                                TrackMetadata itemMetadata = item.Metadata;
                                // The artwork id is taken even when the insert record leaves it
                                // out because there are no pictures.
                                long artworkId = nextArtworkId++;
                                record = CreateInsertRecord(id, itemMetadata, artworkId);
                                item.SourcePath = track.Path;
                                if (metadata.Pictures.Count > 0)
                                {
                                    item.Artwork = metadata.Pictures[0];
                                }
                            }
                        }
                        else if (track.IsTitled)
                        {
                            // Titled tracks only had their title changed, so the update record
                            // carries just the title fields. Without a source id, the change is
                            // reported as not committed right away.
                            TrackMetadata metadata = track.CreateTitleOnlySnapshot();
                            if (metadata != null)
                            {
                                long? sourceId = track.SourceId;
                                if (sourceId.HasValue)
                                {
                                    var titledItem = new MediaItem();
                                    titledItem.Track = track;
                                    titledItem.Id = sourceId.Value;
                                    titledItem.Kind = GetDataKind(track.SectionType);
                                    titledItem.Metadata = metadata;
                                    titledItem.SourcePath = track.Path;
                                    titledItem.TargetPath = track.Path;
                                    item = titledItem;
                                    record = CreateUpdateRecord(item.Id, item.Metadata);
                                }
                                else
                                {
                                    track.NotifyCommitted(false);
                                }
                            }
                        }

                        // Tracks that match none of the branches, or whose release or snapshot
                        // failed, produce no record and are skipped.
                        if (record == null || item == null)
                            continue;

                        hasChanges = true;

                        List<Dictionary<string, object>> kindRecords;
                        // Records are grouped by DataInfo value, while items keeps the order in
                        // which they were built, for applying results later.
                        if (!recordsByKind.TryGetValue(item.Kind, out kindRecords))
                        {
                            kindRecords = new List<Dictionary<string, object>>();
                            recordsByKind.Add(item.Kind, kindRecords);
                        }

                        kindRecords.Add(record);
                        items.Add(item);
                    }
                }

                // hasChanges stays false when nothing was built, including when cancellation
                // stopped the walk first; that counts as success.
                if (!hasChanges)
                {
                    result = true;
                }
                else if (!gate.IsCancelled)
                {
                    // If cancellation came after records were built, neither branch runs, nothing
                    // is sent and result stays false.
                    lock (syncLock)
                    {
                        SyncSession session = client.Device.SyncSession;
                        List<MediaItem> acceptedItems;

                        // Each step runs only if the previous one succeeded. The single | makes
                        // TrySendHostInfo run even when FilterRequests returns true, and the
                        // branch is taken if either returns true. acceptedItems is assigned by
                        // FilterRequests, which always runs once this point is reached.
                        if (session.SendFileList(recordsByKind)
                            && session.SendFiles(recordsByKind)
                            && (session.FilterRequests(items, out acceptedItems) | session.TrySendHostInfo()))
                        {
                            // The database file is opened before results are applied and written
                            // after. A null stream skips the write and rename, but the results are
                            // still applied.
                            AfcFileStream stream = client.OpenFile(StringTable.Get(24697), FileAccess.Write, FileShare.ReadWrite, FileMode.Create);

                            lock (children)
                            {
                                for (int i = 0; i < items.Count; i++)
                                {
                                    MediaItem item = items[i];

                                    // Each outcome follows the track's state now, matching the
                                    // branch that built its record. Loaded tracks are removed from
                                    // the cache and from this library. New tracks are created in
                                    // the cache only if the device accepted them. Titled tracks
                                    // get their titles updated in the cache.
                                    if (item.Track.IsLoaded)
                                    {
                                        TrackConverter.TryRemoveTrack(_cacheSource, item.Id);
                                        item.Track.NotifyState(true);
                                        RemoveChild(item.Track);
                                    }
                                    else if (item.Track.HasNoSource)
                                    {
                                        if (acceptedItems.Contains(item))
                                        {
                                            item.Track.Source = TrackConverter.CreateTrackFromItem(_cacheSource, item);
                                            // The track's path becomes the target path chosen by
                                            // CreateNewItem.
                                            item.Track.Path = item.TargetPath;
                                            item.Track.ApplySnapshot(true, item.Metadata);
                                        }
                                        else
                                        {
                                            item.Track.ApplySnapshot(false, item.Metadata);
                                        }
                                    }
                                    else if (item.Track.IsTitled)
                                    {
                                        item.Track.Source = TrackConverter.UpdateTrackTitles(_cacheSource, item);
                                        item.Track.NotifyCommitted(true);
                                    }
                                }

                                bool rewritten;
                                // After a successful write the file is renamed. The middle part of
                                // the new name is added only when TryWriteDatabase reports
                                // rewritten as true.
                                if (stream != null && TrackConverter.TryWriteDatabase(stream, _cacheSource, out rewritten))
                                {
                                    string newName = string.Concat(
                                        StringTable.Get(24766),
                                        rewritten ? StringTable.Get(24823) : "",
                                        StringTable.Get(24826));
                                    client.RenamePath(StringTable.Get(24697), newName);
                                }
                            }

                            result = true;
                        }
                        else
                        {
                            // On any failed step the session is told, and each item is reverted
                            // with the negative outcome for its state. Nothing is written to the
                            // cache, and the database file is never opened.
                            session.SendSyncFailure();

                            for (int i = 0; i < items.Count; i++)
                            {
                                MediaItem item = items[i];

                                if (item.Track.IsLoaded)
                                {
                                    item.Track.NotifyState(false);
                                }
                                else if (item.Track.HasNoSource)
                                {
                                    item.Track.ApplySnapshot(false, item.Metadata);
                                }
                                else if (item.Track.IsTitled)
                                {
                                    item.Track.NotifyCommitted(false);
                                }
                            }

                            result = false;
                        }
                    }
                }
            }

            // Also reached when the gate was cancelled before the scan started.
            gate.Complete();
            return result;
        }

        /// <summary>
        /// Builds a MediaItem with a random, unused id and a target path, returned through newItem;
        /// the caller sets Track and SourcePath. It reads children without locking, so the caller
        /// must hold the children lock.
        /// </summary>
        private void CreateNewItem(TrackMetadata metadata, List<MediaItem> pendingItems, out MediaItem newItem)
        {
            Random random = new Random();
            byte[] idBytes = new byte[8];
            char[] letters = new char[4];
            string kindName = metadata.KindName;
            DataInfo kind = GetDataKind(metadata.MediaKind);
            long id = -1L;
            string path;

            // Kinds other than Music and Ringtone keep an empty path, and for them the loop below
            // varies only the id.
            switch (kind.Kind)
            {
                case DataInfo.DataKind.Music:
                    path = string.Concat(StringTable.Get(24831), kindName);
                    break;
                case DataInfo.DataKind.Ringtone:
                    path = string.Concat(StringTable.Get(24890), kindName);
                    break;
                default:
                    path = "";
                    break;
            }

            // Pick a random id and file name that neither an existing nor a pending track uses
            bool taken = true;
            // Stops at the first id and path that are both free, or after 10000 draws; newItem
            // gets the last pair drawn.
            for (int attempt = 0; attempt < 10000 && taken; attempt++)
            {
                random.NextBytes(idBytes);
                id = BitConverter.ToInt64(idBytes, 0);

                switch (kind.Kind)
                {
                    case DataInfo.DataKind.Music:
                        // Music paths use one of 50 folders and four uppercase letters (character
                        // codes 65 to 90), giving 50 × 26^4 = 22,848,800 names per kindName.
                        // Example: folderIndex 7 and letters QRBX give the table prefix, then 7
                        // formatted with the table format string, the separator, QRBX, and
                        // kindName.
                        int folderIndex = random.Next(50);
                        for (int i = 0; i < letters.Length; i++)
                        {
                            letters[i] = (char)random.Next(65, 91);
                        }
                        path = string.Concat(
                            StringTable.Get(24949),
                            folderIndex.ToString(StringTable.Get(24994)),
                            StringTable.Get(6595),
                            new string(letters),
                            kindName);
                        break;
                    case DataInfo.DataKind.Ringtone:
                        for (int i = 0; i < letters.Length; i++)
                        {
                            letters[i] = (char)random.Next(65, 91);
                        }
                        // Ringtone names use only the four letters, so there are 26^4 = 456,976
                        // names per kindName.
                        path = string.Concat(StringTable.Get(24999), new string(letters), kindName);
                        break;
                }

                taken = false;

                // Existing paths are compared after trimming leading slashes and ignoring case, so
                // neither a leading slash nor a difference in case hides a clash.
                for (int i = 0; i < children.Count; i++)
                {
                    MediaTrack track = children[i];
                    if (track.SourceId == id
                        || (track.Path != null && string.Equals(track.Path.TrimStart('/'), path, StringComparison.OrdinalIgnoreCase)))
                    {
                        taken = true;
                        break;
                    }
                }

                // Pending items are checked too, since their ids and paths are not in children
                // yet.
                if (!taken && pendingItems != null)
                {
                    for (int i = 0; i < pendingItems.Count; i++)
                    {
                        MediaItem pending = pendingItems[i];
                        if (pending.Id == id
                            || (pending.TargetPath != null && string.Equals(pending.TargetPath.TrimStart('/'), path, StringComparison.OrdinalIgnoreCase)))
                        {
                            taken = true;
                            break;
                        }
                    }
                }
            }

            var createdItem = new MediaItem();
            createdItem.Id = id;
            createdItem.TargetPath = path;
            createdItem.Kind = kind;
            createdItem.Metadata = metadata;
            newItem = createdItem;
        }

        /// <summary>
        /// Every type other than Book, Ringtone and VoiceMemo, including the video and podcast
        /// types, maps to Music.
        /// </summary>
        private DataInfo GetDataKind(TracksSectionType type)
        {
            switch (type)
            {
                case TracksSectionType.Book:
                    return DataInfo.Book;
                case TracksSectionType.Ringtone:
                    return DataInfo.Ringtone;
                case TracksSectionType.VoiceMemo:
                    return DataInfo.VoiceMemo;
                default:
                    return DataInfo.Music;
            }
        }

        /// <summary>
        /// Builds the batch header: a record with a fixed type value and the cache source id, plus
        /// a nested dictionary holding the cache version between two -1 entries.
        /// </summary>
        private Dictionary<string, object> CreateHeaderRecord()
        {
            var dictionary = new Dictionary<string, object>();
            dictionary[StringTable.Get(25050)] = StringTable.Get(25069);
            dictionary[StringTable.Get(25098)] = _cacheSource.Id;

            var dictionary2 = new Dictionary<string, object>();
            dictionary2[StringTable.Get(10419)] = -1;
            dictionary2[StringTable.Get(10343)] = _cacheSource.Version;
            dictionary2[StringTable.Get(10448)] = -1;

            dictionary[StringTable.Get(25105)] = dictionary2;
            return dictionary;
        }

        /// <summary>
        /// Builds the insert record for a new track: properties, description, playback values and
        /// fixed statistics, tagged with the insert type and the id.
        /// </summary>
        private Dictionary<string, object> CreateInsertRecord(long id, TrackMetadata metadata, long artworkId)
        {
            var properties = new Dictionary<string, object>();
            // Title is always set, even when null or empty; every other text field is added only
            // when it is non-empty.
            properties[StringTable.Get(14306)] = metadata.Title;

            if (!string.IsNullOrEmpty(metadata.TitleSort))
                properties[StringTable.Get(25120)] = metadata.TitleSort;
            if (!string.IsNullOrEmpty(metadata.Artist))
                properties[StringTable.Get(10667)] = metadata.Artist;
            if (!string.IsNullOrEmpty(metadata.ArtistSort))
                properties[StringTable.Get(10678)] = metadata.ArtistSort;
            if (!string.IsNullOrEmpty(metadata.Album))
                properties[StringTable.Get(25139)] = metadata.Album;
            if (!string.IsNullOrEmpty(metadata.AlbumSort))
                properties[StringTable.Get(25152)] = metadata.AlbumSort;
            if (!string.IsNullOrEmpty(metadata.Genre))
                properties[StringTable.Get(14197)] = metadata.Genre;
            if (!string.IsNullOrEmpty(metadata.GenreSort))
                properties[StringTable.Get(14222)] = metadata.GenreSort;
            if (!string.IsNullOrEmpty(metadata.Composer))
                properties[StringTable.Get(10243)] = metadata.Composer;
            if (!string.IsNullOrEmpty(metadata.ComposerSort))
                properties[StringTable.Get(10260)] = metadata.ComposerSort;
            if (!string.IsNullOrEmpty(metadata.AlbumArtist))
                properties[StringTable.Get(12447)] = metadata.AlbumArtist;
            if (!string.IsNullOrEmpty(metadata.Comment))
                properties[StringTable.Get(14985)] = metadata.Comment;

            // The artwork id is referenced only when the metadata has at least one picture,
            // matching the Artwork that ScanTracks sets.
            if (metadata.Pictures.Count > 0)
                properties[StringTable.Get(10732)] = artworkId;

            ulong durationMs = 0ul;

            // Numeric fields are written only when positive, so zero means the field is absent.
            if (metadata.TrackNumber > 0u)
                properties[StringTable.Get(14624)] = metadata.TrackNumber;

            // Milliseconds are truncated: for example, 205.6789 seconds gives 205678.
            if (metadata.Duration > TimeSpan.Zero)
                durationMs = (ulong)metadata.Duration.TotalMilliseconds;

            if (metadata.DiscNumber > 0u)
                properties[StringTable.Get(11485)] = metadata.DiscNumber;
            if (metadata.TrackCount > 0u)
                properties[StringTable.Get(14359)] = metadata.TrackCount;
            if (metadata.DiscCount > 0u)
                properties[StringTable.Get(11462)] = metadata.DiscCount;
            if (metadata.Year > 0u)
                properties[StringTable.Get(14338)] = metadata.Year;

            // Whole seconds between DateAdded and the reference moment built here, truncated
            // toward zero. A DateAdded before that moment gives a negative value.
            properties[StringTable.Get(13158)] = (long)(metadata.DateAdded - new DateTime(2001, 1, 1)).TotalSeconds;

            // Each media kind sets its own flag keys plus one shared boolean key. VoiceMemo sets
            // the same keys as Audio, and kinds not listed fall back on IsVideo.
            switch (metadata.MediaKind)
            {
                case TracksSectionType.Audio:
                    properties[StringTable.Get(25175)] = true;
                    properties[StringTable.Get(14736)] = false;
                    break;
                case TracksSectionType.Video:
                    properties[StringTable.Get(25190)] = true;
                    properties[StringTable.Get(14736)] = true;
                    break;
                case TracksSectionType.AudioAndVideo:
                    properties[StringTable.Get(25207)] = true;
                    properties[StringTable.Get(14736)] = true;
                    break;
                case TracksSectionType.Podcast:
                    properties[StringTable.Get(15336)] = true;
                    properties[StringTable.Get(14736)] = true;
                    break;
                case TracksSectionType.VideoPodcast:
                    properties[StringTable.Get(15336)] = true;
                    properties[StringTable.Get(25190)] = true;
                    properties[StringTable.Get(14736)] = true;
                    break;
                case TracksSectionType.TVShow:
                    properties[StringTable.Get(25236)] = true;
                    properties[StringTable.Get(14736)] = true;
                    break;
                case TracksSectionType.Book:
                    properties[StringTable.Get(25257)] = true;
                    properties[StringTable.Get(14736)] = false;
                    break;
                case TracksSectionType.Audiobook:
                    properties[StringTable.Get(25272)] = true;
                    properties[StringTable.Get(14736)] = true;
                    break;
                case TracksSectionType.Ringtone:
                    properties[StringTable.Get(25299)] = true;
                    properties[StringTable.Get(14736)] = true;
                    // Ringtone durations of 30000 ms or more are clamped to 29978: 31500 becomes
                    // 29978, while 12300 stays as it is.
                    if (durationMs >= 30000ul)
                    {
                        durationMs = 29978ul;
                    }
                    break;
                case TracksSectionType.ItunesU:
                    properties[StringTable.Get(15157)] = true;
                    // IsVideo is compared with true, so a null or false value counts as not video.
                    if (metadata.IsVideo == true)
                    {
                        properties[StringTable.Get(25190)] = true;
                    }
                    properties[StringTable.Get(14736)] = true;
                    break;
                case TracksSectionType.VoiceMemo:
                    properties[StringTable.Get(25175)] = true;
                    properties[StringTable.Get(14736)] = false;
                    break;
                default:
                    if (metadata.IsVideo == true)
                    {
                        properties[StringTable.Get(25190)] = true;
                        properties[StringTable.Get(14736)] = true;
                    }
                    else
                    {
                        properties[StringTable.Get(25175)] = true;
                        properties[StringTable.Get(14736)] = false;
                    }
                    break;
            }

            // A duration of zero, from a missing or non-positive Duration, leaves the key out.
            if (durationMs > 0ul)
                properties[StringTable.Get(14864)] = durationMs;

            var description = new Dictionary<string, object>();
            description[StringTable.Get(10164)] = metadata.Description;

            var playback = new Dictionary<string, object>();
            // The playback value is 502 when the description contains either table string,
            // ignoring case. Otherwise it is 302 when Bpm is below 2 and 301 from 2 up.
            if (metadata.Description != null
                && (metadata.Description.IndexOf(StringTable.Get(25322), StringComparison.OrdinalIgnoreCase) >= 0
                    || metadata.Description.IndexOf(StringTable.Get(7041), StringComparison.OrdinalIgnoreCase) >= 0))
            {
                playback[StringTable.Get(15970)] = 502;
            }
            else
            {
                playback[StringTable.Get(15970)] = metadata.Bpm < 2 ? 302 : 301;
            }

            playback[StringTable.Get(16899)] = metadata.Rating;
            playback[StringTable.Get(16018)] = metadata.DurationTicks;
            playback[StringTable.Get(15995)] = metadata.PlayCount;

            var record = new Dictionary<string, object>();
            record[StringTable.Get(25050)] = StringTable.Get(25329);
            record[StringTable.Get(25098)] = id;
            record[StringTable.Get(25354)] = properties;
            record[StringTable.Get(14409)] = description;
            record[StringTable.Get(25363)] = playback;

            // Statistics start at fixed values, false and zeros, for every new track.
            var statistics = new Dictionary<string, object>();
            statistics[StringTable.Get(11673)] = false;
            statistics[StringTable.Get(11758)] = 0;
            statistics[StringTable.Get(11727)] = 0;
            statistics[StringTable.Get(11849)] = 0;
            statistics[StringTable.Get(11818)] = 0;
            record[StringTable.Get(25390)] = statistics;

            if (metadata.MediaKind == TracksSectionType.Ringtone)
            {
                var ringtone = new Dictionary<string, string>();
                // Writes the id's eight bytes, in BitConverter order (which follows the machine's
                // byte order), as hex text. BitConverter.ToString joins the byte pairs with
                // hyphens, and the Replace call removes the table string from that text.
                ringtone[StringTable.Get(25438)] = BitConverter.ToString(BitConverter.GetBytes(id)).Replace(StringTable.Get(5892), "");
                record[StringTable.Get(25411)] = ringtone;
            }

            return record;
        }

        /// <summary>
        /// A delete record carries only the type and the id.
        /// </summary>
        private Dictionary<string, object> CreateDeleteRecord(long id)
        {
            var record = new Dictionary<string, object>();
            record[StringTable.Get(25050)] = StringTable.Get(25447);
            record[StringTable.Get(25098)] = id;
            return record;
        }

        /// <summary>
        /// Update records carry only the title and, when non-empty, the sort title, under the same
        /// keys the insert record uses.
        /// </summary>
        private Dictionary<string, object> CreateUpdateRecord(long id, TrackMetadata metadata)
        {
            var properties = new Dictionary<string, object>();
            properties[StringTable.Get(14306)] = metadata.Title;

            if (!string.IsNullOrEmpty(metadata.TitleSort))
                properties[StringTable.Get(25120)] = metadata.TitleSort;

            var record = new Dictionary<string, object>();
            record[StringTable.Get(25050)] = StringTable.Get(25472);
            record[StringTable.Get(25098)] = id;
            record[StringTable.Get(25354)] = properties;
            return record;
        }

        /// <summary>
        /// Passes a track's state change on to TrackFiltered subscribers.
        /// </summary>
        private void track_StateChanged(MediaTrack track, bool state)
        {
            OnTrackFiltered(track, state);
        }

        /// <summary>
        /// A track's Loading event reaches subscribers as TrackAdded.
        /// </summary>
        private void track_Loading(MediaTrack track)
        {
            OnTrackAdded(track);
        }

        public event AppEventHandler<TrackLibrary, MediaTrack> TrackAdded;

        private void OnTrackAdded(MediaTrack track)
        {
            // The handler is copied to a local so that an unsubscribe on another thread between
            // the null check and the call cannot cause a null invocation.
            var handler = TrackAdded;
            if (handler != null)
                handler(this, track);
        }

        public event PropertyChangedHandler<TrackLibrary, MediaTrack, bool> TrackFiltered;

        private void OnTrackFiltered(MediaTrack track, bool state)
        {
            // Copied to a local for the same reason as in OnTrackAdded.
            var handler = TrackFiltered;
            if (handler != null)
                handler(this, track, state);
        }
    }
}
