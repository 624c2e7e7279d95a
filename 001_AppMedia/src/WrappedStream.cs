using System;
using System.IO;

namespace App.Media {
    /// <summary>
    /// Wraps a Stream for device file access. Every operation catches all exceptions and reports
    /// failure as false, -1 or null instead of throwing.
    /// </summary>
    public sealed class WrappedStream : AfcFileStream {

        private Stream stream;
        private bool leaveOpen;

        public WrappedStream(AfcClient client, string path, Stream stream, bool leaveOpen)
            : base(client, path, IntPtr.Zero, stream.CanRead, stream.CanWrite, FileShare.ReadWrite) {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        public System.IO.Stream InnerStream {
            get {
                return this.stream;
            }
        }

        public override bool IsClosed {
            get {
                return this.closed;
            }
        }

        public override System.IO.Stream GetUnderlyingStream() {
            return this.stream;
        }

        /// <summary>
        /// Returns -1 when the call throws, so -1 means "unknown" rather than a real length.
        /// </summary>
        public override long GetPosition() {
            try {
                return this.stream.Position;
            }
            catch {
                return -1;
            }
        }

        /// <summary>
        /// Returns false both when the stream cannot seek and when seeking throws.
        /// </summary>
        public override bool SeekTo(long offset, System.IO.SeekOrigin origin) {
            try {
                if (this.stream.CanSeek) {
                    this.stream.Seek(offset, origin);
                    return true;
                }
                return false;
            }
            catch {
                return false;
            }
        }

        public override bool SetSize(ulong size) {
            try {
                this.stream.SetLength((long)size);
                return true;
            }
            catch {
                return false;
            }
        }

        public override long GetSize() {
            try {
                return this.stream.Length;
            }
            catch {
                return -1;
            }
        }

        /// <summary>
        /// The seek is skipped when offset equals the value from GetPosition. A single read is made,
        /// so data may hold fewer than count bytes; a count of 0 gives an empty array.
        /// </summary>
        public override bool ReadAt(long offset, uint count, out byte[] data) {
            try {
                // Allocating count bytes can fail for large counts; the catch then returns false
                // with data null.
                byte[] buffer = new byte[count];
                if ((((this.GetPosition() != offset) 
                                && (this.SeekTo(offset, System.IO.SeekOrigin.Begin) == false)))) {
                    data = null;
                    return false;
                }
                System.Int32 bytesRead = this.stream.Read(buffer, 0, buffer.Length);
                data = new byte[bytesRead];
                System.Array.Copy(buffer, data, bytesRead);
                return true;
            }
            catch {
                data = null;
                return false;
            }
        }

        /// <summary>
        /// Uses the same seek rule as ReadAt: no seek when offset equals the value from GetPosition.
        /// </summary>
        public override bool WriteAt(byte[] data, long offset, uint count) {
            try {
                if ((((this.GetPosition() != offset)
                            && (this.SeekTo(offset, System.IO.SeekOrigin.Begin) == false)))) {
                    return false;
                }
                this.stream.Write(data, 0, (int)count);
                return true;
            }
            catch {
                return false;
            }
        }

        public override bool Flush() {
            try {
                this.stream.Flush();
                return true;
            }
            catch {
                return false;
            }
        }

        public override bool Lock(bool blocking = true) {
            return false;
        }

        public override bool Unlock() {
            return false;
        }

        /// <summary>
        /// closed is set before the leaveOpen check, so a second call always returns early, whether
        /// or not the inner stream was disposed.
        /// </summary>
        internal override void ReleaseHandle() {
            if (this.closed) {
                return;
            }
            try {
                this.closed = true;
                if (this.leaveOpen) {
                    return;
                }
                this.stream.Dispose();
            }
            catch {
            }
        }
    }
}
