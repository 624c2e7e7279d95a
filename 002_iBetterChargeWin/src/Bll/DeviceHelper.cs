namespace iBetterCharge.Bll
{
    /// <summary>
    /// Device values for the presenters, read through the back end (AppMedia).
    /// </summary>
    public static class DeviceHelper
    {
    }
}
