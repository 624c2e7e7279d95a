using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Checksum;

namespace App.Media {
    /// <summary>
    /// One stream over the files of an unpacked folder: a zip archive that stores them
    /// uncompressed, in the order of the sizes given, so its size is known before any file is read.
    /// The files' bytes come through Reader (name, offset, length) when they are read.
    /// </summary>
    public sealed class SizeIndex : Stream {
        private const int LocalHeaderSize = 30;
        private const int CentralHeaderSize = 46;
        private const int EndRecordSize = 22;

        private string[] names;
        private byte[][] nameBytes;
        private uint[] sizes;
        private long[] offsets;
        private uint?[] checksums;
        private long centralOffset;
        private long totalSize;
        private long position;
        private Func<string, uint, uint, byte[]> reader;

        /// <summary>
        /// For sizes {a: 5, b: 7} the archive holds a's header and bytes at 0, b's at 36, then the
        /// central directory at 74 and the end record at 168, 190 bytes in all.
        /// </summary>
        public SizeIndex(Dictionary<string, uint> sizes, int position) {
            this.names = new string[sizes.Count];
            this.nameBytes = new byte[sizes.Count][];
            this.sizes = new uint[sizes.Count];
            this.offsets = new long[sizes.Count];
            this.checksums = new uint?[sizes.Count];
            long central = 0L;
            int i = 0;
            foreach (KeyValuePair<string, uint> entry in sizes) {
                this.names[i] = entry.Key;
                this.nameBytes[i] = Encoding.UTF8.GetBytes(entry.Key);
                this.sizes[i] = entry.Value;
                this.offsets[i] = this.centralOffset;
                this.centralOffset += LocalHeaderSize + this.nameBytes[i].Length + entry.Value;
                central += CentralHeaderSize + this.nameBytes[i].Length;
                i++;
            }
            this.totalSize = this.centralOffset + central + EndRecordSize;
            this.position = position;
        }

        public long TotalSize { get { return this.totalSize; } }

        internal Func<string, uint, uint, byte[]> Reader {
            get { return this.reader; }
            set { this.reader = value; }
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return true; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return this.totalSize; } }

        public override long Position {
            get { return this.position; }
            set { this.Seek(value, SeekOrigin.Begin); }
        }

        public override void Flush() {
        }

        public override int Read(byte[] buffer, int offset, int count) {
            int done = 0;
            while (done < count && this.position < this.totalSize) {
                int read = this.ReadPart(buffer, offset + done, count - done);
                this.position += read;
                done += read;
            }
            return done;
        }

        /// <summary>
        /// Reads from the one header, file or record that holds the position.
        /// </summary>
        private int ReadPart(byte[] buffer, int offset, int count) {
            if (this.position >= this.centralOffset) {
                long start = this.centralOffset;
                for (int i = 0; i < this.names.Length; i++) {
                    int length = CentralHeaderSize + this.nameBytes[i].Length;
                    if (this.position < start + length)
                        return CopyPart(this.Header(i, true), this.position - start, buffer, offset, count);
                    start += length;
                }
                return CopyPart(this.EndRecord(start), this.position - start, buffer, offset, count);
            }

            int entry = Array.BinarySearch(this.offsets, this.position);
            if (entry < 0)
                entry = ~entry - 1;
            long inEntry = this.position - this.offsets[entry];
            int headerSize = LocalHeaderSize + this.nameBytes[entry].Length;
            if (inEntry < headerSize)
                return CopyPart(this.Header(entry, false), inEntry, buffer, offset, count);

            uint fileOffset = (uint)(inEntry - headerSize);
            byte[] data = this.ReadFile(entry, fileOffset, (uint)Math.Min(count, this.sizes[entry] - fileOffset));
            Array.Copy(data, 0, buffer, offset, data.Length);
            return data.Length;
        }

        private static int CopyPart(byte[] part, long from, byte[] buffer, int offset, int count) {
            int length = (int)Math.Min(count, part.Length - from);
            Array.Copy(part, from, buffer, offset, length);
            return length;
        }

        /// <summary>
        /// Fails when no reader is set or it gives no bytes for a range inside the file.
        /// </summary>
        private byte[] ReadFile(int entry, uint offset, uint length) {
            byte[] data = this.reader != null ? this.reader(this.names[entry], offset, length) : null;
            if (data == null || data.Length == 0 || data.Length > length)
                throw new IOException(this.names[entry]);
            return data;
        }

        /// <summary>
        /// The checksum the headers need reads the whole file once.
        /// </summary>
        private uint GetChecksum(int entry) {
            if (!this.checksums[entry].HasValue) {
                Crc32 crc = new Crc32();
                for (uint done = 0; done < this.sizes[entry]; ) {
                    byte[] data = this.ReadFile(entry, done, Math.Min(this.sizes[entry] - done, 65536u));
                    crc.Update(data);
                    done += (uint)data.Length;
                }
                this.checksums[entry] = (uint)crc.Value;
            }
            return this.checksums[entry].Value;
        }

        /// <summary>
        /// The local header before a file's bytes, or its record in the central directory.
        /// </summary>
        private byte[] Header(int entry, bool central) {
            MemoryStream header = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(header);
            if (central) {
                writer.Write(0x02014b50u);
                writer.Write((ushort)20);
            } else {
                writer.Write(0x04034b50u);
            }
            writer.Write((ushort)10);      // the version that reads stored entries
            writer.Write((ushort)0x0800);  // names in UTF-8
            writer.Write((ushort)0);       // stored
            writer.Write((ushort)0);       // 00:00
            writer.Write((ushort)0x21);    // 1980-01-01
            writer.Write(this.GetChecksum(entry));
            writer.Write(this.sizes[entry]);
            writer.Write(this.sizes[entry]);
            writer.Write((ushort)this.nameBytes[entry].Length);
            writer.Write((ushort)0);
            if (central) {
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write(0u);
                writer.Write((uint)this.offsets[entry]);
            }
            writer.Write(this.nameBytes[entry]);
            return header.ToArray();
        }

        private byte[] EndRecord(long end) {
            MemoryStream record = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(record);
            writer.Write(0x06054b50u);
            writer.Write((ushort)0);
            writer.Write((ushort)0);
            writer.Write((ushort)this.names.Length);
            writer.Write((ushort)this.names.Length);
            writer.Write((uint)(end - this.centralOffset));
            writer.Write((uint)this.centralOffset);
            writer.Write((ushort)0);
            return record.ToArray();
        }

        public override long Seek(long offset, SeekOrigin origin) {
            long target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? this.position + offset : this.totalSize + offset;
            if (target < 0L)
                throw new IOException();
            this.position = target;
            return target;
        }

        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}
