using System;
using TagLib;

namespace App.Media {
    internal static class TagEncoding {
        internal static StringType GetStringType(Tag tag) {
            throw new NotImplementedException();
        }
    }
}
