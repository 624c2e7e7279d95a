using System;
using System.Collections.Generic;

namespace App.Media {
    /// <summary>
    /// The sync conversation with one device: the track changes a scan found are sent through it.
    /// </summary>
    public sealed class SyncSession {
        private DeviceInfo device;

        public SyncSession(DeviceInfo device) {
            this.device = device;
        }

        /// <summary>
        /// True when the native device library that syncs go through is in place.
        /// </summary>
        public static bool CanSync() {
            return ItunesLocator.TryInstallLocatedComponents();
        }

        public bool SendFileList(Dictionary<DataInfo, List<Dictionary<string, object>>> recordsByKind) {
            throw new NotImplementedException();
        }

        public bool SendFiles(Dictionary<DataInfo, List<Dictionary<string, object>>> recordsByKind) {
            throw new NotImplementedException();
        }

        public bool FilterRequests(List<MediaItem> items, out List<MediaItem> acceptedItems) {
            throw new NotImplementedException();
        }

        public bool TrySendHostInfo() {
            throw new NotImplementedException();
        }

        public void SendSyncFailure() {
            throw new NotImplementedException();
        }
    }
}
