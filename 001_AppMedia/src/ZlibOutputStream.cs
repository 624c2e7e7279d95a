using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace App.Media {
    /// <summary>
    /// Writes a zlib-compressed stream.
    /// </summary>
    internal sealed class ZlibOutputStream : DeflaterOutputStream {
        public ZlibOutputStream(Stream baseOutputStream) : base(baseOutputStream) {
        }
    }
}
