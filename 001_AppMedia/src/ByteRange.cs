using System;

namespace App.Media {
    /// <summary>
    /// A range of byte positions, Start included and End excluded.
    /// </summary>
    public struct ByteRange {
        private long start;
        private long end;

        public ByteRange(long start, long end) {
            this.start = start;
            this.end = end;
        }

        public long Start {
            get { return this.start; }
        }

        public long End {
            get { return this.end; }
        }

        public long Length {
            get { return this.end - this.start; }
        }

        /// <summary>
        /// True when both ranges hold at least one common position.
        /// </summary>
        public bool Intersects(ByteRange other) {
            return this.start < other.end && other.start < this.end;
        }

        /// <summary>
        /// True when the ranges share a position or touch, so their union has no gap.
        /// </summary>
        public bool Overlaps(ByteRange other) {
            return this.start <= other.end && other.start <= this.end;
        }

        public bool Contains(long position) {
            return this.start <= position && position < this.end;
        }

        public ByteRange Union(ByteRange other) {
            return new ByteRange(Math.Min(this.start, other.start), Math.Max(this.end, other.end));
        }

        /// <summary>
        /// The part before position and the part from it on.
        /// </summary>
        public ByteRange[] Split(long position) {
            return new ByteRange[] { new ByteRange(this.start, position), new ByteRange(position, this.end) };
        }

        public static ByteRange FromRange(ByteRange range) {
            return new ByteRange(range.start, range.end);
        }
    }
}
