using System;
using System.Runtime.InteropServices;

namespace App.Media {
    /// <summary>
    /// Base of the clients that talk to one service of a connected device through a native
    /// connection handle.
    /// </summary>
    public abstract class ServiceConnection {
        private DeviceInfo connectedDevice;
        private IntPtr handle;

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceSecureStartService(DeviceHandle device, IntPtr serviceName, int options, out IntPtr service);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceStartService(DeviceHandle device, IntPtr serviceName, out nint service);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDServiceConnectionGetSocket(IntPtr service);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AMDServiceConnectionGetSecureIOContext(IntPtr service);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AFCConnectionSetSecureContext(IntPtr connection, IntPtr context);

        protected ServiceConnection(DeviceInfo connectedDevice, IntPtr handle) {
            this.connectedDevice = connectedDevice;
            this.handle = handle;
        }

        public DeviceInfo ConnectedDevice {
            get { return this.connectedDevice; }
        }

        public DeviceInfo Device {
            get { return this.connectedDevice; }
        }

        public IntPtr Handle {
            get { return this.handle; }
            set { this.handle = value; }
        }
    }
}
