/*
 * Wraps a device service connection used to remove installed applications. Open checks the device,
 * then runs Connect through the device's Invoke. Connect starts the service named by BundleIdKey
 * and wraps the returned handle, or gives null when the start call returns nonzero.
 * UninstallCurrent clears the handle and starts the service again, taking the new handle on
 * success. UninstallApplication passes the held handle and a bundle id string to the native
 * uninstall call, which reports status through StatusCallback.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Media {

    public sealed class ApplicationUninstaller : ServiceConnection {

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceUninstallApplication", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AMDeviceUninstallApplication(nint handle, nint bundleId, nint options, ApplicationUninstaller.StatusCallback callback, nint context);

        private ApplicationUninstaller(DeviceInfo connectedDevice, nint handle)
            : base(connectedDevice, handle) {
        }

        public static string BundleIdKey = StringTable.Get(20937);

        internal static ApplicationUninstaller Open(DeviceInfo connectedDevice) {
            // A null device throws ArgumentNullException and a busy device throws
            // ArgumentException, both before any native call is made.
            if (DeviceInfo.AreEqual(connectedDevice, null)) {
                throw new ArgumentNullException(StringTable.Get(20540));
            }
            if (connectedDevice.IsBusy) {
                throw new ArgumentException(StringTable.Get(20553), StringTable.Get(20540));
            }
            return connectedDevice.Invoke<ApplicationUninstaller, DeviceInfo>(
                    new Func<DeviceInfo, ApplicationUninstaller>(Connect), connectedDevice);
        }

        private static ApplicationUninstaller Connect(
            DeviceInfo connectedDevice) {

            System.Int32 result = ServiceConnection.AMDeviceStartService(
                connectedDevice.Handle, NativeCoreFoundation.CreateCFString(
                    ApplicationUninstaller.BundleIdKey), out nint handle);
            // Only a zero result counts as success; any other value yields null instead of an
            // exception, so callers must check for null.
            if (result == 0)
                return new ApplicationUninstaller(connectedDevice, handle);
            return null;
        }

        internal bool UninstallCurrent() {
            return this.ConnectedDevice.InvokeFunc<bool>(
                    new Func<bool>(this.Reconnect));
        }

        private bool Reconnect() {
            // The handle is cleared first, so when Connect fails the handle stays zero and false
            // is returned.
            this.ClearHandle();
            var connection = ApplicationUninstaller.Connect(this.ConnectedDevice);
            if (connection != null) {
                this.Handle = connection.Handle;
                return true;
            }
            return false;
        }

        internal void Release() {
            this.ConnectedDevice.InvokeVoid(
                    new Action(this.ClearHandle));
        }

        private void ClearHandle() {
            // The handle is reset to zero only when it is not zero already.
            if (this.Handle != IntPtr.Zero) {
                this.Handle = IntPtr.Zero;
            }
        }

        internal bool UninstallApplication(string bundleId, 
                ApplicationUninstaller.StatusCallback callback) {

            // Options and context are passed as zero; the result is true only when the native call
            // returns 0.
            return ApplicationUninstaller.AMDeviceUninstallApplication(this.Handle,
                NativeCoreFoundation.CreateCFString(bundleId), IntPtr.Zero, 
                callback, IntPtr.Zero) == 0;
        }

        /// <summary>
        /// Cdecl matches the imported function, and the delegate must stay referenced while native
        /// code can still call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void StatusCallback(nint statusCFDictPtr, nint state);
    }
}
