/*
 * Reads string values from a connected device one key at a time and caches each result in its own
 * field. Every public property hands a FetchDeviceValueNN method to InvokeFunc. That method checks
 * its deviceValueNN field, opens a session with TryConnect, asks AMDeviceCopyValue for a key built
 * from a StringTable entry, converts the returned CFString and closes the session with
 * EndConnection. The fetch methods share Handle and the connect/close pair, but no two share a
 * cache field. A non-empty answer is stored and not re-read here, while a null, empty or failed
 * read leaves the field null for a retry.
 */
using System;
using System.Text;

namespace App.Media {
    public sealed partial class DeviceInfo {
        /// <summary>
        /// Every FetchDeviceValueNN below repeats this exact sequence and differs only in the
        /// StringTable index and the cache field, so a change to the pattern has to be copied into
        /// each one to keep them consistent.
        /// </summary>
        private string FetchDeviceValue00() {
            // The null check comes first so that, once cached, TryConnect is never called. If
            // TryConnect fails, nothing is read and the cached field, still null, is returned.
            if (null == deviceValue00 && TryConnect()) {
                // Starting at null means an exception thrown before the assignment leaves value
                // null, and the IsNullOrEmpty test then rejects it like any other missing answer.
                string value = null;
                // Any exception from the native call or the conversion is swallowed and treated
                // like a missing value. This keeps EndConnection below reachable on every path
                // after a successful TryConnect.
                try {
                    // The key is built with CreateCFString from StringTable.GetString on each
                    // uncached call, the device comes from Handle, and IntPtr.Zero is passed as
                    // the second argument here and in every other fetch in this file.
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(3969))), true);
                } catch { }
                // An empty answer counts as a failure. If the device returns "", the field stays
                // null, this call returns null rather than "", and the next access connects again
                // and repeats the query.
                if (!string.IsNullOrEmpty(value)) {
                    // This is the only place the cache is filled. Once it is set, the outer null
                    // check short-circuits before TryConnect, so later calls return without
                    // touching the device.
                    deviceValue00 = value;
                }
                // The session is closed only after the value is stored. Every TryConnect that
                // succeeds reaches this line once.
                EndConnection();
            }
            // The field is returned, not the local, so a caller only ever sees a cached non-empty
            // string or null and must handle null when the device cannot be reached or gives no
            // value.
            return deviceValue00;
        }

        /// <summary>
        /// The property routes the read through InvokeFunc instead of calling the fetch directly.
        /// Every property in this file does the same, so whatever InvokeFunc adds around the call
        /// applies to all of them alike.
        /// </summary>
        public string DeviceValue01 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue01));
            }
        }

        /// <summary>
        /// Same sequence as FetchDeviceValue00, caching into deviceValue01 under StringTable index
        /// 3990.
        /// </summary>
        private string FetchDeviceValue01() {
            if (null == deviceValue01 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(3990))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue01 = value;
                }
                // This line is reached whether the read worked or not, so a failed or empty read
                // still ends the session before null is returned.
                EndConnection();
            }
            return deviceValue01;
        }

        /// <summary>
        /// Reads through FetchDeviceValue02, whose cache is deviceValue02.
        /// </summary>
        public string DeviceValue02 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue02));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue02 under index 4021.
        /// </summary>
        private string FetchDeviceValue02() {
            if (null == deviceValue02 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4021))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue02 = value;
                }
                EndConnection();
            }
            return deviceValue02;
        }

        /// <summary>
        /// The property name has no numeric suffix, but it reads through FetchDeviceValue03 and so
        /// follows deviceValue03's caching and retry rules.
        /// </summary>
        public string BuildVersion {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue03));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue03 under index 4048.
        /// </summary>
        private string FetchDeviceValue03() {
            if (null == deviceValue03 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4048))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue03 = value;
                }
                EndConnection();
            }
            return deviceValue03;
        }

        public string DeviceValue04 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue04));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue04 under index 4081. Each fetch in the file uses
        /// a distinct index, and the indices increase down the file.
        /// </summary>
        private string FetchDeviceValue04() {
            if (null == deviceValue04 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4081))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue04 = value;
                }
                EndConnection();
            }
            return deviceValue04;
        }

        public string DeviceValue05 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue05));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue05 under index 4140.
        /// </summary>
        private string FetchDeviceValue05() {
            if (null == deviceValue05 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4140))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue05 = value;
                }
                EndConnection();
            }
            return deviceValue05;
        }

        public string DeviceValue06 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue06));
            }
        }

        /// <summary>
        /// Each call with an empty cache costs a full TryConnect and EndConnection pair. Reading
        /// many uncached properties in a row means one session per property.
        /// </summary>
        private string FetchDeviceValue06() {
            // As in the other fetches, the cache test comes before TryConnect, so only the first
            // successful read pays for a session.
            if (null == deviceValue06 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4213))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue06 = value;
                }
                EndConnection();
            }
            return deviceValue06;
        }

        public string DeviceValue07 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue07));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue07 under index 4288.
        /// </summary>
        private string FetchDeviceValue07() {
            if (null == deviceValue07 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4288))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue07 = value;
                }
                EndConnection();
            }
            return deviceValue07;
        }

        public string DeviceValue08 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue08));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue08 under index 4319.
        /// </summary>
        private string FetchDeviceValue08() {
            if (null == deviceValue08 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4319))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue08 = value;
                }
                EndConnection();
            }
            return deviceValue08;
        }

        /// <summary>
        /// Codename reads through FetchDeviceValue09, so an empty device answer surfaces here as
        /// null and is retried on the next access.
        /// </summary>
        public string Codename {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue09));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue09 under index 4374.
        /// </summary>
        private string FetchDeviceValue09() {
            if (null == deviceValue09 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4374))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue09 = value;
                }
                EndConnection();
            }
            return deviceValue09;
        }

        /// <summary>
        /// BluetoothAddress reads through FetchDeviceValue10 and returns whatever string the
        /// conversion produced, with no reformatting in this file.
        /// </summary>
        public string BluetoothAddress {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue10));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue10 under index 4429.
        /// </summary>
        private string FetchDeviceValue10() {
            if (null == deviceValue10 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4429))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue10 = value;
                }
                EndConnection();
            }
            return deviceValue10;
        }

        public string DeviceValue11 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue11));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue11 under index 4452.
        /// </summary>
        private string FetchDeviceValue11() {
            if (null == deviceValue11 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4452))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue11 = value;
                }
                EndConnection();
            }
            return deviceValue11;
        }

        /// <summary>
        /// ChipId is returned as a string exactly as converted from the CFString, and no numeric
        /// parsing happens here.
        /// </summary>
        public string ChipId {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue12));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue12 under index 4479.
        /// </summary>
        private string FetchDeviceValue12() {
            if (null == deviceValue12 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4479))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue12 = value;
                }
                EndConnection();
            }
            return deviceValue12;
        }

        public string DeviceValue13 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue13));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue13 under index 4502.
        /// </summary>
        private string FetchDeviceValue13() {
            if (null == deviceValue13 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4502))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue13 = value;
                }
                EndConnection();
            }
            return deviceValue13;
        }

        public string DeviceValue14 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue14));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue14 under index 4525.
        /// </summary>
        private string FetchDeviceValue14() {
            if (null == deviceValue14 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4525))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue14 = value;
                }
                EndConnection();
            }
            return deviceValue14;
        }

        public string DeviceValue15 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue15));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue15 under index 4554.
        /// </summary>
        private string FetchDeviceValue15() {
            if (null == deviceValue15 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4554))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue15 = value;
                }
                EndConnection();
            }
            return deviceValue15;
        }

        public string DeviceValue16 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue16));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue16 under index 4575.
        /// </summary>
        private string FetchDeviceValue16() {
            if (null == deviceValue16 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4575))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue16 = value;
                }
                EndConnection();
            }
            return deviceValue16;
        }

        public string DeviceValue17 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue17));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue17 under index 4600.
        /// </summary>
        private string FetchDeviceValue17() {
            if (null == deviceValue17 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4600))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue17 = value;
                }
                EndConnection();
            }
            return deviceValue17;
        }

        public string DeviceValue18 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue18));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue18 under index 4619.
        /// </summary>
        private string FetchDeviceValue18() {
            if (null == deviceValue18 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4619))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue18 = value;
                }
                EndConnection();
            }
            return deviceValue18;
        }

        public string DeviceValue19 {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue19));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue19 under index 4662.
        /// </summary>
        private string FetchDeviceValue19() {
            if (null == deviceValue19 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4662))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue19 = value;
                }
                EndConnection();
            }
            return deviceValue19;
        }

        /// <summary>
        /// DeviceName reads through FetchDeviceValue20 and is cached after its first non-empty
        /// read, so a name that later changes on the device is not picked up by this property.
        /// </summary>
        public string DeviceName {
            get {
                return InvokeFunc(new Func<string>(FetchDeviceValue20));
            }
        }

        /// <summary>
        /// Same sequence, caching into deviceValue20 under index 4679, the last of the
        /// FetchDeviceValueNN methods.
        /// </summary>
        private string FetchDeviceValue20() {
            if (null == deviceValue20 && TryConnect()) {
                string value = null;
                try {
                    value = NativeCoreFoundation.CFStringToString(AMDeviceCopyValue(Handle, System.IntPtr.Zero, NativeCoreFoundation.CreateCFString(StringTable.GetString(4679))), true);
                } catch { }
                if (!string.IsNullOrEmpty(value)) {
                    deviceValue20 = value;
                }
                // Once more, the session is closed on both the stored-value and null paths, so
                // TryConnect and EndConnection stay paired.
                EndConnection();
            }
            return deviceValue20;
        }

        /// <summary>
        /// Unlike every other property here, this one passes ReadSerialNumber rather than a
        /// FetchDeviceValueNN method, so its connection and caching behaviour is defined by that
        /// method, not by the pattern in this file.
        /// </summary>
        public string SerialNumber {
            get {
                return InvokeFunc(new Func<string>(ReadSerialNumber));
            }
        }
    }
}
