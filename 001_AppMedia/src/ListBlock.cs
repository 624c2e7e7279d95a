/*
 * Wraps one header-plus-payload block whose type code, read right after the base size fields,
 * decides how the payload is handled. For the track, album and both playlist codes, the payload is
 * parsed as a nested section through ReadBox and rebuilt with Serialize on write. For any other
 * code it is kept as raw bytes and written back unchanged. Write produces the payload bytes first
 * so it can set endPosition before the base header is written.
 */
using System;
using System.IO;

namespace App.Media
{
    internal sealed class ListBlock : Box
    {
        public enum ListBlockType
        {
            Unknown=0,
            Tracks=1,
            Playlists=2,
            Playlists2=3,
            Albums = 4,
            SmartPlaylists=5,
            Artists=7,
            Artists2=8
            
        }
        /// <summary>
        /// Keeps the raw type code as read, so a value outside the enum, such as 6 (which maps to
        /// Unknown), is still written back as 6.
        /// </summary>
        private int headerInt3;
        protected ListBlockType kind;
        protected SectionBase content;
        protected byte[] rawData;
        public ListBlock()
            : base()
        {
        }
        public override string BoxType
        {
            get
            {
                return "mhit";
            }
        }
        public ListBlockType Kind
        {
            get
            {
                return kind;
            }
            set
            {
                kind = value;
            }
        }
        public SectionBase Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
            }
        }
        protected override void ReadHeader(System.IO.BinaryReader br)
        {
            base.ReadHeader(br);
            // Relies on kind already holding the value stored by ReadSizeFields; only these four
            // kinds carry a parsed section.
            if (kind == ListBlockType.Tracks || kind == ListBlockType.Albums || kind == ListBlockType.Playlists || kind == ListBlockType.Playlists2)
            {
                content = (SectionBase)ReadBox(br);
                return;
            }

            // The rest of the block is kept verbatim as everything past the header: with
            // endPosition 200 and size 96, 104 bytes are read.
            rawData = br.ReadBytes(endPosition - size);
        }
        protected override void ReadSizeFields(BinaryReader br)
        {
            base.ReadSizeFields(br);
            headerInt3 = br.ReadInt32();
            if (Enum.IsDefined(typeof(ListBlockType), headerInt3))
            {
                kind = (ListBlockType)headerInt3;
            }
            else
            {
                kind = ListBlockType.Unknown;
            }
        }
        protected override void Write(BinaryWriter bw)
        {
            byte[] datablock;
            if (kind == ListBlockType.Tracks || kind == ListBlockType.Albums || kind == ListBlockType.Playlists || kind == ListBlockType.Playlists2)
            {
                datablock = Serialize((Box)content);
            }
            else
            {
                datablock = rawData;
            }
            // An unset size falls back to a 96-byte header, and endPosition becomes payload plus
            // header, so a 104-byte payload gives 200.
            if (size <= 0)
            {
                size = 96;
            }
            endPosition = datablock.Length + size;
            base.Write(bw);
            bw.Write(datablock);
        }
        protected override void WriteSizeFields(BinaryWriter bw)
        {
            base.WriteSizeFields(bw);
            // Unknown leaves headerInt3 as it was read, so undefined codes round-trip; any known
            // kind overwrites it, so a change made through Kind is written out.
            if (kind != ListBlockType.Unknown)
            {
                headerInt3 = (int)kind;
            }
            bw.Write(headerInt3);
        }
    }
}
