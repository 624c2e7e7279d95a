using ICSharpCode.SharpZipLib.Zip;

namespace App.Media {
    /// <summary>
    /// One entry of a zip archive read by TrackingStream.
    /// </summary>
    internal sealed class FileEntry {
        private ZipEntry entry;

        internal FileEntry(ZipEntry entry) {
            this.entry = entry;
        }

        internal ZipEntry Entry {
            get { return this.entry; }
        }

        public bool IsFile {
            get { return this.entry.IsFile; }
        }

        public string Path {
            get { return this.entry.Name; }
        }

        public long Length {
            get { return this.entry.Size; }
        }
    }
}
