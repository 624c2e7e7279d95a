using System;
using System.Collections.Generic;
using System.Threading;
using App.Media;

namespace iBetterCharge.Bll
{
    /// <summary>
    /// Device values for the presenters, read through the back end (AppMedia).
    /// </summary>
    public static class DeviceHelper
    {
        /// <summary>
        /// The device's battery values. The back end's value domains are hidden strings, so these
        /// keys are looked up in both of them.
        /// </summary>
        private const string CapacityKey = "BatteryCurrentCapacity";
        private const string ChargingKey = "BatteryIsCharging";
        private const string FullyChargedKey = "FullyCharged";

        /// <summary>
        /// Starts device arrival and removal. The handlers run on pool threads, off the native
        /// notification thread. Throws DllNotFoundException when the device library cannot load.
        /// </summary>
        public static void Subscribe(Action<DeviceSession> connected, Action<DeviceSession> disconnected)
        {
            DeviceNotifier.Connected += session => ThreadPool.QueueUserWorkItem(s => connected(session));
            DeviceNotifier.Disconnected += session => ThreadPool.QueueUserWorkItem(s => disconnected(session));
            DeviceNotifier.Subscribe();
        }

        /// <summary>
        /// The values of both of the device's domains in one dictionary, or null when the device
        /// answers neither (it is gone, locked or not paired).
        /// </summary>
        public static Dictionary<string, object> ReadValues(DeviceInfo device)
        {
            Dictionary<string, object> values = null;
            foreach (Dictionary<string, object> domain in new[] { device.GetDeviceInfo(), device.GetDeviceSettings() })
            {
                if (domain == null)
                    continue;
                if (values == null)
                    values = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> pair in domain)
                    values[pair.Key] = pair.Value;
            }
            return values;
        }

        /// <summary>
        /// The battery charge in percent, 0 when the values hold none.
        /// </summary>
        public static int GetBatteryLevel(Dictionary<string, object> values)
        {
            object value;
            return values != null && values.TryGetValue(CapacityKey, out value) ? Convert.ToInt32(value) : 0;
        }

        public static bool IsCharging(Dictionary<string, object> values)
        {
            return ReadFlag(values, ChargingKey);
        }

        public static bool IsFullyCharged(Dictionary<string, object> values)
        {
            return ReadFlag(values, FullyChargedKey);
        }

        public static bool IsWireless(DeviceInfo device)
        {
            return device.InterfaceType == DeviceInterfaceType.WiFi;
        }

        /// <summary>
        /// The model the back end resolves, by its name; None when it matches no known model.
        /// </summary>
        public static string GetModelName(DeviceInfo device)
        {
            return device.ModelType.ToString();
        }

        private static bool ReadFlag(Dictionary<string, object> values, string key)
        {
            object value;
            return values != null && values.TryGetValue(key, out value) && Convert.ToBoolean(value);
        }
    }
}
