using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    /// <summary>
    /// Device files opened through the cache. The tests change the device file behind the stream to
    /// tell the cached bytes from those read anew.
    /// </summary>
    [Collection("devices")]
    public class CachedStreamTests {
        private const string App = "org.example.reader";

        private static CachedStream Open(DeviceInfo device, string root, string text, bool buffered, out AfcClient client) {
            File.WriteAllText(Path.Combine(root, "f.bin"), text);
            client = device.GetClient(App);
            return Assert.IsType<CachedStream>(client.OpenFileWithOptions("f.bin", FileAccess.ReadWrite, FileShare.None, FileMode.Open, buffered));
        }

        private static string Read(CachedStream stream, long position, uint length) {
            Assert.True(stream.ReadAt(position, length, out byte[] data));
            return Encoding.ASCII.GetString(data);
        }

        [Fact]
        public void CachedRangesAreReadBackAndTheRestFromTheDevice() {
            StandInDevices.WithContainer(App, (device, root) => {
                CachedStream stream = Open(device, root, "0123456789ABCDEF", true, out AfcClient client);

                Assert.Equal("0123", Read(stream, 0, 4));
                Assert.True(stream.WriteAt(Encoding.ASCII.GetBytes("xy"), 4, 2));
                Assert.Equal("0123xy6789ABCDEF", File.ReadAllText(Path.Combine(root, "f.bin")));
                File.WriteAllText(Path.Combine(root, "f.bin"), "abcdefghijklmnop");

                // [2, 6) overlaps the two cached ranges, which touch; [6, 8) is read and cached.
                Assert.Equal("23xygh", Read(stream, 2, 6));
                Assert.Equal("0123xyghijklmnop", Read(stream, 0, 16));
                client.CloseFile(stream);
                MemoryStream whole = Assert.IsType<MemoryStream>(stream.GetUnderlyingStream());
                Assert.Equal("0123xyghijklmnop", Encoding.ASCII.GetString(whole.ToArray()));
            });
        }

        [Fact]
        public void PastItsMemoryLimitTheCacheMovesToAFileThatAnUnbufferedCloseDeletes() {
            StandInDevices.WithContainer(App, (device, root) => {
                CachedStream stream = Open(device, root, "0123456789ABCDEFGHIJKLMNOPQRSTUV", false, out AfcClient client);
                stream.MaxMemory = 16;

                Assert.Equal("01234567", Read(stream, 0, 8));
                Assert.True(stream.WriteAt(Encoding.ASCII.GetBytes("wxyz"), 20, 4));
                File.WriteAllText(Path.Combine(root, "f.bin"), "abcdefghijklmnopqrstwxyz89ABCDEF");
                Assert.True(stream.SetSize(26));

                Assert.Equal("01234567ijklmnopqrstwxyz89", Read(stream, 0, 26));
                FileStream file = Assert.IsType<FileStream>(stream.GetUnderlyingStream());
                file.Position = 0;
                Assert.Equal("01234567ijklmnopqrstwxyz89", new StreamReader(file).ReadToEnd());
                client.CloseFile(stream);
                Assert.False(File.Exists(file.Name));
            });
        }

        [Fact]
        public void ACommitWhoseGapOutgrowsTheMemoryLimitMovesTheCacheToAFile() {
            StandInDevices.WithContainer(App, (device, root) => {
                CachedStream stream = Open(device, root, "0123456789ABCDEFGHIJKLMNOPQRSTUV", true, out AfcClient client);
                Assert.Equal("OPQR", Read(stream, 24, 4));
                stream.MaxMemory = 16;

                Task<Stream> commit = Task.Run(() => stream.GetUnderlyingStream());
                Assert.True(commit.Wait(10000));
                FileStream file = Assert.IsType<FileStream>(commit.Result);
                file.Position = 0;
                Assert.Equal("0123456789ABCDEFGHIJKLMNOPQRSTUV", new StreamReader(file).ReadToEnd());
                client.CloseFile(stream);
            });
        }

        [Fact]
        public void VirtualStreamKeepsOnlyAPositionAndALength() {
            VirtualStream stream = new VirtualStream(null, "v", FileShare.None);

            Assert.True(stream.WriteAt(new byte[] { 1, 2, 3 }, 4, 3));
            Assert.False(stream.WriteAt(new byte[2], 0, 3));
            Assert.True(stream.ReadAt(5, 10, out byte[] data));
            Assert.Equal(new byte[2], data);
            Assert.False(stream.SeekTo(-8, SeekOrigin.End));
            Assert.True(stream.SetSize(2));
            Assert.Equal(2, stream.GetPosition());
            Assert.Equal(new byte[2], ((MemoryStream)stream.GetUnderlyingStream()).ToArray());
        }
    }
}
