using System;

namespace iBetterChargeWin.Presenters
{
    /// <summary>
    /// One connected device as the tray menu shows it.
    /// </summary>
    public sealed class DevicePresenter
    {
        public DeviceConnection Connection
        {
            get { throw new NotImplementedException(); }
        }

        public string ProductModelName
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The battery charge in percent.
        /// </summary>
        public int BatteryLevel
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The battery image for the charge state.
        /// </summary>
        public Uri ImageUri
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsCharging
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsCharged
        {
            get { throw new NotImplementedException(); }
        }
    }
}
