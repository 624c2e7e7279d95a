using System;
namespace App.Media {
    public sealed class DeviceSession {
        private DeviceHandle deviceHandle;
        private UInt32 state;

        /// <summary>
        /// Both fields are assigned through the properties. The private setters leave later
        /// changes to this class alone.
        /// </summary>
        public DeviceSession(DeviceHandle deviceHandle, UInt32 state) {
            this.AMDeviceHandle = deviceHandle;
            this.State = state;
        }

        public DeviceHandle AMDeviceHandle {
            get => deviceHandle;
            private set => deviceHandle = value;
        }

        public UInt32 State {
            get => state;
            private set => state = value;
        }
    }
}
