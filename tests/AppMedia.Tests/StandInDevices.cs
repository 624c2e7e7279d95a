using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    /// <summary>
    /// Device tests share the one process-wide subscription and the stand-in device folder, so they
    /// run one at a time.
    /// </summary>
    [CollectionDefinition("devices", DisableParallelization = true)]
    public class DeviceCollection {
    }

    /// <summary>
    /// Makes and removes devices of the native stand-in (the folder MOBILEDEVICE_STANDIN names) and
    /// waits for DeviceNotifier to report them.
    /// </summary>
    internal static class StandInDevices {
        internal static readonly string Root = Path.GetFullPath(Environment.GetEnvironmentVariable("MOBILEDEVICE_STANDIN") ?? "devices");
        private static readonly List<DeviceSession> connected = new List<DeviceSession>();
        private static readonly List<DeviceSession> disconnected = new List<DeviceSession>();
        private static int counter;

        static StandInDevices() {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(Root);
            DeviceNotifier.Connected += session => { lock (connected) connected.Add(session); };
            DeviceNotifier.Disconnected += session => { lock (disconnected) disconnected.Add(session); };
            DeviceNotifier.Subscribe();
        }

        internal static int ConnectedCount {
            get { lock (connected) return connected.Count; }
        }

        internal static string NewName() {
            return "device-" + Environment.ProcessId + "-" + Interlocked.Increment(ref counter);
        }

        /// <summary>
        /// A property list in XML of the given keys and values: strings, longs, byte arrays, arrays
        /// and nested dictionaries.
        /// </summary>
        internal static string Plist(Dictionary<string, object> values) {
            StringBuilder text = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">");
            AppendValue(text, values);
            return text.Append("</plist>").ToString();
        }

        private static void AppendValue(StringBuilder text, object value) {
            if (value is Dictionary<string, object> dictionary) {
                text.Append("<dict>");
                foreach (KeyValuePair<string, object> entry in dictionary) {
                    text.Append("<key>").Append(System.Security.SecurityElement.Escape(entry.Key)).Append("</key>");
                    AppendValue(text, entry.Value);
                }
                text.Append("</dict>");
            } else if (value is long number) {
                text.Append("<integer>").Append(number).Append("</integer>");
            } else if (value is byte[] data) {
                text.Append("<data>").Append(Convert.ToBase64String(data)).Append("</data>");
            } else if (value is object[] array) {
                text.Append("<array>");
                foreach (object element in array)
                    AppendValue(text, element);
                text.Append("</array>");
            } else {
                text.Append("<string>").Append(System.Security.SecurityElement.Escape((string)value)).Append("</string>");
            }
        }

        internal static void WriteLockdown(string name, Dictionary<string, object> values) {
            File.WriteAllText(Path.Combine(Root, name, "lockdown.plist"), Plist(values));
        }

        /// <summary>
        /// Lists the apps in the device's apps.plist; returns the folder of the first one's
        /// container.
        /// </summary>
        internal static string WriteApps(string name, params string[] bundleIds) {
            Dictionary<string, object> apps = new Dictionary<string, object>();
            foreach (string bundleId in bundleIds)
                apps[bundleId] = new Dictionary<string, object> { { "CFBundleIdentifier", bundleId } };
            File.WriteAllText(Path.Combine(Root, name, "apps.plist"), Plist(apps));
            return Path.Combine(Root, name, "apps", bundleIds[0]);
        }

        /// <summary>
        /// Runs the test on a new device that has the app, with the folder of the app's container;
        /// the device is shut down and removed after.
        /// </summary>
        internal static void WithContainer(string bundleId, Action<DeviceInfo, string> test) {
            string name = NewName();
            DeviceSession session = Add(name, new Dictionary<string, object> { { "UniqueDeviceID", name } });
            string root = WriteApps(name, bundleId);
            Directory.CreateDirectory(root);
            DeviceInfo device = DeviceInfo.FromSession(session);
            try {
                test(device, root);
            } finally {
                device.Shutdown();
                Remove(name);
            }
        }

        /// <summary>
        /// Makes a device folder and waits until DeviceNotifier reports the device.
        /// </summary>
        internal static DeviceSession Add(string name, Dictionary<string, object> lockdown) {
            int seen;
            lock (connected)
                seen = connected.Count;
            Directory.CreateDirectory(Path.Combine(Root, name, "afc"));
            WriteLockdown(name, lockdown);
            return WaitFor(connected, seen);
        }

        /// <summary>
        /// A device with the app container that the code opens as its media file system
        /// (StringTable 1065, not an AFC service name, so it goes to house arrest): its DeviceInfo
        /// and the container's folder.
        /// </summary>
        internal static DeviceInfo AddMediaDevice(string name, out string container) {
            DeviceSession session = Add(name, new Dictionary<string, object> { { "UniqueDeviceID", name } });
            container = WriteApps(name, StringTable.Get(1065));
            Directory.CreateDirectory(container);
            return DeviceInfo.FromSession(session);
        }

        /// <summary>
        /// Removes a device folder and waits until DeviceNotifier reports it gone.
        /// </summary>
        internal static DeviceSession Remove(string name) {
            int seen;
            lock (disconnected)
                seen = disconnected.Count;
            Directory.Delete(Path.Combine(Root, name), true);
            return WaitFor(disconnected, seen);
        }

        private static DeviceSession WaitFor(List<DeviceSession> sessions, int seen) {
            for (int i = 0; i < 100; i++) {
                lock (sessions) {
                    if (sessions.Count > seen)
                        return sessions[seen];
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("the stand-in reported no device change");
        }
    }

    /// <summary>
    /// A stand-in device and its DeviceInfo for one test. Its apps.plist holds the bundle id that
    /// DeviceInfo opens its own AFC client for. Dispose shuts the DeviceInfo down and removes the
    /// device unless the test did.
    /// </summary>
    internal sealed class TestDevice : IDisposable {
        internal readonly string Name = StandInDevices.NewName();
        internal readonly string Folder;
        internal readonly DeviceSession Session;
        internal readonly DeviceInfo Info;

        internal TestDevice() {
            Session = StandInDevices.Add(Name, new Dictionary<string, object> { { "UniqueDeviceID", Name } });
            Info = DeviceInfo.FromSession(Session);
            Folder = Path.Combine(StandInDevices.Root, Name);
            StandInDevices.WriteApps(Name, StringTable.Get(1065), "com.example.app");
        }

        /// <summary>
        /// The local path of a file in the device's afc/ folder.
        /// </summary>
        internal string Afc(string path) {
            return Path.Combine(Folder, "afc", path);
        }

        /// <summary>
        /// Makes the device post a notification once someone observes it.
        /// </summary>
        internal void Post(string notification) {
            Directory.CreateDirectory(Path.Combine(Folder, "notifications"));
            File.WriteAllText(Path.Combine(Folder, "notifications", notification), "");
        }

        public void Dispose() {
            Info.Shutdown();
            if (Directory.Exists(Folder))
                StandInDevices.Remove(Name);
        }
    }
}
