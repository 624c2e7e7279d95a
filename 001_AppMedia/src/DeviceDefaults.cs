namespace App.Media {
    internal static class DeviceDefaults {
        /// <summary>
        /// The label a device has before it reports its name.
        /// </summary>
        public const string Label = "";
    }
}
