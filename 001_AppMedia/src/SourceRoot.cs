using System;
using System.Collections.Generic;
namespace App.Media {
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
}
