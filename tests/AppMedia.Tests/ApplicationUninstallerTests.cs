using System;
using System.Collections.Generic;
using System.IO;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    [Collection("devices")]
    public class ApplicationUninstallerTests : IDisposable {
        private readonly TestDevice device = new TestDevice();
        private readonly List<string> statuses = new List<string>();

        public void Dispose() {
            device.Dispose();
        }

        private void Report(IntPtr status, IntPtr state) {
            Dictionary<object, object> values = NativeCoreFoundation.CFDictionaryToObjectDictionary(status, false);
            statuses.Add(values["Status"] + " " + values["PercentComplete"]);
        }

        [Fact]
        public void AnAppIsRemovedAndItsProgressReported() {
            string container = Path.Combine(device.Folder, "apps", "com.example.app");
            Directory.CreateDirectory(container);
            ApplicationUninstaller uninstaller = ApplicationUninstaller.Open(device.Info);

            Assert.True(uninstaller.UninstallApplication("com.example.app", Report));
            Assert.Equal(new[] { "RemovingApplication 50", "Complete 100" }, statuses);
            Assert.DoesNotContain("com.example.app", File.ReadAllText(Path.Combine(device.Folder, "apps.plist")));
            Assert.False(Directory.Exists(container));
        }

        [Fact]
        public void AnUnknownAppIsNotRemoved() {
            ApplicationUninstaller uninstaller = ApplicationUninstaller.Open(device.Info);

            Assert.False(uninstaller.UninstallApplication("com.example.missing", Report));
            Assert.Empty(statuses);
        }

        [Fact]
        public void ABusyDeviceRefusesTheUninstaller() {
            Assert.True(device.Info.Initialize());

            Assert.Throws<ArgumentException>(() => ApplicationUninstaller.Open(device.Info));
            Assert.Throws<ArgumentNullException>(() => ApplicationUninstaller.Open(null));
        }
    }
}
