using System;
using System.Collections.Generic;
using System.IO;
using WelteVio.Media;

namespace App.Media {
    /// <summary>
    /// Joins the device's track database and media library into a TrackLibrary, and applies the
    /// results of a sync back to them.
    /// </summary>
    internal static class TrackConverter {
        /// <summary>
        /// The device's tracks from its media library and its binary database, joined in that order,
        /// so the media library's values come first. Null when neither can be read.
        /// </summary>
        internal static TrackLibrary CreateTrackLibrary(AfcFileStream database, string libraryPath, string name) {
            List<ICacheSource> sources = new List<ICacheSource>();
            MediaLibrary mediaLibrary = MediaLibrary.Open(libraryPath);
            if (mediaLibrary != null) {
                sources.Add(mediaLibrary);
            }
            TrackDatabase trackDatabase = ReadDatabase(database);
            if (trackDatabase != null) {
                sources.Add(trackDatabase);
            }
            if (sources.Count == 0) {
                return null;
            }
            return new TrackLibrary(name, new CompositeResolver(sources.ToArray()));
        }

        /// <summary>
        /// Null without a file, or when it cannot be copied or read as a database.
        /// </summary>
        private static TrackDatabase ReadDatabase(AfcFileStream database) {
            if (database == null) {
                return null;
            }
            try {
                MemoryStream buffer = new MemoryStream();
                return database.CopyTo(buffer, 4096, false) ? TrackDatabase.Read(buffer.ToArray()) : null;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Takes the record of a track the device removed out of the database. False when the
        /// database holds no record of the id.
        /// </summary>
        internal static bool TryRemoveTrack(ICacheSource source, long id) {
            Library library = source.TakeSnapshot();
            return library != null && TrackDatabase.GetTracks(library, false).RemoveAll(record => record.PersistentId == id) > 0;
        }

        /// <summary>
        /// The record of a file the device accepted, under the item's id and device path, added to
        /// the database (a tracks block is made when there is none): the track's new source.
        /// </summary>
        internal static IMediaItem CreateTrackFromItem(ICacheSource source, MediaItem item) {
            TrackMetadata metadata = item.Metadata;
            TrackRecord record = new TrackRecord();
            record.PersistentId = item.Id;
            record.Kind = GetTrackType(metadata);
            record.ModifiedDate = metadata.DateAdded;
            record.TotalLength = (uint)metadata.FileSize;
            record.TrackLength = (uint)metadata.Duration.TotalMilliseconds;
            record.TrackIndex = (ushort)metadata.TrackNumber;
            record.TrackCount = (ushort)metadata.TrackCount;
            TrackDatabase.SetText(record, DataAtom.DataObjectType.Location, item.TargetPath);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.Title, metadata.Title);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.TitleSort, metadata.TitleSort);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.Artist, metadata.Artist);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.ArtistSort, metadata.ArtistSort);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.Album, metadata.Album);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.AlbumSort, metadata.AlbumSort);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.AlbumArtist, metadata.AlbumArtist);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.Genre, metadata.Genre);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.Composer, metadata.Composer);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.ComposerSort, metadata.ComposerSort);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.Comment, metadata.Comment);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.Description, metadata.Description);
            Library library = source.TakeSnapshot();
            if (library != null) {
                TrackDatabase.GetTracks(library, true).Add(record);
            }
            return new TrackDatabase.RecordTrack(record);
        }

        /// <summary>
        /// Gives the item's record the item's title and title sort: the track's source then. A
        /// track the database holds no record of keeps its source.
        /// </summary>
        internal static IMediaItem UpdateTrackTitles(ICacheSource source, MediaItem item) {
            Library library = source.TakeSnapshot();
            TrackRecord record = library != null ? TrackDatabase.FindTrack(library, item.Id) : null;
            if (record == null) {
                return item.Track.Source;
            }
            TrackDatabase.SetText(record, DataAtom.DataObjectType.Title, item.Metadata.Title);
            TrackDatabase.SetText(record, DataAtom.DataObjectType.TitleSort, item.Metadata.TitleSort);
            return new TrackDatabase.RecordTrack(record);
        }

        /// <summary>
        /// Writes the source's database to the stream; rewritten tells that it was written deflated.
        /// False when the source has no database, or it cannot be serialized or written.
        /// </summary>
        internal static bool TryWriteDatabase(AfcFileStream stream, ICacheSource source, out bool rewritten) {
            Library library = source.TakeSnapshot();
            rewritten = library is CompressedAtom;
            if (library == null) {
                return false;
            }
            MemoryStream buffer = new MemoryStream();
            try {
                library.Write(buffer);
            }
            catch {
                return false;
            }
            return stream.CopyFrom(buffer, 4096, true);
        }

        /// <summary>
        /// The record kind of a file to send, as the insert record names its kind: a book by its
        /// extension, iTunes U and an unknown kind by whether it is video.
        /// </summary>
        private static TrackRecord.TrackType GetTrackType(TrackMetadata metadata) {
            switch (metadata.MediaKind) {
                case TracksSectionType.Audio:
                    return TrackRecord.TrackType.Audio;
                case TracksSectionType.Video:
                    return TrackRecord.TrackType.Video;
                case TracksSectionType.AudioAndVideo:
                    return TrackRecord.TrackType.AudioAndVideo;
                case TracksSectionType.Podcast:
                    return TrackRecord.TrackType.Podcast;
                case TracksSectionType.VideoPodcast:
                    return TrackRecord.TrackType.VideoPodcast;
                case TracksSectionType.TVShow:
                    return TrackRecord.TrackType.TVShow;
                case TracksSectionType.Book:
                    return string.Equals(metadata.KindName, ".pdf", StringComparison.OrdinalIgnoreCase) ? TrackRecord.TrackType.PdfBook : TrackRecord.TrackType.EpubBook;
                case TracksSectionType.Audiobook:
                    return TrackRecord.TrackType.Audiobook;
                case TracksSectionType.Ringtone:
                    return TrackRecord.TrackType.Ringtone;
                case TracksSectionType.ItunesU:
                    return metadata.IsVideo == true ? TrackRecord.TrackType.ITunesUVideo : TrackRecord.TrackType.ITunesU;
                case TracksSectionType.VoiceMemo:
                    return TrackRecord.TrackType.VoiceMemo;
                default:
                    return metadata.IsVideo == true ? TrackRecord.TrackType.Video : TrackRecord.TrackType.Audio;
            }
        }

        /// <summary>
        /// The section of a record kind: music video is audio and video, the iTunes U kinds, books
        /// and TV shows are one section each; Unknown for a kind of no section.
        /// </summary>
        internal static TracksSectionType GetSectionType(TrackRecord.TrackType kind) {
            switch (kind) {
                case TrackRecord.TrackType.Audio:
                    return TracksSectionType.Audio;
                case TrackRecord.TrackType.Video:
                    return TracksSectionType.Video;
                case TrackRecord.TrackType.AudioAndVideo:
                case TrackRecord.TrackType.MusicVideo:
                    return TracksSectionType.AudioAndVideo;
                case TrackRecord.TrackType.Podcast:
                    return TracksSectionType.Podcast;
                case TrackRecord.TrackType.VideoPodcast:
                    return TracksSectionType.VideoPodcast;
                case TrackRecord.TrackType.TVShow:
                case TrackRecord.TrackType.TVShowAndMusic:
                    return TracksSectionType.TVShow;
                case TrackRecord.TrackType.EpubBook:
                case TrackRecord.TrackType.PdfBook:
                    return TracksSectionType.Book;
                case TrackRecord.TrackType.Audiobook:
                    return TracksSectionType.Audiobook;
                case TrackRecord.TrackType.Ringtone:
                    return TracksSectionType.Ringtone;
                case TrackRecord.TrackType.ITunesUGroup:
                case TrackRecord.TrackType.ITunesU:
                case TrackRecord.TrackType.ITunesUVideo:
                    return TracksSectionType.ItunesU;
                case TrackRecord.TrackType.VoiceMemo:
                    return TracksSectionType.VoiceMemo;
                default:
                    return TracksSectionType.Unknown;
            }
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
