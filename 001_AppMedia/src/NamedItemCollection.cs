/*
 * Keeps library nodes keyed by their sanitized name, compared ordinal and case-insensitively, and
 * finds the first node that uses its default name.
 */
namespace App.Media {
    using System;
    using System.Collections.ObjectModel;
    
    public sealed class NamedItemCollection<TItem> : KeyedCollection<string, TItem> where TItem : LibraryNode {

        /// <summary>
        /// Key lookups scan the list until more than 10 items are held, and after that they use a
        /// dictionary.
        /// </summary>
        public NamedItemCollection() : 
                base(StringComparer.OrdinalIgnoreCase, 10) {
        }

        protected override string GetKeyForItem(TItem item) {
            return item.SanitizedName;
        }

        public LibraryNode FirstSelected() {
            LibraryNode result = null;
            for (int index = 0; (index < this.Count); index = (index + 1)) {
                if (this[index].UsesDefaultName) {
                    result = ((LibraryNode)(this[index]));
                    break;
                }
            }
            return result;
        }
    }
}
