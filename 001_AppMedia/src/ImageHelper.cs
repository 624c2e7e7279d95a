using System;
using System.IO;

namespace App.Media {
    internal static class ImageHelper {
        internal static Stream ToStream(byte[] data, ImageKind kind) {
            throw new NotImplementedException();
        }
    }
}
