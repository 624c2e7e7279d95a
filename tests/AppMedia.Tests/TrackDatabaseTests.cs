using System;
using System.IO;
using System.Linq;
using System.Text;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    public class TrackDatabaseTests {
        private static byte[] Write(Library library) {
            MemoryStream stream = new MemoryStream();
            library.Write(stream);
            return stream.ToArray();
        }

        private static T Read<T>(byte[] bytes) where T : Library, new() {
            T library = new T();
            library.Read(new MemoryStream(bytes));
            return library;
        }

        private static ListBlock Block(ListBlock.ListBlockType kind, SectionBase content) {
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
            library.Blocks.Add(Block(ListBlock.ListBlockType.Tracks, new ElementGroupSection()));
            library.Blocks.Add(Block(ListBlock.ListBlockType.Playlists, playlists));
            return library;
        }

        private static void AssertBuiltTree(Library library) {
            Assert.Equal(new[] { ListBlock.ListBlockType.Tracks, ListBlock.ListBlockType.Playlists }, library.Blocks.Select(b => b.Kind));
            Assert.Empty(Assert.IsType<ElementGroupSection>(library.Blocks[0].Content).Attachments);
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
    }
}
