using System;
namespace App.Media {
    public sealed class DeviceSession {
        private DeviceHandle deviceHandle;
        private UInt32 state;

        /// <summary>
        /// Both fields are assigned through helpers. The private setters leave later changes to
        /// this class alone.
        /// </summary>
        public DeviceSession(DeviceHandle deviceHandle, UInt32 state) {
            Shared26.Apply(this, deviceHandle);
            StateArgumentCheck.Apply(this, state);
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
