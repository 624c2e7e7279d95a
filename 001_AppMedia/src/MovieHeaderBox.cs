using System;
using System.IO;
using System.Collections.Generic;

namespace App.Media {
    internal sealed class MovieHeaderBox : Box {
        int childCount;
        int m_tracknum;
        int m_total_files;
        int m_year;
        DateTime m_lastUpdate;
        int m_bitrate;
        long m_timeLength;
        long m_size;
        List<DataAtom> m_metaboxs = new List<DataAtom>();

        public MovieHeaderBox() {

        }

        public override string BoxType { get { return "mlcl"; } }
        public int Rate { get { return m_bitrate; } set { m_bitrate = value; } }
        public DateTime CreationTime { get { return m_lastUpdate; } set { m_lastUpdate = value; } }
        public long Duration { get { return m_timeLength; } set { m_timeLength = value; } }
        internal List<DataAtom> Children { get { return m_metaboxs; } }
        protected override void ReadHeader(BinaryReader reader) {
            base.ReadHeader(reader);
            int i = 0;
            while (i < childCount) {
                DataAtom oBox = ReadBox(reader) as DataAtom;
                if (oBox != null) {
                    m_metaboxs.Add(oBox);
                }
                i++;
            }
        }

        protected override void ReadSizeFields(BinaryReader reader) {
            base.ReadSizeFields(reader);
            childCount = reader.ReadInt32();
            m_tracknum = reader.ReadInt32();
            m_total_files = reader.ReadInt32();
            m_year = reader.ReadInt32();
            uint lubits = reader.ReadUInt32();
            DateTime date = new DateTime(1904, 1, 1);
            m_lastUpdate = date.AddSeconds(lubits);
            m_bitrate = reader.ReadInt32();
            m_timeLength = reader.ReadInt64();
            m_size = reader.ReadInt64();
        }

        protected override void Write(BinaryWriter writer) {
            BinaryWriter oWriter = new BinaryWriter(new MemoryStream());
            try {
                int i = 0;
                while (i < m_metaboxs.Count) {
                    oWriter.Write(Box.Serialize(m_metaboxs[i]));
                    i++;
                }
                if (size <= 0) {
                    size = 76;
                }
                endPosition = (int)oWriter.BaseStream.Length + size;
                base.Write(writer);
                writer.Write(((MemoryStream)oWriter.BaseStream).ToArray());
            }
            finally {
                if (oWriter != null) {
                    oWriter.Dispose();
                }
            }
        }

        protected override void WriteSizeFields(BinaryWriter writer) {
            base.WriteSizeFields(writer);
            childCount = m_metaboxs.Count;
            uint mLtmp;
            TimeSpan ts = m_lastUpdate - new DateTime(1904, 1, 1);
            mLtmp = (uint)(ts.TotalSeconds);
            writer.Write(childCount);
            writer.Write(m_tracknum);
            writer.Write(m_total_files);
            writer.Write(m_year);
            writer.Write(mLtmp);
            writer.Write(m_bitrate);
            writer.Write(m_timeLength);
            writer.Write(m_size);
        }
    }
}
