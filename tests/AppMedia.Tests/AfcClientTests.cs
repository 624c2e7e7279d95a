using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    /// <summary>
    /// The device's file system through the AfcClient that DeviceInfo.GetClient opens on the
    /// stand-in device's afc/ folder.
    /// </summary>
    [Collection("devices")]
    public class AfcClientTests : IDisposable {
        private readonly TestDevice device = new TestDevice();
        private readonly AfcClient afc;

        public AfcClientTests() {
            afc = device.Info.GetClient(AfcClient.AfcServiceName);
        }

        public void Dispose() {
            device.Dispose();
        }

        private string Local(string path) {
            return File.ReadAllText(device.Afc(path));
        }

        [Fact]
        public void ListingLeavesOutTheContainerBookkeepingNames() {
            File.WriteAllText(device.Afc("a.txt"), "a");
            Directory.CreateDirectory(device.Afc("Books"));
            File.WriteAllText(device.Afc("com.apple.AFC.fpfs"), "");
            File.WriteAllText(device.Afc(".com.apple.mobile_container_manager.metadata.plist"), "");

            List<string> names = afc.ListDirectory("/");
            names.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { "Books", "a.txt" }, names);
            Assert.Empty(afc.ListDirectory("/Books"));
            Assert.Null(afc.ListDirectory("/missing"));
        }

        [Fact]
        public void FileInfoGivesTypeSizeAndModifiedTime() {
            File.WriteAllText(device.Afc("a.txt"), "12345");
            File.SetLastWriteTimeUtc(device.Afc("a.txt"), new DateTime(2012, 9, 21, 10, 0, 0));
            Directory.CreateDirectory(device.Afc("dir"));

            Dictionary<string, string> file = afc.GetFileInfo("/a.txt");
            Dictionary<string, string> folder = afc.GetFileInfo("/dir");
            Assert.False(AfcClient.IsDirectoryInfo(file));
            Assert.Equal(5UL, AfcClient.GetFileSize(file));
            Assert.Equal(new DateTime(2012, 9, 21, 10, 0, 0), AfcClient.GetModifiedTime(file));
            Assert.True(AfcClient.IsDirectoryInfo(folder));
            Assert.Equal(0UL, AfcClient.GetFileSize(folder));
            Assert.Null(afc.GetFileInfo("/missing"));
        }

        [Fact]
        public void PathsAreMadeRenamedAndRemoved() {
            Assert.True(afc.CreateDirectory("/a/b"));
            Assert.True(afc.RenamePath("/a", "/c"));
            Assert.True(Directory.Exists(device.Afc("c/b")));
            Assert.False(afc.RemovePath("/c"));
            Assert.True(afc.RemovePath("/c/b"));
            Assert.True(afc.RemovePath("/c"));
            Assert.False(Directory.Exists(device.Afc("c")));
            Assert.False(afc.RenamePath("/missing", "/d"));
            Assert.False(afc.CreateDirectory("/../outside"));
        }

        [Fact]
        public void DeleteDirectoryRemovesTheWholeTree() {
            Directory.CreateDirectory(device.Afc("a/b/c"));
            File.WriteAllText(device.Afc("a/one"), "1");
            File.WriteAllText(device.Afc("a/b/c/two"), "2");

            Assert.True(afc.DeleteDirectory("/a"));
            Assert.False(Directory.Exists(device.Afc("a")));
            Assert.False(afc.DeleteDirectory("/a"));
        }

        [Fact]
        public void ModifiedTimeIsSetAndReadBack() {
            File.WriteAllText(device.Afc("a.txt"), "a");
            DateTime time = new DateTime(2001, 2, 3, 4, 5, 6);

            Assert.True(afc.SetModificationTime("/a.txt", time));
            Assert.Equal(time, AfcClient.GetModifiedTime(afc.GetFileInfo("/a.txt")));
            Assert.False(afc.SetModificationTime("/missing", time));
        }

        [Fact]
        public void AnOpenFileIsReadWrittenSeekedAndSized() {
            File.WriteAllText(device.Afc("a.txt"), "hello world");
            AfcFileStream file = afc.OpenFile("/a.txt", FileAccess.ReadWrite, FileShare.None, FileMode.Open);
            byte[] data;

            Assert.True(file.ReadAt(6, 100, out data));
            Assert.Equal("world", Encoding.UTF8.GetString(data));
            Assert.True(file.ReadAt(11, 10, out data));
            Assert.Empty(data);
            Assert.True(file.WriteAt(Encoding.UTF8.GetBytes("J"), 0, 1));
            Assert.Equal(1, file.GetPosition());
            Assert.True(file.SeekTo(-5, SeekOrigin.End));
            Assert.Equal(6, file.GetPosition());
            Assert.True(file.SetSize(5));
            Assert.Equal(5, file.GetSize());
            Assert.Equal(new[] { file }, afc.GetOpenFiles("/a.txt"));

            afc.CloseFile(file);
            Assert.True(file.IsClosed);
            Assert.Empty(afc.GetOpenFiles("/a.txt"));
            Assert.False(file.ReadAt(0, 1, out data));
            Assert.Equal("Jello", Local("a.txt"));
        }

        [Fact]
        public void EachOpenModeMapsToItsDeviceMode() {
            File.WriteAllText(device.Afc("a.txt"), "abc");

            Assert.Null(afc.OpenFile("/missing", FileAccess.Read, FileShare.None, FileMode.Open));
            Assert.Null(afc.OpenFile("/a.txt", FileAccess.Read, FileShare.None, FileMode.OpenOrCreate));
            Assert.Null(afc.OpenFile("/a.txt", FileAccess.Read, FileShare.None, FileMode.Append));
            Assert.Null(afc.OpenFile("/", FileAccess.Read, FileShare.None, FileMode.Open));
            Assert.False(afc.OpenFile("/a.txt", FileAccess.Read, FileShare.None, FileMode.Open).WriteAt(new byte[] { 65 }, 0, 1));

            AfcFileStream append = afc.OpenFile("/a.txt", FileAccess.Write, FileShare.None, FileMode.Append);
            Assert.True(append.WriteAt(Encoding.UTF8.GetBytes("d"), 0, 1));
            afc.CloseFile(append);
            Assert.Equal("abcd", Local("a.txt"));

            AfcFileStream created = afc.OpenFile("/a.txt", FileAccess.Write, FileShare.None, FileMode.Create);
            Assert.True(created.WriteAt(Encoding.UTF8.GetBytes("x"), 0, 1));
            afc.CloseFile(created);
            Assert.Equal("x", Local("a.txt"));
        }

        [Fact]
        public void ALockedFileCannotBeLockedAgainUntilUnlocked() {
            File.WriteAllText(device.Afc("a.txt"), "a");
            AfcFileStream first = afc.OpenFile("/a.txt", FileAccess.ReadWrite, FileShare.None, FileMode.Open);
            AfcFileStream second = afc.OpenFile("/a.txt", FileAccess.Read, FileShare.None, FileMode.Open);

            Assert.True(first.Lock(true));
            Assert.False(second.Lock(true));
            Assert.True(first.Unlock());
            Assert.True(second.Lock(true));
        }

        [Fact]
        public void FilesAreDownloadedAndUploaded() {
            File.WriteAllBytes(device.Afc("a.bin"), new byte[10000]);
            MemoryStream download = new MemoryStream();
            string local = Path.GetTempFileName();
            try {
                File.WriteAllText(local, "from disk");
                using (FileStream upload = File.OpenRead(local))
                    Assert.True(afc.UploadFile("/up.txt", upload));

                Assert.True(afc.DownloadFile("/a.bin", download));
                Assert.Equal(10000, download.Length);
                Assert.Equal("from disk", Local("up.txt"));
                Assert.False(afc.DownloadFile("/missing", new MemoryStream()));
                Assert.False(afc.UploadFile("/missing/up.txt", new MemoryStream(new byte[1])));
            } finally {
                File.Delete(local);
            }
        }

        [Fact]
        public void ACancelledGateStopsTheDownload() {
            File.WriteAllBytes(device.Afc("a.bin"), new byte[100]);
            SyncGate gate = new SyncGate();
            gate.RequestStop();

            Assert.False(afc.DownloadFile("/a.bin", new MemoryStream(), 0x1000, false, gate));
        }

        [Fact]
        public void DeviceInfoAndMaximumFileSize() {
            Dictionary<string, string> info = afc.GetDeviceInfo();

            Assert.True(long.Parse(info["FSTotalBytes"]) >= long.Parse(info["FSFreeBytes"]));
            Assert.Equal(ulong.Parse(info["MaxFileSize"]), afc.GetMaxFileSizeLimit());
        }

        [Fact]
        public void AnAppContainerIsOpenedThroughHouseArrest() {
            Directory.CreateDirectory(Path.Combine(device.Folder, "apps", "com.example.app", "Documents"));

            AfcClient container = device.Info.GetClient("com.example.app");
            Assert.Equal(new[] { "Documents" }, container.ListDirectory("/"));
            Assert.Null(device.Info.GetClient("com.example.missing"));
        }

        [Fact]
        public void ClientsAreCachedUntilReleasedOrInvalid() {
            Assert.Same(afc, device.Info.GetCachedClient(AfcClient.AfcServiceName));
            Assert.Same(afc, device.Info.GetClient(AfcClient.AfcServiceName));
            Assert.Null(device.Info.GetCachedClient("com.example.app"));
            Assert.True(device.Info.CheckCondition("com.example.app", false));
            Assert.NotNull(device.Info.GetCachedClient("com.example.app"));
            Assert.False(device.Info.CheckCondition("com.example.missing", false));

            device.Info.Release(AfcClient.AfcServiceName);
            Assert.Null(device.Info.GetCachedClient(AfcClient.AfcServiceName));
            Assert.Null(afc.ListDirectory("/"));

            AfcClient second = device.Info.GetClient(AfcClient.AfcServiceName);
            second.Close();
            AfcClient third = device.Info.GetClient(AfcClient.AfcServiceName);
            Assert.NotSame(second, third);
            Assert.True(device.Info.CheckCondition(AfcClient.AfcServiceName, true));
            Assert.NotSame(third, device.Info.GetCachedClient(AfcClient.AfcServiceName));
            Assert.Null(third.ListDirectory("/"));
        }

        [Fact]
        public void ClosingTheClientClosesItsFiles() {
            File.WriteAllText(device.Afc("a.txt"), "a");
            AfcFileStream file = afc.OpenFile("/a.txt", FileAccess.Read, FileShare.None, FileMode.Open);

            afc.Close();
            Assert.True(file.IsClosed);
            Assert.Empty(afc.GetOpenFiles("/a.txt"));
        }
    }
}
