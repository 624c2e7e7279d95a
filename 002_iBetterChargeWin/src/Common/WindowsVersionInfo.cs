using System;

namespace Common
{
    /// <summary>
    /// Windows releases in order, so they compare with &lt; and &gt;=.
    /// </summary>
    internal enum WindowsVersion
    {
        Older,
        Vista
    }

    internal static class WindowsVersionInfo
    {
        /// <summary>
        /// Vista for Windows NT 6.0 and later.
        /// </summary>
        public static WindowsVersion Current
        {
            get { return Environment.OSVersion.Version.Major >= 6 ? WindowsVersion.Vista : WindowsVersion.Older; }
        }
    }
}
