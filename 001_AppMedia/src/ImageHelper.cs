using System.IO;

namespace App.Media {
    internal static class ImageHelper {
        /// <summary>
        /// A read-only stream over a picture's bytes, or null when they are not a JPEG, PNG, GIF
        /// or BMP image, which is all a cover can be.
        /// </summary>
        internal static Stream ToStream(byte[] data, ImageKind kind) {
            if (data == null || data.Length < 4) {
                return null;
            }
            bool isImage = (data[0] == 0xFF && data[1] == 0xD8)
                || (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
                || (data[0] == (byte)'G' && data[1] == (byte)'I' && data[2] == (byte)'F')
                || (data[0] == (byte)'B' && data[1] == (byte)'M');
            return isImage ? new MemoryStream(data, false) : null;
        }
    }
}
