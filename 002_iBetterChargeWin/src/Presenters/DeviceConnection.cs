using System;

namespace iBetterChargeWin.Presenters
{
    /// <summary>
    /// How a device is connected.
    /// </summary>
    public sealed class DeviceConnection
    {
        public bool IsActive
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsWireless
        {
            get { throw new NotImplementedException(); }
        }
    }
}
