using System;

namespace iBetterChargeWin.Presenters
{
    /// <summary>
    /// How a device is connected, as its last reading found it.
    /// </summary>
    public sealed class DeviceConnection
    {
        private readonly bool m_IsActive;
        private readonly bool m_IsWireless;

        public DeviceConnection(bool isActive, bool isWireless)
        {
            this.m_IsActive = isActive;
            this.m_IsWireless = isWireless;
        }

        /// <summary>
        /// True when the device answered for its values.
        /// </summary>
        public bool IsActive
        {
            get { return this.m_IsActive; }
        }

        public bool IsWireless
        {
            get { return this.m_IsWireless; }
        }
    }
}
