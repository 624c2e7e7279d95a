/*
 * Parses and rebuilds one binary track record: a fixed run of little-endian fields followed by a
 * list of nested child boxes. On reading, ReadSizeFields fills the fields in stream order,
 * including the child count, and ReadHeader then reads that many boxes through Box.ReadBox and
 * keeps those that are DataAtom. On writing, Write first serializes the children to memory so
 * their total length is known, sets endPosition, calls base.Write and appends the child bytes,
 * while WriteSizeFields emits the fields in the same order ReadSizeFields consumes them. Dates are
 * stored as unsigned whole seconds counted from a fixed epoch, and the rating sits in the upper 16
 * bits of its word.
 */
namespace App.Media {
    using System;
    using System.Collections.Generic;
    using System.IO;
    
    
    /// <summary>
    /// The field order in ReadSizeFields and WriteSizeFields is the record layout, so adding,
    /// removing or resizing a field means changing both methods at the same position; otherwise
    /// every later field and every child box is read from the wrong offset.
    /// </summary>
    internal sealed class TrackRecord : Box {
        /// <summary>
        /// Number of child boxes that follow the fixed fields; it is read from the stream and reset
        /// to children.Count just before writing.
        /// </summary>
        protected int childCount;
        
        protected int trackId;
        
        /// <summary>
        /// Four characters that the stream stores in reverse order; this field holds them in
        /// reading order.
        /// </summary>
        protected string signature;
        
        private byte flagOne;
        
        private byte flagTwo;
        
        private byte flagThree;
        
        private byte flagFour;
        
        protected System.DateTime modifiedDate;
        
        private uint headerLength;
        
        private uint totalLength;
        
        private uint sampleRate;
        
        private uint bitRate;
        
        private uint volume;
        
        private uint startTime;
        
        /// <summary>
        /// Holds only the upper 16 bits of the stored word. For example, a stored 0x00640000 reads
        /// as 100 and is written back as 100 &lt;&lt; 16, so the lower 16 bits are written as zero
        /// and any value above 65535 loses its high bits.
        /// </summary>
        private uint rating;
        
        /// <summary>
        /// Opaque 28-byte block that is written back as read; WriteSizeFields substitutes zeros if
        /// it was never read.
        /// </summary>
        protected byte[] headerPayload;
        
        private uint bookmarkTime;
        
        private uint trackLength;
        
        private int discNumber;
        
        private System.DateTime lastPlayed;
        
        private uint dataSize;
        
        private long persistentId;
        
        private byte compilationFlag;
        
        /// <summary>
        /// Read and written back as is; no property exposes it.
        /// </summary>
        private byte reservedByte;
        
        private ushort trackIndex;
        
        private ushort trackCount;
        
        /// <summary>
        /// Opaque 38-byte block with the same handling as headerPayload.
        /// </summary>
        protected byte[] sortData;
        
        private byte hasArtwork;

        private byte isDisabled;

        private byte isPodcast;

        private byte isMuted;

        private long bookmarkOffset;

        private byte isExplicit;

        private byte contentRating;

        /// <summary>
        /// Opaque 30-byte block with the same handling as headerPayload.
        /// </summary>
        protected byte[] extraData;
        
        /// <summary>
        /// Raw kind code as read. It is kept even when it matches no TrackType, so WriteSizeFields
        /// can write the original number back while kind is Unknown.
        /// </summary>
        private int kindValue;

        private TrackRecord.TrackType kind;

        /// <summary>
        /// Opaque 76-byte block with the same handling as headerPayload.
        /// </summary>
        protected byte[] optionalData;
        
        private int sequenceNumber;

        private int reservedValue;

        private int groupId;

        /// <summary>
        /// Starts at 1 for a record built in code and is overwritten by the stream value on read.
        /// </summary>
        protected int version = 1;

        /// <summary>
        /// Holds only DataAtom children; boxes of any other type met while reading are dropped, so
        /// they are not written back.
        /// </summary>
        private System.Collections.Generic.List<DataAtom> children = new List<DataAtom>();
    
        public TrackRecord() {
        }
        
        public override string BoxType {
            get {
                return StringTable.GetString(9416);
            }
        }
        
        public int TrackId {
            get {
                return this.trackId;
            }
            set {
                this.trackId = value;
            }
        }
        
        public string Signature {
            get {
                return this.signature;
            }
            set {
                this.signature = value;
            }
        }
        
        /// <summary>
        /// FlagOne through FlagFour, DiscNumber, DataSize and IsExplicit have no setter, so they
        /// change only when a record is read.
        /// </summary>
        protected byte FlagOne {
            get {
                return this.flagOne;
            }
        }
        
        public byte FlagTwo {
            get {
                return this.flagTwo;
            }
        }
        
        public byte FlagThree {
            get {
                return this.flagThree;
            }
        }
        
        public byte FlagFour {
            get {
                return this.flagFour;
            }
        }
        
        public System.DateTime ModifiedDate {
            get {
                return this.modifiedDate;
            }
            set {
                this.modifiedDate = value;
            }
        }
        
        public uint HeaderLength {
            get {
                return this.headerLength;
            }
            set {
                this.headerLength = value;
            }
        }
        
        public uint TotalLength {
            get {
                return this.totalLength;
            }
            set {
                this.totalLength = value;
            }
        }
        
        public uint SampleRate {
            get {
                return this.sampleRate;
            }
            set {
                this.sampleRate = value;
            }
        }
        
        public uint BitRate {
            get {
                return this.bitRate;
            }
            set {
                this.bitRate = value;
            }
        }
        
        public uint Volume {
            get {
                return this.volume;
            }
            set {
                this.volume = value;
            }
        }
        
        public uint StartTime {
            get {
                return this.startTime;
            }
            set {
                this.startTime = value;
            }
        }
        
        public uint Rating {
            get {
                return this.rating;
            }
            set {
                this.rating = value;
            }
        }
        
        public uint BookmarkTime {
            get {
                return this.bookmarkTime;
            }
            set {
                this.bookmarkTime = value;
            }
        }
        
        public uint TrackLength {
            get {
                return this.trackLength;
            }
            set {
                this.trackLength = value;
            }
        }
        
        public int DiscNumber {
            get {
                return this.discNumber;
            }
        }
        
        public System.DateTime LastPlayed {
            get {
                return this.lastPlayed;
            }
            set {
                this.lastPlayed = value;
            }
        }
        
        public uint DataSize {
            get {
                return this.dataSize;
            }
        }
        
        public long PersistentId {
            get {
                return this.persistentId;
            }
            set {
                this.persistentId = value;
            }
        }
        
        public byte CompilationFlag {
            get {
                return this.compilationFlag;
            }
            set {
                this.compilationFlag = value;
            }
        }
        
        public ushort TrackIndex {
            get {
                return this.trackIndex;
            }
            set {
                this.trackIndex = value;
            }
        }
        
        public ushort TrackCount {
            get {
                return this.trackCount;
            }
            set {
                this.trackCount = value;
            }
        }
        
        public byte HasArtwork {
            get {
                return this.hasArtwork;
            }
            set {
                this.hasArtwork = value;
            }
        }
        
        public byte IsDisabled {
            get {
                return this.isDisabled;
            }
            set {
                this.isDisabled = value;
            }
        }
        
        public byte IsPodcast {
            get {
                return this.isPodcast;
            }
            set {
                this.isPodcast = value;
            }
        }
        
        public byte IsMuted {
            get {
                return this.isMuted;
            }
            set {
                this.isMuted = value;
            }
        }
        
        public long BookmarkOffset {
            get {
                return this.bookmarkOffset;
            }
            set {
                this.bookmarkOffset = value;
            }
        }
        
        public byte IsExplicit {
            get {
                return this.isExplicit;
            }
        }
        
        public byte ContentRating {
            get {
                return this.contentRating;
            }
            set {
                this.contentRating = value;
            }
        }
        
        /// <summary>
        /// Setting Kind to Unknown leaves kindValue as it is: either the code from the last read,
        /// or 0 on a record built in code, which is then written out as AudioAndVideo.
        /// </summary>
        public TrackRecord.TrackType Kind {
            get {
                return this.kind;
            }
            set {
                this.kind = value;
            }
        }
        
        public int SequenceNumber {
            get {
                return this.sequenceNumber;
            }
            set {
                this.sequenceNumber = value;
            }
        }
        
        public int GroupId {
            get {
                return this.groupId;
            }
            set {
                this.groupId = value;
            }
        }
        
        /// <summary>
        /// Returns the live list, so callers add or remove children directly; the count that gets
        /// written is taken from this list at write time.
        /// </summary>
        public System.Collections.Generic.List<DataAtom> Children {
            get {
                return this.children;
            }
        }
        
        /// <summary>
        /// The loop runs on childCount, so that field must already hold the value read by
        /// ReadSizeFields; a count of zero or less reads no children.
        /// </summary>
        protected override void ReadHeader(System.IO.BinaryReader reader) {
            base.ReadHeader(reader);
            int index = 0;
            while ((index < this.childCount)) {
                // The as cast yields null for any box that is not a DataAtom; such a box still
                // uses up one of the childCount iterations but is not kept.
                DataAtom atom = (Box.ReadBox(reader) as DataAtom);
                if ((atom != null)) {
                    this.children.Add(atom);
                }
                index++;
            }
        }
        
        protected override void ReadSizeFields(System.IO.BinaryReader reader) {
            base.ReadSizeFields(reader);
            this.childCount = reader.ReadInt32();
            this.trackId = reader.ReadInt32();
            this.version = reader.ReadInt32();
            // ReadChars decodes with the reader's encoding, and the array is reversed so that
            // stored "dcba" becomes "abcd".
            char[] signatureChars = reader.ReadChars(4);
            Array.Reverse(signatureChars);
            this.signature = new string(signatureChars);
            this.flagOne = reader.ReadByte();
            this.flagTwo = reader.ReadByte();
            this.flagThree = reader.ReadByte();
            this.flagFour = reader.ReadByte();
            // lastPlayedSeconds is declared here but read later, at its own position after
            // discNumber.
            uint modifiedSeconds = reader.ReadUInt32();
            uint lastPlayedSeconds;
            // An unsigned second count reaches at most about 136 years past the epoch.
            System.DateTime modifiedEpoch = new System.DateTime(1904, 1, 1);
            this.modifiedDate = modifiedEpoch.AddSeconds(modifiedSeconds);
            this.headerLength = reader.ReadUInt32();
            this.totalLength = reader.ReadUInt32();
            this.sampleRate = reader.ReadUInt32();
            this.bitRate = reader.ReadUInt32();
            this.volume = reader.ReadUInt32();
            this.startTime = reader.ReadUInt32();
            // The shift drops the low 16 bits; for example, a raw value of 0x00500000 gives 80.
            this.rating = (reader.ReadUInt32() >> 16);
            // The fixed lengths passed to ReadBytes (28, 38, 30 and 76) must match the zero arrays
            // that WriteSizeFields substitutes, or the later offsets shift.
            this.headerPayload = reader.ReadBytes(28);
            this.bookmarkTime = reader.ReadUInt32();
            this.trackLength = reader.ReadUInt32();
            this.discNumber = reader.ReadInt32();
            lastPlayedSeconds = reader.ReadUInt32();
            System.DateTime lastPlayedEpoch = new System.DateTime(1904, 1, 1);
            this.lastPlayed = lastPlayedEpoch.AddSeconds(lastPlayedSeconds);
            this.dataSize = reader.ReadUInt32();
            this.persistentId = reader.ReadInt64();
            this.compilationFlag = reader.ReadByte();
            this.reservedByte = reader.ReadByte();
            this.trackIndex = reader.ReadUInt16();
            this.trackCount = reader.ReadUInt16();
            this.sortData = reader.ReadBytes(38);
            this.hasArtwork = reader.ReadByte();
            this.isDisabled = reader.ReadByte();
            this.isPodcast = reader.ReadByte();
            this.isMuted = reader.ReadByte();
            this.bookmarkOffset = reader.ReadInt64();
            this.isExplicit = reader.ReadByte();
            this.contentRating = reader.ReadByte();
            this.extraData = reader.ReadBytes(30);
            this.kindValue = reader.ReadInt32();
            // Enum.IsDefined accepts only listed values, not combinations. For example, 96 is
            // listed and maps to TVShowAndMusic, but 3 is not listed, so it becomes Unknown while
            // kindValue keeps 3.
            if (Enum.IsDefined(typeof(TrackRecord.TrackType), this.kindValue)) {
                this.kind = (TrackRecord.TrackType)this.kindValue;
            }
            else {
                this.kind = TrackRecord.TrackType.Unknown;
            }
            this.optionalData = reader.ReadBytes(76);
            this.sequenceNumber = reader.ReadInt32();
            this.reservedValue = reader.ReadInt32();
            this.groupId = reader.ReadInt32();
        }
        
        protected override void Write(System.IO.BinaryWriter writer) {
            // The children go to a separate memory stream first because their total length is
            // needed for endPosition before the header is written.
            System.IO.BinaryWriter payloadWriter = new BinaryWriter(new MemoryStream());
            try {
                int index = 0;
                while ((index < this.children.Count)) {
                    payloadWriter.Write(Box.Serialize((Box)this.children[index]));
                    index++;
                }
                // A size of zero or less falls back to 584; any positive size already set is kept.
                if ((this.size <= 0)) {
                    this.size = 584;
                }
                // For example, a size of 584 and two children that serialize to 40 bytes each give
                // an endPosition of 80 + 584 = 664.
                this.endPosition = (int)payloadWriter.BaseStream.Length + this.size;
                base.Write(writer);
                // The child bytes are written after base.Write so they follow the record's own
                // fields in the output.
                writer.Write(((System.IO.MemoryStream)payloadWriter.BaseStream).ToArray());
            }
            finally {
                // The memory-backed writer is disposed even if serializing a child throws.
                if ((payloadWriter != null)) {
                    payloadWriter.Dispose();
                }
            }
        }
        
        /// <summary>
        /// All derived values are prepared before the first write, and then everything is written
        /// in ReadSizeFields order.
        /// </summary>
        protected override void WriteSizeFields(System.IO.BinaryWriter writer) {
            base.WriteSizeFields(writer);
            // Refreshing the count here keeps it equal to the number of children Write appends,
            // including any added through Children.
            this.childCount = this.children.Count;
            if ((this.signature == null)) {
                this.signature = "";
            }
            // Normalizes the signature to exactly four characters: null becomes four spaces, "ab"
            // becomes "ab  " and "abcdef" becomes "abcd". The field itself keeps the normalized
            // value, and the reversal below writes "ab  " as "  ba".
            this.signature = this.signature.PadRight(4).Substring(0, 4);
            char[] signatureChars = this.signature.ToCharArray();
            Array.Reverse(signatureChars);
            uint modifiedSeconds;
            uint lastPlayedSeconds;
            // The cast truncates TotalSeconds to whole seconds; only dates from the epoch up to
            // about 136 years later fit in the unsigned field.
            System.TimeSpan modifiedSpan = this.modifiedDate - new System.DateTime(1904, 1, 1);
            modifiedSeconds = (uint)modifiedSpan.TotalSeconds;
            // Null blocks become zero arrays of the sizes used on read, so every later field keeps
            // its offset.
            if ((this.headerPayload == null)) {
                this.headerPayload = new byte[28];
            }
            System.TimeSpan lastPlayedSpan = this.lastPlayed - new System.DateTime(1904, 1, 1);
            lastPlayedSeconds = (uint)lastPlayedSpan.TotalSeconds;
            if ((this.sortData == null)) {
                this.sortData = new byte[38];
            }
            if ((this.extraData == null)) {
                this.extraData = new byte[30];
            }
            // When kind is Unknown, kindValue is left as it is, so an unrecognized code read from
            // the stream is written back unchanged.
            if ((this.kind != TrackRecord.TrackType.Unknown)) {
                this.kindValue = (int)this.kind;
            }
            if ((this.optionalData == null)) {
                this.optionalData = new byte[76];
            }
            writer.Write(this.childCount);
            writer.Write(this.trackId);
            writer.Write(this.version);
            // Write(char[]) encodes with the writer's encoding; with one byte per character, this
            // fills the same four bytes that ReadChars(4) consumed.
            writer.Write(signatureChars);
            writer.Write(this.flagOne);
            writer.Write(this.flagTwo);
            writer.Write(this.flagThree);
            writer.Write(this.flagFour);
            writer.Write(modifiedSeconds);
            writer.Write(this.headerLength);
            writer.Write(this.totalLength);
            writer.Write(this.sampleRate);
            writer.Write(this.bitRate);
            writer.Write(this.volume);
            writer.Write(this.startTime);
            // Shifted back into the upper half of the word; values above 65535 lose their high
            // bits here.
            writer.Write(this.rating << 16);
            writer.Write(this.headerPayload);
            writer.Write(this.bookmarkTime);
            writer.Write(this.trackLength);
            writer.Write(this.discNumber);
            writer.Write(lastPlayedSeconds);
            writer.Write(this.dataSize);
            writer.Write(this.persistentId);
            writer.Write(this.compilationFlag);
            writer.Write(this.reservedByte);
            writer.Write(this.trackIndex);
            writer.Write(this.trackCount);
            writer.Write(this.sortData);
            writer.Write(this.hasArtwork);
            writer.Write(this.isDisabled);
            writer.Write(this.isPodcast);
            writer.Write(this.isMuted);
            writer.Write(this.bookmarkOffset);
            writer.Write(this.isExplicit);
            writer.Write(this.contentRating);
            writer.Write(this.extraData);
            writer.Write(this.kindValue);
            writer.Write(this.optionalData);
            writer.Write(this.sequenceNumber);
            writer.Write(this.reservedValue);
            writer.Write(this.groupId);
        }
        
        /// <summary>
        /// Several values are sums of others: VideoPodcast 6 is Video plus Podcast, TVShowAndMusic
        /// 96 is MusicVideo plus TVShow, and ITunesU and ITunesUVideo add 1 or 2 to ITunesUGroup.
        /// </summary>
        public enum TrackType : int {
            
            /// <summary>
            /// Reading assigns Unknown to any code that is not listed; a stored -1 also maps here.
            /// </summary>
            Unknown = -1,
            
            AudioAndVideo = 0,
            
            Audio = 1,

            Video = 2,
            
            Podcast = 4,
            
            VideoPodcast = 6,
            
            Audiobook = 8,
            
            MusicVideo = 32,
            
            TVShow = 64,
            
            TVShowAndMusic = 96,
            
            Ringtone = 16384,
            
            EpubBook = 4194304,
            
            PdfBook = 8388608,
            
            ITunesUGroup = 2097152,
            
            ITunesU = 2097153,
            
            ITunesUVideo = 2097154,
            
            /// <summary>
            /// 1048577 is not a sum of other members, so only that exact code maps to VoiceMemo.
            /// </summary>
            VoiceMemo = 1048577,
        }
    }
}
