using System;
using System.Collections.Generic;
using System.Linq;
using App.Media;
using WelteVio.Media;
using Xunit;

namespace AppMedia.Tests {
    public class TrackLibraryTests {
        internal sealed class Item : IMediaItem {
            internal long Id;
            internal string Url, Title, Artist, Album;
            internal TracksSectionType Section = TracksSectionType.Audio;
            internal long Size = 100;
            internal DateTime Modified = new DateTime(2020, 1, 1);

            public long GetPersistentId() { return Id; }
            public string GetTitle() { return Title; }
            public string GetArtist() { return Artist; }
            public string GetAlbum() { return Album; }
            public string GetGenre() { return null; }
            public string GetComment() { return null; }
            public string GetCodec() { return null; }
            public string GetFormat() { return null; }
            public string GetPath() { return null; }
            public string GetFileName() { return null; }
            public string GetCopyright() { return null; }
            public string GetLyrics() { return null; }
            public int GetTrackNumber() { return 0; }
            public TracksSectionType GetTracksSection() { return Section; }
            public string GetUrl() { return Url; }
            public long GetSize() { return Size; }
            public DateTime GetModifiedTime() { return Modified; }
        }

        private sealed class Cache : ICacheSource {
            internal Dictionary<long, IMediaItem> Items = new Dictionary<long, IMediaItem>();
            internal long Marked = -1;

            public Dictionary<long, IMediaItem> GetRecordMap() { return new Dictionary<long, IMediaItem>(Items); }
            public IMediaItem GetEntry(long id) { return Items[id]; }
            public bool ContainsKey(long id) { return id == Marked; }
            public long Id { get { return 1; } }
            public long Version { get { return 1; } }
            public long Size { get { return Items.Count; } }
            public Library TakeSnapshot() { return null; }
        }

        internal static TrackLibrary Build(params Item[] items) {
            Cache cache = new Cache();
            foreach (Item item in items)
                cache.Items[item.Id] = item;
            cache.Marked = 5;
            return new TrackLibrary("Device", cache);
        }

        private static TrackLibrary Blue() {
            return Build(
                new Item { Id = 1, Url = "a.mp3", Album = "Blue", Artist = "X", Title = "A", Modified = new DateTime(2021, 1, 1) },
                new Item { Id = 2, Url = "b.mp3", Album = "Blue", Artist = "Y", Title = "B", Size = 50 });
        }

        private static TracksSection Section(TrackLibrary library, TracksSectionType type) {
            TracksSection section;
            Assert.True(library.TryGetSection(type, out section));
            return section;
        }

        [Fact]
        public void TreeIsBuiltFromTheCacheAndSearched() {
            // Item 3 is read through a cache that joins two sources: the first one's values win.
            Item partial = new Item { Id = 3, Album = "Kept", Modified = new DateTime(2001, 6, 1), Section = TracksSectionType.Unknown };
            Item full = new Item { Id = 3, Url = "c.m4v", Title = "C", Album = "Lost", Size = 10, Section = TracksSectionType.Video };
            TrackLibrary library = Build(
                new Item { Id = 1, Url = "a.mp3", Album = "Blue", Artist = "X" },
                new Item { Id = 2, Url = "b.mp3", Album = "Blue", Artist = "Y", Size = 50 },
                new Item { Id = 4, Album = "No url" },
                new Item { Id = 5, Url = "e.mp3", Album = "Marked" });
            Cache joined = new Cache();
            joined.Items[3] = new TagMetadataCache(3, partial, full);
            joined.Items[6] = new Item { Id = 6, Url = "f.mp3", Section = TracksSectionType.Unknown, Title = "F" };
            TrackLibrary other = new TrackLibrary("Other", joined);

            Assert.Equal(new long?[] { 1, 2, 5 }, library.Children.Select(t => t.SourceId).OrderBy(id => id));
            Assert.Equal(250, library.TotalSize);
            Assert.True(library.Children.Single(t => t.SourceId == 5).IsLoaded);
            TracksSection audio = Section(library, TracksSectionType.Audio);
            Assert.Equal(new[] { "a.mp3", "b.mp3" }, audio.Children.Select(t => t.Path).OrderBy(p => p));
            LabeledItem blue = Assert.Single(audio.Albums);
            Assert.Equal("Blue", blue.Name);
            Assert.Equal(150, blue.TotalSize);
            Assert.Equal(new[] { "X", "Y" }, audio.Artists.Select(a => a.Name).OrderBy(n => n));
            Assert.All(audio.Children, t => Assert.Same(audio.Genres.Single(), t.Genre));
            TracksSection book;
            Assert.Contains(TracksSectionType.Book, library.SectionTypes);
            Assert.False(library.TryGetSection(TracksSectionType.Book, out book));

            MediaTrack joinedTrack = other.Children.Single(t => t.SortTitle == "C");
            Assert.Equal("Kept", joinedTrack.AlbumName);
            Assert.Equal(TracksSectionType.Video, joinedTrack.SectionType);
            Assert.Equal(new DateTime(2020, 1, 1), joinedTrack.DateAdded);
            // Only the section of unknown type is searched.
            Assert.Null(other.FindTrack(t => t.SortTitle == "C"));
            Assert.Equal(new[] { "f.mp3" }, other.Tracks.Select(t => t.Path));
            Assert.Equal("f.mp3", other.FindTracks(t => t.SortTitle == "F").Single().Path);
        }

        [Fact]
        public void RemovedGroupMarksItsTracksAndSyncResultsAreReported() {
            TrackLibrary library = Blue();
            TracksSection audio = Section(library, TracksSectionType.Audio);
            List<MediaTrack> added = new List<MediaTrack>();
            List<bool> filtered = new List<bool>();
            library.TrackAdded += (sender, track) => added.Add(track);
            library.TrackFiltered += (sender, track, state) => filtered.Add(state);

            Assert.True(audio.RemoveAlbum(audio.Albums.Single()));

            Assert.Equal(audio.Children, added);
            Assert.All(added, t => Assert.True(t.IsLoaded && t.CheckFlag()));
            MediaTrack first = added[0];
            Assert.True(first.ReleaseSource());
            Assert.False(first.ReleaseSource());
            first.NotifyState(false);
            Assert.True(first.ReleaseSource());
            first.NotifyState(true);
            Assert.Equal(new[] { false, true }, filtered);
            Assert.False(first.CheckFlag());
        }

        [Fact]
        public void AGroupNameIsParsedBackIntoItsParts() {
            TrackNode parsed = new TrackNode(new TrackNode("Blue", "A", 2).Name);

            Assert.Equal(new object[] { "Blue", "A", 2u }, new object[] { parsed.Key, parsed.Value, parsed.Number });
        }

        [Fact]
        public void TrackMovesBetweenAlbumsAndSections() {
            TrackLibrary library = Blue();
            TracksSection audio = Section(library, TracksSectionType.Audio);
            MediaTrack track = audio.Children.Single(t => t.SortTitle == "A");
            LabeledItem blue = track.Album;

            track.Source = new Item { Id = 1, Url = "a.mp3", Album = "Red", Artist = "X", Title = "A", Size = 30 };

            Assert.Equal("Red", track.Album.Name);
            Assert.Same(track, track.Album.Children.Single());
            Assert.Equal(new[] { "b.mp3" }, blue.Children.Select(t => t.Path));
            Assert.Equal(50, blue.TotalSize);
            Assert.Equal(80, library.TotalSize);
            Assert.Equal(new[] { "Blue", "Red" }, audio.Albums.Select(a => a.Name).OrderBy(n => n));

            track.Source = new Item { Id = 1, Url = "a.mp3", Album = "Red", Section = TracksSectionType.Video };

            Assert.DoesNotContain(track, audio.Children);
            Assert.Same(track, Section(library, TracksSectionType.Video).Albums.Single().Children.Single());
        }

        [Fact]
        public void RemovingTheLastTrackEmptiesItsGroup() {
            TrackLibrary library = Blue();
            TracksSection audio = Section(library, TracksSectionType.Audio);
            MediaTrack track = audio.Children.Single(t => t.SortTitle == "A");
            ArtistNode artist = track.Artist;

            Assert.Equal(new DateTime(2021, 1, 1), artist.LastModified);
            Assert.True(audio.RemoveChild(track));

            Assert.Empty(artist.Children);
            Assert.Equal(0, artist.TotalSize);
            Assert.Equal(new DateTime(1904, 1, 1), artist.LastModified);
            Assert.Null(track.Artist);
            Assert.Equal(new DateTime(2020, 1, 1), audio.Albums.Single().LastModified);
        }
    }
}
