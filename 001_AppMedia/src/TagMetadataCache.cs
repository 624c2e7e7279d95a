/*
 * Merges several media items into one view. Each getter asks the items in constructor order and
 * returns the first value that passes a per-field check, or a fixed default if none does. Earlier
 * items therefore take precedence. Only the persistent id is stored directly and is never looked
 * up in the items.
 */
namespace App.Media {
    using System;

    internal sealed class TagMetadataCache : IMediaItem {
        private long persistentId;
        private IMediaItem[] items = new IMediaItem[0];

        /// <summary>
        /// A null items array leaves the empty array in place, so every getter then returns its
        /// default.
        /// </summary>
        public TagMetadataCache(long persistentId, params IMediaItem[] items) {
            this.persistentId = persistentId;
            if (items != null) {
                this.items = items;
            }
        }

        public long GetPersistentId() {
            return persistentId;
        }

        /// <summary>
        /// Items after the first valid one are never queried. The default is returned unchanged
        /// when no item qualifies.
        /// </summary>
        private T FirstValid<T>(Func<IMediaItem, T> selector, T defaultValue, Func<T, bool> isValid) {
            for (int index = 0; index < items.Length; index++) {
                T value = selector.Invoke(items[index]);
                if (isValid.Invoke(value)) {
                    return value;
                }
            }
            return defaultValue;
        }

        private string FirstValid(Func<IMediaItem, string> selector) {
            // Null and empty strings are both skipped, so an item with an empty title falls
            // through to the next. The result is null if none has one.
            return this.FirstValid<string>(selector, null, value => !string.IsNullOrEmpty(value));
        }

        public string GetTitle() {
            return FirstValid(item => item.GetTitle());
        }

        public string GetArtist() {
            return FirstValid(item => item.GetArtist());
        }

        public string GetAlbum() {
            return FirstValid(item => item.GetAlbum());
        }

        public string GetGenre() {
            return FirstValid(item => item.GetGenre());
        }

        public string GetComment() {
            return FirstValid(item => item.GetComment());
        }

        public string GetCodec() {
            return FirstValid(item => item.GetCodec());
        }

        public string GetFormat() {
            return FirstValid(item => item.GetFormat());
        }

        public string GetPath() {
            return FirstValid(item => item.GetPath());
        }

        public string GetFileName() {
            return FirstValid(item => item.GetFileName());
        }

        public string GetCopyright() {
            return FirstValid(item => item.GetCopyright());
        }

        public string GetLyrics() {
            return FirstValid(item => item.GetLyrics());
        }

        public int GetTrackNumber() {
            // Zero and negative numbers are skipped. For example, items returning 0 and then 5
            // give 5.
            return this.FirstValid<int>(item => item.GetTrackNumber(), 0, value => value > 0);
        }

        public WelteVio.Media.TracksSectionType GetTracksSection() {
            // Only Unknown is skipped. Any other section from the first item that has one wins.
            return this.FirstValid<WelteVio.Media.TracksSectionType>(
                item => item.GetTracksSection(),
                default(WelteVio.Media.TracksSectionType),
                value => !(value == WelteVio.Media.TracksSectionType.Unknown));
        }

        public string GetUrl() {
            return FirstValid(item => item.GetUrl());
        }

        public long GetSize() {
            // A size of 0 or less is skipped, and 0 is returned if no item reports a positive
            // size.
            return this.FirstValid<long>(item => item.GetSize(), 0L, value => value > 0L);
        }

        public System.DateTime GetModifiedTime() {
            // The check requires a year after 2001, so any 2001 date, such as 2001-06-01, is
            // treated as unset and passed over, just like the default.
            System.DateTime defaultValue = new System.DateTime(2001, 1, 1);
            return this.FirstValid<System.DateTime>(item => item.GetModifiedTime(), defaultValue, value => value.Year > 2001);
        }
    }
}
