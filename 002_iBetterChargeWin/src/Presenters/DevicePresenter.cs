using System;
using System.Collections.Generic;
using App.Media;
using iBetterCharge.Bll;

namespace iBetterChargeWin.Presenters
{
    /// <summary>
    /// One connected device as the tray menu shows it: its values as Refresh last read them.
    /// </summary>
    public sealed class DevicePresenter
    {
        private readonly DeviceInfo m_Device;
        private DeviceConnection m_Connection = new DeviceConnection(false, false);
        private string m_DeviceName;
        private string m_ProductModelName;
        private int m_BatteryLevel;
        private bool m_IsCharging;
        private bool m_IsCharged;

        internal DevicePresenter(DeviceInfo device)
        {
            this.m_Device = device;
        }

        public DeviceConnection Connection
        {
            get { return this.m_Connection; }
        }

        /// <summary>
        /// The name the user gave the device.
        /// </summary>
        public string DeviceName
        {
            get { return this.m_DeviceName; }
        }

        public string ProductModelName
        {
            get { return this.m_ProductModelName; }
        }

        /// <summary>
        /// The battery charge in percent.
        /// </summary>
        public int BatteryLevel
        {
            get { return this.m_BatteryLevel; }
        }

        /// <summary>
        /// The battery image for the charge state.
        /// </summary>
        public Uri ImageUri
        {
            get { return new Uri(this.m_IsCharged ? "Icons/charged.png" : "Icons/charging.png", UriKind.Relative); }
        }

        public bool IsCharging
        {
            get { return this.m_IsCharging; }
        }

        public bool IsCharged
        {
            get { return this.m_IsCharged; }
        }

        /// <summary>
        /// Reads the device's values again, each through its own session on the device's worker
        /// thread. Does nothing once the device has been shut down.
        /// </summary>
        internal void Refresh()
        {
            if (!this.m_Device.IsValid)
                return;

            Dictionary<string, object> values = DeviceHelper.ReadValues(this.m_Device);
            this.m_Connection = new DeviceConnection(values != null, DeviceHelper.IsWireless(this.m_Device));
            this.m_DeviceName = this.m_Device.DeviceName;
            this.m_ProductModelName = DeviceHelper.GetModelName(this.m_Device);
            this.m_BatteryLevel = DeviceHelper.GetBatteryLevel(values);
            this.m_IsCharging = DeviceHelper.IsCharging(values);
            this.m_IsCharged = DeviceHelper.IsFullyCharged(values);
        }

        /// <summary>
        /// Ends the device's worker thread once the device has gone.
        /// </summary>
        internal void Shutdown()
        {
            this.m_Device.Shutdown();
        }
    }
}
