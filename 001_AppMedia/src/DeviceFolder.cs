using System;

namespace App.Media {
    /// <summary>
    /// The books and purchases found on one device.
    /// </summary>
    public sealed class DeviceFolder {
        private string deviceId;
        private EntryList files = new EntryList();

        public DeviceFolder(string deviceId) {
            this.deviceId = deviceId;
        }

        public void AddFile(CacheItem item) {
            this.files.Add(item);
        }

        /// <summary>
        /// The first item that matches, or null.
        /// </summary>
        public CacheItem Find(Predicate<CacheItem> match) {
            return this.files.Find(match);
        }
    }
}
