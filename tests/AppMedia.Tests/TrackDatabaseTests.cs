using System;
using System.IO;
using System.Linq;
using System.Text;
using App.Media;
using WelteVio.Media;
using Xunit;

namespace AppMedia.Tests {
    public class TrackDatabaseTests {
        internal static byte[] Write(Library library) {
            MemoryStream stream = new MemoryStream();
            library.Write(stream);
            return stream.ToArray();
        }

        private static T Read<T>(byte[] bytes) where T : Library, new() {
            T library = new T();
            library.Read(new MemoryStream(bytes));
            return library;
        }

        internal static ListBlock Block(ListBlock.ListBlockType kind, SectionBase content) {
            ListBlock block = new ListBlock();
            block.Kind = kind;
            block.Content = content;
            return block;
        }

        // Records whose tags are plain text; the others read theirs from the hidden strings.
        private static T Build<T>() where T : Library, new() {
            MovieHeaderBox item = new MovieHeaderBox();
            item.Rate = 7;
            item.CreationTime = new DateTime(2020, 5, 6, 7, 8, 9);
            item.Duration = 123456789L;
            PlaylistRecord playlist = new PlaylistRecord();
            playlist.Children.Add(item);
            ElementListSection playlists = new ElementListSection("mdcl");
            playlists.Children.Add(playlist);
            playlists.Children.Add(new BlobElement("mxyz"));

            T library = new T();
            library.Blocks.Add(Block(ListBlock.ListBlockType.Tracks, new TrackListSection()));
            library.Blocks.Add(Block(ListBlock.ListBlockType.Playlists, playlists));
            return library;
        }

        private static void AssertBuiltTree(Library library) {
            Assert.Equal(new[] { ListBlock.ListBlockType.Tracks, ListBlock.ListBlockType.Playlists }, library.Blocks.Select(b => b.Kind));
            Assert.Empty(Assert.IsType<TrackListSection>(library.Blocks[0].Content).Tracks);
            ElementListSection playlists = Assert.IsType<ElementListSection>(library.Blocks[1].Content);
            PlaylistRecord playlist = Assert.IsType<PlaylistRecord>(playlists.Children[0]);
            MovieHeaderBox item = Assert.Single(playlist.Children);
            Assert.Equal(7, item.Rate);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), item.CreationTime);
            Assert.Equal(123456789L, item.Duration);
            Assert.Equal("mxyz", Assert.IsType<BlobElement>(playlists.Children[1]).BoxType);
        }

        [Fact]
        public void DatabaseIsReadBackIntoItsRecordsAndWrittenAgainUnchanged() {
            byte[] bytes = Write(Build<Library>());

            Library read = Read<Library>(bytes);

            AssertBuiltTree(read);
            Assert.Equal(bytes, Write(read));
            // The item's rate and duration stand in its bit rate and time length fields.
            int item = Encoding.ASCII.GetString(bytes).IndexOf("mlcl");
            Assert.Equal(7, BitConverter.ToInt32(bytes, item + 32));
            Assert.Equal(123456789L, BitConverter.ToInt64(bytes, item + 36));
        }

        [Fact]
        public void CompressedDatabaseDeflatesAllButItsHeader() {
            byte[] plain = Write(Build<Library>());
            byte[] bytes = Write(Build<CompressedAtom>());

            Assert.Equal(plain.Take(4), bytes.Take(4));
            Assert.Equal(0x78, bytes[12]);
            Assert.Equal(bytes.Length, BitConverter.ToInt32(bytes, 8));
            CompressedAtom read = Read<CompressedAtom>(bytes);
            AssertBuiltTree(read);
            Assert.Equal(bytes, Write(read));
        }

        [Fact]
        public void UnknownRecordIsKeptWithItsContent() {
            // The unknown record is the last one written: give it four bytes of content.
            byte[] written = Write(Build<Library>());
            byte[] bytes = written.Concat(new byte[] { 1, 2, 3, 4 }).ToArray();
            BitConverter.GetBytes(16).CopyTo(bytes, written.Length - 4);

            Library read = Read<Library>(bytes);

            BlobElement blob = Assert.IsType<BlobElement>(((ElementListSection)read.Blocks[1].Content).Children[1]);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, blob.Payload);
            byte[] again = Write(read);
            Assert.Equal(bytes.Skip(written.Length - 12), again.Skip(again.Length - 16));
        }

        [Fact]
        public void FragmentSetIsWrittenWithItsCountAndFragments() {
            FragmentSet set = new FragmentSet();
            set.Fragments.Add(new Fragment());
            set.Fragments.Add(new Fragment());
            Library library = new Library();
            library.Blocks.Add(Block(ListBlock.ListBlockType.Albums, set));
            int setTag = Encoding.UTF8.GetByteCount(set.BoxType);

            byte[] bytes = Write(library);

            Assert.Equal(2, BitConverter.ToInt32(bytes, 12 + 96 + setTag + 4));
            Assert.Equal(12 + 96 + 92 + 2 * 88, bytes.Length);
        }

        [Fact]
        public void OtherFileIsNotReadAsDatabase() {
            byte[] bytes = Write(Build<Library>());
            bytes[0] = (byte)'x';

            Assert.Throws<InvalidDataException>(() => Read<Library>(bytes));
        }

        [Fact]
        public void SentTrackIsKeptRetitledAndRemovedInTheDatabase() {
            TrackDatabase database = new TrackDatabase(new Library());
            TrackMetadata metadata = new TrackMetadata();
            metadata.SetTitle("Song");
            metadata.SetAlbum("Album");
            metadata.TrackNumber = 3;
            metadata.FileSize = 1234;
            MediaItem item = new MediaItem { Id = 42, TargetPath = "Music/a.mp3", Metadata = metadata };

            IMediaItem created = TrackConverter.CreateTrackFromItem(database, item);

            Assert.Equal(ListBlock.ListBlockType.Tracks, Assert.Single(database.TakeSnapshot().Blocks).Kind);
            IMediaItem read = Assert.Single(database.GetRecordMap()).Value;
            Assert.Equal(new object[] { 42L, "Song", "Album", "Music/a.mp3", 3, 1234L, TracksSectionType.Audio },
                new object[] { read.GetPersistentId(), read.GetTitle(), read.GetAlbum(), read.GetUrl(), read.GetTrackNumber(), read.GetSize(), read.GetTracksSection() });
            Assert.Equal(1L, database.Size);

            TrackMetadata title = new TrackMetadata();
            title.SetTitle("Renamed");
            item.Metadata = title;
            Assert.Equal("Renamed", TrackConverter.UpdateTrackTitles(database, item).GetTitle());
            Assert.Equal("Album", database.GetEntry(42).GetAlbum());

            Assert.True(TrackConverter.TryRemoveTrack(database, 42));
            Assert.False(TrackConverter.TryRemoveTrack(database, 42));
            Assert.Null(database.GetEntry(42));
            item.Track = new MediaTrack("a.mp3", created);
            Assert.Same(created, TrackConverter.UpdateTrackTitles(database, item));
        }

        [Fact]
        public void SentFilesKeepTheSectionsOfTheirKinds() {
            TrackDatabase database = new TrackDatabase(new Library());
            Func<TracksSectionType, string, bool?, TracksSectionType> send = (kind, extension, video) => {
                TrackMetadata metadata = new TrackMetadata();
                metadata.MediaKind = kind;
                metadata.KindName = extension;
                metadata.IsVideo = video;
                return TrackConverter.CreateTrackFromItem(database, new MediaItem { Metadata = metadata }).GetTracksSection();
            };

            Assert.Equal(TracksSectionType.Book, send(TracksSectionType.Book, ".pdf", false));
            Assert.Equal(TracksSectionType.ItunesU, send(TracksSectionType.ItunesU, ".m4v", true));
            Assert.Equal(TracksSectionType.Video, send(TracksSectionType.Unknown, ".xyz", true));
            Assert.Equal(TracksSectionType.Audio, send(TracksSectionType.Unknown, ".xyz", null));
        }

        [Fact]
        public void DeflatedDatabaseIsReadAsCompressedAndNoneGivesNoLibrary() {
            Assert.IsType<CompressedAtom>(TrackDatabase.Read(Write(Build<CompressedAtom>())).TakeSnapshot());
            Assert.IsType<Library>(TrackDatabase.Read(Write(Build<Library>())).TakeSnapshot());
            Assert.Null(TrackConverter.CreateTrackLibrary(null, null, "Device"));
        }
    }
}
