namespace App.Media {
    /// <summary>
    /// The interface a device is connected through, as AMDeviceGetInterfaceType reports it.
    /// </summary>
    public enum DeviceInterfaceType {
        Unknown = 0,
        Usb = 1,
        WiFi = 2
    }
}
