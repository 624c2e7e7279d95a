/*
 * Sealed, named list of CacheItem entries that adds no members of its own.
 */
using System.Collections.Generic;

namespace App.Media {
    public sealed class EntryList :
        List<CacheItem> {
    }
}
