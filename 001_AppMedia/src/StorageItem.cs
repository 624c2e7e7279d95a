/*
 * Describes one stored item built from an optional snapshot owner, copying the owner's length,
 * timestamp, relative path and tags. LocalPath is derived from RelativePath and Name and is
 * recomputed whenever either setter runs. Items and GroupNode objects are linked both ways through
 * AddChild and RemoveChild, which update the group as well as this item's own list.
 */
namespace App.Media {
    using System;
    using System.Collections.Generic;
    using System.IO;
    
    public sealed class StorageItem {
        
        private ISnapshotInfo owner;

        private string relativePath;

        private string localPath;

        private string name;

        private long length;

        private DateTime modified;

        private List<GroupNode> children = new List<GroupNode>();

        private List<string> aliases = new List<string>();

        /// <summary>
        /// Name is set before RelativePath, so the first UpdateLocalPath call yields null, and the
        /// RelativePath setter then computes the real value.
        /// </summary>
        internal StorageItem(string name, ISnapshotInfo owner) {
            this.owner = owner;
            this.Name = name;
            if ((owner != null)) {
                this.length = owner.GetLength();
                this.modified = owner.GetTimestamp();
                this.RelativePath = owner.GetName();
                this.aliases.AddRange(owner.GetTags());
                return;
            }
            // Without an owner the item has zero length, the current local time and no relative
            // path, so LocalPath stays null.
            this.length = 0L;
            this.modified = DateTime.Now;
            this.RelativePath = null;
        }

        private static char[] invalidChars = Path.GetInvalidFileNameChars();

        internal ISnapshotInfo Owner {
            get {
                return this.owner;
            }
            set {
                this.owner = value;
            }
        }

        public Nullable<long> OwnerId {
            get {
                if ((this.owner != null)) {
                    return this.owner.GetId();
                }
                return default(Nullable<long>);
            }
        }

        public string RelativePath {
            get {
                return this.relativePath;
            }
            private set {
                this.relativePath = value;
                this.UpdateLocalPath();
            }
        }

        public string LocalPath {
            get {
                return this.localPath;
            }
        }

        public IList<GroupNode> Children {
            get {
                return this.children.AsReadOnly();
            }
        }

        internal void AddChild(GroupNode group) {
            // The Contains check keeps the list free of duplicates, so a repeated call, including
            // one coming back from group.AddChild, adds nothing.
            if (((group != null) 
                        && (this.children.Contains(group) == false))) {
                this.children.Add(group);
                group.AddChild(this);
            }
        }

        internal void RemoveChild(GroupNode group) {
            if (((group != null) 
                        && (this.children.Contains(group) == true))) {
                bool removedFromGroup = group.RemoveChild(this);
                bool removedFromItem = this.children.Remove(group);
            }
        }

        internal void ClearChildren() {
            // Empties only this item's list; the groups are not called, so their links to this
            // item remain.
            this.children.Clear();
        }

        public IList<string> Aliases {
            get {
                return this.aliases.AsReadOnly();
            }
        }

        public string Name {
            get {
                return this.name;
            }
            internal set {
                this.name = value;
                this.UpdateLocalPath();
            }
        }

        public long Length {
            get {
                return this.length;
            }
            set {
                if ((this.length != value)) {
                    this.length = value;
                }
            }
        }

        public DateTime Modified {
            get {
                return this.modified;
            }
        }

        private void UpdateLocalPath() {
            if (((this.relativePath != null) 
                        && (this.name != null))) {
                string path = this.relativePath;
                // Every invalid file-name character, which includes '/', becomes '_'; for example
                // a relative path "music/rock/" turns into "music_rock_" before the formatted name
                // is appended.
                for (int index = 0; (index < invalidChars.Length); index = (index + 1)) {
                    path = path.Replace(invalidChars[index], '_');
                }
                this.localPath = string.Concat(path, PathPartFormatter.Format(this.name));
            }
            else {
                this.localPath = null;
            }
        }
    }
}
