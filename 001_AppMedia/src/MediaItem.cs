/*
 * Holds one track's id, paths, kind, artwork stream and metadata in mutable properties that pass
 * values through unchecked.
 */
using System.IO;

namespace App.Media {
    public sealed class MediaItem {
        private MediaTrack track;
        private long id;
        private string pathInLibrary;
        private string filePathOnDevice;
        private DataInfo dataClass;
        private System.IO.Stream artwork;
        private TrackMetadata metadata;
        /// <summary>
        /// Every field keeps its default until set, so Id starts at 0 and every other property
        /// starts as null.
        /// </summary>
        public MediaItem() {
        }
        public MediaTrack Track {
            get { return this.track; }
            set { this.track = value; }
        }
        public long Id {
            get { return this.id; }
            set { this.id = value; }
        }
        /// <summary>
        /// SourcePath and TargetPath read and write the pathInLibrary and filePathOnDevice fields.
        /// </summary>
        public string SourcePath {
            get { return this.pathInLibrary; }
            set { this.pathInLibrary = value; }
        }
        public string TargetPath {
            get { return this.filePathOnDevice; }
            set { this.filePathOnDevice = value; }
        }
        public DataInfo Kind {
            get { return this.dataClass; }
            set { this.dataClass = value; }
        }
        /// <summary>
        /// The stream reference is stored as given; nothing in this class opens, copies or disposes
        /// it.
        /// </summary>
        public System.IO.Stream Artwork {
            get { return this.artwork; }
            set { this.artwork = value; }
        }
        public TrackMetadata Metadata {
            get { return this.metadata; }
            set { this.metadata = value; }
        }
    }
}
