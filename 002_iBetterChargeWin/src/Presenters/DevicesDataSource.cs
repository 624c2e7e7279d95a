using System;
using System.Collections;
using System.Collections.Generic;

namespace iBetterChargeWin.Presenters
{
    /// <summary>
    /// The connected devices; DeviceListChanged is raised when one comes, goes or changes.
    /// </summary>
    public sealed class DevicesDataSource : IEnumerable<DevicePresenter>
    {
        public event Action DeviceListChanged;

        public IEnumerator<DevicePresenter> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
