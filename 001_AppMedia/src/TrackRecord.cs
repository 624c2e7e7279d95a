namespace App.Media {
    using System;
    using System.Collections.Generic;
    using System.IO;
    
    
    /// <summary>
    /// One track entry of the library database. Its fixed fields are read and written in the same
    /// strict order, followed by childCount child boxes, so any field added or moved must change
    /// both ReadSizeFields and WriteSizeFields together.
    /// </summary>
    internal sealed class TrackRecord : Box {
        protected int childCount;
        
        protected int trackId;
        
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
        
        private uint rating;
        
        protected byte[] headerPayload;
        
        private uint bookmarkTime;
        
        private uint trackLength;
        
        private int discNumber;
        
        private System.DateTime lastPlayed;
        
        private uint dataSize;
        
        private long fileOffset;
        
        private byte compilationFlag;
        
        private byte reservedByte;
        
        private ushort trackIndex;
        
        private ushort trackCount;
        
        protected byte[] sortData;
        
        private byte hasArtwork;

        private byte isDisabled;

        private byte isPodcast;

        private byte isMuted;

        private long bookmarkOffset;

        private byte isExplicit;

        private byte contentRating;

        protected byte[] extraData;
        
        private int kindValue;

        private TrackRecord.TrackType kind;

        protected byte[] optionalData;
        
        private int sequenceNumber;

        private int reservedValue;

        private int groupId;

        /// <summary>
        /// Only a record created without reading keeps 1. A read always replaces it with the stored
        /// value.
        /// </summary>
        protected int version = 1;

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
        
        protected byte FlagOne {
            get {
                return this.flagOne;
            }
        }
        
        /// <summary>
        /// Flag bytes have no setters, so a save repeats what was read, or 0 for a new record.
        /// </summary>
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
        
        /// <summary>
        /// Read-only, so the value from the file is written back unchanged.
        /// </summary>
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
        
        /// <summary>
        /// Read-only, so the stored value round-trips unchanged.
        /// </summary>
        public uint DataSize {
            get {
                return this.dataSize;
            }
        }
        
        public long FileOffset {
            get {
                return this.fileOffset;
            }
            set {
                this.fileOffset = value;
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
        
        /// <summary>
        /// Read-only, so the stored byte round-trips unchanged.
        /// </summary>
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
        /// This is the live list rather than a copy. Adding or removing atoms changes what Write
        /// emits and the childCount it records.
        /// </summary>
        public System.Collections.Generic.List<DataAtom> Children {
            get {
                return this.children;
            }
        }
        
        protected override void ReadHeader(System.IO.BinaryReader reader) {
            base.ReadHeader(reader);
            int index = 0;
            while ((index < this.childCount)) {
                // Boxes that are not DataAtom are still read, which keeps the reader aligned, but
                // they are dropped. A later save writes only the kept children, and childCount is
                // recounted from the list.
                DataAtom atom = (Box.ReadBox(reader) as DataAtom);
                if ((atom != null)) {
                    SharedHolder11.Invoke(this.children, atom);
                }
                index++;
            }
        }
        
        protected override void ReadSizeFields(System.IO.BinaryReader reader) {
            base.ReadSizeFields(reader);
            this.childCount = SingletonHolder090.Invoke(reader);
            this.trackId = SingletonHolder090.Invoke(reader);
            this.version = SingletonHolder090.Invoke(reader);
            // The signature is four characters. The write path applies the same call to its
            // characters before writing, so both directions stay symmetric.
            char[] signatureChars = Singleton58.Invoke(reader, 4);
            SingletonHolder042.Call(signatureChars);
            this.signature = InstanceHolder092.Call(signatureChars);
            this.flagOne = SingletonHolder097.Invoke(reader);
            this.flagTwo = SingletonHolder097.Invoke(reader);
            this.flagThree = SingletonHolder097.Invoke(reader);
            this.flagFour = SingletonHolder097.Invoke(reader);
            uint modifiedSeconds = SingletonHolder045.Invoke(reader);
            uint lastPlayedSeconds;
            // Dates are stored as unsigned seconds since 1904-01-01, so 86400 reads as 1904-01-02.
            System.DateTime modifiedEpoch = new System.DateTime(1904, 1, 1);
            this.modifiedDate = DateTimeAdder.Call(ref modifiedEpoch, modifiedSeconds);
            this.headerLength = SingletonHolder045.Invoke(reader);
            this.totalLength = SingletonHolder045.Invoke(reader);
            this.sampleRate = SingletonHolder045.Invoke(reader);
            this.bitRate = SingletonHolder045.Invoke(reader);
            this.volume = SingletonHolder045.Invoke(reader);
            this.startTime = SingletonHolder045.Invoke(reader);
            // Rating sits in the upper 16 bits of its 32-bit word. A stored 0x00640000 reads as
            // 100, and the lower 16 bits are dropped.
            this.rating = (SingletonHolder045.Invoke(reader) >> 16);
            // Opaque block kept only so it can be written back unchanged. Its length must match
            // the 28 bytes written on save.
            this.headerPayload = InstanceHolder007.Invoke(reader, 28);
            this.bookmarkTime = SingletonHolder045.Invoke(reader);
            this.trackLength = SingletonHolder045.Invoke(reader);
            this.discNumber = SingletonHolder090.Invoke(reader);
            lastPlayedSeconds = SingletonHolder045.Invoke(reader);
            System.DateTime lastPlayedEpoch = new System.DateTime(1904, 1, 1);
            this.lastPlayed = DateTimeAdder.Call(ref lastPlayedEpoch, lastPlayedSeconds);
            this.dataSize = SingletonHolder045.Invoke(reader);
            this.fileOffset = Int64Io.Invoke(reader);
            this.compilationFlag = SingletonHolder097.Invoke(reader);
            // Not exposed, but stored so the save writes back the byte that was read.
            this.reservedByte = SingletonHolder097.Invoke(reader);
            this.trackIndex = SharedHolder67.Invoke(reader);
            this.trackCount = SharedHolder67.Invoke(reader);
            // Kept opaque for round-tripping. The length must stay at 38.
            this.sortData = InstanceHolder007.Invoke(reader, 38);
            this.hasArtwork = SingletonHolder097.Invoke(reader);
            this.isDisabled = SingletonHolder097.Invoke(reader);
            this.isPodcast = SingletonHolder097.Invoke(reader);
            this.isMuted = SingletonHolder097.Invoke(reader);
            this.bookmarkOffset = Int64Io.Invoke(reader);
            this.isExplicit = SingletonHolder097.Invoke(reader);
            this.contentRating = SingletonHolder097.Invoke(reader);
            // Kept opaque for round-tripping. The length must stay at 30.
            this.extraData = InstanceHolder007.Invoke(reader, 30);
            this.kindValue = SingletonHolder090.Invoke(reader);
            // An unrecognised raw value leaves Kind as Unknown, but kindValue still keeps the raw
            // number, so a read of 3 writes back 3 on save.
            if (TypeEquality.Call(Shared50.Call(typeof(TrackRecord.TrackType).TypeHandle), this.kindValue)) {
                this.kind = (TrackRecord.TrackType)this.kindValue;
            }
            else {
                this.kind = TrackRecord.TrackType.Unknown;
            }
            // Kept opaque for round-tripping. The length must stay at 76.
            this.optionalData = InstanceHolder007.Invoke(reader, 76);
            this.sequenceNumber = SingletonHolder090.Invoke(reader);
            // Not exposed, but stored so the save writes back the value that was read.
            this.reservedValue = SingletonHolder090.Invoke(reader);
            this.groupId = SingletonHolder090.Invoke(reader);
        }
        
        protected override void Write(System.IO.BinaryWriter writer) {
            // Children are serialised into this separate buffer first, because their total length
            // must be known before the header, which carries endPosition, is written.
            System.IO.BinaryWriter payloadWriter = DefaultHolder53.Call(DefaultHolder115.Call());
            try {
                int index = 0;
                while ((index < SharedHolder145.Invoke(this.children))) {
                    SingletonHolder077.Invoke(payloadWriter, Box.Serialize((Box)SharedHolder76.Invoke(this.children, index)));
                    index++;
                }
                // A record that was never read has no size, so the fixed header length 584 is
                // assumed.
                if ((this.size <= 0)) {
                    this.size = 584;
                }
                // endPosition is the header size plus the buffered child bytes, e.g. 584 + 120 =
                // 704.
                this.endPosition = (int)Singleton62.Call(SingletonHolder060.Invoke(payloadWriter)) + this.size;
                base.Write(writer);
                // Child bytes follow the header, matching ReadHeader, which reads the base header
                // fields before the children.
                SingletonHolder077.Invoke(writer, InstanceHolder048.Invoke((System.IO.MemoryStream)SingletonHolder060.Invoke(payloadWriter)));
            }
            finally {
                if ((payloadWriter != null)) {
                    CommandDisposer.Invoke(payloadWriter);
                }
            }
        }
        
        protected override void WriteSizeFields(System.IO.BinaryWriter writer) {
            base.WriteSizeFields(writer);
            // childCount always comes from the live list, never from the value read, so edits to
            // Children are reflected on save.
            this.childCount = SharedHolder145.Invoke(this.children);
            // A null signature is treated as empty before it is fitted to four characters.
            if ((this.signature == null)) {
                this.signature = "";
            }
            // Signature is replaced in place with its normalised four-character form, so reading
            // it after a save returns what was stored.
            this.signature = AsciiEncoder.Invoke(SingletonHolder039.Invoke(this.signature, 4), 0, 4);
            char[] signatureChars = Singleton12.Invoke(this.signature);
            SingletonHolder042.Call(signatureChars);
            uint modifiedSeconds;
            uint lastPlayedSeconds;
            // This is the inverse of the read, seconds since 1904-01-01 cast to a 32-bit unsigned
            // count.
            System.TimeSpan modifiedSpan = InstanceHolder072.Call(this.modifiedDate, new System.DateTime(1904, 1, 1));
            modifiedSeconds = (uint)DefaultHolder30.Call(ref modifiedSpan);
            // Blocks that were never read are zero-filled at the exact lengths the reader consumes
            // (28, 38, 30, 76), so later fields keep their offsets.
            if ((this.headerPayload == null)) {
                this.headerPayload = new byte[28];
            }
            System.TimeSpan lastPlayedSpan = InstanceHolder072.Call(this.lastPlayed, new System.DateTime(1904, 1, 1));
            lastPlayedSeconds = (uint)DefaultHolder30.Call(ref lastPlayedSpan);
            if ((this.sortData == null)) {
                this.sortData = new byte[38];
            }
            if ((this.extraData == null)) {
                this.extraData = new byte[30];
            }
            // kindValue is only replaced when Kind is a real type. Setting Kind to Unknown keeps
            // whatever raw number was last read instead of writing -1.
            if ((this.kind != TrackRecord.TrackType.Unknown)) {
                this.kindValue = (int)this.kind;
            }
            if ((this.optionalData == null)) {
                this.optionalData = new byte[76];
            }
            InstanceHolder110.Invoke(writer, this.childCount);
            InstanceHolder110.Invoke(writer, this.trackId);
            InstanceHolder110.Invoke(writer, this.version);
            CharArrayWriter.Invoke(writer, signatureChars);
            SingletonHolder089.Invoke(writer, this.flagOne);
            SingletonHolder089.Invoke(writer, this.flagTwo);
            SingletonHolder089.Invoke(writer, this.flagThree);
            SingletonHolder089.Invoke(writer, this.flagFour);
            InstanceHolder037.Invoke(writer, modifiedSeconds);
            InstanceHolder037.Invoke(writer, this.headerLength);
            InstanceHolder037.Invoke(writer, this.totalLength);
            InstanceHolder037.Invoke(writer, this.sampleRate);
            InstanceHolder037.Invoke(writer, this.bitRate);
            InstanceHolder037.Invoke(writer, this.volume);
            InstanceHolder037.Invoke(writer, this.startTime);
            // This mirrors the read shift, so 100 is written as 0x00640000. Bits of rating above
            // 16 are shifted out and lost.
            InstanceHolder037.Invoke(writer, this.rating << 16);
            SingletonHolder077.Invoke(writer, this.headerPayload);
            InstanceHolder037.Invoke(writer, this.bookmarkTime);
            InstanceHolder037.Invoke(writer, this.trackLength);
            InstanceHolder110.Invoke(writer, this.discNumber);
            InstanceHolder037.Invoke(writer, lastPlayedSeconds);
            InstanceHolder037.Invoke(writer, this.dataSize);
            Int64Writer.Invoke(writer, this.fileOffset);
            SingletonHolder089.Invoke(writer, this.compilationFlag);
            SingletonHolder089.Invoke(writer, this.reservedByte);
            UInt16Writer.Invoke(writer, this.trackIndex);
            UInt16Writer.Invoke(writer, this.trackCount);
            SingletonHolder077.Invoke(writer, this.sortData);
            SingletonHolder089.Invoke(writer, this.hasArtwork);
            SingletonHolder089.Invoke(writer, this.isDisabled);
            SingletonHolder089.Invoke(writer, this.isPodcast);
            SingletonHolder089.Invoke(writer, this.isMuted);
            Int64Writer.Invoke(writer, this.bookmarkOffset);
            SingletonHolder089.Invoke(writer, this.isExplicit);
            SingletonHolder089.Invoke(writer, this.contentRating);
            SingletonHolder077.Invoke(writer, this.extraData);
            InstanceHolder110.Invoke(writer, this.kindValue);
            SingletonHolder077.Invoke(writer, this.optionalData);
            InstanceHolder110.Invoke(writer, this.sequenceNumber);
            InstanceHolder110.Invoke(writer, this.reservedValue);
            InstanceHolder110.Invoke(writer, this.groupId);
        }
        
        /// <summary>
        /// Some members are sums of others (VideoPodcast 6 = Video 2 + Podcast 4, TVShowAndMusic 96
        /// = 32 + 64). A combination with no member of its own reads back as Unknown.
        /// </summary>
        public enum TrackType : int {
            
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
            
            VoiceMemo = 1048577,
        }
    }
}
