using System;
using System.Collections.Generic;
using System.IO;

namespace App.Media
{
    internal sealed class ElementGroupSection : SectionBase {
        protected List<TrackRecord> attachments = new List<TrackRecord>();

        public ElementGroupSection() {}
        public override string BoxType {
            get { return "mith"; }
        }

        public List<TrackRecord> Attachments {
            get { return attachments; }
        }

        protected override void ReadHeader(BinaryReader br) {
            base.ReadHeader(br);

            // Here endPosition holds the number of records, not a byte offset. One box is read for
            // each count.
            for(int i = 0; i < endPosition; i++) {
                TrackRecord record = Box.ReadBox(br) as TrackRecord;

                // Boxes that are not TrackRecord are still read from the stream but dropped, so
                // Attachments can hold fewer entries than the stored count.
                if(record != null)
                    attachments.Add(record);
            }
        }

        protected override void Write(BinaryWriter bw) {
            // Records are serialized into memory first, so the header can be written before their
            // bytes.
            BinaryWriter bwProps = new BinaryWriter(new MemoryStream());

            try {
                int i;

                for(i = 0; i < attachments.Count; i++)
                    bwProps.Write(Box.Serialize(attachments[i]));

                if(size <= 0)
                    size = 92;

                // The record count must be set before base.Write, which writes the header.
                endPosition = attachments.Count;
                base.Write(bw); // write the header
                bw.Write(((MemoryStream)bwProps.BaseStream).ToArray());
            }
            finally {
                if(bwProps != null)
                    bwProps.Close();
            }
        }
    }

    internal sealed class BlobElement : Box {
        private string msSectionType;
        private byte[] mContent;

        public BlobElement(string sectionType) {
            msSectionType = sectionType;
        }

        public override string BoxType {
            get { return msSectionType; }
        }

        public byte[] Payload {
            get { return mContent; }
        }

        protected override void ReadHeader(BinaryReader br) {
            base.ReadHeader(br);
            // The payload length is endPosition minus size. For example, endPosition 112 with size
            // 12 reads 100 bytes.
            mContent = ReadContent(br, endPosition - size);
        }

        private static byte[] ReadContent(BinaryReader br, int count) {
            if(count < 0)
                throw new ArgumentOutOfRangeException("count");

            using(MemoryStream ms = new MemoryStream()) {
                byte[] chunk;

                while(count > 0) {
                    chunk = br.ReadBytes(Math.Min(count, 81920));

                    // Reading stops at the end of the stream, so the result can be shorter than
                    // count.
                    if(chunk.Length == 0)
                        break;

                    ms.Write(chunk, 0, chunk.Length);
                    count -= chunk.Length;
                }

                return ms.ToArray();
            }
        }

        protected override void Write(BinaryWriter bw) {
            // An empty array keeps WriteSizeFields from being handed null content.
            if(mContent == null)
                mContent = new byte[0];

            if(size <= 0) {
                size = payload == null ? 12 : payload.Length + 12;
            }

            // This mirrors ReadHeader: 100 content bytes with size 12 give endPosition 112.
            endPosition = mContent.Length + size;
            base.Write(bw);
            // The content follows the whole header, where ReadHeader reads it.
            bw.Write(mContent);
        }
    }

    internal sealed class ElementListSection : SectionBase {
        private string msSectionType;
        private List<Box> mSections = new List<Box>();

        public ElementListSection(string sectionType) {
            msSectionType = sectionType;
        }

        public override string BoxType {
            get { return msSectionType; }
        }

        public List<Box> Children {
            get { return mSections; }
        }

        protected override void ReadHeader(BinaryReader br) {
            base.ReadHeader(br);

            int i;

            // endPosition is the child count here, and each child is read as a whole box.
            for(i = 0; i < endPosition; i++)
                mSections.Add(Box.ReadBox(br));
        }

        protected override void Write(BinaryWriter bw) {
            BinaryWriter bwSections = new BinaryWriter(new MemoryStream());

            try {
                int i;

                for(i = 0; i < mSections.Count; i++)
                    bwSections.Write(Box.Serialize(mSections[i]));

                if(size <= 0) {
                    size = payload == null ? 12 : payload.Length + 12;
                }

                endPosition = mSections.Count;
                base.Write(bw); // write the header
                bw.Write(((MemoryStream)bwSections.BaseStream).ToArray());
            }
            finally {
                if(bwSections != null)
                    bwSections.Close();
            }
        }
    }
}
