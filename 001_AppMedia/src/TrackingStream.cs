using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace App.Media {
    /// <summary>
    /// Reads the entries of a zip archive.
    /// </summary>
    internal sealed class TrackingStream : IDisposable {
        private ZipFile archive;

        public TrackingStream(Stream source) {
            this.archive = new ZipFile(source);
        }

        /// <summary>
        /// When set, disposing leaves the source stream open.
        /// </summary>
        public bool LeaveOpen {
            get { return !this.archive.IsStreamOwner; }
            set { this.archive.IsStreamOwner = !value; }
        }

        public int EntryCount {
            get { return (int)this.archive.Count; }
        }

        public FileEntry GetEntry(int index) {
            return new FileEntry(this.archive[index]);
        }

        public Stream OpenEntry(FileEntry entry) {
            return this.archive.GetInputStream(entry.Entry);
        }

        public void Dispose() {
            ((IDisposable)this.archive).Dispose();
        }
    }
}
