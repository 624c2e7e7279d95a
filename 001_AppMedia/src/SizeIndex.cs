using System;
using System.Collections.Generic;
using System.IO;

namespace App.Media {
    /// <summary>
    /// One stream over the files of an unpacked folder, read through Reader.
    /// </summary>
    public sealed class SizeIndex : Stream {
        public SizeIndex(Dictionary<string, uint> sizes, int position) {
            throw new NotImplementedException();
        }

        public long TotalSize { get { throw new NotImplementedException(); } }

        internal ReadCallback<byte[], string, uint, uint> Reader {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public override bool CanRead { get { throw new NotImplementedException(); } }
        public override bool CanSeek { get { throw new NotImplementedException(); } }
        public override bool CanWrite { get { throw new NotImplementedException(); } }
        public override long Length { get { throw new NotImplementedException(); } }

        public override long Position {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public override void Flush() { throw new NotImplementedException(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotImplementedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotImplementedException(); }
        public override void SetLength(long value) { throw new NotImplementedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotImplementedException(); }
    }
}
