namespace App.Media {
    // Event handler types of the tracks and the device.
    public delegate void AppEventHandler<TSender, TArgs>(TSender sender, TArgs args);
    public delegate void PropertyChangedHandler<TSender, TNew, TOld>(TSender sender, TNew newValue, TOld oldValue);
}
