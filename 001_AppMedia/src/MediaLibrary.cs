/*
 * Loads a media library database into in-memory dictionaries inside one transaction, then serves
 * its items through ICacheSource as LibraryTrack wrappers. Open builds a ConnectionFactory and
 * calls Load, and either a null path or a failed load makes Open return null. Each LibraryTrack
 * keeps a reference to its MediaLibrary and joins its item to related records by key, once, in its
 * constructor. Its getters then read only those cached references, returning null or 0 where a
 * join found nothing. The dictionaries filled by Load are the state shared between the library and
 * every track built from it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace App.Media
{
    /// <summary>
    /// Instances come only from Open, so a caller never sees a library that failed to load.
    /// </summary>
    internal sealed class MediaLibrary : ICacheSource
    {
        private ConnectionFactory connectionFactory;
        /// <summary>
        /// Holds the last row enumerated from the version table, and stays null when that table
        /// yields nothing.
        /// </summary>
        private VersionRecord version;
        /// <summary>
        /// The field initializers give empty collections, and Load replaces each one wholesale with
        /// what its loader returns.
        /// </summary>
        private Dictionary<long, MediaItemRecord> items = new Dictionary<long, MediaItemRecord>();
        private Dictionary<long, PageRecord> pages = new Dictionary<long, PageRecord>();
        private Dictionary<long, NamedRecord> namedRecords = new Dictionary<long, NamedRecord>();
        /// <summary>
        /// Keyed by the value an item stores in Value10, as ResolveCacheEntry shows, not by the
        /// item's own id.
        /// </summary>
        private Dictionary<long, AlbumRecord> cacheEntries = new Dictionary<long, AlbumRecord>();
        private Dictionary<long, ItemRecord> itemRecords = new Dictionary<long, ItemRecord>();
        private Dictionary<long, DocumentRecord> documents = new Dictionary<long, DocumentRecord>();
        private Dictionary<long, DetailedRecord2> detailedRecords = new Dictionary<long, DetailedRecord2>();
        private Dictionary<long, SmartPlaylistRecord> contentRecords = new Dictionary<long, SmartPlaylistRecord>();
        private Dictionary<long, PageEntry> pageEntries = new Dictionary<long, PageEntry>();
        /// <summary>
        /// A list rather than a dictionary, read only by the Size property, which scans all of it.
        /// </summary>
        private List<InvoiceLine> invoiceLines = new List<InvoiceLine>();
        private Dictionary<long, MetricRecord> metrics = new Dictionary<long, MetricRecord>();
        private MediaLibrary(ConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }
        /// <summary>
        /// Callers must check for null, which means either no path was given or Load returned
        /// false.
        /// </summary>
        internal static MediaLibrary Open(string databasePath)
        {
            if (databasePath != null)
            {
                MediaLibrary library = new MediaLibrary(new ConnectionFactory(databasePath));
                if (!library.Load())
                {
                    library = null;
                }
                return library;
            }
            return null;
        }
        /// <summary>
        /// Returns true only when every loader ran without throwing and the commit went through.
        /// </summary>
        private bool Load()
        {
            bool loaded = false;
            using DbConnection connection = connectionFactory.OpenConnection();
            if (connection != null)
            {
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    // With several version rows the last one enumerated wins, and with none the
                    // field keeps its previous value.
                    foreach (KeyValuePair<long, VersionRecord> pair in VersionRecord.LoadAll(connectionFactory, connection, transaction))
                    {
                        version = pair.Value;
                    }
                    // Loaders run in sequence on the same connection and transaction. A throwing
                    // loader leaves the fields assigned before it holding new data, but Open then
                    // drops the instance.
                    items = MediaItemRecord.LoadItems(connectionFactory, connection, transaction);
                    pages = PageRecord.LoadAll(connectionFactory, connection, transaction);
                    namedRecords = NamedRecord.LoadNamedRecords(connectionFactory, connection, transaction);
                    cacheEntries = AlbumRecord.LoadEntries(connectionFactory, connection, transaction);
                    itemRecords = ItemRecord.LoadAll(connectionFactory, connection, transaction);
                    documents = DocumentRecord.LoadAll(connectionFactory, connection, transaction);
                    detailedRecords = DetailedRecord2.LoadDetailedRecords(connectionFactory, connection, transaction);
                    contentRecords = SmartPlaylistRecord.LoadAll(connectionFactory, connection, transaction);
                    pageEntries = PageEntry.LoadAll(connectionFactory, connection, transaction);
                    invoiceLines = InvoiceLine.LoadAll(connectionFactory, connection, transaction);
                    metrics = MetricRecord.LoadAll(connectionFactory, connection, transaction);
                    transaction.Commit();
                    loaded = true;
                }
                catch
                {
                    transaction.Rollback();
                }
                finally
                {
                    if (transaction != null)
                    {
                        transaction.Dispose();
                    }
                }
                connection.Dispose();
            }
            return loaded;
        }
        /// <summary>
        /// Builds a fresh LibraryTrack for every item on each call, so every call repeats all
        /// joins. Entries are keyed by PersistentId, and Dictionary.Add throws if two items share
        /// one.
        /// </summary>
        Dictionary<long, IMediaItem> ICacheSource.GetRecordMap()
        {
            Dictionary<long, IMediaItem> result = new Dictionary<long, IMediaItem>();
            List<MediaItemRecord> list = new List<MediaItemRecord>(items.Values);
            for (int i = 0; i < list.Count; i++)
            {
                result.Add(list[i].PersistentId, new LibraryTrack(this, list[i]));
            }
            return result;
        }
        /// <summary>
        /// Looks up by the items dictionary key and wraps the hit in a new LibraryTrack, so two
        /// calls never return the same object.
        /// </summary>
        IMediaItem ICacheSource.GetEntry(long persistentId)
        {
            MediaItemRecord item;
            if (items.TryGetValue(persistentId, out item))
            {
                return new LibraryTrack(this, item);
            }
            return null;
        }
        /// <summary>
        /// Answers from the metrics table, not from items. It is true only when some metric row has
        /// SecondMetric equal to the id and a non-zero ThirdMetric.
        /// </summary>
        bool ICacheSource.ContainsKey(long persistentId)
        {
            List<MetricRecord> list;
            IdFilter filter = new IdFilter();
            filter.persistentId = persistentId;
            list = new List<MetricRecord>(metrics.Values);
            return list.FindIndex(filter.Matches) >= 0;
        }
        /// <summary>
        /// Gives -1 when no version row was loaded.
        /// </summary>
        long ICacheSource.Id
        {
            get
            {
                if (version != null)
                {
                    return version.VersionId;
                }
                return -1;
            }
        }
        /// <summary>
        /// Gives -1 both when there is no version row and when that row has no PublishedTicks
        /// value.
        /// </summary>
        long ICacheSource.Version
        {
            get
            {
                if (version != null)
                {
                    if (version.PublishedTicks == null)
                    {
                        return -1;
                    }
                    return version.PublishedTicks.Value;
                }
                return -1;
            }
        }
        /// <summary>
        /// Returns the largest Title among invoice lines that parses as a long, or -1 when none
        /// does. For titles "12", "x" and "40" the result is 40. A line parsing to -5 never beats
        /// the starting -1, so it also yields -1.
        /// </summary>
        long ICacheSource.Size
        {
            get
            {
                long parsed;
                long max = -1;
                for (int i = 0; i < invoiceLines.Count; i++)
                {
                    string text = invoiceLines[i].Title;
                    if (long.TryParse(text, out parsed))
                    {
                        if (parsed > max)
                        {
                            max = parsed;
                        }
                    }
                }
                return max;
            }
        }
        Library ICacheSource.TakeSnapshot()
        {
            return null;
        }
        /// <summary>
        /// Joins a single item to its related records by key. Lookups happen once in the
        /// constructor, and a track never re-reads the library's dictionaries afterwards.
        /// </summary>
        private sealed class LibraryTrack : IMediaItem
        {
            private MediaLibrary library;
            private MediaItemRecord item;
            private PageRecord page;
            private NamedRecord namedRecord;
            private AlbumRecord cacheEntry;
            private ItemRecord itemRecord;
            private DocumentRecord document;
            private DetailedRecord2 detailedRecord;
            private SmartPlaylistRecord contentRecord;
            public LibraryTrack(MediaLibrary library, MediaItemRecord item)
            {
                this.library = library;
                this.item = item;
                // ResolveItemRecord reads cacheEntry, so ResolveCacheEntry must run before it or
                // the item record is never found.
                ResolvePage();
                ResolveNamedRecord();
                ResolveCacheEntry();
                ResolveItemRecord();
                ResolveDocument();
                ResolveDetailedRecord();
                ResolveContentRecord();
            }
            private void ResolvePage()
            {
                // Pages share the item's PersistentId as their key.
                if (!library.pages.TryGetValue(item.PersistentId, out page))
                {
                    page = null;
                }
            }
            private void ResolveNamedRecord()
            {
                // No OptionalValue5 means no key to join on, so the named record is left null.
                if (item.OptionalValue5 != null)
                {
                    if (!library.namedRecords.TryGetValue(item.OptionalValue5.Value, out namedRecord))
                    {
                        namedRecord = null;
                    }
                    return;
                }
                namedRecord = null;
            }
            private void ResolveCacheEntry()
            {
                // Joined through Value10. A miss here also forces itemRecord to null later.
                if (!library.cacheEntries.TryGetValue(item.Value10, out cacheEntry))
                {
                    cacheEntry = null;
                }
            }
            private void ResolveItemRecord()
            {
                if (cacheEntry != null)
                {
                    // Second hop of a chained join, using the cache entry's Size as the key into
                    // itemRecords.
                    if (!library.itemRecords.TryGetValue(cacheEntry.Size, out itemRecord))
                    {
                        itemRecord = null;
                    }
                    return;
                }
                itemRecord = null;
            }
            private void ResolveDocument()
            {
                if (!library.documents.TryGetValue(item.Value5, out document))
                {
                    document = null;
                }
            }
            private void ResolveDetailedRecord()
            {
                // Value19 is used as the key both here and in ResolveContentRecord, against two
                // different dictionaries.
                if (!library.detailedRecords.TryGetValue(item.Value19, out detailedRecord))
                {
                    detailedRecord = null;
                }
            }
            private void ResolveContentRecord()
            {
                if (!library.contentRecords.TryGetValue(item.Value19, out contentRecord))
                {
                    contentRecord = null;
                }
            }
            public long GetPersistentId()
            {
                return item.PersistentId;
            }
            /// <summary>
            /// Needs both a non-empty named-record Title and a non-empty page MediaPath, otherwise
            /// null. Title is the base and "Media\" plus MediaPath is appended. For example, a base
            /// of "D:\Lib" with MediaPath "F01\a.mp3" gives "D:\Lib\Media\F01\a.mp3" on Windows,
            /// because Path.Combine inserts the separator when the base lacks one.
            /// </summary>
            public string GetUrl()
            {
                if (namedRecord != null && !String.IsNullOrEmpty(namedRecord.Title))
                {
                    if (page != null && !String.IsNullOrEmpty(page.MediaPath))
                    {
                        return Path.Combine(namedRecord.Title, "Media" + "\\" + page.MediaPath);
                    }
                    return null;
                }
                return null;
            }
            /// <summary>
            /// Each getter from here on reads one field of one joined record and returns null when
            /// that join failed, so a missing record never throws.
            /// </summary>
            public string GetTitle()
            {
                if (page != null)
                {
                    return page.Title;
                }
                return null;
            }
            public string GetArtist()
            {
                if (page != null)
                {
                    return page.Artist;
                }
                return null;
            }
            public string GetAlbum()
            {
                if (cacheEntry != null)
                {
                    return cacheEntry.Name;
                }
                return null;
            }
            public string GetGenre()
            {
                if (cacheEntry != null)
                {
                    return cacheEntry.Title;
                }
                return null;
            }
            public string GetComment()
            {
                if (document != null)
                {
                    return document.Title;
                }
                return null;
            }
            public string GetCodec()
            {
                if (document != null)
                {
                    return document.Author;
                }
                return null;
            }
            public string GetFormat()
            {
                if (itemRecord != null)
                {
                    return itemRecord.Name;
                }
                return null;
            }
            public string GetPath()
            {
                if (itemRecord != null)
                {
                    return itemRecord.Title;
                }
                return null;
            }
            public string GetFileName()
            {
                if (detailedRecord != null)
                {
                    return detailedRecord.Title;
                }
                return null;
            }
            public string GetCopyright()
            {
                if (contentRecord != null)
                {
                    return contentRecord.Summary;
                }
                return null;
            }
            public string GetLyrics()
            {
                if (contentRecord != null)
                {
                    return contentRecord.Title;
                }
                return null;
            }
            /// <summary>
            /// Reports 0 both when the page is missing and when it has no track number, so a caller
            /// cannot tell these two cases apart from a real 0.
            /// </summary>
            public int GetTrackNumber()
            {
                if (page != null)
                {
                    if (page.TrackNumber != null)
                    {
                        return (int)(page.TrackNumber.Value);
                    }
                    return 0;
                }
                return 0;
            }
            /// <summary>
            /// Maps the item's kind onto a section. The four ItunesU kinds all collapse to one
            /// section, MusicVideo maps to AudioAndVideo, and any kind not listed becomes Unknown.
            /// </summary>
            public WelteVio.Media.TracksSectionType GetTracksSection()
            {
                WelteVio.Media.TracksSectionType section;
                switch (item.Kind)
                {
                case MediaItemRecord.ItemType.Podcast:
                    section = WelteVio.Media.TracksSectionType.Podcast;
                    break;
                case MediaItemRecord.ItemType.Audiobook:
                    section = WelteVio.Media.TracksSectionType.Audiobook;
                    break;
                case MediaItemRecord.ItemType.VideoPodcast:
                    section = WelteVio.Media.TracksSectionType.VideoPodcast;
                    break;
                case MediaItemRecord.ItemType.Audio:
                    section = WelteVio.Media.TracksSectionType.Audio;
                    break;
                case MediaItemRecord.ItemType.ItunesU:
                case MediaItemRecord.ItemType.ItunesUVideo:
                case MediaItemRecord.ItemType.ItunesU2:
                case MediaItemRecord.ItemType.ItunesUVideo2:
                    section = WelteVio.Media.TracksSectionType.ItunesU;
                    break;
                case MediaItemRecord.ItemType.TVShow:
                    section = WelteVio.Media.TracksSectionType.TVShow;
                    break;
                case MediaItemRecord.ItemType.MusicVideo:
                    section = WelteVio.Media.TracksSectionType.AudioAndVideo;
                    break;
                case MediaItemRecord.ItemType.Video:
                    section = WelteVio.Media.TracksSectionType.Video;
                    break;
                default:
                    section = WelteVio.Media.TracksSectionType.Unknown;
                    break;
                }
                return section;
            }
            /// <summary>
            /// Size is returned unchanged, with no unit conversion. A track without a page
            /// reports 0.
            /// </summary>
            public long GetSize()
            {
                if (page != null)
                {
                    return page.Size;
                }
                return 0L;
            }
            public System.DateTime GetModifiedTime()
            {
                System.DateTime time;
                if (page != null)
                {
                    // ModifiedTime counts seconds from this fixed epoch. For example, 86400 gives one
                    // day after it. A track with no page reports the epoch itself.
                    time = new System.DateTime(2001, 1, 1);
                    time = time.AddSeconds(page.ModifiedTime);
                    return time;
                }
                time = new System.DateTime(2001, 1, 1);
                return time;
            }
        }
        /// <summary>
        /// Carries the id into an instance method so that it can be passed to List.FindIndex as a
        /// predicate.
        /// </summary>
        private sealed class IdFilter
        {
            public long persistentId;
            public IdFilter()
            {
            }
            /// <summary>
            /// A row whose SecondMetric matches but whose ThirdMetric is 0 counts as no match.
            /// </summary>
            public bool Matches(MetricRecord record)
            {
                if (record.SecondMetric == persistentId)
                {
                    return record.ThirdMetric != 0;
                }
                return false;
            }
        }
    }
}
