using TagLib;

namespace App.Media {
    internal static class TagEncoding {
        /// <summary>
        /// The encoding the tag's text is stored in. A combined tag answers for its first tag that
        /// holds anything; ID3v2 names it in its text frames, ID3v1 is Latin-1, and the other
        /// formats store UTF-8.
        /// </summary>
        internal static StringType GetStringType(Tag tag) {
            CombinedTag combined = tag as CombinedTag;
            if (combined != null) {
                foreach (Tag inner in combined.Tags) {
                    if (inner != null && !inner.IsEmpty) {
                        return GetStringType(inner);
                    }
                }
                return StringType.UTF8;
            }
            TagLib.Id3v2.Tag id3v2 = tag as TagLib.Id3v2.Tag;
            if (id3v2 != null) {
                foreach (TagLib.Id3v2.TextInformationFrame frame in id3v2.GetFrames<TagLib.Id3v2.TextInformationFrame>()) {
                    return frame.TextEncoding;
                }
                return TagLib.Id3v2.Tag.DefaultEncoding;
            }
            return tag is TagLib.Id3v1.Tag ? StringType.Latin1 : StringType.UTF8;
        }
    }
}
