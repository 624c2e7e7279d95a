namespace iBetterChargeWin
{
    public sealed class TrackerSettings
    {
        public TrackerSettings(string trackingId, string applicationName, string registryKeyPath)
        {
            this.TrackingId = trackingId;
            this.ApplicationName = applicationName;
            this.RegistryKeyPath = registryKeyPath;
        }

        public string TrackingId { get; private set; }

        public string ApplicationName { get; private set; }

        /// <summary>
        /// The registry key that holds the opt-out value.
        /// </summary>
        public string RegistryKeyPath { get; private set; }
    }
}
