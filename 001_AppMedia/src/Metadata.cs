using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace App.Media {
    internal abstract class Box {
        protected long startPosition;
        protected int size;
        protected int endPosition;
        protected byte[] payload;

        public abstract string BoxType { get; }

        protected Box() {
        }

        protected virtual void ReadHeader(BinaryReader reader) {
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
            long count = size - read;
            if (count < 0L) {
                throw new InvalidDataException("Block size is smaller than its header.");
            }
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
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
                    oBox = new ElementGroupSection();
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
                    if (string.Equals(fourCC, "mdcl")) {
                        oBox = new ElementListSection(fourCC);
                    }
                    else{
                        oBox = new BlobElement(fourCC);
                    }
                    break;
            }

            oBox.ReadHeader(reader);

            return oBox;
        }

        protected virtual void Write(BinaryWriter writer) {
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
            long pad = size - length;
            if (payload == null) {
                writer.Write(payload = new byte[pad]);
                return;
            }
            else if (payload.Length >= pad) {
                writer.Write(payload, 0, (int)pad);
                return;
            }
            else {
                writer.Write(payload, 0, payload.Length);
                writer.Write(new byte[pad - payload.Length]);
            }
        }

        protected static byte[] Serialize(Box box) {
            BinaryWriter oWriter = new BinaryWriter(new MemoryStream());

            try {
                box.Write(oWriter);
                MemoryStream oMemoryStream = (MemoryStream)oWriter.BaseStream;
                return oMemoryStream.ToArray();
            }
            finally {
                if (oWriter != null) {
                    oWriter.Dispose();
                }
            }
        }
    }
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
