/*
 * Reads and writes length-prefixed blocks, each made of a four-character type code, two 32-bit
 * integers and a payload. ReadBox consumes the type code, picks a subclass from it and lets that
 * instance read the rest through ReadHeader, which chains ReadSizeFields and ReadPayload;
 * subclasses may override the virtual steps. Write mirrors this with a payload padded or cut to
 * the stored size, and Serialize runs Write into memory to return the block as bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace App.Media {
    internal abstract class Box {
        /// <summary>
        /// Stream offset of the block's type code; payload lengths on read and write are measured
        /// from here.
        /// </summary>
        protected long startPosition;
        /// <summary>
        /// Total block length in bytes, header included; it decides how many payload bytes are read
        /// and written.
        /// </summary>
        protected int size;
        protected int endPosition;
        protected byte[] payload;

        public abstract string BoxType { get; }

        protected Box() {
        }

        protected virtual void ReadHeader(BinaryReader reader) {
            // ReadBox has already consumed the four type-code bytes, so step back 4 to reach the
            // block start.
            startPosition = reader.BaseStream.Position - 4L;
            ReadSizeFields(reader);
            ReadPayload(reader);
        }
        protected virtual void ReadSizeFields(BinaryReader reader) {
            size = reader.ReadInt32();
            endPosition = reader.ReadInt32();
        }
        protected void ReadPayload(BinaryReader reader) {
            long read = reader.BaseStream.Position - startPosition;
            // With the default 12-byte header, a size of 100 leaves 100 - 12 = 88 payload bytes.
            long count = size - read;
            if (count < 0L) {
                throw new InvalidDataException("Block size is smaller than its header.");
            }
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            // A block claiming more bytes than the stream holds is read only up to the stream end.
            if (count > remaining) {
                count = remaining > 0L ? remaining : 0L;
            }
            payload = reader.ReadBytes((int)count);
        }

        protected static Box ReadBox(BinaryReader reader) {
            Box oBox;
            string fourCC = Encoding.Default.GetString(reader.ReadBytes(4));
            switch (fourCC) {
                case "mhit":
                    oBox = new ListBlock();
                    break;
                case "mith":
                    oBox = new TrackListSection();
                    break;
                case "mlit":
                    oBox = new Volume();
                    break;
                case "mihb":
                    oBox = new FragmentSet();
                    break;
                case "mhlb":
                    oBox = new PlaylistCollection();
                    break;
                case "mihl":
                    oBox = new TrackRecord();
                    break;
                case "mphb":
                    oBox = new Chapter();
                    break;
                case "mphl":
                    oBox = new Fragment();
                    break;
                case "mpit":
                    oBox = new PlaylistRecord();
                    break;
                case "mlcl":
                    oBox = new MovieHeaderBox();
                    break;
                case "mlip":
                    oBox = new DataAtom();
                    break;
                default:
                    // Codes not matched above: "mdcl" gets ElementListSection and any other code
                    // is kept as a BlobElement carrying that code.
                    if (string.Equals(fourCC, "mdcl")) {
                        oBox = new ElementListSection(fourCC);
                    }
                    else{
                        oBox = new BlobElement(fourCC);
                    }
                    break;
            }

            // Virtual call, so a subclass's own header and size-field steps are the ones that run.
            oBox.ReadHeader(reader);

            return oBox;
        }

        protected virtual void Write(BinaryWriter writer) {
            // Here the type code is still unwritten, so the block starts at the current position.
            startPosition = writer.BaseStream.Position;
            writer.Write(BoxType.ToCharArray());
            WriteSizeFields(writer);
            WritePayload(writer);
        }
        protected virtual void WriteSizeFields(BinaryWriter writer) {
            writer.Write(size);
            writer.Write(endPosition);
        }
        protected void WritePayload(BinaryWriter writer) {
            long length = writer.BaseStream.Position - startPosition;
            // Room left so the block spans exactly size bytes: size 100 after a 12-byte header
            // gives 88.
            long pad = size - length;
            if (payload == null) {
                // A missing payload is written as pad zero bytes and kept as the payload.
                writer.Write(payload = new byte[pad]);
                return;
            }
            else if (payload.Length >= pad) {
                // A payload longer than the room is cut to fit.
                writer.Write(payload, 0, (int)pad);
                return;
            }
            else {
                writer.Write(payload, 0, payload.Length);
                // A shorter payload is followed by zeros up to the stored size.
                writer.Write(new byte[pad - payload.Length]);
            }
        }

        protected static byte[] Serialize(Box box) {
            BinaryWriter oWriter = new BinaryWriter(new MemoryStream());

            try {
                box.Write(oWriter);
                MemoryStream oMemoryStream = (MemoryStream)oWriter.BaseStream;
                // The array is taken before the finally block disposes the writer, which also
                // closes the memory stream.
                return oMemoryStream.ToArray();
            }
            finally {
                if (oWriter != null) {
                    oWriter.Dispose();
                }
            }
        }
    }
}
