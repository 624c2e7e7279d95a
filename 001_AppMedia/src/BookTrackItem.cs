/*
 * A CacheItem that passes its arguments to the base with the third one fixed at false, and always
 * reports itself volatile.
 */
using System;

namespace App.Media {
public sealed class BookTrackItem : CacheItem {
        internal BookTrackItem( string title, string key, string fileName, long size, DateTime? modified,
            MediaTrack track ) : base( title,
            key, false, fileName, size, modified, track ) {
        }

        public override bool IsVolatile {
            get {
                return true;
            }
        }
    }
}
