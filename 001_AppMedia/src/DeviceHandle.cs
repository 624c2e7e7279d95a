using System;

namespace App.Media {
    /// <summary>
    /// The native device reference, passed by value to the MobileDevice functions.
    /// </summary>
    public struct DeviceHandle {
        private IntPtr pointer;

        public DeviceHandle(IntPtr pointer) {
            this.pointer = pointer;
        }

        /// <summary>
        /// True while the handle points at a device.
        /// </summary>
        public bool IsValid {
            get { return pointer != IntPtr.Zero; }
        }
    }
}
