using System;
using iBetterChargeWin.Properties;

namespace iBetterChargeAPIs.Helpers
{
    public static class Globals
    {
        /// <summary>
        /// The program's version, which the update check compares.
        /// </summary>
        public static Version Version
        {
            get { return typeof(Globals).Assembly.GetName().Version; }
        }

        public static UserSettings Settings
        {
            get { return iBetterChargeWin.Properties.Settings.Default.UserSettings; }
        }
    }
}
