using System.Collections.Generic;
using System.IO;

namespace App.Media
{
    internal sealed class TrackListSection : SectionBase {
        protected List<TrackRecord> tracks = new List<TrackRecord>();

        public TrackListSection() {}
        public override string BoxType {
            get { return "mith"; }
        }

        public List<TrackRecord> Tracks {
            get { return tracks; }
        }

        protected override void ReadHeader(BinaryReader br) {
            base.ReadHeader(br);

            // Here endPosition holds the number of records, not a byte offset. One box is read for
            // each count.
            for(int i = 0; i < endPosition; i++) {
                TrackRecord record = Box.ReadBox(br) as TrackRecord;

                // Boxes that are not TrackRecord are still read from the stream but dropped, so
                // Tracks can hold fewer entries than the stored count.
                if(record != null)
                    tracks.Add(record);
            }
        }

        protected override void Write(BinaryWriter bw) {
            // Records are serialized into memory first, so the header can be written before their
            // bytes.
            BinaryWriter bwProps = new BinaryWriter(new MemoryStream());

            try {
                int i;

                for(i = 0; i < tracks.Count; i++)
                    bwProps.Write(Box.Serialize(tracks[i]));

                if(size <= 0)
                    size = 92;

                // The record count must be set before base.Write, which writes the header.
                endPosition = tracks.Count;
                base.Write(bw); // write the header
                bw.Write(((MemoryStream)bwProps.BaseStream).ToArray());
            }
            finally {
                if(bwProps != null)
                    bwProps.Close();
            }
        }
    }
}
