using System.Collections.Generic;

namespace App.Media {
    /// <summary>
    /// One installed application, as the device lists it.
    /// </summary>
    public sealed class AppInfo {
        private string bundleId;
        private Dictionary<object, object> info;

        public AppInfo(string bundleId, Dictionary<object, object> info) {
            this.bundleId = bundleId;
            this.info = info;
        }
    }
}
