using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using App.Media;
using WelteVio.Media;
using Xunit;

namespace AppMedia.Tests {
    /// <summary>
    /// The track library of a stand-in device: read from the device's database, and synced back
    /// through its sync service. Record tags that are hidden strings can be neither read back nor,
    /// for text atoms, written, so the databases read and written here hold no tracks; the tracks
    /// of a library are made in memory instead.
    /// </summary>
    [Collection("devices")]
    public class TrackSyncTests {
        private static readonly string Media = StringTable.Get(1065);
        private static readonly string Rebuilt = StringTable.Get(24766) + StringTable.Get(24826);

        /// <summary>
        /// A new file waiting to be sent, added to the library; kept in the device's folder.
        /// </summary>
        private static MediaTrack AddFile(TrackLibrary library, string name, string title, out string path) {
            path = Path.Combine(StandInDevices.Root, name, title + ".mp3");
            File.WriteAllBytes(path, TrackMetadataTests.TaggedMp3(tag => tag.Title = title).ToArray());
            MediaTrack track = new MediaTrack(path, null);
            track.IncrementFlag();
            library.AddChild(track);
            return track;
        }

        private static string[] Messages(string name) {
            string folder = Path.Combine(StandInDevices.Root, name, "sync");
            return Enumerable.Range(1, Directory.GetFiles(folder, "*.plist").Length)
                .Select(n => File.ReadAllText(Path.Combine(folder, n + ".plist"))).ToArray();
        }

        private static string[] Commands(string name) {
            return Messages(name).Select(m => Regex.Match(m, "<key>Command</key>\\s*<string>(\\w+)</string>").Groups[1].Value).ToArray();
        }

        private static void End(DeviceInfo device, string name) {
            device.Shutdown();
            StandInDevices.Remove(name);
            string work = Path.Combine(Path.GetTempPath(), "AppMedia", name);
            if (Directory.Exists(work))
                Directory.Delete(work, true);
        }

        [Fact]
        public void DeviceLibraryIsReadFromItsDatabaseAndANewFileIsSent() {
            string name = StandInDevices.NewName(), box;
            DeviceInfo device = StandInDevices.AddMediaDevice(name, out box);
            try {
                ElementListSection lists = new ElementListSection("mdcl");
                lists.Children.Add(new PlaylistRecord());
                Library database = new Library();
                database.Blocks.Add(TrackDatabaseTests.Block(ListBlock.ListBlockType.Tracks, new TrackListSection()));
                database.Blocks.Add(TrackDatabaseTests.Block(ListBlock.ListBlockType.Playlists, lists));
                File.WriteAllBytes(Path.Combine(box, StringTable.Get(1092)), TrackDatabaseTests.Write(database));
                File.WriteAllText(Path.Combine(box, StringTable.Get(1216)), "media library");

                TrackLibrary library = device.GetTrackLibrary();

                Assert.Empty(library.Children);
                Assert.True(Directory.Exists(Path.Combine(box, StringTable.Get(1638))));
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "AppMedia", name, StringTable.Get(1303))));

                string song;
                // A new file removed before it was sent is dropped; the one after it is still sent.
                AddFile(library, name, "Dropped", out song).MarkLoaded();
                MediaTrack track = AddFile(library, name, "New Song", out song);
                Assert.True(library.ScanTracks(device.GetClient(Media), new SyncGate()));

                Assert.Equal(new[] { track }, library.Children);
                Assert.False(track.HasNoSource);
                Assert.Equal("New Song", track.SortTitle);
                Assert.Equal(File.ReadAllBytes(song), File.ReadAllBytes(Path.Combine(box, track.Path)));
                Assert.Equal(new[] { "BeginSync", "Records", "Files", "HostInfo" }, Commands(name));
                Assert.Contains("New Song", Messages(name)[1]);
            } finally {
                End(device, name);
            }
        }

        [Fact]
        public void RemovedTrackLeavesTheDeviceAndItsDatabase() {
            string name = StandInDevices.NewName(), box;
            DeviceInfo device = StandInDevices.AddMediaDevice(name, out box);
            try {
                Library database = new Library();
                database.Blocks.Add(TrackDatabaseTests.Block(ListBlock.ListBlockType.Tracks, new TrackListSection()));
                byte[] withoutTrack = TrackDatabaseTests.Write(database);
                TrackMetadata metadata = new TrackMetadata();
                metadata.SetTitle("Old");
                metadata.SetAlbum("Gone");
                TrackDatabase source = new TrackDatabase(database);
                TrackConverter.CreateTrackFromItem(source, new MediaItem { Id = 11, TargetPath = "old.mp3", Metadata = metadata });
                TrackLibrary library = new TrackLibrary("Device", source);
                TracksSection audio;
                Assert.True(library.TryGetSection(TracksSectionType.Audio, out audio));
                Assert.True(audio.RemoveAlbum(audio.Albums.Single()));

                Assert.True(library.ScanTracks(device.GetClient(Media), new SyncGate()));

                Assert.Empty(library.Children);
                Assert.Equal(withoutTrack, File.ReadAllBytes(Path.Combine(box, Rebuilt)));
                Assert.Equal(new[] { "BeginSync", "Records", "HostInfo" }, Commands(name));
                Assert.Contains("<integer>11</integer>", Messages(name)[1]);
            } finally {
                End(device, name);
            }
        }

        [Fact]
        public void SyncIsRefusedWhileAnotherHostHoldsTheSyncLock() {
            string name = StandInDevices.NewName(), box;
            DeviceInfo device = StandInDevices.AddMediaDevice(name, out box);
            try {
                TrackLibrary library = new TrackLibrary("Device", new TrackDatabase(new Library()));
                string song;
                MediaTrack track = AddFile(library, name, "Waiting", out song);
                List<bool> results = new List<bool>();
                library.TrackFiltered += (sender, filtered, state) => results.Add(state);
                string sync = Path.Combine(StandInDevices.Root, name, "sync");
                Directory.CreateDirectory(sync);

                using (new FileStream(Path.Combine(sync, "lock"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    Assert.False(library.ScanTracks(device.GetClient(Media), new SyncGate()));

                Assert.True(track.HasNoSource);
                Assert.Equal(new[] { false }, results);
                Assert.Empty(Directory.GetFiles(box));
                Assert.Equal(new[] { "BeginSync", "SyncFailed" }, Commands(name));

                Assert.True(library.ScanTracks(device.GetClient(Media), new SyncGate()));
                Assert.False(track.HasNoSource);
                Assert.Equal(new[] { false, true }, results);
            } finally {
                End(device, name);
            }
        }

        [Fact]
        public void PhotoDatabaseIsCopiedFromTheDevice() {
            string name = StandInDevices.NewName(), box;
            DeviceInfo device = StandInDevices.AddMediaDevice(name, out box);
            try {
                File.WriteAllText(Path.Combine(box, StringTable.Get(1681)), "photos");
                File.WriteAllText(Path.Combine(box, StringTable.Get(1755)), "photo journal");

                device.GetPhotoLibrary();

                // The copy is deleted after the load; its companion is copied beside it under a
                // name of its own, which (as a placeholder) is not among the names deleted.
                string work = Path.Combine(Path.GetTempPath(), "AppMedia", name);
                Assert.False(File.Exists(Path.Combine(work, StringTable.Get(1728))));
                Assert.Equal("photo journal", File.ReadAllText(Path.Combine(work, StringTable.Get(1810))));
            } finally {
                End(device, name);
            }
        }
    }
}
