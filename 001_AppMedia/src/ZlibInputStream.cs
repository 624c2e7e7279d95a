using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace App.Media {
    /// <summary>
    /// Reads a zlib-compressed stream.
    /// </summary>
    internal sealed class ZlibInputStream : InflaterInputStream {
        public ZlibInputStream(Stream baseInputStream) : base(baseInputStream) {
        }
    }
}
