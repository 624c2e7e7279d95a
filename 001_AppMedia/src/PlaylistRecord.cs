/*
 * Parses and rebuilds one playlist entry: a fixed run of header fields followed by two lists of
 * child boxes whose lengths are given by the first two header integers. ReadSizeFields reads the
 * fields, then ReadHeader reads objCount DataAtom children followed by nthObjCount MovieHeaderBox
 * children, in that order. Write serializes both lists into a buffer before emitting the header.
 * WriteSizeFields recomputes both counts from the lists and fills any missing fields with
 * defaults, so a record built in code without being read still produces a complete header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace App.Media
{
    internal sealed class PlaylistRecord : Box
    {
        //Numero di oggetti che compongono l'intero blocco
        int objCount=0;
        /// <summary>
        /// Number of MovieHeaderBox children that follow the DataAtom children.
        /// </summary>
        int nthObjCount=0;
        byte unk9=0;
        byte[] unknown2;
        //Data di creazione (aggiornamento)
        DateTime editDate;
        //ID playlist
        ulong playlistID;
        byte[] unknown3;
        short unknown4;
        short unknown5;
        int unknown6;
        byte[] infoArtists = null;//34
        /// <summary>
        /// Raw byte exposed through Flag; it is stored and written back without interpretation.
        /// </summary>
        byte isSmartPlaylist;

        List<DataAtom> objects = new List<DataAtom>();
        List<MovieHeaderBox> NthObjs = new List<MovieHeaderBox>();
        public PlaylistRecord()
            : base()
        {
        }
        public override string BoxType
        {
            get
            {
                return "mpit";
            }
        }
        public byte Revision
        {
            get
            {
                return unk9;
            }
        }
        public DateTime CreatedAt
        {
            get
            {
                return editDate;
            }
        }
        public ulong PersistentId
        {
            get
            {
                return playlistID;
            }
        }
        public short Category
        {
            get
            {
                return unknown5;
            }
        }
        public byte Flag
        {
            get
            {
                return isSmartPlaylist;
            }
        }
        public List<DataAtom> Entries
        {
            get
            {
                return objects;
            }
        }
        public List<MovieHeaderBox> Children
        {
            get
            {
                return NthObjs;
            }
        }
        protected override void ReadHeader(System.IO.BinaryReader br)
        {
            base.ReadHeader(br);
            // Children that do not cast to the expected type are skipped, so Entries and Children
            // may hold fewer items than the counts read, and WriteSizeFields later writes the
            // smaller counts.
            for (int i = 0; i < objCount; i++)
            {
                DataAtom newObj = ReadBox(br) as DataAtom;
                if (newObj != null)
                {
                    objects.Add(newObj);
                }
            }
            for (int i = 0; i < nthObjCount; i++)
            {
                MovieHeaderBox newObj = ReadBox(br) as MovieHeaderBox;
                if (newObj != null)
                {
                    NthObjs.Add(newObj);
                }
            }
        }
        protected override void ReadSizeFields(BinaryReader br)
        {
            base.ReadSizeFields(br);
            // The field order here must match WriteSizeFields exactly; together these fields take
            // 71 bytes after the base fields (4+4+1+3+4+8+4+2+2+4+34+1).
            objCount = br.ReadInt32();
            nthObjCount = br.ReadInt32();
            unk9 = br.ReadByte();
            unknown2 = br.ReadBytes(3);
            // The timestamp is an unsigned count of seconds from 1904-01-01, so 86400 becomes
            // 1904-01-02 00:00.
            uint getEditDate = br.ReadUInt32();
            DateTime DateOfReference = new DateTime(1904, 1, 1);
            editDate = DateOfReference.AddSeconds(getEditDate);
            playlistID = br.ReadUInt64();
            unknown3 = br.ReadBytes(4);
            unknown4 = br.ReadInt16();
            unknown5 = br.ReadInt16();
            unknown6 = br.ReadInt32();
            infoArtists = br.ReadBytes(34);
            isSmartPlaylist = br.ReadByte();
        }
        protected override void Write(System.IO.BinaryWriter bw)
        {
            using (BinaryWriter secBuffer = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    secBuffer.Write(Serialize((Box)objects[i]));
                }
                for (int i = 0; i < NthObjs.Count; i++)
                {
                    secBuffer.Write(Serialize((Box)NthObjs[i]));
                }
                // An unset size falls back to 184. Here endPosition is a byte offset (buffer
                // length plus header), so 300 bytes of children give 484.
                if (size <= 0)
                {
                    size = 184;
                }
                endPosition = (int)secBuffer.BaseStream.Length + size;
                base.Write(bw);
                bw.Write(((MemoryStream)secBuffer.BaseStream).ToArray());
            }
        }
        protected override void WriteSizeFields(BinaryWriter bw)
        {
            base.WriteSizeFields(bw);
            // Counts come from the current lists so the header matches the children that Write
            // serializes, even after items are added or removed.
            objCount = objects.Count;
            nthObjCount = NthObjs.Count;
            // Missing byte arrays are replaced with zero-filled ones of the lengths that were
            // read, which keeps the header at its fixed layout.
            if (unknown2 == null)
            {
                unknown2 = new byte[3];
            }
            TimeSpan dif = editDate.Subtract(new DateTime(1904, 1, 1));
            // Reverses the conversion done on read; the cast drops fractional seconds.
            uint now = (uint)dif.TotalSeconds;
            if (unknown3 == null)
            {
                unknown3 = new byte[4];
            }
            // Values of zero or below are written as 1, while unknown5 and unk9 are written as
            // held.
            if (unknown4 <= 0)
            {
                unknown4 = (short)1;
            }
            if (unknown6 <= 0)
            {
                unknown6 = 1;
            }
            if (infoArtists == null)
            {
                infoArtists = new byte[34];
            }
            bw.Write(objCount);
            bw.Write(nthObjCount);
            bw.Write(unk9);
            bw.Write(unknown2);
            bw.Write(now);
            bw.Write(playlistID);
            bw.Write(unknown3);
            bw.Write(unknown4);
            bw.Write(unknown5);
            bw.Write(unknown6);
            bw.Write(infoArtists);
            bw.Write(isSmartPlaylist);
        }
    }

}
