using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace App.Media
{
    /// <summary>
    /// Keeps only a position and a length; no bytes are ever stored, so reads return zero-filled
    /// buffers.
    /// </summary>
    public sealed class VirtualStream : AfcFileStream
    {
        long _position;  // This records the position in the stream. 
        long _length;   // This records the length of the stream.

        public VirtualStream(AfcClient client, string path,
            FileShare share, bool canRead = true, bool canWrite = true)
            : base(client, path, IntPtr.Zero, canRead, canWrite,
            share)
        {
        }

        public override bool IsClosed { get { return closed; } }

        public override Stream GetUnderlyingStream()
        {
            MemoryStream buffer = new MemoryStream((int)GetSize());  // Performance Consideration Only: Heap Allocation can be Exepnisve for very very large files
            buffer.SetLength(buffer.Capacity);
            return buffer;
        }

        public override long GetPosition()
        {
            return _position;
        }

        #region Underlying Commands For Stream / File Access

        public override bool SeekTo(long position, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    if (position < 0) return false;
                    this._position = position;
                    break;
                case SeekOrigin.Current:
                    // A sum past long.MaxValue wraps to a negative value, which the check below
                    // refuses.
                    long tempPosition = unchecked(this._position + position);
                    if (tempPosition < 0) return false;
                    this._position = tempPosition;
                    break;
                case SeekOrigin.End:
                    // Relative to the length, not the position; a positive offset may leave the
                    // position beyond the end.
                    tempPosition = unchecked(this._length + position);
                    if (tempPosition < 0) return false;
                    this._position = tempPosition;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override bool SetSize(ulong length)
        {
            _length = (long)length;
            // Reading & writing streams are based on Positions in the Stream
            // therefore we must stay within the bounds of the Stream during any
            // attempt to change its length so we don't breat the stream.
            if (this._position > this._length)
                this._position = this._length;
            return true;
        }

        public override long GetSize()
        {
            return _length;
        }

        public override bool ReadAt(long position, uint size, out byte[] data)
        {
            try
            {
                if (!SeekTo(position, SeekOrigin.Begin))
                {
                    data = null;
                    return false;
                }

                // Negative when an earlier seek left the position past the length.
                long count = _length - _position;

                // When we want to read more bytes than is there, we must cap the read size
                // to the end of the stream.
                if (count > size)
                    count = size;

                // Covers a zero size and a position at or past the end.
                if (count <= 0)
                    data = new byte[0];
                else
                {
                    // Zero-filled, since no content is kept.
                    data = new byte[count];
                }

                // Example: length 10, position 8, size 5 gives 2 bytes and leaves the position at
                // 10.
                _position += count;
                return true;
            }
            catch
            {
                data = null;
                return false;
            }
        }

        public override bool WriteAt(byte[] data, long position, uint dataLength)
        {
            try
            {
                // The requested length must fit inside the supplied buffer.
                if (data.Length < dataLength)
                    return false;

                if (!SeekTo(position, SeekOrigin.Begin))
                {
                    return false;
                }

                // A sum past long.MaxValue wraps negative and the write is refused.
                long newPosition = _position + dataLength;
                if (newPosition < 0)
                {
                    return false;
                }
                // Writing past the end grows the length to the write's end.
                if (newPosition > _length)
                    _length = newPosition;

                _position = newPosition;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool Flush()
        {
            return true;
        }

        /// <summary>
        /// Locking is never granted.
        /// </summary>
        public override bool Lock(bool force = true)
        {
            return false;
        }

        public override bool Unlock()
        {
            return false;
        }

        internal override void ReleaseHandle()
        {
            // The base was given IntPtr.Zero, so only the closed flag changes.
            closed = true;
        }

        #endregion
    }
}
