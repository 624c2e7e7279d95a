using System;

namespace App.Media {
/// <summary>
/// Every instance reports itself volatile; the flag is fixed and not taken from constructor input.
/// </summary>
public sealed class FileEntry2 : CacheItem {
        internal FileEntry2( string name, string path, string kind, long size, DateTime? modified,
            MediaTrack track ) : base( name,
            path, false, kind, size, modified, track ) {
        }

        public override bool IsVolatile {
            get {
                return true;
            }
        }
    }
}
