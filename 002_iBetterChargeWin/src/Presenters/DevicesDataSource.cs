using System;
using System.Collections;
using System.Collections.Generic;
using App.Media;

namespace iBetterChargeWin.Presenters
{
    /// <summary>
    /// The connected devices; DeviceListChanged is raised when one comes, goes or is read again.
    /// It is raised on the thread that made the change, never under the list's lock.
    /// </summary>
    public sealed class DevicesDataSource : IEnumerable<DevicePresenter>
    {
        private readonly Dictionary<DeviceHandle, DevicePresenter> m_Devices = new Dictionary<DeviceHandle, DevicePresenter>();

        public event Action DeviceListChanged;

        internal void Add(DeviceHandle handle, DevicePresenter device)
        {
            lock (this.m_Devices)
                this.m_Devices[handle] = device;
            this.RaiseDeviceListChanged();
        }

        /// <summary>
        /// The device removed, or null when none was listed under the handle.
        /// </summary>
        internal DevicePresenter Remove(DeviceHandle handle)
        {
            DevicePresenter device;
            lock (this.m_Devices)
            {
                if (!this.m_Devices.TryGetValue(handle, out device))
                    return null;
                this.m_Devices.Remove(handle);
            }
            this.RaiseDeviceListChanged();
            return device;
        }

        internal void RaiseDeviceListChanged()
        {
            Action handler = this.DeviceListChanged;
            if (handler != null)
                handler();
        }

        /// <summary>
        /// Enumerates a copy, so the list may change while a caller walks it.
        /// </summary>
        public IEnumerator<DevicePresenter> GetEnumerator()
        {
            lock (this.m_Devices)
                return new List<DevicePresenter>(this.m_Devices.Values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
