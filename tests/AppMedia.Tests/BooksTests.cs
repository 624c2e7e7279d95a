using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using App.Media;
using WelteVio.Media;
using Xunit;

namespace AppMedia.Tests {
    /// <summary>
    /// Books and purchases in the container that DeviceInfo opens for them (house arrest for the
    /// hidden bundle id 1065). Device paths are hidden strings: the books folder (23540), the item
    /// prefix (23649), the purchases list (23573) and the separator (6595) stand as placeholders,
    /// so an item's path is a name beside the books folder, not in it.
    /// </summary>
    [Collection("devices")]
    public class BooksTests {
        private static string S(int id) {
            return StringTable.Get(id);
        }

        private static Dictionary<string, object> Purchase(string file, string key = null, string title = null) {
            Dictionary<string, object> purchase = new Dictionary<string, object> { { S(2349), file } };
            if (key != null)
                purchase[S(23684)] = key;
            if (title != null)
                purchase[S(23709)] = title;
            return purchase;
        }

        private static string Zip(params string[] namesAndTexts) {
            string path = Path.Combine(Path.GetTempPath(), StandInDevices.NewName() + ".mp4");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create)) {
                for (int i = 0; i < namesAndTexts.Length; i += 2) {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open()))
                        writer.Write(namesAndTexts[i + 1]);
                }
            }
            return path;
        }

        [Fact]
        public void DeviceIconListsThePurchasesAndRemovesWhatTheListLacks() {
            StandInDevices.WithContainer(S(1065), (device, root) => {
                string books = Path.Combine(root, S(23540)), prefix = Path.Combine(root, S(23649));
                Directory.CreateDirectory(books);
                foreach (string entry in new[] { "a.mp3", "b.mp4", "stray.mp3" })
                    File.WriteAllText(Path.Combine(books, entry), "");
                File.WriteAllText(prefix + "a.mp3", "12345");
                File.WriteAllText(prefix + "stray.mp3", "x");
                // A book folder must hold the required entry (23735); its files are looked up by the
                // folder's path, the separator and their names.
                Directory.CreateDirectory(prefix + "b.mp4");
                File.WriteAllText(Path.Combine(prefix + "b.mp4", S(23735)), "");
                File.WriteAllText(prefix + "b.mp4" + S(6595) + S(23735), "application/epub+zip");
                object[] purchases = { Purchase("a.mp3", "key a", "Title A"), Purchase("b.mp4"), Purchase("gone.mp3", "key g") };
                File.WriteAllText(Path.Combine(root, S(23573)), StandInDevices.Plist(new Dictionary<string, object> { { S(23638), purchases } }));

                DeviceFolder folder = device.GetPurchases();

                CacheItem a = folder.Find(item => item.FileName == S(23649) + "a.mp3");
                Assert.Equal(new object[] { "Title A", "key a", 5L, CacheState.Active, false },
                    new object[] { a.Title, a.Key, a.Size, a.Kind, a.IsDirty });
                CacheItem b = folder.Find(item => item.FileName == S(23649) + "b.mp4");
                Assert.Equal(new object[] { "b", CacheState.Closed, true }, new object[] { b.Title, b.Kind, b.IsDirty });
                // The folder's size is that of the zip of its one file: headers, name twice, bytes.
                int nameLength = (S(6595) + S(23735)).Length;
                Assert.Equal(30 + nameLength + 20 + 46 + nameLength + 22, b.Size);
                Assert.Equal(b.Size, Assert.IsType<SizeIndex>(b.Content).Length);
                Assert.Null(folder.Find(item => item.FileName.EndsWith("gone.mp3")));
                Assert.True(File.Exists(prefix + "a.mp3"));
                Assert.False(File.Exists(prefix + "stray.mp3"));
            });
        }

        [Fact]
        public void WrittenPurchasesAreReadBackWithTheLibrarysBooks() {
            StandInDevices.WithContainer(S(1065), (device, root) => {
                AfcClient client = device.GetClient(S(1065));
                File.WriteAllText(Path.Combine(root, S(23649) + "c.mp3"), "abc");
                File.WriteAllText(Path.Combine(root, "lib.mp3"), "");
                object[] purchases = { new Dictionary<object, object> { { S(2349), "c.mp3" }, { S(23684), "key c" } } };
                TrackLibrary library = TrackLibraryTests.Build(
                    new TrackLibraryTests.Item { Id = 1, Url = "lib.mp3", Section = TracksSectionType.Book, Size = 7 });

                Assert.True(PurchaseSync.WritePurchasesPlist(purchases, client));
                DeviceFolder folder = PurchaseSync.ReadPurchases(client, library);

                Assert.Equal("key c", folder.Find(item => item.FileName == S(23649) + "c.mp3").Key);
                CacheItem book = folder.Find(item => item.FileName == "lib.mp3");
                Assert.True(book is BookTrackItem && book.IsVolatile);
                Assert.Equal(new object[] { "lib", 7L }, new object[] { book.Title, book.Size });
                Assert.False(File.Exists(Path.Combine(root, S(23781))));
            });
        }

        [Fact]
        public void FromPathTakesBooksByExtension() {
            string zip = Zip("mimetype", "application/epub+zip");
            try {
                CacheItem book = CacheItem.FromPath(zip);
                CacheItem song = CacheItem.FromPath(Path.ChangeExtension(zip, ".MP3"));

                Assert.Equal(Path.GetFileNameWithoutExtension(zip), book.Title);
                Assert.True(book.IsDirty);
                Assert.StartsWith(S(23649), book.FileName);
                Assert.Equal(new FileInfo(zip).Length, book.Content.Length);
                book.Content.Dispose();
                Assert.Null(song.Content);
                Assert.Null(CacheItem.FromPath(Path.ChangeExtension(zip, ".txt")));
                Assert.Null(CacheItem.FromPath(zip + ".missing.mp4"));
            } finally {
                File.Delete(zip);
            }
        }

        [Fact]
        public void RunInBackgroundUnpacksTheZipToTheDevice() {
            string zip = Zip("mimetype", "application/epub+zip", "OEBPS/c1.xhtml", "<p>one</p>");
            StandInDevices.WithContainer(S(1065), (device, root) => {
                // As FromPath makes it, with an extension that is not hidden.
                CacheItem item = new CacheItem("My Book", null, false, S(23649) + "new.mp4", 0, null, (Dictionary<object, object>)null);
                bool? finished = null;
                item.Finished += (sender, success) => finished = success;
                SyncGate gate = new SyncGate();
                using (FileStream source = File.OpenRead(zip)) {
                    item.Content = source;
                    item.RunInBackground(device.GetClient(S(1065)), gate);
                    gate.WaitForCompletion();
                }

                string target = Path.Combine(root, S(23649) + "new.mp4" + S(6595));
                Assert.True(finished);
                Assert.Equal("application/epub+zip", File.ReadAllText(target + "mimetype"));
                Assert.Equal("<p>one</p>", File.ReadAllText(Path.Combine(target + "OEBPS", "c1.xhtml")));
                Assert.Equal(Assert.IsType<SizeIndex>(item.Content).Length, item.Size);
                Assert.False(item.IsDirty);
                Dictionary<object, object> metadata = (Dictionary<object, object>)item.Metadata;
                Assert.Equal(new object[] { "My Book", true }, new object[] { metadata["File"], metadata["IsNew"] });
            });
            File.Delete(zip);
        }

        [Fact]
        public void ACancelledUnpackWritesNothingAndLeavesTheItemToRedo() {
            string zip = Zip("mimetype", "application/epub+zip");
            StandInDevices.WithContainer(S(1065), (device, root) => {
                CacheItem item = new CacheItem("Book", null, false, S(23649) + "new.mp4", 0, null, (Dictionary<object, object>)null);
                bool? finished = null;
                item.Finished += (sender, success) => finished = success;
                SyncGate gate = new SyncGate();
                gate.RequestStop();
                using (FileStream source = File.OpenRead(zip)) {
                    item.Content = source;
                    item.RunInBackground(device.GetClient(S(1065)), gate);
                    gate.WaitForCompletion();
                }

                Assert.False(finished);
                Assert.True(item.IsDirty);
                Assert.False(File.Exists(Path.Combine(root, S(23649) + "new.mp4" + S(6595) + "mimetype")));
            });
            File.Delete(zip);
        }

        [Fact]
        public void RenamedItemMarkedDeletedIsRemovedFromTheDevice() {
            StandInDevices.WithContainer(S(1065), (device, root) => {
                string folder = Path.Combine(root, S(23649) + "old.mp4");
                Directory.CreateDirectory(Path.Combine(folder, "OEBPS"));
                File.WriteAllText(Path.Combine(folder, "OEBPS", "c1.xhtml"), "<p/>");
                CacheItem item = new CacheItem("Old", "key", true, S(23649) + "old.mp4", 4, null, (Dictionary<object, object>)null);

                item.Rename("A/B: C?");
                item.MarkDeleted();
                SyncGate gate = new SyncGate();
                item.RunInBackground(device.GetClient(S(1065)), gate);
                gate.WaitForCompletion();

                Assert.Equal(S(23854) + "A_B_ C_.mp4", item.FullPath);
                Assert.False(Directory.Exists(folder));
                Assert.Null(item.Metadata);
            });
        }

        [Fact]
        public void SizeIndexReadsAsAZipOfItsFilesInOrder() {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]> {
                { "mimetype", Encoding.ASCII.GetBytes("application/epub+zip") },
                { "OEBPS/çapítulo.xhtml", Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray() },
                { "empty", new byte[0] }
            };
            SizeIndex index = new SizeIndex(files.ToDictionary(file => file.Key, file => (uint)file.Value.Length), 0);
            index.Reader = (name, offset, length) => files[name].Skip((int)offset).Take((int)length).ToArray();

            using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(index)) {
                zip.IsStreamOwner = false;
                Assert.Equal(files.Keys, Enumerable.Range(0, (int)zip.Count).Select(i => zip[i].Name));
                for (int i = 0; i < zip.Count; i++) {
                    MemoryStream data = new MemoryStream();
                    zip.GetInputStream(zip[i]).CopyTo(data);
                    Assert.Equal(files[zip[i].Name], data.ToArray());
                }
            }
            // The zip reader checks the headers and the checksums only when asked.
            Assert.True(new ICSharpCode.SharpZipLib.Zip.ZipFile(index).TestArchive(true));
            index.Reader = null;
            index.Position = 0;
            Assert.Throws<IOException>(() => index.Read(new byte[100], 0, 100));
        }
    }
}
