using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Media;
using WelteVio;
using Xunit;

namespace AppMedia.Tests {
    [Collection("devices")]
    public class DeviceInfoTests {
        private static Dictionary<string, object> Lockdown(string name) {
            return new Dictionary<string, object> {
                { "UniqueDeviceID", name },
                { "SerialNumber", "SN-" + name },
                { StringTable.GetString(4048), "10B329" },
                { StringTable.GetString(4374), "N41AP" },
                { StringTable.GetString(4429), "aa:bb:cc:dd:ee:ff" },
                { StringTable.GetString(4479), "8950" },
                { StringTable.GetString(4679), "Ånna's 电话" },
                { StringTable.GetString(4502), "" },
                { StringTable.Get(903), new Dictionary<string, object> { { "TotalDiskCapacity", 16000000000L }, { "TotalDataAvailable", 1234L } } },
                { StringTable.Get(952), new Dictionary<string, object> { { "Volume", 7L } } }
            };
        }

        [Fact]
        public void ArrivalAndRemovalRaiseConnectedAndDisconnected() {
            string name = StandInDevices.NewName();
            DeviceSession arrived = StandInDevices.Add(name, Lockdown(name));
            DeviceSession left = StandInDevices.Remove(name);

            Assert.True(arrived.AMDeviceHandle.IsValid);
            Assert.Equal(arrived.AMDeviceHandle, left.AMDeviceHandle);
        }

        [Fact]
        public void NothingIsReportedWhileUnsubscribed() {
            string name = StandInDevices.NewName();
            DeviceNotifier.Unsubscribe();
            int seen = StandInDevices.ConnectedCount;
            Directory.CreateDirectory(Path.Combine(StandInDevices.Root, name));
            System.Threading.Thread.Sleep(400);
            Assert.Equal(seen, StandInDevices.ConnectedCount);

            DeviceNotifier.Subscribe();
            for (int i = 0; i < 100 && StandInDevices.ConnectedCount == seen; i++)
                System.Threading.Thread.Sleep(50);
            Assert.True(StandInDevices.ConnectedCount > seen);
            StandInDevices.Remove(name);
        }

        [Fact]
        public void DeviceValuesAreReadThroughTheLockdownSession() {
            string name = StandInDevices.NewName();
            DeviceInfo device = DeviceInfo.FromSession(StandInDevices.Add(name, Lockdown(name)));
            try {
                Assert.Equal(name, device.Identifier);
                Assert.Equal("SN-" + name, device.SerialNumber);
                Assert.Equal("10B329", device.BuildVersion);
                Assert.Equal("N41AP", device.Codename);
                Assert.Equal("aa:bb:cc:dd:ee:ff", device.BluetoothAddress);
                Assert.Equal("8950", device.ChipId);
                Assert.Equal("Ånna's 电话", device.DeviceName);
                Assert.True(device.IsPrimary);
                Assert.True(device.IsValid);
                device.Shutdown();
                Assert.False(device.IsPrimary);
            } finally {
                device.Shutdown();
                StandInDevices.Remove(name);
            }
        }

        [Fact]
        public void MissingOrEmptyValuesAreNotCachedButReadValuesAre() {
            string name = StandInDevices.NewName();
            Dictionary<string, object> lockdown = Lockdown(name);
            DeviceInfo device = DeviceInfo.FromSession(StandInDevices.Add(name, lockdown));
            try {
                Assert.Null(device.DeviceValue01);
                Assert.Null(device.DeviceValue13);
                string buildVersion = device.BuildVersion;

                lockdown[StringTable.GetString(3990)] = "now set";
                lockdown[StringTable.GetString(4502)] = "no longer empty";
                lockdown[StringTable.GetString(4048)] = "changed";
                StandInDevices.WriteLockdown(name, lockdown);

                Assert.Equal("now set", device.DeviceValue01);
                Assert.Equal("no longer empty", device.DeviceValue13);
                Assert.Equal(buildVersion, device.BuildVersion);
            } finally {
                device.Shutdown();
                StandInDevices.Remove(name);
            }
        }

        [Fact]
        public void AGoneDeviceGivesNullValuesAndDomains() {
            string name = StandInDevices.NewName();
            DeviceInfo device = DeviceInfo.FromSession(StandInDevices.Add(name, Lockdown(name)));
            StandInDevices.Remove(name);
            try {
                Assert.Null(device.BuildVersion);
                Assert.Null(device.GetDeviceInfo());
                Assert.Null(device.GetWakeupToken());
                Assert.Equal(-1, DeviceInfo.ReadTotalSize(device.GetDeviceInfo()));
            } finally {
                device.Shutdown();
            }
        }

        [Fact]
        public void DomainsSizesAndWakeupToken() {
            string name = StandInDevices.NewName();
            DeviceInfo device = DeviceInfo.FromSession(StandInDevices.Add(name, Lockdown(name)));
            try {
                Dictionary<string, object> info = device.GetDeviceInfo();
                Assert.Equal(16000000000L, DeviceInfo.ReadTotalSize(info));
                Assert.Equal(1234L, DeviceInfo.ReadAvailableSize(info));
                Assert.Equal(7L, device.GetDeviceSettings()["Volume"]);
                Assert.Equal(-1, DeviceInfo.ReadAvailableSize(device.GetDeviceSettings()));

                string token = Encoding.UTF8.GetString(device.GetWakeupToken());
                Assert.StartsWith("bplist00", token);
                Assert.Contains(name, token);
            } finally {
                device.Shutdown();
                StandInDevices.Remove(name);
            }
        }

        [Fact]
        public void ModelTypeIsResolvedFromTheDeviceValues() {
            string name = StandInDevices.NewName();
            Dictionary<string, object> lockdown = Lockdown(name);
            lockdown["ProductType"] = "X" + StringTable.Get(9349).ToUpperInvariant();
            DeviceInfo device = DeviceInfo.FromSession(StandInDevices.Add(name, lockdown));
            try {
                Assert.Equal(DeviceModelType.iPhone5Black, device.ModelType);
            } finally {
                device.Shutdown();
                StandInDevices.Remove(name);
            }
        }

        [Fact]
        public void AfterShutdownNothingRuns() {
            string name = StandInDevices.NewName();
            DeviceInfo device = DeviceInfo.FromSession(StandInDevices.Add(name, Lockdown(name)));
            device.Shutdown();
            StandInDevices.Remove(name);

            Assert.False(device.IsValid);
            Assert.Null(device.Invoke(new Func<string>(() => "ran")));
        }

        [Fact]
        public void PageCacheIsReadFromTheUsersPropertyLists() {
            string folder = Path.Combine(Path.GetTempPath(), StandInDevices.NewName());
            Directory.CreateDirectory(folder);
            string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try {
                var pages = new Dictionary<string, object> { { "first", new byte[] { 1, 2, 3 } }, { "text", "not data" } };
                var outer = new Dictionary<string, object> { { StringTable.Get(854), pages } };
                File.WriteAllText(Path.Combine(folder, "a.plist"), StandInDevices.Plist(new Dictionary<string, object> { { StringTable.Get(821), outer } }));
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a property list");

                Dictionary<string, byte[]> cache = DeviceInfo.ReadPageCache();

                Assert.Equal(new[] { "first" }, cache.Keys);
                Assert.Equal(new byte[] { 1, 2, 3 }, cache["first"]);
            } finally {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
                Directory.Delete(folder, true);
            }
        }
    }
}
