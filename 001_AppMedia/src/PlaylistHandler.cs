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
    public sealed class GroupNode : LibraryNode {
        public GroupNode() {
        }
        public GroupNode(string name) : base(name) {
        }
        protected override string CreateDefaultName() {
            return "(No album)";
        }
    }
    public sealed class SourceRoot : LibraryNode {
        private IRecordIndex recordIndex;
        private static Predicate<GroupNode> usesDefaultNamePredicate;
        private NamedItemCollection<GroupNode> groups = new NamedItemCollection<GroupNode>();
        internal SourceRoot(string name, IRecordIndex recordIndex) : base(name) {
            this.recordIndex = recordIndex;
            var records = recordIndex.GetRecordMap();
            // Records without a path are skipped. An exception from one record drops only that
            // record, so the rest still load.
            foreach (var entry in records) {
                try {
                    var info = entry.Value;
                    var path = info.GetPath();
                    if (path != null) {
                        var item = new StorageItem(path, info);
                        this.AddChild(item);
                    }
                } catch { }
            }
        }
        private static IList<StorageItem> emptyChildren = new StorageItem[0];
        public NamedItemCollection<GroupNode> Groups {
            get { return this.groups; }
        }
        internal override void AddChild(StorageItem item) {
            // The same lock as RemoveChild, so adding an item and filing it under its groups
            // happen together.
            lock (this.children) {
                base.AddChild(item);
                var itemGroups = this.GetGroupsFor(item.Aliases);
                for (int i = 0; i < itemGroups.Count; i++) {
                    item.AddChild(itemGroups[i]);
                }
            }
        }
        /// <summary>
        /// Aliases that reach the same group count once. No aliases files the item under the
        /// default group. With several groups, the default-named one is dropped. For example, {"(No
        /// album)", "Live"} gives just "Live". Only the default group uses the default name, so the
        /// list never ends up empty.
        /// </summary>
        private List<GroupNode> GetGroupsFor(IList<string> aliases) {
            var result = new List<GroupNode>();
            for (int i = 0; i < aliases.Count; i++) {
                var group = this.GetOrCreateGroup(aliases[i]);
                if (result.Contains(group))
                    continue;
                result.Add(group);
            }
            if (result.Count <= 0) {
                result.Add(this.GetOrCreateGroup(null));
            } else if (result.Count > 1) {
                var candidates = result;
                if (usesDefaultNamePredicate == null) {
                    usesDefaultNamePredicate = new Predicate<GroupNode>(IsDefaultNamed);
                }
                // candidates is the same list as result, so this edits result.
                candidates.RemoveAll(usesDefaultNamePredicate);
            }
            return result;
        }
        private GroupNode GetOrCreateGroup(string groupName) {
            GroupNode group;
            var requested = groupName != null ? new GroupNode(groupName) : null;
            // The first selected group acts as the default group.
            var defaultGroup = (GroupNode)this.groups.FirstSelected();
            bool isNew = defaultGroup == null;
            if (isNew) {
                defaultGroup = new GroupNode();
            }
            // Names are matched by sanitized form using the collection's comparer, so "Live " and
            // "Live" share one group.
            if (requested == null || this.groups.Comparer.Equals(requested.SanitizedName, defaultGroup.SanitizedName)) {
                group = defaultGroup;
            } else if (this.groups.TryGetValue(requested.SanitizedName, out group)) {
                isNew = false;
            } else {
                group = requested;
                isNew = true;
            }
            if (isNew) {
                group.Parent = this;
                this.groups.Add(group);
            }
            return group;
        }
        internal override bool RemoveChild(StorageItem item) {
            bool removed, result;
            lock (this.children) {
                removed = base.RemoveChild(item);
                if (removed) {
                    // Unlinks the item from its groups while the lock is still held.
                    item.ClearChildren();
                }
                result = removed;
            }
            return result;
        }
        public IList<StorageItem> VisibleChildren {
            get {
                var group = this.groups.FirstSelected();
                if (group == null)
                    return SourceRoot.emptyChildren;
                return group.Children;
            }
        }
        public StorageItem FindFirstVisibleChild(Predicate<StorageItem> match) {
            var group = this.groups.FirstSelected();
            if (group == null) {
                return null;
            }
            return group.FindChild(match);
        }
        public List<StorageItem> FindVisibleChildren(Predicate<StorageItem> match) {
            var group = this.groups.FirstSelected();
            if (group == null) {
                return new List<StorageItem>();
            }
            return group.FindChildren(match);
        }
        internal override SourceRoot GetRoot() {
            return this;
        }
        private static bool IsDefaultNamed(GroupNode group) {
            return group.UsesDefaultName;
        }
    }
    public sealed class LibraryLoader2 {
        public LibraryLoader2() {
        }
        internal static SourceRoot LoadLibrary(string path, Version version, string name) {
            IRecordIndex index;
            if (path != null) {
                try {
                    // Versions from 5.0 upward, including 5.0.1, use CatalogLoader, and 4.9 uses
                    // Catalog. A null path or any load failure returns null instead of throwing.
                    if (version >= new Version(5, 0)) {
                        index = CatalogLoader.Create(path);
                    } else {
                        index = Catalog.Create(path);
                    }
                } catch {
                    index = null;
                }
            } else {
                index = null;
            }
            SourceRoot root;
            if (index != null) {
                root = new SourceRoot(name, index);
            } else {
                root = null;
            }
            return root;
        }
    }
}
