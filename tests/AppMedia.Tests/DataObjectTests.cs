using System.IO;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    public class DataObjectTests {
        private static DataObject ReadBack(DataAtom.DataObjectType type, byte[] bytes) {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
                return DataObject.ReadObject(type, reader);
        }

        [Fact]
        public void TextAtomWrittenIsReadBackWithItsText() {
            TextAtom atom = new TextAtom();
            atom.Text = "Größe – 大";

            byte[] bytes = DataObject.Serialize(atom);
            TextAtom read = Assert.IsType<TextAtom>(ReadBack(DataAtom.DataObjectType.Title, bytes));

            Assert.Equal("Größe – 大", read.Text);
            Assert.Equal(bytes, DataObject.Serialize(read));
        }

        [Fact]
        public void PlaylistPositionKeepsItsReservedBytes() {
            PlaylistItemPosition position = new PlaylistItemPosition();
            position.Position = 42;
            byte[] bytes = DataObject.Serialize(position);
            bytes[10] = 7;

            PlaylistItemPosition read = Assert.IsType<PlaylistItemPosition>(ReadBack(DataAtom.DataObjectType.PlaylistItemPosition, bytes));

            Assert.Equal(42, read.Position);
            Assert.Equal(bytes, DataObject.Serialize(read));
        }

        [Fact]
        public void UnknownTypeReadsNothing() {
            using (MemoryStream stream = new MemoryStream(new byte[8])) {
                Assert.Null(DataObject.ReadObject((DataAtom.DataObjectType)9999, new BinaryReader(stream)));
                Assert.Equal(0, stream.Position);
            }
        }
    }
}
