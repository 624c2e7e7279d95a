using System;
using System.IO;
using System.Threading;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    /// <summary>
    /// The notification proxy, and the sync-lock session that DeviceInfo.Initialize opens with it.
    /// The proxy's names are hidden strings, which the stand-in device posts as file names.
    /// </summary>
    [Collection("devices")]
    public class NotificationProxyTests : IDisposable {
        private readonly TestDevice device = new TestDevice();

        public void Dispose() {
            device.Dispose();
        }

        private string LockFile(int id) {
            return Path.Combine(device.Folder, "apps", StringTable.Get(1065), StringTable.Get(id));
        }

        [Fact]
        public void AnObservedEventPostedByTheDeviceIsRaised() {
            NotificationProxy proxy = NotificationProxy.Create(device.Info);
            NotificationProxy.DeviceEventKind seen = 0;
            ManualResetEventSlim raised = new ManualResetEventSlim();
            proxy.DeviceEvent += kind => { seen = kind; raised.Set(); };

            Assert.True(proxy.TryObserveEvent(NotificationProxy.DeviceEventKind.SyncFinished));
            Assert.True(proxy.TryPostNotification(NotificationProxy.NotificationName.ProxyReady));
            device.Post(StringTable.Get(21744));

            Assert.True(raised.Wait(5000));
            Assert.Equal(NotificationProxy.DeviceEventKind.SyncFinished, seen);
        }

        [Fact]
        public void AGoneDeviceHasNoProxyAndTakesNoPosts() {
            NotificationProxy proxy = NotificationProxy.Create(device.Info);
            StandInDevices.Remove(device.Name);

            Assert.False(proxy.TryPostNotification(NotificationProxy.NotificationName.ProxyReady));
            Assert.False(proxy.TryObserveEvent(NotificationProxy.DeviceEventKind.DeviceAttached));
            Assert.Null(NotificationProxy.Create(device.Info));
            Assert.False(device.Info.Initialize());
        }

        [Fact]
        public void InitializeTakesTheLockFilesAndDisconnectGivesThemBack() {
            Assert.False(device.Info.IsAvailable);
            Assert.True(device.Info.Initialize());
            Assert.True(device.Info.IsAvailable);
            Assert.True(File.Exists(LockFile(2067)));
            Assert.True(File.Exists(LockFile(2122)));

            device.Info.Disconnect();
            Assert.False(device.Info.IsAvailable);
            Assert.False(File.Exists(LockFile(2067)));
            Assert.False(File.Exists(LockFile(2122)));
        }

        [Fact]
        public void NestedInitializeIsUndoneByTheLastDisconnect() {
            Assert.True(device.Info.Initialize());
            Assert.True(device.Info.Initialize());

            device.Info.Disconnect();
            Assert.True(File.Exists(LockFile(2067)));
            device.Info.Disconnect();
            Assert.False(File.Exists(LockFile(2067)));
            device.Info.CloseLocks();
            Assert.False(device.Info.IsAvailable);
        }

        [Fact]
        public void AnotherHolderOfTheLocksMakesInitializeFail() {
            DeviceInfo other = DeviceInfo.FromSession(device.Session);
            try {
                Assert.True(other.Initialize());
                Assert.False(device.Info.Initialize());
                Assert.False(device.Info.IsAvailable);

                other.Disconnect();
                Assert.True(device.Info.Initialize());
                device.Info.Disconnect();

                // Only the second file held elsewhere: the first is let go again.
                using (new FileStream(LockFile(2122), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    Assert.False(device.Info.Initialize());
                Assert.True(device.Info.Initialize());
            } finally {
                other.Shutdown();
            }
        }

        [Fact]
        public void DeviceEventsRaiseInvalidatedAndUpdated() {
            ManualResetEventSlim invalidated = new ManualResetEventSlim(), updated = new ManualResetEventSlim();
            device.Info.Invalidated += () => invalidated.Set();
            device.Info.Updated += () => updated.Set();
            Assert.True(device.Info.Initialize());

            device.Post(StringTable.Get(21661));
            Assert.True(updated.Wait(5000));
            Assert.False(invalidated.IsSet);
            device.Post(StringTable.Get(21576));
            Assert.True(invalidated.Wait(5000));
        }

        [Fact]
        public void AfterShutdownNoDeviceEventIsRaised() {
            ManualResetEventSlim invalidated = new ManualResetEventSlim();
            device.Info.Invalidated += () => invalidated.Set();
            Assert.True(device.Info.Initialize());

            device.Info.Shutdown();
            device.Post(StringTable.Get(21576));
            Assert.False(invalidated.Wait(1000));
        }
    }
}
