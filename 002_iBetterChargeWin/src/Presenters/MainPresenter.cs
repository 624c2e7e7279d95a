using System;
using System.Collections.Generic;
using System.Windows;
using iBetterChargeWin.UI;

namespace iBetterChargeWin.Presenters
{
    /// <summary>
    /// Keeps the connected devices over the device layer and shows the program's windows.
    /// </summary>
    public sealed class MainPresenter
    {
        public static MainPresenter Instance
        {
            get { throw new NotImplementedException(); }
        }

        public DevicesDataSource DevicesDataSource
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The devices the user chose to ignore, by device identifier.
        /// </summary>
        public Dictionary<string, DevicePresenter> IgnoredDevices
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The window LoadView shows its views in.
        /// </summary>
        public Window HostWindow
        {
            get { throw new NotImplementedException(); }
        }

        public void LoadView(WellcomeScreen view)
        {
            throw new NotImplementedException();
        }
    }
}
