/*
 * Holds a list of playlist records that are read one after another following the base header, and
 * writes them back in list order. In this section endPosition is used as a record count rather
 * than a byte offset: ReadHeader loops that many times, and Write stores records.Count into it.
 */
using System.Collections.Generic;
using System.IO;

namespace App.Media
{
    internal sealed class PlaylistCollection : SectionBase
    {
        protected List<PlaylistRecord> records = new List<PlaylistRecord>();
        public PlaylistCollection()
            : base()
        {
        }
        public override string BoxType
        {
            get
            {
                return StringTable.GetString(9407);
            }
        }
        public List<PlaylistRecord> Records
        {
            get
            {
                return records;
            }
        }
        protected override void ReadHeader(BinaryReader br)
        {
            base.ReadHeader(br);
            // Each iteration reads one box, and boxes that are not PlaylistRecord are dropped, so
            // Records can end up shorter than the stored count.
            for (int i = 0; i < endPosition; i++)
            {
                PlaylistRecord newRecord = ReadBox(br) as PlaylistRecord;
                if (newRecord != null)
                {
                    records.Add(newRecord);
                }
            }
        }
        protected override void Write(BinaryWriter bw)
        {
            using (BinaryWriter secBuffer = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < records.Count; i++)
                {
                    secBuffer.Write(Serialize((Box)records[i]));
                }
                // Records are serialized into a memory buffer first; size defaults to 92, and
                // endPosition is set before base.Write so that call sees the final values.
                if (size <= 0)
                {
                    size = 92;
                }
                endPosition = records.Count;
                base.Write(bw);
                bw.Write(((MemoryStream)secBuffer.BaseStream).ToArray());
            }
        }
    }
}
