using System;
using System.Collections.Generic;
using System.IO;
namespace App.Media {
    /// <summary>
    /// Keeps TotalSize and LastModified as running totals over the children. Change children only
    /// through AddChild and RemoveChild, or the totals drift.
    /// </summary>
    public abstract class LibraryNode {
        private LibraryNode parent;
        private string sanitizedName;
        private string name;
        private bool usesDefaultName;
        private long totalSize;
        public LibraryNode() : this(null) {
        }
        protected List<StorageItem> children = new List<StorageItem>();
        /// <summary>
        /// Serves as the "no date yet" floor. RemoveChild rescans from the same value, so change
        /// both together.
        /// </summary>
        private DateTime lastModified = new DateTime(1904, 1, 1);
        public LibraryNode(string name) {
            if (name == null) {
                this.usesDefaultName = true;
                // A virtual call from the constructor. Overrides must not depend on their own
                // class's fields, which are not set up yet.
                name = this.CreateDefaultName();
            }
            this.Name = name;
        }
        private static char[] invalidNameChars = Path.GetInvalidFileNameChars();
        internal virtual LibraryNode Parent {
            get { return this.parent; }
            set { this.parent = value; }
        }
        public virtual string SanitizedName {
            get { return this.sanitizedName; }
            private set {
                var result = value;
                // Each invalid character becomes '_' before trimming. A name of only spaces
                // sanitizes to an empty string.
                for (int i = 0; i < invalidNameChars.Length; i++) {
                    result = result.Replace(invalidNameChars[i], '_');
                }
                result = result.Trim();
                this.sanitizedName = result;
            }
        }
        public string Name {
            get { return this.name; }
            private set {
                // Name is never null here because the constructor substitutes the default name.
                // SanitizedName is refreshed with every Name change.
                this.name = value;
                this.SanitizedName = value;
            }
        }
        public bool UsesDefaultName {
            get { return this.usesDefaultName; }
        }
        public IList<StorageItem> Children {
            get { return this.children.AsReadOnly(); }
        }
        public long TotalSize {
            get { return this.totalSize; }
        }
        public DateTime LastModified {
            get { return this.lastModified; }
        }
        protected virtual string CreateDefaultName() {
            return "";
        }
        internal virtual void AddChild(StorageItem item) {
            this.children.Add(item);
            this.totalSize += item.Length;
            if (this.lastModified < item.Modified) {
                this.lastModified = item.Modified;
            }
        }
        internal virtual bool RemoveChild(StorageItem item) {
            var removed = this.children.Remove(item);
            if (removed) {
                this.totalSize -= item.Length;
                // Only removing an item as new as or newer than the current latest can lower it.
                // That case rescans all remaining children, and an empty node falls back to the
                // floor date.
                if (lastModified <= item.Modified) {
                    DateTime latest = new DateTime(1904, 1, 1);
                    for (int i = 0; i < this.children.Count; i++) {
                        if (latest < this.children[i].Modified) {
                            latest = this.children[i].Modified;
                        }
                    }
                    this.lastModified = latest;
                }
            }
            return removed;
        }
        private void OnChildLengthChanged(StorageItem item, long newLength, long oldLength) {
            // Adjusts by the difference, so a child growing from 300 to 500 adds 200.
            this.totalSize += newLength - oldLength;
        }
        public virtual StorageItem FindChild(Predicate<StorageItem> match) {
            return this.children.Find(match);
        }
        public virtual List<StorageItem> FindChildren(Predicate<StorageItem> match) {
            return this.children.FindAll(match);
        }
        internal virtual SourceRoot GetRoot() {
            SourceRoot root;
            LibraryNode node = this;
            // Walks up the parents. Returns null if no SourceRoot is on the chain.
            while ((root = node as SourceRoot) == null && node != null) {
                node = node.Parent;
            }
            return root;
        }
    }
}
