using System.Collections.Generic;
using System.IO;
using System.Text;

namespace App.Media {
    /// <summary>
    /// The root record of the binary track database. Its header is followed by its blocks up to
    /// the end of the file; CompressedAtom keeps the same header and deflates what follows it.
    /// </summary>
    internal class Library : Box {
        private List<ListBlock> blocks = new List<ListBlock>();

        public Library() {
        }

        public override string BoxType {
            get { return "mhbd"; }
        }

        public List<ListBlock> Blocks {
            get { return blocks; }
        }

        /// <summary>
        /// Reads a whole database file from the stream's position. The stream stays open.
        /// </summary>
        internal void Read(Stream stream) {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true);
            string fourCC = Encoding.Default.GetString(reader.ReadBytes(4));
            if (fourCC != BoxType) {
                throw new InvalidDataException("Not a track database.");
            }
            ReadHeader(reader);
        }

        /// <summary>
        /// Writes the whole database at the stream's position. The stream stays open.
        /// </summary>
        internal void Write(Stream stream) {
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true)) {
                Write(writer);
            }
        }

        protected override void ReadHeader(BinaryReader reader) {
            base.ReadHeader(reader);
            ReadContent(reader);
        }

        /// <summary>
        /// Blocks run to the end of the stream. A box that is not a ListBlock is read but dropped.
        /// </summary>
        protected virtual void ReadContent(BinaryReader reader) {
            while (reader.BaseStream.Position < reader.BaseStream.Length) {
                ListBlock block = ReadBox(reader) as ListBlock;
                if (block != null) {
                    blocks.Add(block);
                }
            }
        }

        protected override void Write(BinaryWriter writer) {
            // The content goes to memory first, so the header can carry the end offset.
            using (BinaryWriter content = new BinaryWriter(new MemoryStream())) {
                WriteContent(content);
                if (size <= 0) {
                    size = payload == null ? 12 : payload.Length + 12;
                }
                endPosition = (int)content.BaseStream.Length + size;
                base.Write(writer);
                writer.Write(((MemoryStream)content.BaseStream).ToArray());
            }
        }

        protected virtual void WriteContent(BinaryWriter writer) {
            for (int i = 0; i < blocks.Count; i++) {
                writer.Write(Serialize(blocks[i]));
            }
        }
    }
}
