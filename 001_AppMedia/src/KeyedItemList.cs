/*
 * Holds FileNode items keyed by SanitizedName, ignoring case, and returns the first item whose
 * IsAnonymous is set.
 */
using System;
using System.Collections.ObjectModel;

namespace App.Media {
    public sealed class KeyedItemList<TItem> : KeyedCollection<string, TItem>
        where TItem : FileNode {
        public KeyedItemList()
            : base(StringComparer.OrdinalIgnoreCase, 10) {
        }

        /// <summary>
        /// Each entry is looked up by its SanitizedName.
        /// </summary>
        protected override string GetKeyForItem(TItem item) {

			// Names that differ only in case are the same key, so adding both throws.
			return item.SanitizedName;

		}

        public FileNode FindFirstSelected() {
            FileNode ag = null;

            // Null comes back when the list is empty or no item matches.
            for (int i = 0; i < Count; i++) {
                if (this[i].IsAnonymous) {
                    ag = (FileNode)this[i];
                    break;
                }
            }
            return ag;
        }
    }
}
