using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace App.Media {
    public abstract class KeyedCollectionBase<TKey, TItem> : KeyedCollection<TKey, TItem> {
        protected KeyedCollectionBase(IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold)
            : base(comparer, dictionaryCreationThreshold) {
        }

        /// <summary>
        /// Sets item and returns true when an item is stored under key; leaves item as it was
        /// otherwise.
        /// </summary>
        public bool TryGetItem(TKey key, ref TItem item) {
            TItem found;
            if (!TryGetValue(key, out found))
                return false;
            item = found;
            return true;
        }
    }
}
